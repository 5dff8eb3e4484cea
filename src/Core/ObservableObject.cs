/*
 * Base class for bindable objects: CallerMemberName fills in the calling property's name, so a
 * setter can call OnPropertyChanged() with no argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace winBundle.Core
{
    class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
