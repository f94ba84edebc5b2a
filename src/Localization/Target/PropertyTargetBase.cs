/*
 * Base for the localization targets. It holds the target object through a weak reference, so
 * registered localized values do not keep UI elements alive. It defines equality by target object
 * plus property, which is how LocalizationManager keeps one entry per target property, and leaves
 * reading and writing to subclasses.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Shared.Localization.Target
{
    public abstract class PropertyTargetBase
    {
        /// <summary>
        /// A weak reference, so the target object can still be garbage-collected while
        /// LocalizationManager holds this target.
        /// </summary>
        private readonly WeakReference m_TargetReference;
        /// <summary>
        /// Computed once from the object and the property, so the hash stays the same after the
        /// object is collected and the HashSet can still find and remove the entry.
        /// </summary>
        private readonly int m_HashCode;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        public object TargetProperty { get; }
        public DependencyObject TargetObject => (DependencyObject) m_TargetReference.Target;
        /// <summary>
        /// Becomes false once the object is collected. LocalizationManager.Purge removes entries on
        /// this basis.
        /// </summary>
        public bool IsAlive => m_TargetReference.IsAlive;
        public bool IsInDesignMode
        {
            get
            {
                // False when the object has been collected.
                return m_TargetReference.Target is DependencyObject obj && DesignerProperties.GetIsInDesignMode(obj);
            }
        }

        protected PropertyTargetBase(DependencyObject obj, object property)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            TargetProperty = property ?? throw new ArgumentNullException(nameof(property));
            // The construction-time hash is the object's hash XOR the property's hash.
            m_HashCode = obj.GetHashCode() ^ property.GetHashCode();
            m_TargetReference = new WeakReference(obj);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var node = obj as PropertyTargetBase;
            // Matches a target on the same object whose property is the same reference.
            return node != null && ReferenceEquals(TargetObject, node.TargetObject) && TargetProperty == node.TargetProperty;
        }

        public override int GetHashCode()
        {
            // Must stay consistent with Equals: equal targets share the same object and property,
            // so they share this value.
            return m_HashCode;
        }

        public abstract object GetValue();
        public abstract void SetValue(object value);
        public abstract Type GetValueType();
    }
}
