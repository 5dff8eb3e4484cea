using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace winBundle.MVVM.View;

public partial class FakeTitleBar : UserControl
{
    public FakeTitleBar()
    {
        InitializeComponent();
    }

    // The window has no border of its own, so it is dragged by this bar.
    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Window.GetWindow(this).DragMove();
    }
}
