// Stand-in for Silverlight for Windows Phone: default control styles from an assembly's Themes/generic.xaml.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Finds a control's default style (by its DefaultStyleKey type) in Themes/generic.xaml embedded in that type's assembly.
    /// </summary>
    internal static class DefaultStyles
    {
        private static readonly Dictionary<Assembly, Dictionary<Type, Style>> Themes = new Dictionary<Assembly, Dictionary<Type, Style>>();

        /// <summary>
        /// The Style whose TargetType is key, or null.
        /// </summary>
        internal static Style Find(Type key)
        {
            if (key == null)
            {
                return null;
            }
            Dictionary<Type, Style> styles;
            lock (DefaultStyles.Themes)
            {
                if (!DefaultStyles.Themes.TryGetValue(key.Assembly, out styles))
                {
                    styles = DefaultStyles.Load(key.Assembly);
                    DefaultStyles.Themes[key.Assembly] = styles;
                }
            }
            Style style;
            styles.TryGetValue(key, out style);
            return style;
        }

        private static Dictionary<Type, Style> Load(Assembly assembly)
        {
            Dictionary<Type, Style> styles = new Dictionary<Type, Style>();
            XDocument document = XamlLoader.ReadResource(assembly, "Themes/generic.xaml");
            if (document == null)
            {
                return styles;
            }
            ResourceDictionary dictionary = XamlLoader.Build(document.Root, new XamlContext(), null) as ResourceDictionary;
            foreach (XElement element in document.Root.Elements())
            {
                XAttribute targetType = element.Attribute("TargetType");
                if (element.Name.LocalName == "Style" && targetType != null && element.Attribute(XName.Get("Key", XamlLoader.XamlNamespace)) == null)
                {
                    Type type = XamlLoader.ResolveTypeName(targetType.Value, element);
                    styles[type] = (Style)dictionary[type];
                }
            }
            return styles;
        }
    }
}
