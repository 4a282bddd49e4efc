/*
 * Fixed property names under which an Exchange calendar timeline saves and reads its color, its
 * calendar id and the token data from sign-in. A timeline saved under one name can only be read
 * back under the same name.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar.Localization;

/// <summary>The names under which an Exchange calendar timeline keeps its properties.</summary>
public static class Strings
{
    public const string SourceTimeline_Color_PropertyName = "Color";
    public const string SourceTimeline_AccessToken_PropertyName = "AccessToken";
    public const string SourceTimeline_SerializedTokenCache_PropertyName = "SerializedTokenCache";
    public const string SourceTimeline_ValidUntilUtc_PropertyName = "ValidUntilUtc";
    public const string SourceTimeline_SerializedTokenCacheFormat_PropertyName = "SerializedTokenCacheFormat";
    public const string SourceTimeline_ExchangeCalendarId_PropertyName = "ExchangeCalendarId";
}
