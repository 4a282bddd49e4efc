/*
 * Carries one time zone string as an immutable record with value equality.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;

public record Office365TimeZoneSetting(string TimeZone);
