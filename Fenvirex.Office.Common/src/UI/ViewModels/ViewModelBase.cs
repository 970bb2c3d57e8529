using System.ComponentModel;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    /// <summary>
    /// Base of the Office view models: raises PropertyChanged for the bindings of the views.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Releases what the view model holds on to (timers, event handlers) once its view closes.
        /// </summary>
        public virtual void Cleanup()
        {
        }
    }
}
