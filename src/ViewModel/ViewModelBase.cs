using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Shared.ViewModel
{
    /// <summary>
    /// Base for view models. PropertyChanged lets WPF bindings refresh when a property is set
    /// through the helpers below.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged members

        /// <summary>
        /// Event triggered when a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers a property changed event for the specific property
        /// </summary>
        /// <param name="propertyName">The property to notify of</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets a value to a field and notifies the property
        /// </summary>
        protected bool SetValue<T>(ref T member, T newValue, [CallerMemberName] string propertyName = "")
        {
            // Static object.Equals treats two nulls as equal, so no event fires. Returning false
            // lets callers skip follow-up work.
            if (Equals(member, newValue))
            {
                return false;
            }

            member = newValue;
            NotifyPropertyChanged(propertyName);

            return true;
        }

        /// <summary>
        /// Sets a value to a field and always notifies the property
        /// </summary>
        protected bool SetValueForceNotify<T>(ref T member, T newValue, [CallerMemberName] string propertyName = "")
        {
            // The event fires even when the value is unchanged. The return value still reports
            // whether the field changed.
            bool retValue = !Equals(member, newValue);

            if (retValue)
            {
                member = newValue;
            }

            NotifyPropertyChanged(propertyName);

            return retValue;
        }
        #endregion

    }

    public abstract class ViewModelBase<TModel> : ViewModelBase
    {
        public ViewModelBase(TModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            Model = model;
        }

        public TModel Model { get; }
    }
}
