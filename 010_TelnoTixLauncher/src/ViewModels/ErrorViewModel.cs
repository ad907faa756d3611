/*
 * Backs the error view, offering only a close command whose availability AppUtility decides.
 */
using TelnoTix.Launcher.MVVM;
using TelnoTix.Launcher.Utilities;

namespace TelnoTix.Launcher.ViewModels;

public class ErrorViewModel : Core.ViewModel
{
	#region Properties

	public RelayCommand CloseAppCommand => new(
		_ => AppUtility.CloseApplication(),
		_ => AppUtility.CanCloseApplication());

	#endregion
}
