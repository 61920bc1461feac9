/*
 * Tests AuthViewModel's login and register commands. Field checks run with null services and must
 * stop with the matching message before any call is made. The other tests wire real services from
 * the server fixture, count LoginSucceeded raises, and check the token store, ErrorMessage,
 * HasError and IsBusy.
 */
using Microsoft.Extensions.DependencyInjection;
using Tallatro.Client.Api;
using Tallatro.Client.Auth;
using Tallatro.WpfUI.Views.Auth.ViewModels;
using Xunit;

namespace Tallatro.Tests;

[Collection(ServerStandIn.Name)]
public class AuthViewModelTests(ServerStandIn server)
{
    // No services: a call would fail and show the connection message instead of the expected one.
    private static AuthViewModel Offline() => new(null!, null!);

    /// <summary>
    /// Each LoginSucceeded raise calls onSucceeded, which the tests use as a counter of successful
    /// sign-ins.
    /// </summary>
    private static AuthViewModel Online(IServiceProvider sp, Action onSucceeded)
    {
        var vm = new AuthViewModel(sp.GetRequiredService<IAuthService>(), sp.GetRequiredService<IAuthApi>());
        vm.LoginSucceeded += onSucceeded;
        return vm;
    }

    [Theory]
    [InlineData("  ", "", "Введите логин.")]
    [InlineData("bob", " ", "Введите пароль.")]
    public async Task Login_EmptyFields_StopBeforeAnyCall(string login, string password, string expected)
    {
        // Row one shows the login is checked before the password and that spaces alone count as
        // empty; row two shows the same for a space-only password.
        var vm = Offline();
        vm.Login = login;
        vm.Password = password;

        await vm.LoginCommand.ExecuteAsync(null);

        Assert.Equal(expected, vm.ErrorMessage);
        Assert.True(vm.HasError);
        // A stop at validation must still leave the busy flag off.
        Assert.False(vm.IsBusy);
    }

    // Every row also breaks the fields checked after the failing one.
    [Theory]
    [InlineData("", "bad", "", "x", "Введите имя пользователя.")]
    [InlineData(" ab ", "bad", "", "x", "Имя пользователя не короче 3 символов.")]
    [InlineData("abc", " ", "", "x", "Введите email.")]
    [InlineData("abc", "a@b", "", "x", "Некорректный email.")]
    [InlineData("abc", "a@b.ru", "  ", "x", "Введите пароль.")]
    [InlineData("abc", "a@b.ru", "12345", "x", "Пароль не короче 6 символов.")]
    [InlineData("abc", "a@b.ru", "123456", "1234567", "Пароли не совпадают.")]
    public async Task Register_StopsAtFirstFailingField(string user, string email, string password, string repeat, string expected)
    {
        var vm = Offline();
        vm.UserName = user;
        vm.Email = email;
        vm.RegPassword = password;
        vm.RepeatPassword = repeat;

        await vm.RegisterCommand.ExecuteAsync(null);

        Assert.Equal(expected, vm.ErrorMessage);
    }

    [Fact]
    public async Task Login_RightPasswordStoresTokens_WrongPasswordSaysSo()
    {
        using var sp = server.BuildServices();
        var login = await server.SignInNewUserAsync(sp);
        var auth = sp.GetRequiredService<IAuthService>();
        await auth.LogoutAsync();
        int succeeded = 0;
        var vm = Online(sp, () => succeeded++);

        // The login is padded with spaces and kept so for the correct-password attempt, which only
        // succeeds if the view model trims it before sending.
        vm.Login = " " + login + " ";
        vm.Password = "wrong-password";
        await vm.LoginCommand.ExecuteAsync(null);

        Assert.Equal("Неверный логин или пароль.", vm.ErrorMessage);
        Assert.Equal(0, succeeded);
        // A refused login must neither raise LoginSucceeded nor put anything in the store, which
        // the logout above emptied.
        Assert.Null(sp.GetRequiredService<ITokenStore>().Current);

        vm.Password = ServerStandIn.Password;
        await vm.LoginCommand.ExecuteAsync(null);

        Assert.Equal(1, succeeded);
        // HasError must be cleared by the successful attempt, as the previous one set it.
        Assert.False(vm.HasError);
        Assert.False(vm.IsBusy);
        Assert.True(auth.IsTokenValid());
    }

    [Fact]
    public async Task Register_NewUserSignsIn_TakenNameGetsConflictMessage()
    {
        using var sp = server.BuildServices();
        int succeeded = 0;
        var vm = Online(sp, () => succeeded++);
        // A fresh random name of eleven characters avoids clashing with users other tests
        // registered on the shared server and passes the three-character minimum.
        vm.UserName = "n" + Guid.NewGuid().ToString("N")[..10];
        vm.Email = vm.UserName + "@example.test";
        // Seven characters, above the six-character minimum, and the repeat matches.
        vm.RegPassword = vm.RepeatPassword = "secret2";

        await vm.RegisterCommand.ExecuteAsync(null);

        Assert.Equal(1, succeeded);
        // After success the message is the empty string, not null.
        Assert.Equal("", vm.ErrorMessage);
        Assert.True(sp.GetRequiredService<IAuthService>().IsTokenValid());

        // Registering the same name and email again must get the taken-name message, and
        // LoginSucceeded must not fire a second time.
        await vm.RegisterCommand.ExecuteAsync(null);

        Assert.Equal(1, succeeded);
        Assert.Equal("Пользователь с таким логином или email уже зарегистрирован.", vm.ErrorMessage);
    }
}
