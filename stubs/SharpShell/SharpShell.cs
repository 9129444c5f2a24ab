// Stand-in for the SharpShell library, which NuGet does not serve here: own code, holding only what
// the overlay handlers use, so that they build and can be asked what Explorer asks them.
using System;
using System.Drawing;
using System.IO;

namespace SharpShell
{
    /// <summary>
    /// Base of the shell extensions; the stand-in registers nothing with the shell.
    /// </summary>
    public abstract class SharpShellServer
    {
    }
}

namespace SharpShell.Attributes
{
    /// <summary>
    /// Names a shell extension as the shell shows it; the stand-in reads no attributes.
    /// </summary>
    public sealed class DisplayNameAttribute : Attribute
    {
    }
}

namespace SharpShell.Interop
{
    /// <summary>
    /// The shell's file attribute flags, with the values of System.IO.FileAttributes.
    /// </summary>
    [Flags]
    public enum FILE_ATTRIBUTE
    {
    }

    /// <summary>
    /// What Explorer calls on an icon overlay handler. Results are S_OK (0) or S_FALSE (1).
    /// </summary>
    public interface IShellIconOverlayIdentifier
    {
        int IsMemberOf(string pwszPath, FILE_ATTRIBUTE dwAttrib);
        int GetOverlayInfo(out string pwszIconFile, out int pIndex);
        int GetPriority(out int pPriority);
    }
}

namespace SharpShell.SharpIconOverlayHandler
{
    using SharpShell.Interop;

    /// <summary>
    /// Base of an icon overlay handler: answers Explorer with the handler's own members.
    /// </summary>
    public abstract class SharpIconOverlayHandler : SharpShellServer, IShellIconOverlayIdentifier
    {
        protected abstract bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes);

        protected abstract Icon GetOverlayIcon();

        protected abstract int GetPriority();

        int IShellIconOverlayIdentifier.IsMemberOf(string pwszPath, FILE_ATTRIBUTE dwAttrib)
        {
            return CanShowOverlay(pwszPath, dwAttrib) ? 0 : 1;
        }

        int IShellIconOverlayIdentifier.GetOverlayInfo(out string pwszIconFile, out int pIndex)
        {
            // The shell takes the overlay as an icon file, so the icon is written to one.
            pwszIconFile = Path.Combine(Path.GetTempPath(), GetType().FullName + ".ico");
            using (var stream = File.Create(pwszIconFile))
            {
                GetOverlayIcon().Save(stream);
            }
            pIndex = 0;
            return 0;
        }

        int IShellIconOverlayIdentifier.GetPriority(out int pPriority)
        {
            pPriority = GetPriority();
            return 0;
        }
    }
}
