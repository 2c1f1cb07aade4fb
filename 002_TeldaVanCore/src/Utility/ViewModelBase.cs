/*
 * Base for view models: NotifyChanged raises PropertyChanged with the given name and does nothing
 * when no handler is attached.
 */
using System.ComponentModel;

namespace TeldaVan.Core.Utility
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
