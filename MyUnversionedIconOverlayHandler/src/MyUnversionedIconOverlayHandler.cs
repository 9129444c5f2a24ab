/*
 * Decides, for each item the shell asks about, whether to show an overlay icon. It opens a SQLite
 * file under the user's local application data folder, reads the synced folder roots from
 * selsaren_syncs, and checks whether the path lies inside one of them. A path inside a root gets
 * the overlay only when file_status has no row with exactly that path. Any exception yields no
 * overlay.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;

namespace MyUnversionedIconOverlayHandler
{
    [ComVisible(true)]
    public class MyUnversionedIconOverlayHandler : SharpIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            try
            {
                string dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selsaren\\db\\file_status.db");

                using (var conn = new SqliteConnection("Data Source =" + dbPath))
                {
                    conn.Open();

                    var paths = new System.Collections.Generic.List<string>();

                    // 查询同步目录
                    var cmd = new SqliteCommand("SELECT * FROM selsaren_syncs", conn);
                    // All roots are copied into the list before any matching is done.
                    var reader = cmd.ExecuteReader();

                    bool isFind = false;

                    while (reader.Read())
                    {
                        paths.Add(reader["filePath"].ToString());
                    }

                    foreach (var p in paths)
                    {
                        // A synced folder "C:\a" matches itself and what is beneath it, not "C:\ab\x.txt".
                        if ((path + Path.DirectorySeparatorChar).StartsWith(p.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                        {
                            isFind = true;
                            break;
                        }
                    }

                    if (isFind)
                    {
                        var cmd2 = new SqliteCommand("SELECT lastModified FROM file_status WHERE filePath = @fp", conn);
                        cmd2.Parameters.AddRange(new SqliteParameter[]
                        {
                            new SqliteParameter("@fp", path)
                        });

                        var reader1 = cmd2.ExecuteReader();

                        // A matching row means the file is already recorded, so no overlay is
                        // shown. For a path under a synced root with no row, true is returned.
                        if (reader1.Read())
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }

                    // Paths outside every synced root never get the overlay.
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override System.Drawing.Icon GetOverlayIcon()
        {
            return Properties.Resources.UnversionedIcon;
        }

        protected override int GetPriority()
        {
            // The shell ranks overlay priorities from 0 to 100, with lower values winning when
            // several handlers claim the same item.
            return 4;
        }
    }
}
