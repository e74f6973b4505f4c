// Client of SharePoint's Lists web service (lists.asmx), written by hand in the form of a
// generated web reference: document/literal SOAP with wrapped parameters.
namespace SharePointService.lists
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;

    [WebServiceBinding(Name = "ListsSoap", Namespace = Lists.Namespace)]
    public class Lists : SoapHttpClientProtocol
    {
        /// <summary>
        /// This is both the SOAPAction prefix and the namespace of the request and response
        /// elements, the same one the Copy client uses.
        /// </summary>
        private const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/";

        public Lists()
        {
            this.Url = Properties.Settings.Default.DotNetService_lists_Lists;
        }

        /// <summary>
        /// query, viewFields and queryOptions are XmlNode so that CAML fragments are sent as XML
        /// elements rather than as escaped text.
        /// </summary>
        [SoapDocumentMethod(Namespace + "GetListItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            object[] results = this.Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID });
            // The result is the raw response XML, and the row elements have to be parsed out of it
            // by the caller.
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod(Namespace + "GetListAndView", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListAndView(string listName, string viewName)
        {
            object[] results = this.Invoke("GetListAndView", new object[] { listName, viewName });
            return (XmlNode)results[0];
        }

        /// <summary>
        /// updates carries a CAML Batch of Method elements, and the returned node holds one Result
        /// for each Method.
        /// </summary>
        [SoapDocumentMethod(Namespace + "UpdateListItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            object[] results = this.Invoke("UpdateListItems", new object[] { listName, updates });
            return (XmlNode)results[0];
        }
    }
}
