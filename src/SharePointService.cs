/*
 * Runs query, update and delete operations against a SharePoint document library through its SOAP
 * web services and returns the service response wrapped in a ResultMessage. Each operation is
 * deserialized with connection details and a library name, then reads a lazily built Connection
 * that creates credentialed proxies for the Lists and Copy services. The update and delete paths
 * first call GetListAndView to learn the view name and list version, build a CAML Batch element of
 * Method commands, and send it with UpdateListItems. SOAP faults from the service are rethrown as
 * ServiceException with the fault detail in the message.
 */
namespace SharePointService {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Shared state for every operation: where the site is, whose credentials to use and which
    /// library to act on; the DataMember names are the keys expected in the serialized request.
    /// </summary>
    [DataContract]
    class BaseOperation {

        private string url;
        private string username;
        private string password;
        private string domainName;
        private string site;
        private string library;

        [DataMember(Name="url")]
        public string Url
        {
            get { return url; }
            set { this.url = value; }
        }

        [DataMember(Name="username")]
        public string Username
        {
            get { return username; }
            set { this.username = value; }
        }

        [DataMember(Name="password")]
        public string Password
        {
            get { return password; }
            set { this.password = value; }
        }

        [DataMember(Name="domain")]
        public string DomainName
        {
            get { return domainName; }
            set { this.domainName = value; }
        }

        [DataMember(Name="site")]
        public string Site
        {
            get { return site; }
            set { this.site = value; }
        }

        [DataMember(Name="library")]
        public string Library
        {
            get { return library; }
            set { this.library = value; }
        }

        /// <summary>
        /// The Connection is built on first read and cached, so Url, Site and the credential fields
        /// must be set before then; later changes to them do not reach the cached instance.
        /// </summary>
        public Connection Connection
        {
            get
            {
                if (conn == null)
                {
                    conn = new Connection(Url, Site, Username, Password, DomainName);
                }
                return conn;
            }
        }

        private Connection conn = null;

        /// <summary>
        /// These methods are not virtual. The execute methods in derived classes hide these, so
        /// a call made through a BaseOperation reference runs this version and reports success.
        /// </summary>
        public ResultMessage execute()
        {
            return ResultMessage.GetSuccessMessage();
        }

        public ResultMessage execute(byte[] arr)
        {
            return ResultMessage.GetSuccessMessage();
        }

        public byte[] executeDownload()
        {
            return null;
        }

        /// <summary>
        /// Joins the library name onto the site URL that Connection derives from Url and Site.
        /// </summary>
        public string GetLibraryURL()
        {
            return Utilities.CombineUri(Connection.GetSiteURL(), this.Library);
        }
    }

    /// <summary>
    /// Holds the endpoint and credentials, and creates a fresh web service proxy on each Get call
    /// rather than reusing one.
    /// </summary>
    class Connection
    {
        public string Url
        {
            get { return url; }
            set { this.url = value; }
        }

        public string Username
        {
            get { return username; }
            set { this.username = value; }
        }

        public string Password
        {
            get { return password; }
            set { this.password = value; }
        }

        public string DomainName
        {
            get { return domainName; }
            set { this.domainName = value; }
        }
        public string Site
        {
            get { return site; }
            set { this.site = value; }
        }

        public Connection(string url, string site, string username, string password, string domainName)
        {
            this.Url = url;
            this.Site = site;
            this.Username = username;
            this.Password = password;
            this.DomainName = domainName;
        }

        public CopyServ.Copy GetCopyService()
        {
            CopyServ.Copy copy = new CopyServ.Copy();
            // The Copy service lives under the site's _vti_bin folder, so the site URL is resolved
            // first.
            copy.Url = Utilities.CombineUri(GetSiteURL(), "_vti_bin/copy.asmx");
            // The credentials are sent to the service with the username, password and domain kept
            // as separate parts.
            copy.Credentials = new System.Net.NetworkCredential(Username, Password, DomainName);
            return copy;
        }

        /// <summary>
        /// Same pattern as GetCopyService, pointed at lists.asmx; callers get a new proxy each
        /// time.
        /// </summary>
        public lists.Lists GetListService()
        {
            string uri = Utilities.CombineUri(GetSiteURL(), "_vti_bin/lists.asmx");
            lists.Lists listService = new lists.Lists();
            listService.Url = uri;
            listService.Credentials = new System.Net.NetworkCredential(Username, Password, DomainName);
            return listService;
        }

        public string GetSiteURL()
        {
            string siteURL = this.Url;  //if url does not contain site we calculate it from Url and Site
            // An empty Site leaves Url as the site URL; a null Site throws NullReferenceException
            // on Length.
            if (Site.Length > 0)
            {
                siteURL = Utilities.CombineUri(Url, Site);
            }
            return siteURL;
        }

        private string url;
        private string username;
        private string password;
        private string domainName;
        private string site;
    }

    /// <summary>
    /// Sends a single Update command for one list item through UpdateListItems.
    /// </summary>
    [DataContract]
    class UpdateOperation : BaseOperation
    {
        private string query;

        [DataMember(Name="query")]
        public string Query
        {
            get { return query; }
            set { this.query = value; }
        }


        public ResultMessage execute()
        {
            try
            {
                Connection conn = this.Connection;
                lists.Lists listService = conn.GetListService();

                // ********** get the name of the view and version
                System.Xml.XmlElement viewAndList = (System.Xml.XmlElement)listService.GetListAndView(Library, "");
                // Passing an empty view name to GetListAndView returns the default view, whose
                // Name is written into the batch.
                string viewName = XmlUtils.GetAttributeForFirstElementTag(viewAndList, "View", "Name");
                // The list version is found by matching the List element whose Title equals
                // Library.
                string listVersion = GetListVersion(viewAndList, Library);

                // *********** define the Batch update
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                System.Xml.XmlElement batch = xmlDoc.CreateElement("Batch");
                // With OnError set to Continue, the service carries on with the remaining Method
                // elements after one of them fails.
                batch.SetAttribute("OnError", "Continue");
                batch.SetAttribute("PreCalc", "TRUE");
                batch.SetAttribute("ListVersion", listVersion);
                batch.SetAttribute("ViewName", viewName);
                // The counter gives each Method its ID attribute, so each entry in the response
                // can be matched to its command.
                int counter = 0;

                // values hardcoded
                string itemId = "1";
                string userToSet = "S04\\user1_velrito.com";
                // A user field takes the form "id;#name"; for example, if GetUserId returns 7, the
                // stored value is "7;#" followed by the login name.
                string userInternalRepresentation = UserUtils.GetUserId(userToSet, conn) + ";#" + userToSet;

                // ********** create the inner XML that defined the update instructions
                counter++;
                // Assigning InnerXml replaces any content, so the batch holds exactly one Method,
                // with ID 1.
                batch.InnerXml = "<Method ID='" + counter + "' Cmd='Update'>"
                    + "<Field Name='ID'>" + itemId + "</Field>"
                    + "<Field Name='Editor'>" + userInternalRepresentation + "</Field>"
                    + "<Field Name='Title'>my title</Field>"
                    + "</Method>";

                // ********** execute batch processing.
                System.Xml.XmlNode results = listService.UpdateListItems(Library, batch);


                ResultMessage m = new ResultMessage();
                // The whole Results element from the service, outer tags included, becomes the
                // result payload.
                m.setXMLResult(results.OuterXml);

                return m;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // Only SOAP faults are wrapped; any other exception propagates unchanged.
                throw new ServiceException(ex);
            }
        }

        // Finds the list version for the given list (list name)
        private static string GetListVersion(System.Xml.XmlElement viewAndList, string targetLibraryName)
        {
            // The Title match is exact and case-sensitive, and the first match wins; when nothing
            // matches, null is returned. A List element that lacks a Title or Version attribute
            // throws NullReferenceException.
            System.Xml.XmlNodeList lists = viewAndList.GetElementsByTagName("List");
            foreach (System.Xml.XmlNode currlist in lists)
            {
                string title = currlist.Attributes.GetNamedItem("Title").Value;
                if (title.Equals(targetLibraryName))
                {
                    return currlist.Attributes.GetNamedItem("Version").Value;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A single list field as sent in a request: its display and internal names, its value as text
    /// and its type name.
    /// </summary>
    [DataContract]
    class Field
    {
        string displayName;
        string internalName;
        string value;
        string type;

        [DataMember(Name="displayName")]
        public string DisplayName
        {
            get { return displayName; }
            set { this.displayName = value; }
        }

        [DataMember(Name="internalName")]
        public string InternalName
        {
            get { return internalName; }
            set { this.internalName = value; }
        }

        [DataMember(Name="value")]
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        [DataMember(Name="fieldType")]
        public string Type
        {
            get {return type;}
            set { this.type = value; }
        }

        public CopyServ.FieldType SharePointType
        {
            get
            {
                CopyServ.FieldType f;
                // TryParse is case-sensitive here; a null or unknown name such as "Foo" yields
                // Invalid. A numeric string parses to that number even if no member has it.
                if (Enum.TryParse<CopyServ.FieldType>(Type, out f))
                {
                    return f;
                }
                return CopyServ.FieldType.Invalid;
            }
        }

        public String GetInternalValue(Connection conn)
        {
            String val = Value;
            // Only the exact type "User" is converted; every other type returns Value unchanged.
            // For example, Value "dom\\bob" with an id of 12 becomes "12;#dom\\bob".
            if (Type == "User")
                {
                    string userId = UserUtils.GetUserId(Value, conn);
                    val = userId + ";#" + Value;
                }
            return val;
        }
    }

    /// <summary>
    /// Runs a list query and returns the matching rows as XML.
    /// </summary>
    [DataContract]
    class QueryOperation : BaseOperation
    {
        private string query;

        [DataMember(Name="query")]
        public string Query
        {
            get { return query; }
            set { this.query = value; }
        }

        public ResultMessage execute()
        {
            try
            {
                System.Xml.XmlNode data = ListUtils.Query(this.Connection, Library, Query);
                // InnerXml keeps only the children of the returned node, not the wrapping element
                // itself.
                return ResultMessage.GetXMLResultMessage(data.InnerXml);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw new ServiceException(ex);
            }
        }
    }

    /// <summary>
    /// Builds its text once in the constructor; Message is overridden to return it, because no
    /// message is passed to the base constructor.
    /// </summary>
    class ServiceException : System.Exception
    {
        private static string ERROR_TOKEN = "ERROR: ";
        private string message;

        public override string Message
        {
            get { return message; }
        }

        public ServiceException(System.Web.Services.Protocols.SoapException ex)
        {
            // A fault without a detail element gives its plain text instead.
            string detail = ex.Detail == null ? ex.Message : ex.Detail.InnerXml;
            // For example, detail "<errorstring>x</errorstring>" gives "ERROR:
            // <errorstring>x</errorstring>|" followed by the stack trace.
            this.message = ERROR_TOKEN + detail + "|" + ex.StackTrace;
        }

        public ServiceException(Exception ex)
        {
            this.message = ERROR_TOKEN + ex.Message + "|" + ex.StackTrace;
        }
    }

    /// <summary>
    /// Deletes every item that the Query matches, using one Delete command per item in a single
    /// batch.
    /// </summary>
    [DataContract]
    class DeleteOperation : BaseOperation
    {
        private string query;

        [DataMember(Name="query")]
        public string Query
        {
            get { return query; }
            set { this.query = value; }
        }

        public ResultMessage execute()
        {
            try
            {
                Connection conn = this.Connection;
                lists.Lists listService = conn.GetListService();

                // ********** get the name of the view and version
                System.Xml.XmlElement viewAndList = (System.Xml.XmlElement)listService.GetListAndView(Library, "");
                string viewName = XmlUtils.GetAttributeForFirstElementTag(viewAndList, "View", "Name");
                string listVersion = GetListVersion(viewAndList, Library);

                // *********** define the Batch update
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                System.Xml.XmlElement batch = xmlDoc.CreateElement("Batch");
                batch.SetAttribute("OnError", "Continue");
                batch.SetAttribute("PreCalc", "TRUE");
                batch.SetAttribute("ListVersion", listVersion);
                batch.SetAttribute("ViewName", viewName);

                //********** query for documents to delete
                System.Xml.XmlElement data = ListUtils.Query(this.Connection, Library, Query);
                // The rows are the z:row elements of the query result; each row carries its fields
                // as ows_ attributes.
                System.Xml.XmlNodeList rows = ListUtils.GetQueryRows(data);

                // Returning early here means UpdateListItems is never sent an empty batch.
                if (rows.Count == 0)
                {
                    return ResultMessage.GetInfoMessage("Nothing returned by the query");
                }

                // ********** create the inner XML that defined the delete instructions
                int counter = 0;
                // The Method IDs run from 1 to n in row order; for example, two rows give IDs 1
                // and 2.
                foreach (System.Xml.XmlElement row in rows)
                {
                    // FileRef is read from each row because a Delete command in a document library
                    // needs it together with the ID.
                    string fileUrl = ListUtils.GetFieldValue(row, "ows_FileRef");
                    string absFileUrl = Utilities.CombineUri(this.GetLibraryURL(), fileUrl);
                    string itemId = ListUtils.GetFieldValue(row, "ows_ID");


                    counter++;
                    // Escape protects characters such as &, < and ' in file names so the markup
                    // stays well formed; the += re-parses the whole batch content on each pass.
                    batch.InnerXml += "<Method ID='" + counter + "' Cmd='Delete'>"
                        + "<Field Name='ID'>" + System.Security.SecurityElement.Escape(itemId) + "</Field>"
                        + "<Field Name='FileRef'>" + System.Security.SecurityElement.Escape(fileUrl) + "</Field>"
                        + "</Method>";
                }

                // ********** execute deletion. 
                System.Xml.XmlNode results = listService.UpdateListItems(Library, batch);


                ResultMessage m = new ResultMessage();
                // The raw Results XML is returned so the caller can check each Method's error
                // code.
                m.setXMLResult(results.OuterXml);

                return m;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                throw new ServiceException(ex);
            }
        }

        // Finds the list version for the given list (list name)
        private static string GetListVersion(System.Xml.XmlElement viewAndList, string targetLibraryName)
        {
            // Works like UpdateOperation's lookup: the first exact, case-sensitive Title match
            // gives the version, and no match gives null.
            System.Xml.XmlNodeList lists = viewAndList.GetElementsByTagName("List");
            foreach (System.Xml.XmlNode currlist in lists)
            {
                string title = currlist.Attributes.GetNamedItem("Title").Value;
                if (title.Equals(targetLibraryName))
                {
                    return currlist.Attributes.GetNamedItem("Version").Value;
                }
            }
            return null;
        }
    }
}
