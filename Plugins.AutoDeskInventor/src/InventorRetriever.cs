using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Finkit.ManicTime.Common.Win32.COM;

namespace Plugins.AutoDeskInventor;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.NoCache)]
public class InventorRetriever : DocumentRetreiverBase
{
    private const uint RpcServerCallRetryLater = 0x8001010A;

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "Inventor", StringComparison.InvariantCultureIgnoreCase);
    }

    protected override DocumentInfo GetProcessDocument(ApplicationInfo application) => GetDocumentFromInventor();

    private DocumentInfo GetDocumentFromInventor()
    {
        DocumentInfo returnValue = null;
        dynamic inventorObj = null;

        try
        {
            inventorObj = MarshalEx.GetActiveObject("Inventor.Application");
            dynamic inventorActiveDoc = ReflectionDynamicWrapperExtension.ToReflectionDynamic(inventorObj).ActiveDocument;
            dynamic fullFileName = ReflectionDynamicWrapperExtension.ToReflectionDynamic(inventorActiveDoc).FullFileName;

            if (!string.IsNullOrEmpty(fullFileName))
            {
                returnValue = new DocumentInfo
                {
                    DocumentGroupName = Path.GetDirectoryName(fullFileName),
                    DocumentName = fullFileName,
                    DocumentType = "Autodesk Inventor 3D modeling",
                };
            }
            else
            {
                returnValue = null;
            }
        }
        finally
        {
            if (inventorObj != null)
            {
                Marshal.FinalReleaseComObject(inventorObj);
            }
        }

        return returnValue;
    }

    private readonly Dictionary<string, DocumentInfo> cache = new();
}
