/*
 * Reads and writes a dependency property on a weakly held object. A call made off the object's UI
 * thread is forwarded to that object's dispatcher.
 */
using System;
using System.Windows;

namespace Shared.Localization.Target
{
    public class DependencyPropertyTarget : PropertyTargetBase
    {
        public DependencyPropertyTarget(DependencyObject obj, DependencyProperty property)
        : base(obj, property)
        {
        }

        public override object GetValue()
        {
            var target = TargetObject;

            if (target == null)
            {
                // The target object has been collected, so there is no value to read.
                return null;
            }

            // Off the owning thread, Dispatcher.Invoke runs GetValue again on that thread and
            // blocks until it returns.
            return target.CheckAccess() ? target.GetValue((DependencyProperty)TargetProperty) : target.Dispatcher.Invoke<object>(GetValue);
        }

        public override void SetValue(object value)
        {
            var target = TargetObject;

            if (target == null)
            {
                return;
            }

            if (target.CheckAccess())
            {
                target.SetValue((DependencyProperty)TargetProperty, value);
            }
            else
            {
                // Re-enters SetValue on the owning thread synchronously. The caller waits until
                // the write is done.
                target.Dispatcher.Invoke(new Action<object>(SetValue), value);
            }
        }

        public override Type GetValueType()
        {
            // ValueBase passes this type to the converter as the target type.
            return ((DependencyProperty)TargetProperty).PropertyType;
        }
    }
}
