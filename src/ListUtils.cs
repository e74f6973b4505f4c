/*
 * Helpers over the Lists web service proxy taken from a Connection. Query wraps caller-supplied
 * inner XML in a Query element and returns the GetListItems result. GetQueryRows, GetFileRef and
 * GetFieldValue then read the z:row elements of such a result. Only SOAP faults from Query are
 * converted to ServiceException; other errors reach the caller unchanged.
 */
using System;
using System.Linq;
using System.Xml;

namespace SharePointService
{
    class ListUtils
    {
        public static XmlElement Query(Connection conn, string library, string query)
        {
            try
            {
                lists.Lists listservice = conn.GetListService();
                XmlDocument doc = new XmlDocument();
                XmlNode queryNode = doc.CreateNode(XmlNodeType.Element, "Query", "");
                // Setting InnerXml parses the query text, so malformed text throws an XmlException
                // here, and that is not converted by the catch below.
                queryNode.InnerXml = query;
                return (XmlElement)listservice.GetListItems(library, "", queryNode, null, null, null, "");
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                throw new ServiceException(e);
            }
        }

        public static XmlElement GetListandView(Connection conn, string library)
        {
            lists.Lists listservice = conn.GetListService();
            return (XmlElement) listservice.GetListAndView(library, "");
        }

        

         public static string GetFileRef(XmlElement queryResult, string logId)
         {
             XmlNodeList rows = queryResult.GetElementsByTagName("z:row");
             // Rows are scanned in document order and the first whose workflow ID attribute equals
             // logId wins. string.Equals is ordinal and case-sensitive.
             foreach (XmlNode row in rows)
             {
                 string tmp = row.Attributes.GetNamedItem("ows_WC_x0020_Workflow_x0020_ID").Value;
                 if (tmp.Equals(logId))
                 {
                     tmp = row.Attributes.GetNamedItem("ows_FileRef").Value;
                     // Drops everything up to the first '#': "12;#Docs/a.pdf" becomes
                     // "Docs/a.pdf". With no '#', IndexOf gives -1, so the whole value is
                     // returned.
                     return tmp.Substring(tmp.IndexOf("#") + 1);
                 }
             }
             // Null means no row matched, which includes a result with no rows.
             return null;
         }


         public static XmlNodeList GetQueryRows(XmlElement queryResults)
         {
             return queryResults.GetElementsByTagName("z:row");
         }

         public static string GetFieldValue(XmlElement row, string fieldName)
         {
             string value = row.Attributes.GetNamedItem(fieldName).Value;
             // Lookup-style values are cut after the first '#': "3;#Alice" becomes "Alice", while
             // "a#b;#c" becomes "b;#c". Values without ";#" are returned unchanged.
             if (value.Contains(";#"))
             {
                 value = value.Substring(value.IndexOf("#")+1);
             }
             return value;
         }

         

    }
}
