// Stand-in for the LNVR recording server, which is not part of this code. It answers
// GET /channels with the <Channels> element of its data file to the users that file names
// (HTTP Basic), and 401 to anyone else. The file is read again on every request, so editing it
// changes what the server holds while it runs. It listens on loopback only.
// Arguments: port (8080 if none) and data file (lnvr-server.xml in the working folder if none).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace LNVRServer
{
    public sealed class StandInLNVRServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;

        public StandInLNVRServer(int port, string dataFile)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string dataFile = Path.GetFullPath(args.Length > 1 ? args[1] : "lnvr-server.xml");
            using (new StandInLNVRServer(port, dataFile))
            {
                Console.WriteLine("LNVR stand-in server on http://localhost:" + port + "/channels, data file " + dataFile);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    // Dispose closed the listener.
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            XElement data = XElement.Load(dataFile);
            var identity = (HttpListenerBasicIdentity)context.User.Identity;
            if (!data.Elements("User").Any(user => (string)user.Attribute("Name") == identity.Name && (string)user.Attribute("Password") == identity.Password))
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"LNVR\"");
            }
            else if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/channels")
            {
                response.StatusCode = 404;
            }
            else
            {
                byte[] body = Encoding.UTF8.GetBytes(data.Element("Channels").ToString());
                response.ContentType = "application/xml; charset=utf-8";
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }
    }
}
