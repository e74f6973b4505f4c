// Client of SharePoint's Copy web service (copy.asmx), written by hand in the form of a generated
// web reference: document/literal SOAP with wrapped parameters, and the types it carries.
namespace SharePointService.CopyServ
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [WebServiceBinding(Name = "CopySoap", Namespace = Copy.Namespace)]
    public class Copy : SoapHttpClientProtocol
    {
        /// <summary>
        /// Public because the XmlType attributes on FieldInformation, CopyResult and the two enums
        /// refer to it from outside this class.
        /// </summary>
        public const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        public Copy()
        {
            // The default endpoint comes from the application settings; assigning Url afterwards
            // points the client at another site.
            this.Url = Properties.Settings.Default.DotNetService_tstwcacm100_Copy;
        }

        /// <summary>
        /// The SOAPAction is the namespace followed by the method name, and Wrapped puts the four
        /// arguments as child elements of one CopyIntoItems element.
        /// </summary>
        [SoapDocumentMethod(Namespace + "CopyIntoItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, byte[] Stream, out CopyResult[] Results)
        {
            // Invoke returns the return value first and then the out parameters in declaration
            // order, so index 0 is the uint result and index 1 the per-destination results.
            object[] results = this.Invoke("CopyIntoItems", new object[] { SourceUrl, DestinationUrls, Fields, Stream });
            Results = (CopyResult[])results[1];
            return (uint)results[0];
        }
    }

    [XmlType(Namespace = Copy.Namespace)]
    public class FieldInformation
    {
        /// <summary>
        /// Each property is serialized as an attribute of the FieldInformation element, not as a
        /// child element.
        /// </summary>
        [XmlAttribute]
        public FieldType Type { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string InternalName { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    [XmlType(Namespace = Copy.Namespace)]
    public class CopyResult
    {
        [XmlAttribute]
        public CopyErrorCode ErrorCode { get; set; }

        [XmlAttribute]
        public string ErrorMessage { get; set; }
    }

    [XmlType(Namespace = Copy.Namespace)]
    public enum FieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed,
        Threading, Guid, MultiChoice, GridChoice, Calculated, File, Attachments, User, Recurrence, CrossProjectLink,
        ModStat, AllDayEvent, Error
    }

    [XmlType(Namespace = Copy.Namespace)]
    public enum CopyErrorCode
    {
        /// <summary>
        /// XmlSerializer maps these members by name, so an error code that is not listed here makes
        /// deserializing the response fail.
        /// </summary>
        Success, DestinationInvalid, DestinationMWS, SourceInvalid, DestinationCheckedOut, InvalidUrl, Unknown
    }
}
