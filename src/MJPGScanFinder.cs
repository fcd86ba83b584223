/*
 * Probes one host for an MJPEG stream by trying each known MJPEG camera path in turn, and reports
 * each hit as an MJPGFindResult. Find drives the loop and the progress notifications, with Duty as
 * the number of paths and Work as the number tried so far. Scan opens a fresh TCP connection for
 * each attempt, sends a raw HTTP/1.1 GET and judges the answer by its status and Content-Type. The
 * single-argument constructor leaves the path list empty, so Find on such an instance only reports
 * begin and end.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Dorvoza
{
    /// <summary>
    /// Tries the known MJPEG camera paths on one address over HTTP; a hit answers with a
    /// multipart/x-mixed-replace stream.
    /// </summary>
    public class MJPGScanFinder : Finder
    {
        override public int Duty { get { return m_Cameras.Count; } }
        override public int Work { get { return m_Work; } }

        /// <summary>
        /// For Scan only: no paths to try.
        /// </summary>
        public MJPGScanFinder(NetworkAdapter adapter)
        {
            m_Adapter = adapter;
            m_IP = "";
            m_Cameras = new List<IPCamera>();
        }

        /// <summary>
        /// Port 0 takes the HTTP port 80; an empty ip leaves no paths to try.
        /// </summary>
        public MJPGScanFinder(string ip, int port, NetworkAdapter adapter) : this(adapter)
        {
            m_IP = ip;
            m_Port = (port > 0) ? port : HTTP_PORT;
            if (ip.Length > 0)
            {
                m_Cameras = KnownIPCamera.LoadByEncoding(IPCameraEncoding.MJPG).Extends;
            }
        }


        public override void Find()
        {
            Logging.Log.Debug("start...");
            m_Work = 0;
            NotifyBegin();
            foreach (IPCamera camera in m_Cameras)
            {
                // Abort is checked only before each path, so a scan already in progress finishes
                // before the loop stops, and NotifyEnd still runs after the break.
                if (m_Aborted) { break; }
                NotifyProgress(Duty, m_Work, camera.ToString());
                // camera.Path is appended directly after the port, so it must begin with a slash
                // for the URI to be well formed.
                Uri location = new Uri(string.Format("http://{0}:{1}{2}", m_IP, m_Port, camera.Path));
                if (Scan(camera.ToString(), location, User, Password, camera.Vendor, camera.Model))
                {
                    NotifyFound(new MJPGFindResult(camera.ToString(), location, User, Password));
                }
                ++m_Work;
            }
            Logging.Log.Debug("...end");
            NotifyEnd();
        }

        /// <summary>
        /// True when the URI answers GET with an MJPEG stream (multipart/x-mixed-replace), asking
        /// once more with authorization after a 401 challenge.
        /// </summary>
        public bool Scan(string name, Uri location, string user, string password, string vendor, string model)
        {
            Logging.Log.Debug("scan {0} [{1}] {2} {3}...", name, location.OriginalString, vendor, model);
            string challenge = null;
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    // Each pass opens a new connection, matching the Connection: close header, so
                    // the authorized retry is sent on a fresh socket.
                    using (TcpClient client = Connect(m_Adapter, location, HTTP_PORT))
                    {
                        NetworkStream stream = client.GetStream();
                        string request = string.Format("GET {0} HTTP/1.1\r\nHost: {1}\r\nConnection: close\r\n", location.PathAndQuery, location.Authority);
                        if (challenge != null)
                        {
                            request += "Authorization: " + Authorization(challenge, "GET", location.PathAndQuery, user, password) + "\r\n";
                        }
                        byte[] data = Encoding.UTF8.GetBytes(request + "\r\n");
                        stream.Write(data, 0, data.Length);

                        List<string> headers = new List<string>();
                        int status = ReadResponse(stream, headers);
                        string type = Header(headers, "Content-Type") ?? "";
                        Logging.Log.Debug("...HTTP {0} {1}", status, type);
                        // Only the first 401 that carries a WWW-Authenticate header triggers a
                        // second pass with an Authorization header. A 401 without that header, or
                        // a second 401, falls through to the return and gives false, so the loop
                        // runs at most twice.
                        if (status == 401 && challenge == null && (challenge = Header(headers, "WWW-Authenticate")) != null) { continue; }
                        // Content-Type is matched by prefix and without regard to case, because
                        // stream types carry a boundary parameter after the media type.
                        return status == 200 && type.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
            catch (Exception e) { Logging.Log.Debug("...{0}", e.Message); }
            // Reached after any exception, such as a refused connection or a failed read. These
            // are logged only at debug level, so such failures look like no camera on that path.
            return false;
        }

        private const int HTTP_PORT = 80;

        private NetworkAdapter m_Adapter;
        private string m_IP;
        private int m_Port;
        private List<IPCamera> m_Cameras;
        private int m_Work;
    }
}
