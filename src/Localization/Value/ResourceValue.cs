/*
 * A ValueBase whose text is the LocalizationManager entry for one fixed key. The lookup is
 * repeated on every read, so each read reflects the strings loaded at that time.
 */
using Shared.Localization.Target;

namespace Shared.Localization.Value
{
    public class ResourceValue : ValueBase
    {
        private readonly string m_ResourceKey;

        public ResourceValue(PropertyTargetBase property, string resourceKey)
        : base(property)
        {
            // LocalizedExtension already skips empty keys. This check still rejects null or empty
            // keys coming from any other caller.
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new System.ArgumentNullException(nameof(resourceKey));
            }

            m_ResourceKey = resourceKey;
        }

        protected override object GetLocalizedValue()
        {
            return LocalizationManager.GetValue(m_ResourceKey);
        }
    }
}
