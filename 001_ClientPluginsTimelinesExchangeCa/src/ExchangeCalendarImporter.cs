/*
 * Turns calendar entries into timeline activities for a from–to window. GetEvents picks the
 * source. If the timeline's properties hold both a password entry and a domain entry, it decrypts
 * the password and queries ExchangeCalendarService. Otherwise, if the timeline has an access
 * token, it queries Office365CalendarService for the items and the mailbox time zone, blocking on
 * both tasks. Each source feeds its own MapToActivities overload, which creates one group shared
 * by all returned activities. All-day events are kept only when they start at the shifted day
 * start and then span the whole window; timed events are clamped to the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
	public static Activity[] GetEvents(
		ExchangeCalendarTimeline timeline,
		Func<Group> getNewGroup,
		Func<Activity> getNewActivity,
		DateTime from,
		DateTime to,
		Office365CalendarService office365CalenderService,
		Func<string, string> decryptPassword,
		TimeSpan dayStartShift)
	{
		if (timeline.Properties.TryGetValue(Keys.MailPasswordName, out var passwordNameObject))
		{
			if (timeline.Properties.TryGetValue(Keys.MailDomainName, out var passwordDomain))
			{
				var mailDomain = (string)passwordDomain;
				// The query window is widened by one day on each side so events that cross the
				// boundaries are returned; the mapping step then clamps them. For example, from
				// Mon 00:00 and to Tue 00:00 request Sun 00:00 to Wed 00:00.
				var calendarItems = ExchangeCalendarService.GetCalendarItems(mailDomain, decryptPassword((string)passwordNameObject), from.AddDays(-1), to.AddDays(+1));
				return MapToActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
			}
		}

		if (timeline.AccessToken != null)
		{
			// Result blocks the calling thread until each task finishes, so GetEvents stays
			// synchronous.
			var calItems = office365CalenderService.GetCalendarItems(from.AddDays(-1), to.AddDays(+1), timeline).Result;
			var timeZone = office365CalenderService.GetTimezoneSetting(timeline).Result;
			return MapToActivities(getNewActivity, getNewGroup, calItems, from, to, dayStartShift, timeZone);
		}

		// Reached when the properties lack either the password or the domain key and there is no
		// access token.
		throw new Exception("No password in timeline nor modern auth present");
	}

	private static Activity[] MapToActivities(
		Func<Activity> getNewActivity,
		Func<Group> getNewGroup,
		Office365CalendarItem[] events,
		DateTime from,
		DateTime to,
		TimeSpan dayStartShift,
		Office365TimeZoneSetting timeZone)
	{
		var result = new List<Activity>();
		// Turns the mailbox's zone id into a TimeZoneInfo used below to find the UTC offset of
		// each event's wall-clock times.
		var zone = TimeZoneInfo.FindSystemTimeZoneById(timeZone.TimeZone);

		// One group per call, assigned to every activity this method returns.
		var group = getNewGroup();
		group.SourceId = "";
		group.Color = ColorHelper.RgbValuesToColor(66, 134, 244);
		group.DisplayName = "";
		group.DisplayKey = group.DisplayName;

		foreach (var calendarItem in events)
		{
			if (calendarItem.isAllDay)
			{
				if (from.GetShiftedTime(dayStartShift) != calendarItem.start.dateTime)
				{
					continue;
				}
			}

			var startOffset = zone.GetUtcOffset(calendarItem.start.dateTime);
			// The offset is added to the wall-clock time and the result carries that same offset.
			// For example, with a +02:00 zone, a start of 10:00 becomes 12:00+02:00.
			var startUtc = new DateTimeOffset(calendarItem.start.dateTime.Add(startOffset), startOffset);
			var endOffset = zone.GetUtcOffset(calendarItem.end.dateTime);
			var endUtc = new DateTimeOffset(calendarItem.end.dateTime.Add(endOffset), endOffset);

			// Both day-view bounds take the event start's offset, so they are compared against
			// startUtc and endUtc with matching offsets.
			var startOnDayView = new DateTimeOffset(from.GetShiftedTime(dayStartShift), startUtc.Offset);
			var endOnDayView = new DateTimeOffset(to.GetShiftedTime(dayStartShift), startUtc.Offset);

			if (!calendarItem.isAllDay)
			{
				// Timed events that end before the window opens or start after it closes are
				// dropped. Events that only touch a boundary are kept.
				if (startUtc > endOnDayView || endUtc < startOnDayView)
				{
					continue;
				}
			}

			var activity = getNewActivity();
			activity.SourceId = calendarItem.id;
			// Produces "Subject (Location) [Cat1, Cat2]". Each suffix is left out when its value
			// is empty.
			activity.DisplayName = calendarItem.subject +
			                       (string.IsNullOrEmpty(calendarItem.location.displayName)
				                       ? ""
				                       : $" ({calendarItem.location.displayName})") +
			                       (calendarItem.categories != null && calendarItem.categories.Count > 0
				                       ? $" [{string.Join(", ", calendarItem.categories)}]"
				                       : "");
			var detailsDescription = calendarItem.subject;
			activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(detailsDescription);
			activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(detailsDescription);
			activity.Group = group;
			if (calendarItem.isAllDay)
			{
				// All-day events are stretched over the whole requested window and marked
				// inactive.
				activity.StartTime = from;
				activity.EndTime = to;
				activity.IsActive = false;
			}
			else
			{
				// Clamps to the overlap: the later of the two starts and the earlier of the two
				// ends.
				activity.StartTime = startUtc > startOnDayView ? startUtc : startOnDayView;
				activity.EndTime = endUtc < endOnDayView ? endUtc : endOnDayView;
			}

			result.Add(activity);
		}

		return result.ToArray();
	}


	/// <summary>
	/// Legacy overload for items from ExchangeCalendarService. Item times are converted with
	/// ToLocalTime and compared directly against from and to. Unlike the Office 365 overload, there
	/// is no overlap filter before clamping.
	/// </summary>
	private static Activity[] MapToActivities(
		Func<Activity> getNewActivity,
		Func<Group> getNewGroup,
		CalendarItemType[] calItems,
		DateTime from,
		DateTime to,
		TimeSpan dayStartShift)
	{
		var result = new List<Activity>();

		var group = getNewGroup();
		group.SourceId = "";
		group.Color = ColorHelper.RgbValuesToColor(66, 134, 244);
		group.DisplayName = "";
		group.DisplayKey = group.DisplayName;


		foreach (var calendarItem in calItems)
		{
			if (calendarItem.IsAllDayEvent)
			{
				// An all-day item is kept only when its local start equals the shifted start of
				// the requested day.
				if (from.GetShiftedTime(dayStartShift) != calendarItem.Start.ToLocalTime())
				{
					continue;
				}
			}

			var activity = getNewActivity();
			activity.SourceId = calendarItem.ItemId.Id;
			activity.DisplayName = calendarItem.Subject +
			                       (string.IsNullOrEmpty(calendarItem.Location)
				                       ? ""
				                       : $" ({calendarItem.Location})") +
			                       ((calendarItem.Categories == null || calendarItem.Categories.Length == 0)
				                       ? ""
				                       : $" [{string.Join(", ", calendarItem.Categories)}]");
			var detailsDescription = calendarItem.Subject;
			activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(detailsDescription);
			activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(detailsDescription);
			activity.Group = group;
			if (calendarItem.IsAllDayEvent)
			{
				activity.StartTime = from;
				activity.EndTime = to;
				activity.IsActive = false;
			}
			else
			{
				// Clamps to the window. For example, from 09:00 and an item from 08:00 to 10:00
				// give 09:00 to 10:00.
				activity.StartTime = from > calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime();
				activity.EndTime = to < calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime();
			}

			result.Add(activity);
		}

		return result.ToArray();
	}
}
