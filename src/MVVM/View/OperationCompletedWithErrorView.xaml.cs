using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using winBundle.Core;

namespace winBundle.MVVM.View;

public partial class OperationCompletedWithErrorView : UserControl
{
    private bool _appAutomaticLaunch;

    public OperationCompletedWithErrorView()
    {
        InitializeComponent();
        Application.Current.Exit += (sender, e) =>
        {
            if (_appAutomaticLaunch)
                Utils.OpenApp(new List<string>());
        };
    }

    /// <summary>
    /// When set, the installed app is started again as the program ends.
    /// </summary>
    public void setAppAutomaticLaunch(bool launch)
    {
        _appAutomaticLaunch = launch;
    }
}
