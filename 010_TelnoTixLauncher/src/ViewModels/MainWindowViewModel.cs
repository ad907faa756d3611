/*
 * Holds the navigation service the main window binds to, and on construction navigates to the
 * verification view. Verification is therefore the first view shown.
 */
using TelnoTix.Launcher.Services;

namespace TelnoTix.Launcher.ViewModels;

public class MainWindowViewModel : Core.ViewModel
{
	#region Fields

	private INavigationService _navigationService = null!;

	#endregion

	#region Properties

	public INavigationService NavigationService
	{
		get => _navigationService;
		// The setter raises the change notification so the window binding picks up the service.
		private set
		{
			_navigationService = value;
			OnPropertyChanged();
		}
	}

	#endregion

	public MainWindowViewModel(INavigationService navigationService)
	{
		NavigationService = navigationService;
		ChangeToInitialView();
	}

	private void ChangeToInitialView()
	{
		NavigationService.NavigateTo<VerificationViewModel>();
	}
}
