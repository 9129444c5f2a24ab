using System.Drawing;

namespace MyUnversionedIconOverlayHandler.Properties
{
    /// <summary>
    /// The handler's resources, embedded in its assembly.
    /// </summary>
    internal static class Resources
    {
        internal static Icon UnversionedIcon => new Icon(typeof(Resources), "UnversionedIcon.ico");
    }
}
