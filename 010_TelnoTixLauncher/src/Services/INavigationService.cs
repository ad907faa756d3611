/*
 * Exposes the current view model and switches to a view model chosen by its type.
 */
using TelnoTix.Launcher.Core;

namespace TelnoTix.Launcher.Services
{
    public interface INavigationService
    {
        ViewModel CurrentView { get; }
        void NavigateTo<TViewModel>() where TViewModel : ViewModel;
    }
}
