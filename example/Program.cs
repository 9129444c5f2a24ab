// Takes Explorer's part, and no more: asks each overlay handler for its icon file and priority,
// then, for each path on the command line, which overlays show on it.
using System;
using System.IO;
using SharpShell.Interop;

class Program
{
    static void Main(string[] args)
    {
        var handlers = new IShellIconOverlayIdentifier[]
        {
            new MyUnversionedIconOverlayHandler.MyUnversionedIconOverlayHandler(),
            new MyModifiedIconOverlayHandler.MyModifiedIconOverlayHandler()
        };
        foreach (var handler in handlers)
        {
            handler.GetOverlayInfo(out string iconFile, out _);
            handler.GetPriority(out int priority);
            Console.WriteLine($"{handler.GetType().Name}: icon {iconFile}, priority {priority}");
        }
        foreach (string arg in args)
        {
            string path = Path.GetFullPath(arg);
            string shown = "";
            foreach (var handler in handlers)
            {
                if (handler.IsMemberOf(path, (FILE_ATTRIBUTE)File.GetAttributes(path)) == 0)
                {
                    shown += " " + handler.GetType().Name;
                }
            }
            Console.WriteLine($"{path}:{(shown == "" ? " no overlay" : shown)}");
        }
    }
}
