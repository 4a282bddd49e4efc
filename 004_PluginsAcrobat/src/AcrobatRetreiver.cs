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
        object app = null;
        object avDoc = null;
        object wnd = null;

        try
        {
            instance = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));

            app = Call(instance, "GetActiveDoc");

            if (app == null)
            {
                ApplicationLog.WriteInfo("Could not get active acrobat doc");
                return null;
            }

            avDoc = Call(app, "GetAVDoc");

            wnd = Call(avDoc, "GetAVPageView");

            object pdDoc = Call(wnd, "GetPDDoc");

            if (wnd != null && pdDoc != null)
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
            if (wnd != null)
            {
                Marshal.ReleaseComObject(wnd);
            }

            if (avDoc != null)
            {
                Marshal.ReleaseComObject(avDoc);
            }

            if (app != null)
            {
                Marshal.ReleaseComObject(app);
            }

            if (instance != null)
            {
                Marshal.ReleaseComObject(instance);
            }
        }

        return null;
    }

    private static object Call(object obj, string name, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, params object[] paarams)
    {
        return obj.GetType().InvokeMember(name, flags, null, obj, paarams);
    }
}
