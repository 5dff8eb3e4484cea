/*
 * Builds the window's two regions at construction: the factory picks the installer or updater view
 * model, a FakeTitleBar is bound to its _globalVM, and a ContentContainer is bound to the view
 * model itself. The first page is chosen only when Run is called, after both views exist.
 */
using winBundle.Core;
using winBundle.MVVM.View;
using winBundle.resources.i18n;

namespace winBundle.MVVM.ViewModel;

internal class MainWindowViewModel : ObservableObject
{
    private readonly MainViewModel _mainVM;

    private object _fakeTitleBar;
    private object _contentView;

    public MainWindowViewModel()
    {
        MainViewModelFactory factory = new MainViewModelFactory();
        _mainVM = factory.GetViewModel();

        _fakeTitleBar = new FakeTitleBar { DataContext = _mainVM._globalVM };
        FakeTitleBar = _fakeTitleBar;
        _contentView = new ContentContainer { DataContext = _mainVM };
        ContentView = _contentView;
    }

    public void Run()
    {
        _mainVM.Run();
    }

    public object FakeTitleBar
    {
        get => _fakeTitleBar;
        set
        {
            _fakeTitleBar = value;
            OnPropertyChanged(nameof(FakeTitleBar));
        }
    }

    public object ContentView
    {
        get => _contentView;
        set
        {
            _contentView = value;
            OnPropertyChanged(nameof(ContentView));
        }
    }
}
