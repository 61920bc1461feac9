using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>Base class for view models: raises PropertyChanged for the calling property.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
