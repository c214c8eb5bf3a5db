/*
 * Remembers the document found for one window, keyed by process id and title, and counts jump list
 * retries for that window. A different window clears the document and resets the count.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    private const int MaxJumpListFileRetries = 3;

    private int? processId;
    private string windowTitle;
    private DocumentInfo document;
    private int jumpListFileRetries;

    public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
    {
        // After a miss the key is already set, so the next call for the same window counts as a
        // hit and returns null until Cache stores a document.
        if (application.ProcessId == processId && application.WindowTitle == windowTitle)
        {
            return document;
        }

        (processId, windowTitle, document, jumpListFileRetries) = (application.ProcessId, application.WindowTitle, null, 0);
        return null;
    }

    public void Cache(ApplicationInfo application, DocumentInfo document) =>
        (processId, windowTitle, this.document) = (application.ProcessId, application.WindowTitle, document);

    public bool CheckJumpListFileRetryExceeded(bool increase)
    {
        if (increase)
        {
            jumpListFileRetries++;
        }

        // Called with increase true each time, the third call returns true.
        return jumpListFileRetries >= MaxJumpListFileRetries;
    }
}
