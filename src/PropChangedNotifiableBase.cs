using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SomeoneLikeMe
{
    /// <summary>
    /// Base of the bindable models: a setter stores its value through SetProperty, which notifies
    /// only when the value changes.
    /// </summary>
    public class PropChangedNotifiableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropChanged(propertyName);
            return true;
        }

        public void RaisePropChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
