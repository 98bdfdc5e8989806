/*
 * Exposes one ActivityTimerViewModel, created on first access and kept in a static field, so every
 * locator instance hands out the same view model.
 */
using System.Windows;
using System.Windows.Controls;
using ActivityTimerApp.ViewModel;

namespace ActivityTimerApp
{
    public class ViewModelLocator
    {
        static ActivityTimerViewModel _activityTimerViewModel;
        public ActivityTimerViewModel ActivityTimerViewModel
        {
            get
            {
                if (_activityTimerViewModel == null)
                    _activityTimerViewModel = new ActivityTimerViewModel();
                return _activityTimerViewModel;
            }
        }
    }
}
