/*
 * Gives model classes one Set helper that stores a property's new value and raises PropertyChanged
 * for it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELNETRA.ZENDELIA.Model.Management
{
    /// <summary>Raises PropertyChanged for the members the views bind two-way.</summary>
    public abstract class Notifying : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Returns whether the value changed.</summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // An equal value, as EqualityComparer<T>.Default judges it, is neither stored nor
            // announced. The name defaults to the calling property's name.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }
    }
}
