/*
 * Carries the error title and description shown on the error page. Both are set once, through the
 * properties, in the constructor. Each setter calls OnPropertyChanged for its name on every
 * assignment, even when the value is unchanged.
 */
using winBundle.Core;

namespace winBundle.MVVM.ViewModel;
internal class OperationCompletedWithErrorViewModel : ObservableObject
{
    private string _errorTitle;
    private string _errorDescription;

    public OperationCompletedWithErrorViewModel(string errorTitle, string errorDescription)
    {
        ErrorTitle = errorTitle;
        ErrorDescription = errorDescription;
    }

    public string ErrorTitle
    {
        get { return _errorTitle; }
        set
        {
            _errorTitle = value;
            OnPropertyChanged("ErrorTitle");
        }
    }
    public string ErrorDescription
    {
        get { return _errorDescription; }
        set
        {
            _errorDescription = value;
            OnPropertyChanged("ErrorDescription");
        }
    }
}
