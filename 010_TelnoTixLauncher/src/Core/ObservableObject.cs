/*
 * Base for objects that announce property changes. OnPropertyChanged fills in the caller's member
 * name, so a property setter can call it with no arguments.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelnoTix.Launcher.Core
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
