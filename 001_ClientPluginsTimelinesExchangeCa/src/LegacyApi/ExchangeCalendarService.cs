/*
 * Fetches calendar items in a date range from an Exchange Web Services SOAP endpoint over
 * basic-authenticated HTTPS. GetCalendarItems sets up a WCF client and a calendar view, and
 * CalendarItemsInternal then sends a FindItem request against the calendar folder. It unpacks only
 * the first response message: a failure there becomes an exception, and no matches become an empty
 * array.
 */
using Exchange365WS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var exchangeServiceEndpoint = new Uri(x.jn(31263));
            var binding = new BasicHttpBinding();
            // Transport mode needs an HTTPS address, and Basic credentials travel in the HTTP
            // header, so they depend on TLS for protection.
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            var epAddress = new EndpointAddress(exchangeServiceEndpoint);
            var client = new ExchangeServicePortTypeClient(binding, epAddress);

            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            var request = new CalendarViewType()
            {
                StartDate = from,
                EndDate = to
            };

            // The result is capped at 1000 items. The Specified flag must be set, or the
            // serializer leaves the cap out of the request.
            request.MaxEntriesReturned = 1000;
            request.MaxEntriesReturnedSpecified = true;

            return CalendarItemsInternal(client, request);
        }

        private static IEnumerable<CalendarItemType> CalendarItemsInternal(ExchangeServicePortTypeClient client, CalendarViewType calendarView)
        {
            var findItemRequest = new FindItemType
            {
                Item = calendarView,
                ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.AllProperties },
                ParentFolderIds = new[] { new DistinguishedFolderIdType() },
                Traversal = ItemQueryTraversalType.Shallow,
            };

            ((DistinguishedFolderIdType)findItemRequest.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;

            // The null arguments leave the optional SOAP headers unset, and times come back with
            // seconds precision.
            var request = new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, findItemRequest);
            var response = client.FindItem(request);

            // Only the first response message is checked, because the request names a single
            // folder.
            if (response.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception(string.Format(x.jn(32280), response.FindItemResponse1.ResponseMessages.Items[0].ResponseCode, response.FindItemResponse1.ResponseMessages.Items[0].MessageText));
            }

            var responseMessage = (FindItemResponseMessageType)response.FindItemResponse1.ResponseMessages.Items[0];

            var items = (ArrayOfRealItemsType)responseMessage.RootFolder.Item;
            // Items is null when nothing falls in the range, so an empty array is returned instead
            // of null.
            if (items.Items == null)
                return new CalendarItemType[0];

            // Cast is lazy, so a non-calendar item would throw only when the caller enumerates the
            // result.
            return items.Items.Cast<CalendarItemType>();
        }
    }
}
