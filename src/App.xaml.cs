using System.Windows;
using winBundle.Core;
using winBundle.MVVM.ViewModel;

namespace winBundle;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        SharedData.Init();
        LogWriter.Instance.init();
        // The fonts need SharedData.FONT, so they are made once Init has run.
        Resources["RegularFont"] = FontHelper.GetRegularFontFamily();
        Resources["MediumFont"] = FontHelper.GetMediumFontFamily();

        var mainWindowVM = new MainWindowViewModel();
        new MainWindow { DataContext = mainWindowVM }.Show();
        mainWindowVM.Run();
    }
}
