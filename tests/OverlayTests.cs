/*
 * Exercises both overlay handlers through the interface Explorer calls, each test working in a
 * fresh temporary folder. NewFile puts files under "synced" or "synced2", MakeDatabase writes the
 * status database the handlers read, and IsMemberOf asks a handler about a path, passing that
 * file's real attributes. Results are checked against S_OK and S_FALSE, and the last two tests
 * check icon files and priorities without any database.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Data.Sqlite;
using SharpShell.Interop;
using Xunit;

// One class, so that its tests run one at a time: each points XDG_DATA_HOME, where the handlers
// look for the database under Mono, at a temporary folder of its own.
public class OverlayTests : IDisposable
{
    const int S_OK = 0, S_FALSE = 1;
    const string Older = "2000-01-01 00:00:00";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own random folder, which
    /// Dispose deletes along with everything in it, the database included.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly IShellIconOverlayIdentifier unversioned = new MyUnversionedIconOverlayHandler.MyUnversionedIconOverlayHandler();
    readonly IShellIconOverlayIdentifier modified = new MyModifiedIconOverlayHandler.MyModifiedIconOverlayHandler();

    public OverlayTests()
    {
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    string NewFile(string folder)
    {
        string path = Path.Combine(dir, folder, Path.GetRandomFileName());
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "x");
        return path;
    }

    // The database made from schema.sql, with the folder "synced" (not its sibling "synced2") in selsaren_syncs
    // and the given rows.
    void MakeDatabase(params (string path, string lastModified)[] rows)
    {
        // LocalApplicationData is read after the constructor has set XDG_DATA_HOME, so the
        // database is created inside dir.
        string db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selsaren\\db\\file_status.db");
        using (var conn = new SqliteConnection("Data Source=" + db))
        {
            conn.Open();
            // The schema file is read from the test output folder and run before the inserts,
            // since both inserts need its tables.
            new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), conn).ExecuteNonQuery();
            var sync = new SqliteCommand("INSERT INTO selsaren_syncs (filePath) VALUES (@fp)", conn);
            sync.Parameters.AddWithValue("@fp", Path.Combine(dir, "synced"));
            sync.ExecuteNonQuery();
            foreach (var row in rows)
            {
                var cmd = new SqliteCommand("INSERT INTO file_status (filePath, lastModified) VALUES (@fp, @lm)", conn);
                cmd.Parameters.AddWithValue("@fp", row.path);
                cmd.Parameters.AddWithValue("@lm", row.lastModified);
                cmd.ExecuteNonQuery();
            }
        }
    }

    static int IsMemberOf(IShellIconOverlayIdentifier handler, string path)
    {
        return handler.IsMemberOf(path, (FILE_ATTRIBUTE)File.GetAttributes(path));
    }

    [Fact]
    public void UnversionedShowsOnlyOnUntrackedFileUnderSyncedFolder()
    {
        // The name "synced2" begins with "synced", so the third assertion checks that the folder
        // match stops at the end of the folder name.
        string untracked = NewFile("synced"), tracked = NewFile("synced"), outside = NewFile("synced2");
        MakeDatabase((tracked, Older));
        Assert.Equal(S_OK, IsMemberOf(unversioned, untracked));
        Assert.Equal(S_FALSE, IsMemberOf(unversioned, tracked));
        Assert.Equal(S_FALSE, IsMemberOf(unversioned, outside));
    }

    [Fact]
    public void ModifiedShowsOnlyWhereStoredTimeDiffers()
    {
        string changed = NewFile("synced"), same = NewFile("synced"), untracked = NewFile("synced"), outside = NewFile("synced2");
        // Row "same" stores the file's own write time at one-second precision, so only "changed",
        // stored with the year-2000 time, differs. Row "outside" also differs but lies outside the
        // synced folder.
        MakeDatabase((changed, Older), (same, File.GetLastWriteTime(same).ToString("yyyy-MM-dd HH:mm:ss")), (outside, Older));
        Assert.Equal(S_OK, IsMemberOf(modified, changed));
        Assert.Equal(S_FALSE, IsMemberOf(modified, same));
        Assert.Equal(S_FALSE, IsMemberOf(modified, untracked));
        Assert.Equal(S_FALSE, IsMemberOf(modified, outside));
    }

    [Fact]
    public void NoDatabaseNoOverlay()
    {
        // MakeDatabase is not called, so no database file exists in the fresh folder.
        string file = NewFile("synced");
        Assert.Equal(S_FALSE, IsMemberOf(unversioned, file));
        Assert.Equal(S_FALSE, IsMemberOf(modified, file));
    }

    [Fact]
    public void EachHandlerHandsOverItsOwnIconFile()
    {
        Assert.Equal(S_OK, unversioned.GetOverlayInfo(out string unversionedIcon, out _));
        Assert.Equal(S_OK, modified.GetOverlayInfo(out string modifiedIcon, out _));
        // The base class names each temporary icon file after the handler's full type name, so the
        // two paths differ.
        Assert.NotEqual(unversionedIcon, modifiedIcon);
        Assert.Equal(16, new Icon(unversionedIcon).Width);
        Assert.Equal(16, new Icon(modifiedIcon).Width);
    }

    [Fact]
    public void EachHandlerHandsOverItsPriority()
    {
        unversioned.GetPriority(out int unversionedPriority);
        modified.GetPriority(out int modifiedPriority);
        Assert.Equal(4, unversionedPriority);
        Assert.Equal(1, modifiedPriority);
    }
}
