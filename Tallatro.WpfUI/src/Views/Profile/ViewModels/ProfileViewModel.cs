using System.Net;
using System.Net.Http;
using Refit;
using Tallatro.Client.Api;
using Tallatro.Client.Auth;
using Tallatro.Shared.DTOs.Users;
using Tallatro.WpfUI.Infrastructure;

namespace Tallatro.WpfUI.Views.Profile.ViewModels;

/// <summary>
/// Profile page: the signed-in login and a password change for the user whose id the access token
/// carries.
/// </summary>
public sealed class ProfileViewModel : ObservableObject, IHasPageTitle
{
    private readonly ITokenStore _tokenStore;
    private readonly IUsersApi _usersApi;
    private string _message = string.Empty;
    private bool _isError;

    public ProfileViewModel(ITokenStore tokenStore, IUsersApi usersApi)
    {
        _tokenStore = tokenStore;
        _usersApi = usersApi;
        Login = ReadClaim(tokenStore.Current?.AccessToken, "unique_name") ?? string.Empty;
        ChangePasswordCommand = new AsyncRelayCommand(ChangePasswordAsync);
    }

    public string PageTitle => "Профиль";

    public string Login { get; }

    /// <summary>Set from the view's password boxes.</summary>
    public string CurrentPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
    public string RepeatPassword { get; set; } = string.Empty;

    public string Message
    {
        get => _message;
        private set { _message = value; OnPropertyChanged(); }
    }

    public bool IsError
    {
        get => _isError;
        private set { _isError = value; OnPropertyChanged(); }
    }

    public AsyncRelayCommand ChangePasswordCommand { get; }

    private async Task ChangePasswordAsync()
    {
        IsError = true;
        if (string.IsNullOrWhiteSpace(CurrentPassword)) { Message = "Введите текущий пароль."; return; }
        if (NewPassword.Length < 6) { Message = "Пароль не короче 6 символов."; return; }
        if (NewPassword != RepeatPassword) { Message = "Пароли не совпадают."; return; }
        if (!int.TryParse(ReadClaim(_tokenStore.Current?.AccessToken, "sub"), out int userId)) { Message = "Войдите заново."; return; }
        try
        {
            await _usersApi.ChangePasswordAsync(userId, new ChangePasswordDto(CurrentPassword, NewPassword));
            IsError = false;
            Message = "Пароль изменён.";
        }
        catch (ApiException ex)
        {
            Message = ex.StatusCode == HttpStatusCode.BadRequest
                ? "Неверный текущий пароль."
                : $"Не удалось сменить пароль ({(int)ex.StatusCode}).";
        }
        catch (HttpRequestException)
        {
            Message = "Не удалось подключиться к серверу.";
        }
    }

    /// <summary>A claim of the JWT payload, read without checking the signature.</summary>
    private static string? ReadClaim(string? jwt, string name)
        => AuthService.ReadPayload(jwt) is { } payload && payload.TryGetProperty(name, out var v) ? v.ToString() : null;
}
