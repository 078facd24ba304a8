using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.Base
{
    /// <summary>
    /// Base of the view models that belong to the main view model; Initialize loads and
    /// SaveSettings stores what the derived model holds.
    /// </summary>
    public abstract class MainBaseViewModel : BaseINCPViewModel
    {
        public MainViewModel MainViewModel { get; private set; }

        protected MainBaseViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public virtual void Initialize()
        {
        }

        public virtual void SaveSettings()
        {
        }

        public override void DisposeObject()
        {
        }
    }
}
