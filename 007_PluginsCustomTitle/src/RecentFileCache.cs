/*
 * Remembers one resolved document for one application window, along with a count of failed jump
 * list attempts. A caller first asks the cache for a document; if the window or application no
 * longer matches, the entry is dropped and the count is reset. On each failed resolution the
 * caller bumps the count, which clears the entry, and gives up once the count exceeds the limit.
 */
using System;
using System.CodeDom.Compiler;
using System.Resources;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    /// <summary>
    /// Gives up after more than three failures, that is, on the fourth.
    /// </summary>
    private const int ResolveFileMaxRetryAttempts = 3;

    private CachedDocument? cachedDocument;

    public int _retryCount;

    public void Cache(
        ApplicationInfo applicationInfo,
        DocumentInfo documentInfo)
    {
        cachedDocument = new CachedDocument(
            applicationInfo: applicationInfo,
            document: documentInfo,
            documentCacheOption: DocumentCacheOption.OnlySource);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (cachedDocument.IsNull())
        {
            return null;
        }

        // The same window handle, a positive IsUpToDate, and a match in the base class are all
        // needed to reuse the document.
        if (cachedDocument!.MatchesApplication(applicationInfo))
        {
            return cachedDocument.Document;
        }
        else
        {
            this.cachedDocument = null;
            this._retryCount = 0;
            return null;
        }
    }

    /// <summary>
    /// Passing false only reads the state. Each true call clears the cached document and counts a
    /// failure: counts 1 to 3 return false, and 4 returns true.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            cachedDocument = null;
            _retryCount++;
        }
        return _retryCount > ResolveFileMaxRetryAttempts;
    }

    internal class CachedDocument : DocumentCache
    {
        public nint WindowHandle { get; set; }

        public CachedDocument(ApplicationInfo applicationInfo, DocumentInfo document, DocumentCacheOption documentCacheOption) : base(applicationInfo, document, documentCacheOption)
        {
            WindowHandle = applicationInfo.WindowHandle;
        }

        public bool MatchesApplication(ApplicationInfo applicationInfo)
        {
            if (IsUpToDate() && applicationInfo.WindowHandle.Equals(WindowHandle))
            {
                return base.IsMatch(applicationInfo);
            }
            return false;
        }
    }
}
