/*
 * Raises Changed when one file path is changed, created, renamed or deleted, or when its folder is
 * renamed to or from the watched location while the file exists. Start builds two
 * FileSystemWatchers rooted one folder above the file's folder, with subdirectories included: one
 * filtered by the file name and one catching folder renames. Start and Stop share watcherLock, and
 * Start always tears down old watchers first.
 */
using Finkit.ManicTime.Shared.Logging;
using System;
using System.IO;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    private readonly object watcherLock = new object();

    public event EventHandler Changed = delegate { };

    private FileSystemWatcher? fileWatcher;
    private FileSystemWatcher? folderWatcher;

    private readonly string filePath;
    private readonly string fileName;
    private readonly string folderPath;
    private readonly string parentFolderPath;

    public CustomTitleFileWatcher(string path)
    {
        filePath = path;
        fileName = Path.GetFileName(path);
        folderPath = Path.GetDirectoryName(path);
        // For a path whose folder has no parent this is null, so the watcher constructors in Start
        // throw and the catch there reports it.
        parentFolderPath = Path.GetDirectoryName(folderPath);
    }

    public void Start()
    {
        lock (watcherLock)
        {
            try
            {
                // Stopping first keeps a repeated Start from leaving earlier watchers running and
                // subscribed.
                Stop();
                // The name filter matches in any subfolder of the parent, so the handler must
                // narrow events to the exact path.
                fileWatcher = new FileSystemWatcher(parentFolderPath, fileName);
                fileWatcher.IncludeSubdirectories = true;
                fileWatcher.Changed += watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Created += watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Renamed += watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Deleted += watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.EnableRaisingEvents = true;
                folderWatcher = new FileSystemWatcher(parentFolderPath);
                folderWatcher.IncludeSubdirectories = true;
                folderWatcher.Renamed += watcherFolder_Renamed;
                folderWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }

    public void Stop()
    {
        lock (watcherLock)
        {
            if (fileWatcher != null)
            {
                fileWatcher.EnableRaisingEvents = false;
                fileWatcher.Changed -= watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Created -= watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Renamed -= watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Deleted -= watcherFile_ChangedCreatedOrRenamed;
                fileWatcher.Dispose();
                fileWatcher = null;
            }

            if (folderWatcher != null)
            {
                folderWatcher.EnableRaisingEvents = false;
                folderWatcher.Renamed -= watcherFolder_Renamed;
                folderWatcher.Dispose();
                folderWatcher = null;
            }
        }
    }

    void watcherFile_ChangedCreatedOrRenamed(object sender, FileSystemEventArgs e)
    {
        bool changed;
        lock (watcherLock)
        {
            // A null fileWatcher means Stop already ran, so late events are ignored; the
            // case-insensitive compare lets C:\A\x.txt match c:\a\X.TXT.
            changed = fileWatcher != null &&
                string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0;
        }

        // Raised outside the lock so subscribers never run while watcherLock is held.
        if (changed)
        {
            RaiseChanged();
        }
    }

    void watcherFolder_Renamed(object sender, RenamedEventArgs e)
    {
        // Fires when the watched folder is renamed away or another folder is renamed into its
        // place, each only if the file exists under the new path, or when the file itself is
        // renamed away from its watched name.
        if ((string.Compare(e.OldFullPath, folderPath, StringComparison.OrdinalIgnoreCase) == 0 &&
             File.Exists(Path.Combine(e.FullPath, fileName))) ||
            (string.Compare(e.FullPath, folderPath, StringComparison.OrdinalIgnoreCase) == 0 &&
             File.Exists(Path.Combine(e.FullPath, fileName))) ||
            string.Compare(e.OldFullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
        {
            RaiseChanged();
        }
    }

    void RaiseChanged()
    {
        // Changed starts with an empty delegate, so this call needs no null check when nothing
        // subscribes.
        Changed(this, EventArgs.Empty);
    }
}
