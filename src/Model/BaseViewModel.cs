/*
 * Base for bindable models: subclasses call OnPropertyChanged with a property name; with no
 * listeners attached nothing happens.
 */
using System.ComponentModel;

namespace SolvoRix.Model
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
