/*
 * Picks the main view model from the command line: either -update or /VERYSILENT, in any letter
 * case, selects the updater flow, and anything else selects the installer flow.
 */
using System;

namespace winBundle.MVVM.ViewModel;

internal class MainViewModelFactory
{
    public MainViewModel GetViewModel()
    {
        string[] args = Environment.GetCommandLineArgs();

        if (Array.Exists(args, arg => arg.Equals("-update", StringComparison.OrdinalIgnoreCase)) ||
            Array.Exists(args, arg => arg.Equals("/VERYSILENT", StringComparison.OrdinalIgnoreCase)))
        {
            return new MainViewModelUpdater();
        }

        return new MainViewModelInstaller();
    }
}
