/*
 * Chooses a WPF data template from the control type the subclass names for each item. Each type
 * gets one template whose visual tree is just that control, and the template is reused for later
 * items of the same type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Core.Utility
{
    public abstract class DataTemplateSelectorBase : DataTemplateSelector
    {
        readonly Dictionary<Type, DataTemplate> _templates = new Dictionary<Type, DataTemplate>();

        protected abstract Type GetControlType(object item);

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var type = GetControlType(item);
            // A null type defers to the base selector, which returns null unless a subclass
            // overrides it.
            if (type == null)
                return base.SelectTemplate(item, container);
            DataTemplate template;
            // The template is built once per type and sealed, which makes the shared instance
            // read-only.
            if (!_templates.TryGetValue(type, out template))
            {
                template = new DataTemplate { VisualTree = new FrameworkElementFactory(type) };
                template.Seal();
                _templates[type] = template;
            }
            return template;
        }
    }
}
