/*
 * Reads and writes a plain CLR property through reflection on a weakly held object. Writes made
 * off the object's UI thread are forwarded to its dispatcher.
 */
using System;
using System.Reflection;
using System.Windows;

namespace Shared.Localization.Target
{
    public class PropertyTarget : PropertyTargetBase
    {
        public PropertyTarget(DependencyObject obj, PropertyInfo property)
        : base(obj, property)
        {
        }

        public override object GetValue()
        {
            var target = TargetObject;

            if (target == null)
            {
                // The target object has been collected.
                return null;
            }

            // Reads through reflection on the calling thread. Only SetValue switches to the
            // dispatcher.
            return ((PropertyInfo)TargetProperty).GetValue(target, null);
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
                ((PropertyInfo)TargetProperty).SetValue(target, value, null);
            }
            else
            {
                // Dispatcher.Invoke blocks until the write finishes on the owning thread.
                target.Dispatcher.Invoke(new Action<object>(SetValue), value);
            }
        }

        public override Type GetValueType()
        {
            // Used as the target type when a converter is applied.
            return ((PropertyInfo)TargetProperty).PropertyType;
        }
    }
}
