// Stand-in for the JumpList library, which no package registry here serves. Reading the real binary jump-list
// format would outgrow its one caller, so this reads a plain text form instead: one "time<TAB>path" a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            RecentFiles = File.ReadAllLines(sourceFile)
                .Select(line => line.Split('\t'))
                .Where(fields => fields.Length == 2)
                .Select(fields => new RecentFile(fields[1].Trim(), DateTime.Parse(fields[0], CultureInfo.InvariantCulture)))
                .ToList();
        }

        public IReadOnlyList<RecentFile> RecentFiles { get; }
    }

    public record RecentFile(string Path, DateTime LastOpened);
}
