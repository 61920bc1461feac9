using System.Windows.Input;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>Command over a delegate, with or without the command parameter.</summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _execute;

    public RelayCommand(Action execute) => _execute = _ => execute();

    public RelayCommand(Action<object?> execute) => _execute = execute;

    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => _execute(parameter);
}
