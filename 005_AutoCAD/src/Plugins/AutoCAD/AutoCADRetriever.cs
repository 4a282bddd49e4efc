/*
 * Builds a DocumentInfo for the active document of a running COM application. CheckForProcess
 * decides by process name whether the retriever applies, and GetDocumentInfo then fetches the
 * application object, reads its active document's full name through late-bound static calls, and
 * releases the object in a finally block. Member and type names come from StringResources at run
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.CSharp.RuntimeBinder;

namespace Plugins.AutoCAD
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.DocumentPath)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        private const uint RpcServerCallRetryLater = 2147549450u;
        /// <summary>
        /// Built on the first InvokeStatic call and reused after that, so the member name stays the
        /// one bound by that first nameKey. Every use passes 6384.
        /// </summary>
        private static CallSite<Func<CallSite, Type, object, object>> wrapperInvokeSite;
        private static CallSite<Func<CallSite, Type, object, object>> stringTestSite;
        private readonly Dictionary<string, DocumentInfo> documents = new Dictionary<string, DocumentInfo>();

        /// <summary>
        /// Compares the process name with a looked-up string, ignoring case.
        /// </summary>
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, StringResources.LookupString(6344), StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo applicationInfo)
        {
            dynamic application = null;
            try
            {
                // If any later step throws, the finally block still releases this object.
                application = MarshalEx.GetActiveObject(StringResources.LookupString(6359));
                dynamic document = InvokeStatic(ref wrapperInvokeSite, typeof(ReflectionDynamicWrapperExtension), 6384, application).ActiveDocument;
                dynamic fullName = InvokeStatic(ref wrapperInvokeSite, typeof(ReflectionDynamicWrapperExtension), 6384, document).FullName;
                // When the looked-up string test on the full name is true, the method returns null
                // and builds no DocumentInfo.
                if (InvokeStatic(ref stringTestSite, typeof(string), 6150, fullName))
                    return null;

                DocumentInfo documentInfo = new DocumentInfo();
                // The folder part of the path becomes the group, and the whole path is the
                // document name.
                documentInfo.DocumentGroupName = Path.GetDirectoryName(fullName);
                documentInfo.DocumentName = fullName;
                documentInfo.DocumentType = StringResources.LookupString(6168);
                return documentInfo;
            }
            finally
            {
                if (application != null)
                {
                    Marshal.ReleaseComObject(application);
                }
            }
        }

        /// <summary>
        /// Invokes the static member named by nameKey on type with one dynamic argument. The call
        /// site is created once and stored through ref. The IsStaticType flag makes the first
        /// argument bind as the target type rather than as a value.
        /// </summary>
        private static dynamic InvokeStatic(ref CallSite<Func<CallSite, Type, object, object>> site, Type type, int nameKey, object argument)
        {
            if (site == null)
            {
                site = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(
                    CSharpBinderFlags.None,
                    StringResources.LookupString(nameKey),
                    null,
                    typeof(AutoCADRetriever),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
            }
            return site.Target(site, type, argument);
        }
    }
}
