// Client proxy of the Exchange Web Services FindItem operation: only the types and members the legacy client uses.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Exchange365WS
{
    /// <summary>
    /// XML namespaces of the Exchange Web Services schema: Types holds items, folders and SOAP
    /// headers, Messages holds the request and response wrappers. XmlSerializer matches elements by
    /// name and namespace, so each type below must carry the namespace its element has in the XML.
    /// </summary>
    internal static class Ns
    {
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    }

    /// <summary>
    /// ConfigurationName is the name under which a WCF configuration file would find this contract;
    /// the client below takes its binding and address in code instead.
    /// </summary>
    [ServiceContract(Namespace = Ns.Messages, ConfigurationName = "Exchange365WS.ExchangeServicePortType")]
    public interface ExchangeServicePortType
    {
        /// <summary>
        /// ReplyAction "*" accepts a reply with any action. XmlSerializerFormat makes WCF serialize
        /// with XmlSerializer, so the XmlType, XmlElement and XmlAttribute attributes below shape
        /// the XML, and SupportFaults extends that to SOAP faults.
        /// </summary>
        [OperationContract(Action = Ns.Messages + "/FindItem", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        FindItemResponse FindItem(FindItemRequest request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Channel is built by ClientBase from the binding and address given to the constructor;
        /// the call blocks until the reply arrives or the binding's timeout passes.
        /// </summary>
        public FindItemResponse FindItem(FindItemRequest request) => Channel.FindItem(request);
    }

    /// <summary>
    /// With IsWrapped false, the FindItem element goes straight into the SOAP body with no extra
    /// wrapper element, and each MessageHeader field becomes its own SOAP header.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class FindItemRequest
    {
        [MessageHeader(Namespace = Ns.Types)]
        public ExchangeImpersonationType ExchangeImpersonation;

        [MessageHeader(Namespace = Ns.Types)]
        public MailboxCultureType MailboxCulture;

        [MessageHeader(Namespace = Ns.Types)]
        public RequestServerVersion RequestServerVersion;

        [MessageHeader(Namespace = Ns.Types)]
        public TimeZoneContextType TimeZoneContext;

        [MessageHeader(Namespace = Ns.Types)]
        public DateTimePrecisionType DateTimePrecision;

        [MessageHeader(Namespace = Ns.Types)]
        public ManagementRoleType ManagementRole;

        [MessageBodyMember(Namespace = Ns.Messages, Order = 0)]
        public FindItemType FindItem;

        public FindItemRequest()
        {
        }

        public FindItemRequest(ExchangeImpersonationType exchangeImpersonation, MailboxCultureType mailboxCulture,
            RequestServerVersion requestServerVersion, TimeZoneContextType timeZoneContext, DateTimePrecisionType dateTimePrecision,
            ManagementRoleType managementRole, FindItemType findItem)
        {
            ExchangeImpersonation = exchangeImpersonation;
            MailboxCulture = mailboxCulture;
            RequestServerVersion = requestServerVersion;
            TimeZoneContext = timeZoneContext;
            DateTimePrecision = dateTimePrecision;
            ManagementRole = managementRole;
            FindItem = findItem;
        }
    }

    [MessageContract(IsWrapped = false)]
    public class FindItemResponse
    {
        /// <summary>
        /// Name maps the body element FindItemResponse onto this field, because C# does not let a
        /// member have the same name as its enclosing class.
        /// </summary>
        [MessageBodyMember(Name = "FindItemResponse", Namespace = Ns.Messages, Order = 0)]
        public FindItemResponseType FindItemResponse1;
    }

    // Optional SOAP headers: the legacy client sends none of them.
    [XmlType(Namespace = Ns.Types)]
    public class ExchangeImpersonationType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class MailboxCultureType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class RequestServerVersion
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class TimeZoneContextType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class ManagementRoleType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DateTimePrecisionType
    {
        Seconds,
        Milliseconds
    }

    /// <summary>
    /// The Order values fix the element sequence as ItemShape, then CalendarView, then
    /// ParentFolderIds. Traversal is a non-nullable enum with no Specified flag, so it is always
    /// written and is Shallow unless set.
    /// </summary>
    [XmlType(Namespace = Ns.Messages)]
    public class FindItemType
    {
        [XmlElement(Order = 0)]
        public ItemResponseShapeType ItemShape;

        /// <summary>
        /// Only a CalendarViewType instance is mapped here, and it is written as a CalendarView
        /// element. The field's declared type is the abstract base.
        /// </summary>
        [XmlElement("CalendarView", typeof(CalendarViewType), Order = 1)]
        public BasePagingType Item;

        /// <summary>
        /// The list is written as a ParentFolderIds element, with each entry written as a
        /// DistinguishedFolderId child in the types namespace.
        /// </summary>
        [XmlArray(Order = 2)]
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.Types, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;

        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(CalendarViewType))]
    public abstract class BasePagingType
    {
        [XmlAttribute]
        public int MaxEntriesReturned;

        /// <summary>
        /// XmlSerializer writes MaxEntriesReturned only when this flag is true, by the XSpecified
        /// naming rule. While the flag keeps its default of false, the attribute is left out even
        /// if a count was set. XmlIgnore keeps the flag itself out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;
    }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarViewType : BasePagingType
    {
        /// <summary>
        /// XmlSerializer writes these as xs:dateTime, and the value's Kind decides the suffix: Utc
        /// gets Z, Local gets its offset, and Unspecified gets none.
        /// </summary>
        [XmlAttribute]
        public DateTime StartDate;

        [XmlAttribute]
        public DateTime EndDate;
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(DistinguishedFolderIdType))]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = Ns.Types)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum DistinguishedFolderIdNameType
    {
        /// <summary>
        /// XmlSerializer writes the member name itself as the attribute value, so the lowercase
        /// names are what appear on the wire, as in Id="calendar".
        /// </summary>
        calendar,
        inbox
    }

    [XmlType(Namespace = Ns.Types)]
    public enum ItemQueryTraversalType
    {
        Shallow,
        SoftDeleted,
        Associated
    }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ns.Messages)]
    public class ArrayOfResponseMessagesType
    {
        /// <summary>
        /// Each FindItemResponseMessage element is read as a FindItemResponseMessageType, so
        /// entries can be cast to that subclass to reach RootFolder.
        /// </summary>
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        public ResponseMessageType[] Items;
    }

    [XmlType(Namespace = Ns.Messages)]
    [XmlInclude(typeof(FindItemResponseMessageType))]
    public class ResponseMessageType
    {
        /// <summary>
        /// ResponseCode and MessageText are child elements, while ResponseClass is an attribute
        /// with the values Success, Warning or Error.
        /// </summary>
        public string MessageText;

        public string ResponseCode;

        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ns.Types)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error
    }

    [XmlType(Namespace = Ns.Messages)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = Ns.Types)]
    public class FindItemParentType
    {
        /// <summary>
        /// Only an Items child is mapped, and it becomes an ArrayOfRealItemsType. XmlSerializer
        /// skips child elements it has no mapping for, so Item stays null when Items is absent.
        /// </summary>
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ArrayOfRealItemsType
    {
        /// <summary>
        /// Only CalendarItem elements become entries. The array is typed as ItemType, so readers
        /// cast an entry to CalendarItemType to get Start, End, IsAllDayEvent and Location.
        /// </summary>
        [XmlElement("CalendarItem", typeof(CalendarItemType))]
        public ItemType[] Items;
    }

    [XmlType(Namespace = Ns.Types)]
    [XmlInclude(typeof(CalendarItemType))]
    public class ItemType
    {
        public ItemIdType ItemId;

        public string Subject;

        /// <summary>
        /// Categories is read as a Categories element that holds one String child per category.
        /// </summary>
        [XmlArrayItem("String", IsNullable = false)]
        public string[] Categories;
    }

    [XmlType(Namespace = Ns.Types)]
    public class ItemIdType
    {
        [XmlAttribute]
        public string Id;
    }

    [XmlType(Namespace = Ns.Types)]
    public class CalendarItemType : ItemType
    {
        public DateTime Start;

        public DateTime End;

        /// <summary>
        /// A non-nullable field keeps its default when its element is missing, so an item without
        /// IsAllDayEvent counts as not all-day.
        /// </summary>
        public bool IsAllDayEvent;

        public string Location;
    }
}
