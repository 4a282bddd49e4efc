/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into Activity
 * objects, and also lists the calendar folders a user can pick from. GetEvents first collects
 * Outlook categories as groups. It then filters each configured calendar to the from–to window,
 * walks the matching items with GetFirst/GetNext and clips each one to the window.
 * GetAllCalendarFolders walks the folder tree recursively and builds slash-separated paths. Both
 * methods release the COM objects they obtain as they finish with them, and release the
 * application object in a finally block; all member access goes through the reflection helpers at
 * the end.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ClientPlugins.Timelines.OutlookCalendar;

public static class OutlookCalendarImporter
{
    /// <summary>
    /// Returns one Activity per kept appointment, calendar by calendar in list order. getNewGroup
    /// and getNewActivity are factories, so the caller controls how groups and activities are
    /// created. dayStartShift is used only to decide which all-day events are kept.
    /// </summary>
    public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to,
        TimeSpan dayStartShift)
    {
        // Declared outside the try so the finally can release whatever instance was obtained, even
        // if a later step throws.
        object? application = null;
        try
        {
            try
            {
                try
                {
                    // Tries to attach to an Outlook that is already running; a COMException from
                    // either attempt here falls to the outer catch, which creates a new instance
                    // instead.
                    application = MarshalEx.GetActiveObject("Outlook.Application");
                }
                catch (FileNotFoundException x)
                {
                    // Only a FileNotFoundException whose message contains this text is logged and
                    // retried once; any other propagates to the caller.
                    if (!x.Message.Contains("Did you mean"))
                    {
                        throw;
                    }
                    ApplicationLog.WriteError(x);
                    application = MarshalEx.GetActiveObject("Outlook.Application");
                }
            }
            catch (COMException exception)
            {
                ApplicationLog.WriteError(exception);
                // GetTypeFromProgID yields null for an unregistered ProgID, and CreateInstance
                // then throws instead of continuing without an application.
                application = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")!);
            }
            var session = application!.GetProperty("Session");
            var events = new List<Activity>();
            var outlookGroups = new OutlookGroups();
            // The method name and argument come from the string table; the object returned
            // supplies the categories and, for calendars without an id, the default folder.
            var outlookNamespace = application.CallMethod(Strings.Lookup(37138), Strings.Lookup(37135));
            try
            {
                // Each Outlook category becomes a group named after it, so GetGroup can later
                // match an item's first category. A COMException keeps any groups already added
                // and lets the import go on.
                var outlookCategories = (System.Collections.IEnumerable)outlookNamespace.GetProperty("Categories");
                foreach (var category in outlookCategories)
                {
                    var group = getNewGroup();
                    group.Color = OutlookGroups.MapOutlookColorToColor((int)category.GetProperty("Color"));
                    group.DisplayName = category.GetProperty("Name").ToString();
                    group.SourceId = group.DisplayName;
                    group.DisplayKey = group.DisplayName;
                    outlookGroups.Add(group);
                }
                Marshal.ReleaseComObject(outlookCategories);
            }
            catch (COMException)
            {
            }
            // Outlook filter for items that overlap the window, starting no later than to and
            // ending no earlier than from. Both dates use the same looked-up format.
            var oFilter = "[Start] <= '" + to.ToString(Strings.Lookup(37606)) + "' AND [End] >= '" + from.ToString(Strings.Lookup(37606)) + "'";
            foreach (var cal in outlookCalendars)
            {
                // A calendar with no id means the namespace's default folder; otherwise the folder
                // is fetched from the session by its entry id.
                var calendarFolder = ((cal.OutlookCalendarId != null) ? session.CallMethod("GetFolderFromID", cal.OutlookCalendarId) : outlookNamespace.CallMethod("GetDefaultFolder", 9));
                var outlookCalendarItems = calendarFolder.CallMethod("Items");
                // Fallback group for this calendar. SetDefaultGroup replaces the previous
                // calendar's fallback, so GetGroup returns this group for items that have no
                // matching category.
                var outlookGroup = getNewGroup();
                outlookGroup.DisplayName = cal.Name;
                outlookGroup.DisplayKey = outlookGroup.DisplayName;
                outlookGroup.Color = cal.Color;
                outlookGroups.SetDefaultGroup(outlookGroup);
                outlookGroup.SourceId = cal.OutlookCalendarId;
                // Set before Restrict so the filtered collection is built from the sorted items
                // with recurrences included.
                outlookCalendarItems.CallMethod("Sort", "[Start]", false);
                outlookCalendarItems.SetProperty("IncludeRecurrences", true);
                var outlookCalendarItemsFiltered = outlookCalendarItems.CallMethod("Restrict", oFilter);
                var calendarItem = outlookCalendarItemsFiltered.CallMethod("GetFirst");
                // Cache of subject groups for one calendar only, so the same subject in two
                // calendars gets two separate group objects.
                var groupsBySubject = new Dictionary<string, Group>();
                while (calendarItem != null)
                {
                    var itemStart = (DateTime)calendarItem.GetProperty("Start");
                    var itemEnd = (DateTime)calendarItem.GetProperty("End");
                    var itemIsAllDayEvent = (bool)calendarItem.GetProperty("AllDayEvent");
                    // Timed items must overlap the window and have positive length, which
                    // re-checks the filter in code. All-day items are kept only when their
                    // converted start is at or before the shifted day start of from and their
                    // converted end is strictly after it, so an item ending exactly there is
                    // dropped.
                    if ((!itemIsAllDayEvent && itemStart <= to && itemEnd >= from && itemStart < itemEnd) || (itemIsAllDayEvent && (itemStart.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift)) && (itemEnd.FromUnshiftedDateTime() > from.AsStartDate(dayStartShift))))
                    {
                        var activityName = calendarItem.GetProperty("Subject").ToString();
                        var location = calendarItem.GetProperty("Location").ToString();
                        var displayNameNote = calendarItem.GetProperty(Strings.Lookup(37432)).ToString();
                        var entryId = calendarItem.GetProperty("EntryID").ToString();
                        var descriptionNote = calendarItem.GetProperty(Strings.Lookup(37443)).ToString();
                        var newEvent = getNewActivity();
                        newEvent.SourceId = entryId;
                        // Appends the looked-up note in parentheses only when it is non-empty; for
                        // example, subject "Review" with note "x" gives "Review (x)".
                        newEvent.DisplayName = activityName + (string.IsNullOrEmpty(displayNameNote) ? "" : (" (" + displayNameNote + ")"));
                        var groups = calendarItem.GetProperty("Categories").ToString();
                        if (useCategories)
                        {
                            // Only the first category in the item's list decides the group; see
                            // GetGroup.
                            newEvent.Group = outlookGroups.GetGroup(groups);
                        }
                        else
                        {
                            var groupName = activityName;
                            // Keys are lower-cased, so "Standup" and "standup" share one group,
                            // and its name and color come from whichever spelling appears first.
                            if (!groupsBySubject.ContainsKey(groupName.ToLower()))
                            {
                                var group = getNewGroup();
                                group.DisplayName = groupName;
                                group.DisplayKey = group.DisplayName;
                                group.Color = RandomColorGenerator.GetRandomColor(groupName);
                                group.SourceId = groupName;
                                groupsBySubject.Add(groupName.ToLower(), group);
                            }
                            newEvent.Group = groupsBySubject[groupName.ToLower()];
                        }
                        // With both values the result is "Location: " plus the location, a new
                        // line, then the note. With only one, that value appears alone, the
                        // location still prefixed. With neither, the result is an empty string.
                        var description = (!string.IsNullOrEmpty(location) || !string.IsNullOrEmpty(descriptionNote)) ? ((!string.IsNullOrEmpty(location)) ? ((!string.IsNullOrEmpty(descriptionNote)) ? ("Location: " + location + Environment.NewLine + descriptionNote) : ("Location: " + location)) : descriptionNote) : "";
                        newEvent.TooltipDescription = description;
                        newEvent.DetailsDescription = newEvent.DisplayName.GetPluginDetailsDescription(description);
                        newEvent.TooltipDescription = newEvent.DisplayName.GetPluginTooltipDescription(description);
                        // All-day events fill the whole window and are marked inactive. Timed
                        // events are clipped: 08:00–10:00 with a 09:00–17:00 window becomes
                        // 09:00–10:00.
                        if (itemIsAllDayEvent)
                        {
                            newEvent.StartTime = from;
                            newEvent.EndTime = to;
                            newEvent.IsActive = false;
                        }
                        else
                        {
                            newEvent.StartTime = ((from > itemStart) ? from : itemStart);
                            newEvent.EndTime = ((to < itemEnd) ? to : itemEnd);
                        }
                        events.Add(newEvent);
                    }
                    // Released before the next item is fetched, so only one item reference is held
                    // at a time.
                    Marshal.ReleaseComObject(calendarItem);
                    calendarItem = outlookCalendarItemsFiltered.CallMethod("GetNext");
                }
                Marshal.ReleaseComObject(outlookCalendarItems);
                Marshal.ReleaseComObject(calendarFolder);
            }
            Marshal.ReleaseComObject(outlookNamespace);
            Marshal.ReleaseComObject(session);
            return events.ToArray();
        }
        finally
        {
            // Stays null if every creation attempt threw, leaving nothing to release.
            if (application != null)
            {
                Marshal.ReleaseComObject(application);
            }
        }
    }

    /// <summary>
    /// Always starts a new Outlook instance rather than attaching to a running one. Returns the
    /// folders reached by the walk whose DefaultItemType is 1, each named by its path from the top,
    /// such as "Store/Calendar/Team".
    /// </summary>
    public static List<OutlookCalendarFolder> GetAllCalendarFolders()
    {
        object? application = null;
        try
        {
            application = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application")!);
            var session = application!.GetProperty("Session");
            var folders = session.GetProperty("Folders");
            var list = new List<OutlookCalendarFolder>();
            // Depth 0 is the top-level folder collection. The walk descends into every folder at
            // depths 0 and 1, but below that only into folders of type 1. For example, a store's
            // Inbox at depth 1 is entered, while its non-type-1 children at depth 2 are not.
            void AddToFolderList(List<OutlookCalendarFolder> folderList, string parentPath, object parentFolders, int depth)
            {
                var item = parentFolders.CallMethod("GetFirst");
                while (item != null)
                {
                    try
                    {
                        var defaultItemType = item.GetProperty("DefaultItemType");
                        var folderName = item.GetProperty("Name");
                        if ((int)defaultItemType == 1)
                        {
                            var entryId = item.GetProperty("EntryId");
                            // Top-level folders use their bare name, and deeper ones are appended
                            // to the parent path with "/". The recursive call passes the same path
                            // down as the new parent.
                            folderList.Add(new OutlookCalendarFolder
                            {
                                Name = (string.IsNullOrEmpty(parentPath) ? folderName.ToString() : (parentPath + "/" + ((folderName != null) ? folderName.ToString() : null))),
                                Id = entryId.ToString()
                            });
                        }
                        var subFolders = item.GetProperty("Folders");
                        if ((int)defaultItemType == 1 || depth <= 1)
                        {
                            AddToFolderList(folderList, (string.IsNullOrEmpty(parentPath) ? folderName.ToString() : (parentPath + "/" + ((folderName != null) ? folderName.ToString() : null))), subFolders, depth + 1);
                        }
                        Marshal.ReleaseComObject(subFolders);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one folder is logged and skipped; the finally still
                        // releases it and moves to the next sibling, so the walk continues.
                        ApplicationLog.WriteError(ex);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(item);
                        item = parentFolders.CallMethod("GetNext");
                    }
                }
            }
            AddToFolderList(list, "", folders, 0);
            Marshal.ReleaseComObject(folders);
            Marshal.ReleaseComObject(session);
            return list;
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
    /// These helpers forward to Type.InvokeMember on the object's runtime type, so names resolve at
    /// call time and an unknown member throws from InvokeMember.
    /// </summary>
    private static object? CallMethod(this object target, string name, params object[] args)
    {
        return InvokeMember(target, name, BindingFlags.InvokeMethod, args);
    }

    private static object? GetProperty(this object target, string name)
    {
        return InvokeMember(target, name, BindingFlags.GetProperty);
    }

    private static void SetProperty(this object target, string name, object value)
    {
        InvokeMember(target, name, BindingFlags.SetProperty, value);
    }

    private static object? InvokeMember(object target, string name, BindingFlags flags, params object[] args)
    {
        return target.GetType().InvokeMember(name, flags, null, target, args);
    }
}
