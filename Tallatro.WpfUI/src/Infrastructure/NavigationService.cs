namespace Tallatro.WpfUI.Infrastructure;

/// <summary>Navigation that takes each page's view model from the given factory (the DI container).</summary>
public sealed class NavigationService(Func<Type, object> factory) : INavigationService
{
    public object? CurrentViewModel { get; private set; }

    public event EventHandler? CurrentViewModelChanged;

    public void NavigateTo<TViewModel>() where TViewModel : class => NavigateTo(typeof(TViewModel));

    public void NavigateTo(Type viewModelType)
    {
        CurrentViewModel = factory(viewModelType);
        CurrentViewModelChanged?.Invoke(this, EventArgs.Empty);
    }
}
