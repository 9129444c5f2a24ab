using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SharpShell;
using SharpShell.SharpIconOverlayHandler;
using SharpShell.Attributes;
using SharpShell.Interop;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.IO;

namespace MyModifiedIconOverlayHandler
{
    /// <summary>
    /// Explorer calls CanShowOverlay for each item it displays, so every call opens the status
    /// database and reads the whole sync list again.
    /// </summary>
    [ComVisible(true)]
    public class MyModifiedIconOverlayHandler : SharpIconOverlayHandler
    {

        /// <summary>
        /// Determines whether the overlay should be shown for the specified path and attributes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns>
        ///   <c>true</c> if the overlay should be show for the specified path and attributes; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            // Any failure, such as a missing database, a locked file or a null lastModified,
            // returns false, so the shell never sees an exception.
            try
            {
                string dbPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selsaren\\db\\file_status.db");

                using (SqliteConnection con = new SqliteConnection("Data Source =" + dbPath))
                {
                    con.Open();
                    //staff sunc项
                    List<string> syncs = new List<string>();
                    SqliteCommand cmd = new SqliteCommand("SELECT * FROM selsaren_syncs", con);
                    SqliteDataReader rdr = cmd.ExecuteReader();
                    bool isSync = false;
                    while (rdr.Read())
                    {
                        syncs.Add(rdr["filePath"].ToString());
                    }
                    //foreach dir event file
                    foreach (string dir in syncs)
                    {
                        // A synced folder "C:\a" matches itself and what is beneath it, not "C:\ab\x".
                        if ((path + Path.DirectorySeparatorChar).StartsWith(dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                        {
                            isSync = true;
                            break;
                        }
                    }

                    if (isSync)
                    {
                        //查状态
                        SqliteCommand cmd1 = new SqliteCommand(@"SELECT lastModified FROM file_status WHERE filePath = @fp", con);
                        cmd1.Parameters.AddRange(new[]
                        {
                            new SqliteParameter("@fp", path)
                        });
                        SqliteDataReader rdr1 = cmd1.ExecuteReader();

                        // A path under a synced folder with no file_status row gets no overlay.
                        // Only a row whose time differs returns true.
                        if (rdr1.Read())
                        {
                            string lastModified = rdr1.GetString(0);
                            FileInfo fi = new FileInfo(path);
                            // The stored value must match the local last-write time, to the
                            // second, in this exact format. Any difference, including sub-second
                            // precision or a different time zone, shows the overlay.
                            if (lastModified.Equals(fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss")))
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the overlay icon.
        /// </summary>
        /// <returns>
        /// The overlay icon.
        /// </returns>
        protected override Icon GetOverlayIcon()
        {
            return Properties.Resources.ModifiedIcon;
        }

        /// <summary>
        /// Gets the location the Icon Overlay should have.
        /// </summary>
        /// <returns>The priority.</returns>
        protected override int GetPriority()
        {
            // SharpShell passes this value to the shell as the overlay priority, where lower
            // numbers win.
            return 1;
        }

    }
}
