using System.ComponentModel;

namespace DALSAFEN.Logic.Base
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings and lets the owner release
    /// what a view model holds.
    /// </summary>
    public abstract class BaseINCPViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void PropertyChange(string name)
        {
            // The event is null while nothing is subscribed.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public abstract void DisposeObject();
    }
}
