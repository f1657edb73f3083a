/*
 * Base for view models that notify their bindings. Set stores a property's new value and raises
 * PropertyChanged under the calling property's name. RaisePropertyChanged lets a derived class
 * notify by hand.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace com.jallarel.dotnet.stocksrf.viewmodels.inpc
{
    public abstract class SimpleObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs; returns whether it did.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value under the default comparer, including null replacing null, leaves the
            // field untouched and raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
