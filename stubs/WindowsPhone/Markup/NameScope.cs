// Stand-in for Silverlight for Windows Phone: XAML name scopes (what FindName and GetTemplateChild look in).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace System.Windows.Markup
{
    /// <summary>
    /// The x:Names of each loaded document, kept per root object: a page (LoadComponent), the result of
    /// XamlReader.Load, or the root element a template built.
    /// </summary>
    internal static class NameScope
    {
        private static readonly ConditionalWeakTable<object, Dictionary<string, object>> Scopes = new ConditionalWeakTable<object, Dictionary<string, object>>();

        internal static void Register(object scopeRoot, string name, object element)
        {
            NameScope.Scopes.GetOrCreateValue(scopeRoot)[name] = element;
        }

        /// <summary>
        /// The object of that name in exactly this scope, or null.
        /// </summary>
        internal static object Find(object scopeRoot, string name)
        {
            Dictionary<string, object> names;
            object element;
            if (scopeRoot != null && name != null && NameScope.Scopes.TryGetValue(scopeRoot, out names) && names.TryGetValue(name, out element))
            {
                return element;
            }
            return null;
        }

        /// <summary>
        /// The object of that name in the element's scope or the nearest scope above it, or null.
        /// </summary>
        internal static object FindFrom(DependencyObject element, string name)
        {
            for (DependencyObject current = element; current != null; current = VisualTreeHelper.GetParent(current))
            {
                object found = NameScope.Find(current, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
