/*
 * Keeps the latest browser message for each process in two caches that DocumentExtension fills,
 * and turns those messages into DocumentInfo and private-window answers for the tracker. The
 * constructor builds both static caches and calls StartSocketServer. A repeating timer then calls
 * StartSocketServer again every five seconds. Lookups try the process id cache first and fall back
 * to the process name cache. Messages without a DocumentType are converted to the url form before
 * the document name and group are worked out.
 */
using Finkit.ManicTime.Shared;

using Newtonsoft.Json;

using UrlHelper = Finkit.ManicTime.Shared.Helpers.UrlHelper;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

using WebSocketSharp;
using WebSocketSharp.Server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// These are static so that DocumentExtension instances, which websocket-sharp creates per
        /// connection, share them with the static lookups; each DocumentSocketServer construction
        /// replaces them.
        /// </summary>
        public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
        public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
        private int _port = 1991;
        private WebSocketServer _webSocketServer;


        public DocumentSocketServer()
        {
            DocumentCacheById = new LruCache<int?, BrowserMessage>(
                null,
                TimeSpan.FromMinutes(1),
                skipAddResetCount: true
            );

            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(
                null,
                TimeSpan.FromMinutes(1),
                skipAddResetCount: true
            );

            StartSocketServer();
            
            // Fires every 5000 ms because AutoReset is true, calling StartSocketServer again each
            // time.
            var serverStartCheckTimer = new Timer()
            {
                AutoReset = true,
                Interval = 5000
            };
            serverStartCheckTimer.Elapsed += ServerStartCheckTimer_Elapsed;
            serverStartCheckTimer.Start();
        }

        public static DocumentInfo GetDocument(string processName, int? processId)
        {
            var browserMessage = GetBrowserMessage(processName, processId);
            if (browserMessage == null)
                return null;

            return GetDocumentInfo(browserMessage);

        }
        /// <summary>
        /// Maps other Chrome process names, ignoring case, to chrome, so they find messages cached
        /// under the chrome name.
        /// </summary>
        public static Dictionary<string, string> _mapProcessNames = new(StringComparer.OrdinalIgnoreCase)
        {
            ["chromium-browser"] = "chrome",
            ["chrome-sandbox"] = "chrome",
            ["chrome_crashpad_handler"] = "chrome",
            ["Kiwi"] = "chrome",
            ["google-chrome"] = "chrome"
        };

        private static DocumentInfo GetDocumentInfo(BrowserMessage browserMessage)
        {
            if (browserMessage.DocumentType == null)
                return GetDocumentInfoLegacy(browserMessage);

            var documentType = browserMessage.DocumentType;

            // An explicit DocumentName wins; otherwise the name is derived from Document, and if
            // there is still no name, no DocumentInfo is returned.
            var documentName = browserMessage.DocumentName;
            if (documentName == null)
                documentName = ExtractDocument(browserMessage.Document, documentType);
            if (documentName == null)
                return null;

            var documentGroup = browserMessage.DocumentGroup;
            // For a file path such as /home/u/a.txt the group is a.txt; for a url it is the host;
            // any other type uses the name itself.
            if (documentGroup == null)
                documentGroup = ExtractDocumentGroup(documentName, documentType);

            return new DocumentInfo
            {
                DocumentGroupName = documentGroup,
                DocumentName = documentName,
                DocumentType = documentType,
                Title = browserMessage.Title
            };
        }

        private static DocumentInfo GetDocumentInfoLegacy(BrowserMessage browserMessage)
        {
            // Rewrites the passed message into url form; the recursive call then takes the main
            // path because DocumentType is no longer null.
            browserMessage.Document = browserMessage.Url;
            browserMessage.DocumentType = "url";

            return GetDocumentInfo(browserMessage);
        }

        private static string ExtractDocument(string document, string documentType)
        {
            return documentType == "url"
                ? UrlHelper.ExtractUrl(document)?.ToString()
                : document;
        }

        private static string ExtractDocumentGroup(string document, string documentType)
        {
            return documentType == "url"
                ? UrlHelper.ExtractUrl(document)?.Host
                : (documentType == "file" ? Path.GetFileName(document) : document);
        }

        public static bool? IsPrivate(string processName, int? processId)
        {
            var browserMessage = GetBrowserMessage(processName, processId);
            if (browserMessage == null)
                return null;

            // Null means no message is cached; a cached message may still carry a null IsPrivate.
            return browserMessage.IsPrivate;
        }

        private static BrowserMessage GetBrowserMessage(string processName, int? processId)
        {
            var browserMessage = DocumentCacheById.GetValueOrDefault(processId);
            
            // For example, Google-Chrome lowers to google-chrome, maps to chrome and looks up the
            // key chrome; an unmapped Firefox lowers to firefox, which matches the lower-cased
            // keys DocumentExtension writes.
            if (browserMessage == null)
                browserMessage = DocumentCacheByProcessName.GetValueOrDefault(
                    (_mapProcessNames.GetValueOrDefault(processName.ToLower()) ?? processName).ToLower()
                );
                
            return browserMessage;
        }

        private void ServerStartCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StartSocketServer();
        }
    }
}
