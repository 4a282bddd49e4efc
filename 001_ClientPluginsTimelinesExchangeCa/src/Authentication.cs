/*
 * Acquires Microsoft Graph tokens through MSAL as a public client, either by interactive sign-in
 * or silently from a saved token cache, and passes each result with the serialized cache to the
 * shared Office365Credentials. RefreshTokenSilentlyAsync first copies the saved cache into
 * tokenCacheBytes. OnBeforeAccess loads those bytes into MSAL's cache, and OnAfterAccess writes a
 * changed cache back to the same field before SetGlobalCredentials reads it. A silent attempt that
 * needs user interaction falls back to interactive sign-in; other errors are only logged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string ReplyUri = "http://localhost";
        /// <summary>
        /// openid and offline_access are standard OpenID Connect scopes; offline_access asks for a
        /// refresh token so that later silent renewals can succeed.
        /// </summary>
        public static string[] GraphScopes = new[] {"User.Read", "Calendars.Read", "openid", "offline_access"};
    }

    public class Office365Authentication
    {
        readonly Office365Credentials globalCredentials;

        /// <summary>
        /// Shared by the cache callbacks and the credential save; null means there is no cache to
        /// load.
        /// </summary>
        byte[] tokenCacheBytes = null;
        const string cacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.globalCredentials = globalCredentials;
        }
        
        public async Task AuthenticateAsync()
        {
            var clientapp = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            
            // No before-access handler is attached, so interactive sign-in starts from an empty
            // MSAL cache, and the bytes passed on are whatever OnAfterAccess captured, or the
            // field's earlier value if nothing changed.
            clientapp.UserTokenCache.SetAfterAccess(OnAfterAccess);

            var authResult = await clientapp.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                .ExecuteAsync();
            
            globalCredentials.SetGlobalCredentials(authResult, tokenCacheBytes, cacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                tokenCacheBytes = globalCredentials.SerializedTokenCache;
                if (shouldAuthenticate)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    var clientapp = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                        .WithRedirectUri(AuthenticationConstants.ReplyUri)
                        .Build();
                    
                    clientapp.UserTokenCache.SetBeforeAccess(OnBeforeAccess);

                    var account = await clientapp.GetAccountsAsync().ConfigureAwait(false);
                    
                    // Registered only after the account lookup, so only token acquisition can
                    // update tokenCacheBytes; account.FirstOrDefault() is null when the cache
                    // holds no account.
                    clientapp.UserTokenCache.SetAfterAccess(OnAfterAccess);

                    var authResult = await clientapp.AcquireTokenSilent(AuthenticationConstants.GraphScopes, account.FirstOrDefault())
                        .ExecuteAsync();

                    globalCredentials.SetGlobalCredentials(authResult, tokenCacheBytes, cacheFormat);
                }
            }
            catch (Exception ex)
            {
                if (ex is MsalUiRequiredException)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    ApplicationLog.WriteError(ex);
                }
            }
        }

        void OnBeforeAccess(TokenCacheNotificationArgs args)
        {
            if (tokenCacheBytes != null)
            {
                try
                {
                    // MSAL v3 is tried first, then ADAL v3; if both fail, both errors are logged
                    // and the cache is left as it was.
                    args.TokenCache.DeserializeMsalV3(tokenCacheBytes, false);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    try
                    {
                        args.TokenCache.DeserializeAdalV3(tokenCacheBytes);
                    }
                    catch (Exception e)
                    {
                        ApplicationLog.WriteError(e);
                    }
                }
            }
        }

        void OnAfterAccess(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                tokenCacheBytes = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
