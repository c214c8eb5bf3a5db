/*
 * Checks the custom-title retriever, which turns a window title into a document group and name
 * through tab-separated rules in CustomTitlePlugin.txt. The first test goes through the host and
 * its live local rules file; the others build retrievers on private temporary folders. The
 * jump-list tests write a "time<TAB>path" jump list under the fixture's home and check when a bare
 * file name becomes a full path and when the answer for a window is kept. Rules and jump lists are
 * written with '|', which stands for a tab.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

namespace Tests;

[Collection("host")]
public class CustomTitleTests(HostFixture fixture)
{
    /// <summary>
    /// This is the recent-items AutomaticDestinations folder under the fixture home's "roaming"
    /// folder, and it is where the jump lists below are written.
    /// </summary>
    string JumpListDir => Path.Combine(fixture.Home, "roaming", "Microsoft", "Windows", "Recent", "AutomaticDestinations");

    /// <summary>
    /// Each call gets a new temporary folder that holds only the local rules file; the "common"
    /// folder passed in is not created here, so the local rules are the only ones that apply.
    /// </summary>
    static CustomTitleRetreiver Retriever(string rules)
    {
        var localDir = Directory.CreateTempSubdirectory("custom-title").FullName;
        File.WriteAllText(Path.Combine(localDir, "CustomTitlePlugin.txt"), rules.Replace("|", "\t"));
        return new CustomTitleRetreiver(Path.Combine(localDir, "common"), localDir, new JumpListRecentFileRetriever());
    }

    /// <summary>
    /// Every window is reported as notepad, and only the process ID changes between calls, which
    /// lets the tests tell windows apart for the per-window answers. The result is "group / name",
    /// or null when no rule matched.
    /// </summary>
    static string Ask(CustomTitleRetreiver retriever, int processId, string title)
    {
        var document = retriever.GetDocument(new ApplicationInfo { ProcessName = "notepad", ProcessId = processId, WindowTitle = title });
        return document == null ? null : document.DocumentGroupName + " / " + document.DocumentName;
    }

    /// <summary>
    /// The file takes the given time as its last write time, and the jump-list tests pass a later
    /// date each time they replace the list.
    /// </summary>
    void WriteJumpList(string lines, DateTime writeTime)
    {
        var file = Path.Combine(Directory.CreateDirectory(JumpListDir).FullName, "notepad.automaticDestinations-ms");
        File.WriteAllText(file, lines.Replace("|", "\t"));
        File.SetLastWriteTimeUtc(file, writeTime);
    }

    [Fact]
    public async Task The_local_rules_file_is_read_and_reloaded_when_it_changes()
    {
        // This is the host's own local rules file, so rewriting it changes what later
        // fixture.Track calls answer.
        var rulesFile = Path.Combine(fixture.Home, "local", "Plugins.CustomTitle", "CustomTitlePlugin.txt");

        File.WriteAllText(rulesFile, "notepad\t^(.+) - Notepad$\n");
        // With only a title pattern, group and name are both capture 1 and the type is FilePath;
        // the title field of the line stays empty.
        Assert.Equal("document\tFilePath\tnotes.txt\tnotes.txt\t", await TrackUntil("notes.txt - Notepad", "notes.txt"));

        File.WriteAllText(rulesFile, "notepad\t^(.+) - Notepad$\t\tNotes: $1\n");
        Assert.Equal("document\tFilePath\tNotes: todo.txt\tNotes: todo.txt\t", await TrackUntil("todo.txt - Notepad", "Notes:"));
    }

    /// <summary>
    /// The test tries up to 50 new process IDs (100 to 149), 100 ms apart, so about 5 s in all,
    /// until the answer contains the expected text. Using a new ID each time keeps an answer
    /// already kept for a window from hiding the reload. If nothing matches, the last answer is
    /// returned and the assertion fails with it.
    /// </summary>
    async Task<string> TrackUntil(string title, string expected)
    {
        var answer = "";
        for (var processId = 100; processId < 150 && !answer.Contains(expected); processId++)
        {
            answer = fixture.Track("notepad", processId, title);
            await Task.Delay(100);
        }
        return answer;
    }

    /// <summary>
    /// The fields are process, group pattern, name pattern, group template and name template. In
    /// row 2, the group is "proj" and the lazy name pattern stops at the first " - ", giving
    /// "main.cs". In row 3, Docs/$1 takes "report" and file:$1 takes "report.docx". In row 4, the
    /// pdf rule misses, so the next line's rule answers. In row 5, the '#' line is skipped even
    /// though it would match "untitled".
    /// </summary>
    [Theory]
    [InlineData("notepad|^(.+) - Notepad$", "notes.txt - Notepad", "notes.txt / notes.txt")]
    [InlineData("notepad|^.+ - (\\w+) - Notepad$|^(.+?) - ", "main.cs - proj - Notepad", "proj / main.cs")]
    [InlineData("notepad|^(.+)\\.docx - Notepad$|^(.+) - Notepad$|Docs/$1|file:$1", "report.docx - Notepad", "Docs/report / file:report.docx")]
    [InlineData("notepad|^(.+)\\.pdf - Notepad$||PDF/$1\nnotepad|^(.+) - Notepad$", "a.docx - Notepad", "a.docx / a.docx")]
    [InlineData("#notepad|^(.+)$\nnotepad|^(.+) - Notepad$", "untitled", null)]
    public void Rules_make_group_and_name_from_the_title(string rules, string title, string expected)
    {
        Assert.Equal(expected, Ask(Retriever(rules), 1, title));
    }

    [Fact]
    public void A_jump_list_gives_the_full_path_and_the_answer_is_kept_per_window()
    {
        try
        {
            var retriever = Retriever("notepad|^(.+) - Notepad$");
            // Two entries end in notes.txt, and the one with the later time, which is also the
            // later line, gives the path.
            WriteJumpList("2026-12-01T10:00:00|/home/u/old/notes.txt\n2026-12-02T10:00:00|/home/u/notes.txt\n", new DateTime(2026, 12, 2));
            Assert.Equal("notes.txt / /home/u/notes.txt", Ask(retriever, 1, "notes.txt - Notepad"));

            WriteJumpList("2026-12-03T10:00:00|/home/u/new/notes.txt\n", new DateTime(2026, 12, 3));
            // Window 1 keeps the path it already got even though the new list holds another one,
            // while window 2 asks afresh and gets the new path.
            Assert.Equal("notes.txt / /home/u/notes.txt", Ask(retriever, 1, "notes.txt - Notepad"));
            Assert.Equal("notes.txt / /home/u/new/notes.txt", Ask(retriever, 2, "notes.txt - Notepad"));
        }
        finally
        {
            // The jump-list folder sits under the shared fixture home, so it is removed even when
            // an assertion fails.
            Directory.Delete(JumpListDir, true);
        }
    }

    [Fact]
    public void A_group_no_jump_list_holds_is_kept_as_plain_name_after_the_retries()
    {
        try
        {
            var retriever = Retriever("notepad|^(.+) - Notepad$");
            WriteJumpList("2026-12-01T10:00:00|/home/u/notes.txt\n", new DateTime(2026, 12, 1));
            // A miss on the first attempt is not kept: once the list holds other.txt, the same
            // window gets the full path.
            Assert.Equal("other.txt / other.txt", Ask(retriever, 1, "other.txt - Notepad"));
            WriteJumpList("2026-12-02T10:00:00|/home/u/other.txt\n", new DateTime(2026, 12, 2));
            Assert.Equal("other.txt / /home/u/other.txt", Ask(retriever, 1, "other.txt - Notepad"));

            // Window 3 misses three times in a row, and after that its plain name is kept even
            // once the jump list names the file.
            for (var attempt = 0; attempt < 3; attempt++)
                Assert.Equal("third.txt / third.txt", Ask(retriever, 3, "third.txt - Notepad"));
            WriteJumpList("2026-12-03T10:00:00|/home/u/third.txt\n", new DateTime(2026, 12, 3));
            Assert.Equal("third.txt / third.txt", Ask(retriever, 3, "third.txt - Notepad"));
        }
        finally
        {
            Directory.Delete(JumpListDir, true);
        }
    }
}
