using winBundle.Core;
using winBundle.MVVM.Model;

namespace winBundle.MVVM.ViewModel;

/// <summary>
/// The install page: the carousel beside the running step, which goes from the download to the
/// MSI installation and then to the finalization.
/// </summary>
internal class InstallViewModel
{
    private readonly MainViewModel _mainVM;
    private readonly GlobalViewModel _globalVM;
    private readonly bool _update;

    public InstallViewModel(MainViewModel mainVM, GlobalViewModel globalVM, CarouselModel carousel, bool update)
    {
        _mainVM = mainVM;
        _globalVM = globalVM;
        _update = update;
        Carousel = carousel;
        var downloader = new Downloader(this);
        Installing = new InstallingViewModel(downloader);
        downloader.Run();
    }

    public CarouselModel Carousel { get; }

    public InstallingViewModel Installing { get; }

    public void AppDownloadCompleted()
    {
        // The MSI installation can't be stopped half way, so the window can't be closed until it ends.
        _globalVM.CloseBtnIsEnabled = false;
        RunStep(new MSIInstaller(this, _update));
    }

    public void AppInstallationCompleted()
    {
        RunStep(new FinalizeModel(this, _update));
    }

    public void AppSetupCompleted()
    {
        _mainVM.ChangeState(State.OperationCompleted);
    }

    public void setErrors(string title, string description)
    {
        _mainVM._errors.Add(title);
        _mainVM._errors.Add(description);
        _mainVM.ChangeState(State.Error);
    }

    private void RunStep(IInstallModel model)
    {
        Installing.ResetModel(model);
        model.Run();
    }
}
