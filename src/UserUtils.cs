using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Net;

namespace SharePointService
{
    class UserUtils
    {
        private static string SERVICE_URL = "_vti_bin/usergroup.asmx";

        /// <summary>
        /// Static cache shared by every caller, keyed by the connection's site URL and login name so
        /// that no site is given another's ID, and never cleared, so an ID stays cached until the
        /// process ends.
        /// </summary>
        private static Dictionary<string, string> users = new Dictionary<string, string>();

        public static string GetUserId(string loginUsername, Connection conn)
        {
            // We'll check if it is in out cache before we make a remote call.
            string key = conn.GetSiteURL() + "|" + loginUsername;
            if (users.ContainsKey(key))
            {
                return users[key];
            }
            else
            {
                // setup the user group proxy class. Then provide it with the user credentials and the URL from which to contact it
                usergroup.UserGroup serv = new usergroup.UserGroup();
                serv.Credentials = new NetworkCredential(conn.Username, conn.Password, conn.DomainName);

                serv.Url = Utilities.CombineUri(conn.Url, SERVICE_URL);

                // For the following method, see:
                // http://msdn.microsoft.com/en-us/library/dd924225(office.11).aspx#sectionSection0
                XmlNode userInfo = null;
                try
                {
                    userInfo = serv.GetUserInfo(loginUsername);
                }
                catch (Exception) { throw new Exception("Invalid user " + loginUsername); }
                XmlDocument xdoc = new XmlDocument();
                xdoc.LoadXml(userInfo.OuterXml);
                XmlNodeList nodes = xdoc.GetElementsByTagName("User");
                // Only the first User element is read; its ID attribute is the value that is
                // cached and returned.
                XmlElement user = (XmlElement)nodes.Item(0);
                string result = user.Attributes.GetNamedItem("ID").Value;
                // put the user in the cache
                users.Add(key, result);
                return result;
            }
        }
    }
}
