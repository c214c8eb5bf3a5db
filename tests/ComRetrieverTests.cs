/*
 * Checks that the AutoCAD, Inventor and MS Project document retrievers are among those the host
 * container resolves, and that each retriever's process-name check decides whether a window goes
 * on to COM or is turned away with null.
 */
using System;
using System.Linq;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.AutoCAD;
using Plugins.AutoDeskInventor;
using Plugins.MsProject;
using Xunit;

namespace Tests;

[Collection("host")]
public class ComRetrieverTests(HostFixture fixture)
{
    [Fact]
    public void Registrators_register_the_COM_retrievers_in_the_host_container()
    {
        // The container hands back instances, so the test compares their runtime types rather than
        // the objects.
        var retrievers = fixture.Host.Container.GetAll<IDocumentRetreiver>().Select(retriever => retriever.GetType()).ToArray();

        Assert.Contains(typeof(AutoCADRetriever), retrievers);
        Assert.Contains(typeof(InventorRetriever), retrievers);
        Assert.Contains(typeof(MsProjectRetriever), retrievers);
    }

    [Fact]
    public void Process_checks_decide_which_windows_reach_COM()
    {
        // Past the process check a retriever asks COM for the running application, which this machine lacks.
        static DocumentInfo Ask(IDocumentRetreiver retriever, string processName) =>
            retriever.GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = 1, WindowTitle = "" });

        // A DllNotFoundException is the sign that the name passed the process check and the
        // retriever went on to COM, while null means it stopped before that; "acad32" differs from
        // "ACAD" by more than letter case.
        Assert.Throws<DllNotFoundException>(() => Ask(new AutoCADRetriever(), "ACAD"));
        Assert.Null(Ask(new AutoCADRetriever(), "acad32"));
        Assert.Throws<DllNotFoundException>(() => Ask(new InventorRetriever(), "inventor"));
        Assert.Null(Ask(new InventorRetriever(), "notepad"));
        // Upper-case WINPROJ passes and lower-case winproj gives null, so this retriever's check
        // tells case apart, unlike Inventor's, which accepts lower-case "inventor".
        Assert.Throws<DllNotFoundException>(() => Ask(new MsProjectRetriever(), "WINPROJ"));
        Assert.Null(Ask(new MsProjectRetriever(), "winproj"));
    }
}
