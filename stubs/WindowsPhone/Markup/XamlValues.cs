// Stand-in for Silverlight for Windows Phone: XAML attribute values (markup extensions and type conversion).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// Turns attribute text into values: {Binding}, {StaticResource}, {TemplateBinding},
    /// and text into numbers, enums, colours, brushes, points, uris, times, images and types.
    /// </summary>
    internal static class XamlValues
    {
        /// <summary>
        /// The value of a {TemplateBinding} outside a templated parent: the member is left unset.
        /// </summary>
        internal static readonly object Skip = new object();

        internal static object ProvideValue(string text, XElement element, XamlContext context)
        {
            if (!text.StartsWith("{") || text.StartsWith("{}"))
            {
                return text.StartsWith("{}") ? text.Substring(2) : text;
            }
            string body = text.Trim().TrimStart('{').Substring(0, text.Trim().Length - 2).Trim();
            int space = body.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
            string name = space < 0 ? body : body.Substring(0, space);
            string positional = null;
            Dictionary<string, object> named = new Dictionary<string, object>();
            foreach (string part in Split(space < 0 ? string.Empty : body.Substring(space + 1)))
            {
                int equals = part.IndexOf('=');
                int brace = part.IndexOf('{');
                if (equals > 0 && (brace < 0 || equals < brace))
                {
                    string value = part.Substring(equals + 1).Trim();
                    bool quoted = value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'");
                    named[part.Substring(0, equals).Trim()] = quoted ? value.Substring(1, value.Length - 2) : ProvideValue(value, element, context);
                }
                else
                {
                    positional = part;
                }
            }
            object argument;
            // Only Binding, StaticResource and TemplateBinding are recognised here, so {x:Null}
            // and {RelativeSource ...} fall through to the exception below in this stub, while
            // Silverlight accepts both as built-in markup extensions.
            switch (name.Substring(name.IndexOf(':') + 1))
            {
                case "Binding":
                    Binding binding = positional != null ? new Binding(positional) : new Binding();
                    foreach (KeyValuePair<string, object> pair in named)
                    {
                        XamlLoader.SetMember(binding, pair.Key, pair.Value, element);
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(positional ?? (named.TryGetValue("ResourceKey", out argument) ? argument : null), context);
                case "TemplateBinding":
                    if (context.TemplatedParent == null)
                    {
                        return Skip;
                    }
                    Binding templateBinding = new Binding(positional ?? (string)named["Property"]);
                    templateBinding.Source = context.TemplatedParent;
                    return templateBinding;
            }
            throw new XamlParseException(string.Format("Unknown markup extension '{0}'.", text));
        }

        /// <summary>
        /// Splits "Path, Mode=TwoWay, Converter={StaticResource k}" at the commas outside braces and quotes.
        /// </summary>
        private static List<string> Split(string text)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ',';
                quoted = c == '\'' ? !quoted : quoted;
                depth += quoted ? 0 : (c == '{' ? 1 : (c == '}' ? -1 : 0));
                if (!quoted && depth == 0 && c == ',')
                {
                    if (text.Substring(start, i - start).Trim().Length > 0)
                    {
                        parts.Add(text.Substring(start, i - start).Trim());
                    }
                    start = i + 1;
                }
            }
            return parts;
        }

        /// <summary>
        /// {StaticResource key}: the resources of the objects being built, innermost first, then the app's.
        /// </summary>
        private static object FindResource(object key, XamlContext context)
        {
            List<object> owners = new List<object>(context.Stack);
            owners.Reverse();
            owners.Add(Application.Current);
            foreach (object owner in owners)
            {
                ResourceDictionary resources = owner as ResourceDictionary;
                if (owner is FrameworkElement)
                {
                    resources = ((FrameworkElement)owner).Resources;
                }
                else if (owner is Application)
                {
                    resources = ((Application)owner).Resources;
                }
                if (resources != null && resources.Contains(key))
                {
                    return resources[key];
                }
            }
            throw new XamlParseException(string.Format("No resource '{0}'.", key));
        }

        /// <summary>
        /// A value for a member of that type: text is converted, anything else is kept.
        /// </summary>
        internal static object Convert(object value, Type type, XElement element)
        {
            string text = value as string;
            if (text == null || type == typeof(string) || type == typeof(object))
            {
                return value;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            text = text.Trim();
            if (type == typeof(double))
            {
                return ParseDouble(text);
            }
            if (type == typeof(Color))
            {
                return ParseColor(text);
            }
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(ParseColor(text));
            }
            if (type.IsAssignableFrom(typeof(BitmapImage)))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Type))
            {
                return XamlLoader.ResolveTypeName(text, element);
            }
            // Enums, bool, numbers, Uri (relative or absolute), TimeSpan.
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(text);
            }
            if (type.IsValueType)
            {
                // Point "0.5,0.5", Size, Rect: a constructor taking that many doubles.
                object[] numbers = text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => (object)ParseDouble(n)).ToArray();
                ConstructorInfo numeric = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == numbers.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)));
                if (numeric != null)
                {
                    return numeric.Invoke(numbers);
                }
            }
            ConstructorInfo fromText = type.GetConstructor(new Type[] { typeof(string) });
            if (fromText == null)
            {
                throw new XamlParseException(string.Format("Cannot convert '{0}' to {1}.", text, type.Name));
            }
            return fromText.Invoke(new object[] { text });
        }

        private static double ParseDouble(string text)
        {
            return text == "Auto" ? double.NaN : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "#AARRGGBB", "#RRGGBB", "#ARGB", "#RGB" or a colour name ("White", "Transparent").
        /// </summary>
        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#"))
            {
                global::System.Drawing.Color known = global::System.Drawing.Color.FromName(text);
                if (!known.IsKnownColor)
                {
                    throw new XamlParseException(string.Format("Unknown colour '{0}'.", text));
                }
                return Color.FromArgb(known.A, known.R, known.G, known.B);
            }
            string hex = text.Substring(1);
            hex = hex.Length <= 4 ? string.Concat(hex.Select(c => new string(c, 2))) : hex;
            uint argb = uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
