/*
 * Contract for an install step: Run starts it, and Progress, Label and ProgressBarIsIndeterminate
 * report its state through PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace winBundle.MVVM.Model
{
    internal interface IInstallModel : INotifyPropertyChanged
    {
        void Run();

        int Progress { get; set; }

        string Label { get; set; }

        bool ProgressBarIsIndeterminate { get; set; }
    }
}
