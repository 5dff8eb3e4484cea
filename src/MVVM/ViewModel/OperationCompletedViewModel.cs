/*
 * Holds the call-to-action text for the success page and raises a change notification each time it
 * is set, including in the constructor.
 */
using winBundle.Core;

namespace winBundle.MVVM.ViewModel;

internal class OperationCompletedViewModel : ObservableObject
{
    private string _cta;

    public OperationCompletedViewModel(string cta)
    {
        CTAContent = cta;
    }

    public string CTAContent
    {
        get { return _cta; }
        set
        {
            _cta = value;
            OnPropertyChanged(nameof(CTAContent));
        }
    }
}
