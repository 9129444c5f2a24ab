using System.Drawing;

namespace MyModifiedIconOverlayHandler.Properties
{
    /// <summary>
    /// The handler's resources, embedded in its assembly.
    /// </summary>
    internal static class Resources
    {
        internal static Icon ModifiedIcon => new Icon(typeof(Resources), "ModifiedIcon.ico");
    }
}
