using System.Xml;

namespace SharePointService
{
    class XmlUtils
    {
        /// <summary>
        /// Returns the value of the attribute on the first element with the given tag name.
        /// </summary>
        public static string GetAttributeForFirstElementTag(XmlElement element, string tagName, string attributeName)
        {
            XmlElement first = (XmlElement)element.GetElementsByTagName(tagName).Item(0);
            return first.GetAttribute(attributeName);
        }
    }
}
