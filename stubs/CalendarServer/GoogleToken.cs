// Stand-in of the Google sign-in: stores the token that the sign-in would have kept in the plug-in's token store.
using System;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;

namespace CalendarServer
{
    public static class GoogleToken
    {
        public static void Store(string contentDir, string timelineKey)
        {
            var token = new TokenResponse
            {
                AccessToken = "local-" + timelineKey,
                TokenType = "Bearer",
                ExpiresInSeconds = (long)TimeSpan.FromDays(3650).TotalSeconds,
                IssuedUtc = DateTime.UtcNow,
                Scope = "https://www.googleapis.com/auth/calendar.readonly"
            };
            new FileDataStore(contentDir, true).StoreAsync(timelineKey, token).Wait();
        }
    }
}
