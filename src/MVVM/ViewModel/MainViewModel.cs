/*
 * Abstract base for the main view models: it holds the shared GlobalViewModel, the error list and
 * the page shown, whose setter notifies the window to swap views.
 */
using System.Collections.Generic;
using winBundle.Core;

namespace winBundle.MVVM.ViewModel;

internal abstract class MainViewModel : ObservableObject
{
    // Error title, then error description.
    public readonly List<string> _errors = new();
    public readonly GlobalViewModel _globalVM = new();

    private object _currentView;

    public object CurrentView
    {
        get { return _currentView; }
        set
        {
            _currentView = value;
            OnPropertyChanged(nameof(CurrentView));
        }
    }

    public abstract void Run();

    /// <summary>
    /// InstallViewModel calls this with Error after adding a title and description to the error
    /// list.
    /// </summary>
    public abstract void ChangeState(State state);
}
