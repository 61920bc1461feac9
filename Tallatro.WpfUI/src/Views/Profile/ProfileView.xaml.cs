using System.Windows.Controls;
using Tallatro.WpfUI.Views.Profile.ViewModels;

namespace Tallatro.WpfUI.Views.Profile;

public partial class ProfileView : UserControl
{
    public ProfileView()
    {
        InitializeComponent();
        // PasswordBox.Password is not bindable, so each change is copied by hand.
        CurrentPasswordBox.PasswordChanged += (_, _) => { if (DataContext is ProfileViewModel vm) vm.CurrentPassword = CurrentPasswordBox.Password; };
        NewPasswordBox.PasswordChanged += (_, _) => { if (DataContext is ProfileViewModel vm) vm.NewPassword = NewPasswordBox.Password; };
        RepeatPasswordBox.PasswordChanged += (_, _) => { if (DataContext is ProfileViewModel vm) vm.RepeatPassword = RepeatPasswordBox.Password; };
    }
}
