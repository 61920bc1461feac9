/*
 * Code-behind for a sign-in and registration window. Once it loads, it copies each password box's
 * text into the AuthViewModel, and it closes with a true dialog result when the view model raises
 * LoginSucceeded. Closing it any other way shuts the application down.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tallatro.WpfUI.Infrastructure;
using Tallatro.WpfUI.Views.Auth.ViewModels;

namespace Tallatro.WpfUI.Views.Auth;

public partial class AuthWindow : Wpf.Ui.Controls.FluentWindow
{
    /// <summary>
    /// Only the success handler sets this, and OnClosing reads it to tell a successful sign-in from
    /// a dismissal.
    /// </summary>
    private bool _authenticated;

    public AuthWindow()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            WirePasswordBoxes();
        };
    }

    private void WirePasswordBoxes()
    {
        // If DataContext is not an AuthViewModel at load time, no handlers are attached and typed
        // passwords never reach a view model.
        if (DataContext is not AuthViewModel vm)
            return;

        LoginPasswordBox.PasswordChanged += (_, _) => vm.Password = LoginPasswordBox.Password;
        RegPasswordBox.PasswordChanged += (_, _) => vm.RegPassword = RegPasswordBox.Password;
        RegRepeatPasswordBox.PasswordChanged += (_, _) => vm.RepeatPassword = RegRepeatPasswordBox.Password;

        Action onSucceeded = () =>
        {
            _authenticated = true;
            DialogResult = true;
            Close();
        };
        vm.LoginSucceeded += onSucceeded;
        // The view model outlives the window (sign-in again after logout), so a closed window
        // must not stay subscribed.
        Closed += (_, _) => vm.LoginSucceeded -= onSucceeded;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // Closing before success, for example from the title bar, ends the whole application.
        if (!_authenticated)
            Application.Current.Shutdown();
    }

    private void BrandPanelControl_Loaded(object sender, RoutedEventArgs e)
    {
        BrandPanelControl.VersionText = AppInfo.DisplayVersion;
        BrandPanelControl.CopyrightText = AppInfo.Copyright;
    }
}
