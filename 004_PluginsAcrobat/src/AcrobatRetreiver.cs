using Finkit.ManicTime.Shared.Logging;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

using System;
using System.Reflection;
using System.Runtime.InteropServices;

using ApplicationInfo = ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.ApplicationInfo;

namespace Plugins.Acrobat;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheOnly)]
public class AcrobatRetreiver : DocumentRetreiverBase
{
    private string titleCache;
    private DocumentInfo cache;

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, "AcroRd32", StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
    {
        if (titleCache != application.WindowTitle)
        {
            cache = Read();
            titleCache = application.WindowTitle;
        }

        return cache;
    }

    private DocumentInfo Read()
    {
        object instance = null;
        object activeDoc = null;
        object avDoc = null;
        object pageView = null;

        try
        {
            instance = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));

            activeDoc = Call(instance, "GetActiveDoc");

            if (activeDoc == null)
            {
                ApplicationLog.WriteInfo("Could not get active acrobat doc");
                return null;
            }

            avDoc = Call(activeDoc, "GetAVDoc");

            pageView = Call(avDoc, "GetAVPageView");

            object pdDoc = Call(pageView, "GetPDDoc");

            if (pageView != null && pdDoc != null)
            {
                string path = pdDoc.ToString();
                if (path.StartsWith("CAcroPDDoc: "))
                {
                    path = $"{path.Substring(1, 1)}:{path.Substring(9)}";

                    path = path.Replace('_', '\\');

                    return new DocumentInfo
                    {
                        DocumentGroupName = System.IO.Path.GetFileName(path),
                        DocumentName = path,
                        DocumentType = "Acrobat Documents"
                    };
                }
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
        finally
        {
            if (pageView != null)
            {
                Marshal.ReleaseComObject(pageView);
            }

            if (avDoc != null)
            {
                Marshal.ReleaseComObject(avDoc);
            }

            if (activeDoc != null)
            {
                Marshal.ReleaseComObject(activeDoc);
            }

            if (instance != null)
            {
                Marshal.ReleaseComObject(instance);
            }
        }

        return null;
    }

    private static object Call(object obj, string name, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, params object[] parameters)
    {
        return obj.GetType().InvokeMember(name, flags, null, obj, parameters);
    }
}
