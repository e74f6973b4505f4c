using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SharePointStub;
using Xunit;

namespace SharePointService.Tests
{
    /// <summary>
    /// Runs each job through Program.Main, as a user does, against the SharePoint stand-in started
    /// once on a free loopback port; each test keeps to a library of its own.
    /// </summary>
    public class JobTests
    {
        private static readonly string SiteUrl = StartStandIn("S04\\user1_velrito.com", "DOMAIN\\jsmith");

        private static string StartStandIn(params string[] users)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in "/".
            string url = "http://127.0.0.1:" + port + "/";
            new SharePointServer(url, users).Start();
            return url;
        }

        /// <summary>
        /// The JSON is built by concatenation with no escaping, so a backslash in a value has to
        /// arrive already doubled.
        /// </summary>
        private static string Request(string library, string rest, string url = null)
        {
            return "{\"url\":\"" + (url ?? SiteUrl) + "\",\"username\":\"jsmith\",\"password\":\"pw\",\"domain\":\"DOMAIN\","
                + "\"site\":\"sites/test\",\"library\":\"" + library + "\"," + rest + "}";
        }

        /// <summary>
        /// Console.Out is swapped to capture what Main prints and is restored even when the
        /// exit-code assertion fails; the trailing newline is trimmed from the result.
        /// </summary>
        private static string Run(int exitCode, string operation, string request, string file = null)
        {
            string requestFile = Path.GetTempFileName();
            File.WriteAllText(requestFile, request);
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                string[] args = file == null ? new[] { operation, requestFile } : new[] { operation, requestFile, file };
                Assert.Equal(exitCode, Program.Main(args));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().TrimEnd();
        }

        /// <summary>
        /// The default user has two backslashes in the JSON text, which parse to a single one.
        /// </summary>
        private static string Upload(string library, string filename, string title, string user = "DOMAIN\\\\jsmith", string url = null)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "content of " + filename);
            return Run(0, "upload", Request(library, "\"filename\":\"" + filename + "\",\"fields\":["
                + "{\"displayName\":\"Title\",\"internalName\":\"Title\",\"value\":\"" + title + "\",\"fieldType\":\"Text\"},"
                + "{\"displayName\":\"Author\",\"internalName\":\"Author\",\"value\":\"" + user + "\",\"fieldType\":\"User\"}]", url), file);
        }

        private static string Query(int exitCode, string operation, string library, string where)
        {
            return Run(exitCode, operation, Request(library, "\"query\":\"" + where + "\""));
        }

        private static string TitleIs(string title)
        {
            return "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>" + title + "</Value></Eq></Where>";
        }

        [Theory]
        [InlineData("Text", "Text")]
        [InlineData("text", "Invalid")]
        public void Stub_EchoesUrlUsernameAndFirstField(string fieldType, string echoedType)
        {
            string output = Run(0, "stub", Request("Docs", "\"fields\":[{\"internalName\":\"Title\",\"value\":\"v1\",\"fieldType\":\"" + fieldType + "\"}]"));

            Assert.Equal("<Info>URL=" + SiteUrl + "; username=jsmith; prop1.name=Title;prop1.value=v1;prop1.type=" + echoedType + "</Info>", output);
        }

        [Fact]
        public void Stub_WithFile_EchoesByteCount()
        {
            string file = Path.GetTempFileName();
            // 42 zero bytes; only the count is echoed back.
            File.WriteAllBytes(file, new byte[42]);

            Assert.Equal("<Info>arr length=42</Info>", Run(0, "stub", Request("Docs", "\"fields\":[]"), file));
        }

        [Fact]
        public void Upload_ThenExport_GivesTheSameBytes()
        {
            Assert.EndsWith("<Success/>", Upload("UploadDocs", "a.txt", "first"));
            Assert.EndsWith("<Success/>", Upload("UploadDocs", "b.txt", "second"));
            string exported = Path.GetTempFileName();

            Assert.Equal("<Success/>", Run(0, "export", Request("UploadDocs", "\"filename\":\"b.txt\""), exported));
            Assert.Equal("content of b.txt", File.ReadAllText(exported, Encoding.UTF8));
        }

        [Fact]
        public void Upload_UserField_TakesTheIdOfEachSite()
        {
            string otherSiteUrl = StartStandIn("DOMAIN\\jsmith");
            Upload("UserDocs", "a.txt", "first");
            Upload("UserDocs", "a.txt", "first", url: otherSiteUrl);

            Assert.Contains("ows_Author=\"1;#DOMAIN\\jsmith\"", Run(0, "query", Request("UserDocs", "\"query\":\"\"", otherSiteUrl)));
        }

        [Fact]
        public void Query_EqOnTextField_GivesThatRow()
        {
            Upload("QueryDocs", "a.txt", "first");
            Upload("QueryDocs", "b.txt", "second");

            string output = Query(0, "query", "QueryDocs", TitleIs("second"));

            Assert.Contains("ItemCount=\"1\"", output);
            Assert.Contains("ows_FileLeafRef=\"b.txt\"", output);
            Assert.Contains("ows_Author=\"2;#DOMAIN\\jsmith\"", output);
        }

        [Fact]
        public void Update_SetsTitleAndEditorOfItem1()
        {
            Upload("UpdateDocs", "a.txt", "first");

            // The request gives no fields, so the expected title "my title" and the editor with ID
            // 1 come from the update operation itself.
            Assert.Contains("<ErrorCode>0x00000000</ErrorCode>", Query(0, "update", "UpdateDocs", ""));
            string output = Query(0, "query", "UpdateDocs", TitleIs("my title"));
            Assert.Contains("ows_ID=\"1\"", output);
            Assert.Contains("ows_Editor=\"1;#S04\\user1_velrito.com\"", output);
        }

        [Fact]
        public void Delete_RemovesTheDocumentsItsQueryFinds()
        {
            Upload("DeleteDocs", "a.txt", "first");
            Upload("DeleteDocs", "b.txt", "second");
            string where = "<Where><Or><Eq><FieldRef Name='Title'/><Value Type='Text'>first</Value></Eq>"
                + "<Eq><FieldRef Name='FileLeafRef'/><Value Type='Text'>b.txt</Value></Eq></Or></Where>";

            // A Result ID is the Method ID followed by the command, so "2,Delete" is the second
            // Method: the Or matched both items.
            Assert.Contains("<Result ID=\"2,Delete\"><ErrorCode>0x00000000</ErrorCode>", Query(0, "delete", "DeleteDocs", where));
            Assert.Contains("ItemCount=\"0\"", Query(0, "query", "DeleteDocs", ""));
            // Repeating the delete finds nothing, and that is reported as Info with exit code 0,
            // not as an error.
            Assert.Equal("<Info>Nothing returned by the query</Info>", Query(0, "delete", "DeleteDocs", where));
        }

        [Fact]
        public void ErrorPaths_AreReported()
        {
            Assert.StartsWith("<Error>", Upload("ErrorDocs", "", "first").Split('\n')[1]);
            Assert.StartsWith("ERROR: <errorstring", Query(1, "query", "NoSuchLibrary", TitleIs("first")));
            Assert.StartsWith("ERROR: Invalid user DOMAIN\\nobody|", Run(1, "upload", Request("ErrorDocs", "\"filename\":\"c.txt\",\"fields\":"
                + "[{\"internalName\":\"Author\",\"value\":\"DOMAIN\\\\nobody\",\"fieldType\":\"User\"}]"), Path.GetTempFileName()));
        }
    }
}
