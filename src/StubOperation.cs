/*
 * Echo operation for testing the JSON message path: it reports the received URL, user name and
 * first field, or the length of a byte array, as an Info message.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SharePointService
{
    [DataContract]
    class StubOperation : BaseOperation
    {
        [DataMember(Name = "fields")]
        public Field[] Fields { get; set; }

        /// <summary>
        /// simple return method for json message test
        /// </summary>
        public ResultMessage execute()
        {
            // Needs at least one field; only the first field is reported.
            Field field1 = Fields[0];
            return ResultMessage.GetInfoMessage("URL=" + Url + "; username=" + Username + "; prop1.name=" + field1.InternalName + ";prop1.value=" + field1.Value + ";prop1.type=" + field1.SharePointType);
        }

        public ResultMessage execute(byte[] arr)
        {
            // A 5-byte array yields "<Info>arr length=5</Info>".
            return ResultMessage.GetInfoMessage("arr length=" + arr.Length);
        }
    }
}
