/*
 * Holds the current view model and replaces it on NavigateTo, asking an injected factory for an
 * instance of the requested type. The change is announced through PropertyChanged so a bound view
 * can switch.
 */
using System;
using TelnoTix.Launcher.Core;
using Microsoft.Extensions.Logging;

namespace TelnoTix.Launcher.Services
{
    public class NavigationService : ObservableObject, INavigationService
    {
        private readonly ILogger<INavigationService> _logger;
        private readonly Func<Type, ViewModel> _viewModelFactory;
        private ViewModel _currentView;

        public ViewModel CurrentView
        {
            get => _currentView;
            private set
            {
                _currentView = value;
                OnPropertyChanged();
            }
        }

        public NavigationService(ILogger<INavigationService> logger, Func<Type, ViewModel> viewModelFactory)
        {
            _logger = logger;
            _viewModelFactory = viewModelFactory;
        }

        public void NavigateTo<TViewModel>() where TViewModel : ViewModel
        {
            _logger.LogDebug($"Navigating to {typeof(TViewModel).Name}.");
            // Assigning through the CurrentView setter is what raises the notification; writing
            // _currentView directly would leave the bound view unchanged.
            CurrentView = _viewModelFactory.Invoke(typeof(TViewModel));
        }
    }
}
