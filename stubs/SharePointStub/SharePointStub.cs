// SharePoint stand-in: not SharePoint, but a small working replacement for the parts of a
// SharePoint site that SharePointService calls, so that its jobs can run here. It serves
// lists.asmx (GetListAndView, GetListItems, UpdateListItems), copy.asmx (CopyIntoItems) and
// usergroup.asmx (GetUserInfo) as document/literal SOAP, and plain GETs of stored documents. It
// holds the documents in memory by server-relative path; a folder becomes a library at its first
// upload. It does no sign-in: credentials are accepted and not checked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace SharePointStub
{
    public class SharePointServer
    {
        private const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";
        private const string DirectoryNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/";

        private class Item
        {
            public int Id;
            public string Path;
            public byte[] Content;
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
        }

        private class Library
        {
            public string Guid = "{" + System.Guid.NewGuid() + "}";
            public int Version = 1;
            public int NextId = 1;
            public List<Item> Items = new List<Item>();
        }

        private class FaultException : Exception
        {
            public FaultException(string message) : base(message) { }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string[] users;
        private readonly Dictionary<string, Library> libraries = new Dictionary<string, Library>();

        /// <summary>
        /// Listens on the prefix (loopback only); the users' login names get IDs 1, 2, ... in order.
        /// </summary>
        public SharePointServer(string prefix, params string[] users)
        {
            this.users = users;
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            new SharePointServer(args[0], args.Skip(1).ToArray()).Start();
            Console.WriteLine("SharePoint stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            if (context.Request.HttpMethod == "GET")
            {
                // A GET is only ever served as a document download, matched by exact,
                // case-sensitive path; SharePoint URLs are matched without regard to case.
                Item item = libraries.Values.SelectMany(l => l.Items).FirstOrDefault(i => i.Path == path);
                if (item == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.OutputStream.Write(item.Content, 0, item.Content.Length);
                return;
            }
            int vtiBin = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase);
            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlElement call = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            string site = path.Substring(0, vtiBin);
            string answer;
            try
            {
                switch (call.LocalName)
                {
                    case "CopyIntoItems":
                        answer = CopyIntoItems(call);
                        break;
                    case "GetListAndView":
                        answer = GetListAndView(site, Child(call, "listName").InnerText);
                        break;
                    case "GetListItems":
                        answer = GetListItems(site, Child(call, "listName").InnerText, Child(call, "query"));
                        break;
                    case "UpdateListItems":
                        answer = UpdateListItems(site, Child(call, "listName").InnerText, Child(call, "updates"));
                        break;
                    case "GetUserInfo":
                        answer = GetUserInfo(Child(call, "userLoginName").InnerText);
                        break;
                    default:
                        throw new FaultException("Unknown method " + call.LocalName);
                }
                answer = "<" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\">" + answer + "</" + call.LocalName + "Response>";
            }
            catch (FaultException ex)
            {
                context.Response.StatusCode = 500;
                answer = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message)
                    + "</faultstring><detail><errorstring xmlns=\"" + SoapNamespace + "\">" + SecurityElement.Escape(ex.Message)
                    + "</errorstring></detail></soap:Fault>";
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private string CopyIntoItems(XmlElement call)
        {
            byte[] content = Convert.FromBase64String(Child(call, "Stream").InnerText);
            StringBuilder results = new StringBuilder();
            foreach (XmlElement destination in Child(call, "DestinationUrls").ChildNodes.OfType<XmlElement>())
            {
                string path = Uri.UnescapeDataString(new Uri(destination.InnerText).AbsolutePath);
                if (path.EndsWith("/"))
                {
                    results.Append("<CopyResult ErrorCode=\"DestinationInvalid\" ErrorMessage=\"The destination has no file name: "
                        + SecurityElement.Escape(destination.InnerText) + "\" />");
                    continue;
                }
                string folder = path.Substring(0, path.LastIndexOf('/'));
                if (!libraries.ContainsKey(folder))
                {
                    libraries[folder] = new Library();
                }
                Library library = libraries[folder];
                Item item = library.Items.FirstOrDefault(i => i.Path == path);
                if (item == null)
                {
                    item = new Item { Id = library.NextId++, Path = path };
                    library.Items.Add(item);
                }
                item.Content = content;
                foreach (XmlElement field in Child(call, "Fields").ChildNodes.OfType<XmlElement>())
                {
                    if (field.HasAttribute("InternalName"))
                    {
                        item.Fields[field.GetAttribute("InternalName")] = field.GetAttribute("Value");
                    }
                }
                library.Version++;
                results.Append("<CopyResult ErrorCode=\"Success\" />");
            }
            return "<CopyIntoItemsResult>0</CopyIntoItemsResult><Results>" + results + "</Results>";
        }

        private string GetListAndView(string site, string listName)
        {
            Library library = FindLibrary(site, listName);
            return "<GetListAndViewResult><ListAndView><List Title=\"" + SecurityElement.Escape(listName) + "\" ID=\"" + library.Guid
                + "\" Version=\"" + library.Version + "\" /><View Name=\"" + library.Guid.ToUpperInvariant()
                + "\" DefaultView=\"TRUE\" /></ListAndView></GetListAndViewResult>";
        }

        private string GetListItems(string site, string listName, XmlElement query)
        {
            Library library = FindLibrary(site, listName);
            IEnumerable<Item> items = library.Items;
            foreach (XmlElement part in Elements(Child(query, "Query")))
            {
                if (part.LocalName != "Where")
                {
                    throw new FaultException("Unhandled CAML element " + part.LocalName);
                }
                XmlElement condition = Elements(part).Single();
                items = items.Where(i => Matches(i, condition)).ToList();
            }
            StringBuilder rows = new StringBuilder();
            foreach (Item item in items)
            {
                rows.Append("<z:row");
                foreach (KeyValuePair<string, string> value in Values(item))
                {
                    rows.Append(" ows_" + value.Key + "=\"" + SecurityElement.Escape(value.Value) + "\"");
                }
                rows.Append(" />");
            }
            return "<GetListItemsResult><listitems xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\"><rs:data ItemCount=\""
                + items.Count() + "\">" + rows + "</rs:data></listitems></GetListItemsResult>";
        }

        private string UpdateListItems(string site, string listName, XmlElement updates)
        {
            Library library = FindLibrary(site, listName);
            StringBuilder results = new StringBuilder("<UpdateListItemsResult><Results>");
            foreach (XmlElement method in Child(updates, "Batch").GetElementsByTagName("Method"))
            {
                Dictionary<string, string> fields = method.GetElementsByTagName("Field").OfType<XmlElement>()
                    .ToDictionary(f => f.GetAttribute("Name"), f => f.InnerText);
                string cmd = method.GetAttribute("Cmd");
                Item item = library.Items.FirstOrDefault(i => i.Id.ToString() == fields["ID"]);
                results.Append("<Result ID=\"" + method.GetAttribute("ID") + "," + cmd + "\">");
                // SharePoint batches also accept Cmd="New" to add an item; here it gets this
                // error, so items are created only by CopyIntoItems.
                if (item == null || (cmd != "Update" && cmd != "Delete"))
                {
                    results.Append("<ErrorCode>0x81020016</ErrorCode><ErrorText>Item " + SecurityElement.Escape(fields["ID"])
                        + " does not exist or the command " + SecurityElement.Escape(cmd) + " is not handled.</ErrorText></Result>");
                    continue;
                }
                if (cmd == "Delete")
                {
                    library.Items.Remove(item);
                }
                else
                {
                    foreach (KeyValuePair<string, string> field in fields.Where(f => f.Key != "ID"))
                    {
                        item.Fields[field.Key] = field.Value;
                    }
                }
                library.Version++;
                results.Append("<ErrorCode>0x00000000</ErrorCode></Result>");
            }
            return results + "</Results></UpdateListItemsResult>";
        }

        private string GetUserInfo(string loginName)
        {
            int index = Array.IndexOf(users, loginName);
            if (index < 0)
            {
                throw new FaultException("User cannot be found: " + loginName);
            }
            string login = SecurityElement.Escape(loginName);
            return "<GetUserInfoResult><GetUserInfo><User ID=\"" + (index + 1) + "\" LoginName=\"" + login + "\" Name=\"" + login
                + "\" /></GetUserInfo></GetUserInfoResult>";
        }

        private Library FindLibrary(string site, string listName)
        {
            Library library;
            // SharePoint looks a list up by its title or its GUID; here only the folder name under
            // the site matches, so a GUID finds nothing.
            if (!libraries.TryGetValue(site + "/" + listName, out library))
            {
                throw new FaultException("List does not exist: " + listName);
            }
            return library;
        }

        private static bool Matches(Item item, XmlElement condition)
        {
            List<XmlElement> operands = Elements(condition).ToList();
            switch (condition.LocalName)
            {
                case "And":
                    return Matches(item, operands[0]) && Matches(item, operands[1]);
                case "Or":
                    return Matches(item, operands[0]) || Matches(item, operands[1]);
                case "Eq":
                    string value;
                    return Values(item).TryGetValue(Child(condition, "FieldRef").GetAttribute("Name"), out value)
                        && value == Child(condition, "Value").InnerText;
                default:
                    throw new FaultException("Unhandled CAML element " + condition.LocalName);
            }
        }

        private static Dictionary<string, string> Values(Item item)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(item.Fields);
            values["ID"] = item.Id.ToString();
            values["FileRef"] = item.Id + ";#" + item.Path.TrimStart('/');
            values["FileLeafRef"] = item.Path.Substring(item.Path.LastIndexOf('/') + 1);
            return values;
        }

        private static IEnumerable<XmlElement> Elements(XmlElement parent)
        {
            return parent.ChildNodes.OfType<XmlElement>();
        }

        private static XmlElement Child(XmlElement parent, string localName)
        {
            return Elements(parent).First(e => e.LocalName == localName);
        }
    }
}
