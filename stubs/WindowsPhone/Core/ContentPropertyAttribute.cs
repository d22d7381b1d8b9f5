// Stand-in for Silverlight for Windows Phone: System.Windows.Markup.ContentPropertyAttribute.
using System;

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's children set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
