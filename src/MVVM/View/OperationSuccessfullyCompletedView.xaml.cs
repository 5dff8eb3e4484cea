/*
 * Code-behind for the success page: its button calls Utils.OpenApp with an empty argument list,
 * then shuts the program down.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using winBundle.Core;

namespace winBundle.MVVM.View;

public partial class OperationSuccessfullyCompletedView : UserControl
{
    public OperationSuccessfullyCompletedView()
    {
        InitializeComponent();
    }

    private void OpenApp_Click(object sender, RoutedEventArgs e)
    {
        Utils.OpenApp(new List<string>());
        Application.Current.Shutdown();
    }
}
