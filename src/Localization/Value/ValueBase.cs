using Shared.Localization.Target;

namespace Shared.Localization.Value
{
    /// <summary>
    /// Ties a property target to a source of localized text. UpdateValue writes the current text
    /// into the target.
    /// </summary>
    public abstract class ValueBase
    {
        protected ValueBase(PropertyTargetBase property)
        {
            Property = property ?? throw new System.ArgumentNullException(nameof(property));
        }

        public PropertyTargetBase Property { get; }

        public void UpdateValue()
        {
            Property.SetValue(GetValue());
        }

        public object GetValue()
        {
            return GetLocalizedValue();
        }

        protected abstract object GetLocalizedValue();
    }
}
