/*
 * Window-level state shared by the pages: commands for the close and minimize buttons and two
 * bindable flags, whose setters raise PropertyChanged so the bound buttons update.
 */
using System.Windows;
using winBundle.Core;

namespace winBundle.MVVM.ViewModel;

internal class GlobalViewModel : ObservableObject
{
    private bool _winButtonWhiteBkg;
    /// <summary>
    /// Starts true; InstallViewModel sets it false once the MSI installation begins.
    /// </summary>
    private bool _closeBtnIsEnabled = true;

    public RelayCommand CloseCommand { get; } = new(o => Application.Current.Shutdown());

    public RelayCommand MinimizeCommand { get; } = new(o => Application.Current.MainWindow.WindowState = WindowState.Minimized);

    public bool WinButtonWhiteBkg
    {
        get { return _winButtonWhiteBkg; }
        set
        {
            _winButtonWhiteBkg = value;
            OnPropertyChanged(nameof(WinButtonWhiteBkg));
        }
    }

    public bool CloseBtnIsEnabled
    {
        get { return _closeBtnIsEnabled; }
        set
        {
            _closeBtnIsEnabled = value;
            OnPropertyChanged(nameof(CloseBtnIsEnabled));
        }
    }
}
