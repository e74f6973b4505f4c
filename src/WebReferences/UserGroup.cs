// Client of SharePoint's UserGroup web service (usergroup.asmx), written by hand in the form of a
// generated web reference: document/literal SOAP with wrapped parameters.
namespace SharePointService.usergroup
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;

    [WebServiceBinding(Name = "UserGroupSoap", Namespace = UserGroup.Namespace)]
    public class UserGroup : SoapHttpClientProtocol
    {
        private const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/directory/";

        public UserGroup()
        {
            this.Url = Properties.Settings.Default.DotNetService_usergroup_UserGroup;
        }

        [SoapDocumentMethod(Namespace + "GetUserInfo", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserInfo(string userLoginName)
        {
            object[] results = this.Invoke("GetUserInfo", new object[] { userLoginName });
            return (XmlNode)results[0];
        }
    }
}
