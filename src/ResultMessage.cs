/*
 * Carries one result string that a web service can return, usually a small XML element. The static
 * factories create and fill an instance in one call. Each setter replaces the whole previous
 * message, so only the last call counts. Message text is inserted between the tags exactly as
 * given, with no escaping.
 */
using System;

namespace SharePointService
{
    class ResultMessage
    {
        /// <summary>
        /// Null until a setter runs, so GetMessage on a bare new ResultMessage() returns null.
        /// </summary>
        private string resultMsg;

        public string GetMessage()
        {
            return resultMsg;
        }

        public static ResultMessage GetSuccessMessage()
        {
            ResultMessage result = new ResultMessage();
            result.setSuccess();
            return result;
        }

        public static ResultMessage GetInfoMessage(String msg)
        {
            ResultMessage result = new ResultMessage();
            result.setInfo(msg);
            return result;
        }

        public static ResultMessage GetXMLResultMessage(string xml)
        {
            ResultMessage result = new ResultMessage();
            result.setXMLResult(xml);
            return result;
        }

        public void setXMLResult(string xml)
        {
            // Stored verbatim with no wrapping element, unlike the other setters.
            resultMsg = xml;
        }

        public void setError(string msg)
        {
            // For example, setError("x") stores "<Error>x</Error>".
            resultMsg = "<Error>" + msg + "</Error>";
        }

        public void setWarning(string msg)
        {
            resultMsg = "<Warning>" + msg + "</Warning>";
        }

        public void setSuccess()
        {
            resultMsg = "<Success/>";
        }

        public void setSuccess(string msg)
        {
            resultMsg = "<Success>" + msg + "</Success>";
        }

        public void setInfo(string msg)
        {
            resultMsg = "<Info>" + msg + "</Info>";
        }
    }
}
