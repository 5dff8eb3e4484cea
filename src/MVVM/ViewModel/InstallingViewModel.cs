/*
 * Exposes the current install step's Label, Progress and indeterminate flag to the installing
 * view. It reads them straight from an IInstallModel, which can be swapped as the setup moves from
 * one step to the next.
 */
using System.ComponentModel;
using winBundle.MVVM.Model;

namespace winBundle.MVVM.ViewModel;

internal class InstallingViewModel : INotifyPropertyChanged
{
    private IInstallModel _model;

    public InstallingViewModel(IInstallModel model)
    {
        _model = model;

        // Any change on the model, whatever its name, is raised again for all three properties, so
        // the view rereads them together.
        _model.PropertyChanged += (sender, args) =>
        {
            OnPropertyChanged("Label");
            OnPropertyChanged("Progress");
            OnPropertyChanged("ProgressBarIsIndeterminate");
        };
    }

    public void ResetModel(IInstallModel model)
    {
        _model = model;

        _model.PropertyChanged += (sender, args) =>
        {
            OnPropertyChanged("Label");
            OnPropertyChanged("Progress");
            OnPropertyChanged("ProgressBarIsIndeterminate");
        };

        // Raised right away so the view shows the new model's values before that model reports any
        // change of its own.
        OnPropertyChanged("Label");
        OnPropertyChanged("Progress");
        OnPropertyChanged("ProgressBarIsIndeterminate");
    }

    public string Label
    {
        get { return _model.Label; }
    }

    public int Progress
    {
        get { return _model.Progress; }
        set { }
    }

    public bool ProgressBarIsIndeterminate
    {
        get { return _model.ProgressBarIsIndeterminate; }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
