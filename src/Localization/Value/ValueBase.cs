/*
 * Pairs a target property with a source of localized text. GetValue fetches the text and runs it
 * through the target's converter, and UpdateValue writes that result into the target.
 * LocalizationManager calls UpdateValue on every registered value after a culture reload.
 */
using System.Globalization;
using Shared.Localization.Target;

namespace Shared.Localization.Value
{
    public abstract class ValueBase
    {
        protected ValueBase(PropertyTargetBase property)
        {
            Property = property ?? throw new System.ArgumentNullException(nameof(property));
        }

        public PropertyTargetBase Property { get; }

        public void UpdateValue()
        {
            // When the target object has been collected, SetValue returns without writing.
            Property.SetValue(GetValue());
        }

        /// <summary>
        /// The target's converter, when it has one, turns the text into the property's type.
        /// </summary>
        public object GetValue()
        {
            var value = GetLocalizedValue();

            if (Property.Converter == null)
            {
                return value;
            }

            // The converter receives the property's own type as its target type and the current
            // culture.
            return Property.Converter.Convert(value, Property.GetValueType(), Property.ConverterParameter, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Subclasses supply the raw text. ResourceValue looks it up by key.
        /// </summary>
        protected abstract object GetLocalizedValue();
    }
}
