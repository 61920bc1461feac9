/*
 * Backs the sign-in page. Bound properties hold the input for both tabs, and two async commands
 * check that input locally before calling the server. Login calls the auth service directly.
 * Registration first sends a register request through the API and then logs in with the new user
 * name and password. Errors do not escape the commands: each one becomes a user-facing text in
 * ErrorMessage. IsBusy is true only while the network calls run, and success is reported only
 * through LoginSucceeded.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Refit;
using Tallatro.Client;
using Tallatro.Client.Api;
using Tallatro.Client.Auth;
using Tallatro.Shared.DTOs.Auth;
using Tallatro.WpfUI.Infrastructure;

namespace Tallatro.WpfUI.Views.Auth.ViewModels;

/// <summary>
/// VM страницы авторизации: две вкладки — «Вход» и «Регистрация».
/// После успешного входа (или регистрации) страница сообщает наверх
/// событием <see cref="LoginSucceeded"/>.
/// </summary>
public sealed class AuthViewModel : ObservableObject
{
    private readonly IAuthService _authService;
    private readonly IAuthApi _authApi;

    /// <summary>0 — Вход, 1 — Регистрация.</summary>
    private int _selectedTab;

    private string _login = string.Empty;
    private string _password = string.Empty;
    private bool _rememberMe = true;

    private string _userName = string.Empty;
    private string _email = string.Empty;
    private string _regPassword = string.Empty;
    private string _repeatPassword = string.Empty;

    private string _errorMessage = string.Empty;
    private bool _isBusy;

    public AuthViewModel(IAuthService authService, IAuthApi authApi)
    {
        _authService = authService;
        _authApi = authApi;

        LoginCommand = new AsyncRelayCommand(DoLoginAsync);
        RegisterCommand = new AsyncRelayCommand(DoRegisterAsync);
    }

    /// <summary>Сработает при успешном входе или регистрации.</summary>
    public event Action? LoginSucceeded;

    #region Свойства

    public int SelectedTab
    {
        get => _selectedTab;
        set
        {
            // The setter does no equality check, so it raises the change notification and clears
            // the error even when the same tab is set again.
            _selectedTab = value;
            OnPropertyChanged();
            // Переключение вкладок очищает сообщения об ошибке.
            ErrorMessage = string.Empty;
        }
    }

    public string Login
    {
        get => _login;
        set { _login = value; OnPropertyChanged(); }
    }

    public string Password
    {
        get => _password;
        set { _password = value; OnPropertyChanged(); }
    }

    public bool RememberMe
    {
        get => _rememberMe;
        set { _rememberMe = value; OnPropertyChanged(); }
    }

    public string UserName
    {
        get => _userName;
        set { _userName = value; OnPropertyChanged(); }
    }

    public string Email
    {
        get => _email;
        set { _email = value; OnPropertyChanged(); }
    }

    public string RegPassword
    {
        get => _regPassword;
        set { _regPassword = value; OnPropertyChanged(); }
    }

    public string RepeatPassword
    {
        get => _repeatPassword;
        set { _repeatPassword = value; OnPropertyChanged(); }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            OnPropertyChanged();
            // HasError is computed, so it is notified here; otherwise bindings to it would not
            // update.
            OnPropertyChanged(nameof(HasError));
        }
    }

    public bool HasError => !string.IsNullOrEmpty(_errorMessage);

    public bool IsBusy
    {
        get => _isBusy;
        private set { _isBusy = value; OnPropertyChanged(); }
    }

    public AsyncRelayCommand LoginCommand { get; }

    public AsyncRelayCommand RegisterCommand { get; }

    #endregion

    private async Task DoLoginAsync()
    {
        // Clears any earlier message first, so a stale error does not stay on screen after a later
        // attempt.
        ErrorMessage = string.Empty;

        // Only the login is trimmed. The password is sent exactly as typed: whitespace-only input
        // is rejected, but spaces at either end are kept.
        string login = Login?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(login))
        {
            ErrorMessage = "Введите логин.";
            return;
        }
        if (string.IsNullOrWhiteSpace(Password))
        {
            ErrorMessage = "Введите пароль.";
            return;
        }

        // The validation returns above happen before this line, so IsBusy is never raised for
        // input that fails local checks.
        IsBusy = true;
        try
        {
            await _authService.LoginAsync(login, Password, RememberMe);
            // This runs inside the try, so an exception thrown by a subscriber is also caught and
            // shown through DescribeError.
            LoginSucceeded?.Invoke();
        }
        catch (Exception ex)
        {
            ErrorMessage = DescribeError(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task DoRegisterAsync()
    {
        ErrorMessage = string.Empty;

        string userName = UserName?.Trim() ?? string.Empty;
        string email = Email?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(userName))
        {
            ErrorMessage = "Введите имя пользователя.";
            return;
        }
        // Length is measured after trimming: " ab " becomes "ab", which has 2 characters and is
        // rejected.
        if (userName.Length < 3)
        {
            ErrorMessage = "Имя пользователя не короче 3 символов.";
            return;
        }
        if (string.IsNullOrWhiteSpace(email))
        {
            ErrorMessage = "Введите email.";
            return;
        }
        if (!IsValidEmail(email))
        {
            ErrorMessage = "Некорректный email.";
            return;
        }
        if (string.IsNullOrWhiteSpace(RegPassword))
        {
            ErrorMessage = "Введите пароль.";
            return;
        }
        // The password is not trimmed, so spaces count toward the 6 characters. The repeat must
        // match it exactly, character for character.
        if (RegPassword.Length < 6)
        {
            ErrorMessage = "Пароль не короче 6 символов.";
            return;
        }
        if (RegPassword != RepeatPassword)
        {
            ErrorMessage = "Пароли не совпадают.";
            return;
        }

        IsBusy = true;
        try
        {
            await _authApi.RegisterAsync(new RegisterRequest(userName, email, RegPassword));

            // После регистрации сразу входим под новыми данными.
            await _authService.LoginAsync(userName, RegPassword, RememberMe);
            LoginSucceeded?.Invoke();
        }
        catch (Exception ex)
        {
            ErrorMessage = DescribeError(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static bool IsValidEmail(string email)
        => Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    /// <summary>Понятное сообщение об ошибке — с учётом кода ответа сервера.</summary>
    private static string DescribeError(Exception ex)
    {
        // Refit's ApiException carries the response status. HttpRequestException.StatusCode is
        // null when no response arrived, which leads to the connection messages below.
        HttpStatusCode? code = ex switch
        {
            ApiException api => api.StatusCode,
            HttpRequestException http => http.StatusCode,
            _ => null
        };

        // Known codes are checked first. Any other code shows its number, so 403 gives "(403)".
        // Without a code, a TaskCanceledException is reported as a timeout, and everything else as
        // a connection failure.
        return code switch
        {
            HttpStatusCode.Unauthorized => "Неверный логин или пароль.",
            HttpStatusCode.Conflict => "Пользователь с таким логином или email уже зарегистрирован.",
            HttpStatusCode.BadRequest => "Проверьте правильность введённых данных.",
            HttpStatusCode.InternalServerError => "Ошибка на сервере, попробуйте позже.",
            not null => $"Ошибка авторизации ({(int)code}).",
            _ => ex is TaskCanceledException
                ? "Превышено время ожидания ответа сервера."
                : "Не удалось подключиться к серверу."
        };
    }
}
