// Stand-in for Silverlight for Windows Phone: System.Windows.Ink, .Documents and .Resources, imported by the project but unused.

namespace System.Windows.Ink
{
    /// <summary>
    /// An ink stroke; nothing here draws ink.
    /// </summary>
    public class Stroke
    {
    }
}

namespace System.Windows.Documents
{
    /// <summary>
    /// A run of text; nothing here lays out documents.
    /// </summary>
    public class Run
    {
    }
}

namespace System.Windows.Resources
{
    /// <summary>
    /// A resource's stream; nothing here reads resources this way.
    /// </summary>
    public class StreamResourceInfo
    {
    }
}
