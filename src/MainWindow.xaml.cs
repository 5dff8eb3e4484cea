/*
 * Code-behind for the main window; App sets its DataContext.
 */
using System.Windows;

namespace winBundle;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
