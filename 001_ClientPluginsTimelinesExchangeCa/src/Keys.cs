namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>The properties of a legacy timeline that signs in to Exchange with a password.</summary>
public static class Keys
{
    public const string MailPasswordName = "MailPassword";
    public const string MailDomainName = "MailDomain";
}
