/*
 * Code-behind for the installing page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace winBundle.MVVM.View;

public partial class InstallingView : UserControl
{
    public InstallingView()
    {
        InitializeComponent();
    }
}
