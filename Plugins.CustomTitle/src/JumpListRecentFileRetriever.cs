/*
 * Finds a recently opened file by name in the Windows jump list files under AutomaticDestinations.
 * Each jump list file is parsed once and reused until its last write time changes.
 */
using JumpList.Automatic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugins.CustomTitle;

public class JumpListRecentFileRetriever
{
    private readonly Dictionary<string, AutomaticDestinationWithTimestamp> jumpLists = new(StringComparer.OrdinalIgnoreCase);

    private static string JumpListDir => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");

    public bool IsEnabled => Directory.Exists(JumpListDir);

    public (string, bool) GetRecentFilePathDocument(string groupName, int processId)
    {
        // Directory.GetFiles throws when the folder is missing, so check IsEnabled first.
        var jumpListFiles = Directory.GetFiles(JumpListDir);

        // Only the file name is compared, ignoring case, so report.docx in two folders matches
        // both, and the one with the later LastOpened wins.
        var recentFile = jumpListFiles
            .SelectMany(file => Load(file).AutomaticDestination.RecentFiles)
            .Where(file => string.Equals(Path.GetFileName(file.Path), groupName, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(file => file.LastOpened)
            .FirstOrDefault();

        // The path is null when nothing matches; the flag tells whether any jump list file exists.
        return (recentFile?.Path, jumpListFiles.Length > 0);
    }

    private AutomaticDestinationWithTimestamp Load(string file)
    {
        var timestamp = File.GetLastWriteTimeUtc(file);

        if (!jumpLists.TryGetValue(file, out var jumpList) || jumpList.Timestamp != timestamp)
        {
            jumpList = new AutomaticDestinationWithTimestamp(new AutomaticDestination(file), timestamp);
            jumpLists[file] = jumpList;
        }

        return jumpList;
    }
}
