using System;
using System.CodeDom.Compiler;
using System.Resources;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    private const int ResolveFileMaxRetryAttempts = 3;

    private CachedDocument? check;

    public int _retryCount;

    public void Cache(
        ApplicationInfo applicationInfo,
        DocumentInfo documentInfo)
    {
        check = new CachedDocument(
            applicationInfo: applicationInfo,
            document: documentInfo,
            documentCacheOption: DocumentCacheOption.OnlySource);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (check.IsNull())
        {
            return null;
        }

        if (check!.MatchesApplication(applicationInfo))
        {
            return check.Document;
        }
        else
        {
            this.check = null;
            this._retryCount = 0;
            return null;
        }
    }

    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            check = null;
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
