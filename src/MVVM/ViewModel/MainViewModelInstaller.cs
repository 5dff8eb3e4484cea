/*
 * Drives the first-time install flow as a small state machine over the page shown in CurrentView.
 * Unless -f is on the command line, Run checks the operating system and either records the
 * unsupported-OS error or moves to the install page. Later states come back through ChangeState,
 * which shows a success page or an error page built from the first two entries of _errors.
 */
using System;
using winBundle.Core;
using winBundle.MVVM.Model;
using winBundle.MVVM.View;
using winBundle.resources.i18n;

namespace winBundle.MVVM.ViewModel;
internal class MainViewModelInstaller : MainViewModel
{
    public override void Run()
    {
        if (!Array.Exists(Environment.GetCommandLineArgs(), arg => arg.Equals("-f", StringComparison.OrdinalIgnoreCase)) && !Utils.isSupportedOS())
        {
            // Title first, then description: the error page reads _errors[0] as the title and
            // _errors[1] as the description.
            _errors.Add(resources.i18n.Resources.ResourceManager.GetString("UnsupportedOSTitle"));
            _errors.Add(resources.i18n.Resources.ResourceManager.GetString("UnsupportedOSDescription"));
            ChangeState(State.Error);
            return;
        }
        ChangeState(State.InstallApp);
    }

    public override void ChangeState(State state)
    {
        switch (state)
        {
            case State.InstallApp:
                ShowInstallPage();
                break;
            case State.OperationCompleted:
                ShowOperationSuccessfullyCompletedPage();
                break;
            // Any state without its own case is shown as an error.
            case State.Error:
            default:
                ShowOperationCompletedWithErrorPage();
                break;
        }
    }

    private void ShowInstallPage()
    {
        LogWriter.Instance.Log(string.Format("[{0}] change page to Install Page...downloading package", GetType().Name));
        _globalVM.WinButtonWhiteBkg = true;
        var carousel = new CarouselModel();
        // The last argument is false here and true in the updater flow.
        InstallViewModel installVM = new(this, _globalVM, carousel, false);
        InstallingView installingView = new() { DataContext = installVM };
        CurrentView = installingView;
    }

    private void ShowOperationSuccessfullyCompletedPage()
    {
        LogWriter.Instance.Log(string.Format("[{0}] change page to OperationSuccessfullyCompleted Page", GetType().Name));
        _globalVM.WinButtonWhiteBkg = false;
        // The call-to-action text is the localized OpenApp string followed by the product name in
        // upper case.
        OperationCompletedViewModel successVM = new(resources.i18n.Resources.ResourceManager.GetString("OpenApp") + SharedData.PRODUCT.ToUpper());
        OperationSuccessfullyCompletedView successPage = new();
        successPage.DataContext = successVM;
        CurrentView = successPage;
    }

    private void ShowOperationCompletedWithErrorPage()
    {
        LogWriter.Instance.Log(string.Format("[{0}] change page to OperationCompletedWithError Page [{1}] [{2}]", GetType().Name, _errors[0], _errors[1]));
        _globalVM.WinButtonWhiteBkg = false;
        _globalVM.CloseBtnIsEnabled = true;
        OperationCompletedWithErrorViewModel errorVM = new(_errors[0], _errors[1]);
        OperationCompletedWithErrorView errorPage = new();
        errorPage.DataContext = errorVM;
        CurrentView = errorPage;
    }

    
}
