// Stand-in for the web service BrameroData.asmx, which can't be had here; not the service's own code.
// BrameroDataServer.exe <port> <user> <password> <store.xml> serves CheckConnection, New, GetSmsToSend and
// UpdateSMS (SOAP 1.1) on http://127.0.0.1:<port>/ for that one account. The store is a plain XML file, read
// on each request and written after each UpdateSMS: <dtNL_Mails> elements under one root, with the fields of
// the client's dtNL_Mails as child elements. A queued SMS has F_isSMS true and its profile in F_CREUSER.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace BrameroDataServer
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly string[] Done = { "Sended", "Error", "Received" };

        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("BrameroData stand-in: http://127.0.0.1:" + args[0] + "/BrameroData.asmx");
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                XElement answer;
                try
                {
                    answer = Answer(XDocument.Load(c.Request.InputStream), args[1], args[2], args[3]);
                }
                catch (Exception ex)
                {
                    c.Response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)).ToString());
                c.Response.ContentType = "text/xml; charset=utf-8";
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        static XElement Answer(XDocument request, string user, string password, string file)
        {
            XElement credentials = request.Descendants().FirstOrDefault(e => e.Name.LocalName == "UserCredentials");
            if (credentials == null || Value(credentials, "userName") != user || Value(credentials, "password") != password)
            {
                throw new Exception("Wrong user name or password");
            }
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            XNamespace ns = call.Name.Namespace;
            XDocument store = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Mails"));
            XElement result = new XElement(ns + (call.Name.LocalName + "Result"));
            switch (call.Name.LocalName)
            {
                case "CheckConnection":
                    result.Value = "Connected as " + user;
                    break;
                case "New":
                    break;
                case "GetSmsToSend":
                    string profile = call.Elements().First().Value;
                    result.Add(store.Root.Elements().Where(r => Value(r, "F_isSMS") == "true" && Value(r, "F_CREUSER") == profile
                        && !Done.Contains(Value(r, "F_Status"))).Select(r => Rename(r, ns)));
                    break;
                case "UpdateSMS":
                    XElement record = Rename(call.Elements().First(), XNamespace.None);
                    record.Name = "dtNL_Mails";
                    XElement old = store.Root.Elements().FirstOrDefault(r => Value(r, "F_MailID") == Value(record, "F_MailID"));
                    if (old != null)
                    {
                        old.ReplaceWith(record);
                    }
                    else
                    {
                        store.Root.Add(record);
                    }
                    store.Save(file);
                    result = null;
                    break;
                default:
                    throw new Exception("Unknown operation " + call.Name.LocalName);
            }
            return new XElement(ns + (call.Name.LocalName + "Response"), result);
        }

        static string Value(XElement e, string name)
        {
            XElement child = e.Elements().FirstOrDefault(c => c.Name.LocalName == name);
            return child == null ? null : child.Value;
        }

        static XElement Rename(XElement e, XNamespace ns)
        {
            return new XElement(ns + e.Name.LocalName, e.HasElements ? (object)e.Elements().Select(c => Rename(c, ns)) : e.Value);
        }
    }
}
