/*
 * A XAML markup extension that turns a resource key into localized text for the property it is set
 * on. It wraps that property in a DependencyPropertyTarget or a PropertyTarget, copies the
 * converter settings onto it, and wraps it in a ResourceValue. It registers that value with
 * LocalizationManager so later culture changes rewrite the property, then returns the current text
 * as the initial value.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Threading;
using Shared.Localization.Target;
using Shared.Localization.Value;

namespace Shared.Localization.MarkupExtensions
{
    [ContentProperty("ResourceKey"), MarkupExtensionReturnType(typeof(object))]
    public class LocalizedExtension : MarkupExtension
    {
        public LocalizedExtension()
        {
        }

        public LocalizedExtension(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // Without a target-provider service there is nothing to bind to, so the property
            // receives null.
            if (service == null)
            {
                return null;
            }

            // Only targets on a DependencyObject are tracked, because the target classes require
            // one and use its dispatcher.
            if (service.TargetObject is DependencyObject obj)
            {
                PropertyTargetBase property;

                if (service.TargetProperty is DependencyProperty dependencyProperty)
                {
                    property = new DependencyPropertyTarget(obj, dependencyProperty);
                }
                else if (service.TargetProperty is PropertyInfo propertyInfo)
                {
                    property = new PropertyTarget(obj, propertyInfo);
                }
                else
                {
                    // Any other kind of target property, such as a non-property member, is
                    // rejected with an exception.
                    throw new NotSupportedException("This extension can be used only with properties.");
                }

                // The converter settings travel on the target, where ValueBase.GetValue applies
                // them.
                property.Converter = Converter;
                property.ConverterParameter = ConverterParameter;

                var value = CreateLocalizedValue(property);

                // CreateLocalizedValue gives null for an empty ResourceKey, and in that case the
                // property is set to null without any registration.
                if (value == null)
                {
                    return null;
                }

                LocalizationManager.AddLocalizedValue(value);

                if (property.IsInDesignMode)
                {
                    // In the designer, one more UpdateValue is queued at ApplicationIdle priority,
                    // so the text is written to the target again once the dispatcher is idle.
                    obj.Dispatcher.BeginInvoke(new Action<object>(x =>
                    {
                        var val = (ValueBase)x;
                        val.UpdateValue();
                    }), DispatcherPriority.ApplicationIdle, value);
                }

                return value.GetValue();
            }

            if (service.TargetProperty is DependencyProperty || service.TargetProperty is PropertyInfo)
            {
                // When the target object is not a DependencyObject, for example inside a template,
                // returning the extension itself lets WPF call ProvideValue again later on the
                // real element.
                return this;
            }

            return null;
        }

        private ValueBase CreateLocalizedValue(PropertyTargetBase property)
        {
            // Both null and empty keys produce no value.
            if (string.IsNullOrEmpty(ResourceKey))
            {
                return null;
            }

            return new ResourceValue(property, ResourceKey);
        }
    }
}
