/*
 * An empty abstract base for view models, so the DI factory can cast any resolved view model to
 * one type.
 */
using TelnoTix.Launcher.WebRequest;

namespace TelnoTix.Launcher.Core
{
    public abstract class ViewModel : ObservableObject
    {
    }
}
