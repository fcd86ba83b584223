/*
 * Searches one adapter's network for ONVIF cameras and reports each stream it finds as a result.
 * Find sends one multicast probe, gathers the replies for a few seconds, removes duplicate device
 * addresses and then asks each device in turn, through plain HTTP POSTs, for its clock, profiles
 * and stream URIs. The clock offset read from a device is stored in m_Offset and used by Envelope
 * for the later requests to that same device, so FindProfiles must read the time first. m_Aborted
 * is checked between steps, so a stop takes effect after the current request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Dorvoza
{
    /// <summary>
    /// Finds ONVIF devices with a WS-Discovery probe from the adapter's address, then asks each
    /// device over SOAP 1.2 for its profiles and their RTSP stream URIs; each profile is one hit.
    /// Duty is 1, since the number of devices is known only after the probe.
    /// </summary>
    public class OnvifFinder : Finder
    {
        /// <summary>
        /// Where the probe goes: the WS-Discovery multicast endpoint.
        /// </summary>
        public static IPEndPoint DiscoveryEndPoint { get; set; } = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 3702);

        /// <summary>
        /// Fixed at 1, so progress reads 0 of 1 while devices are being queried and 1 of 1 at the
        /// end.
        /// </summary>
        override public int Duty { get { return 1; } }
        override public int Work { get { return m_Work; } }

        public OnvifFinder(NetworkAdapter adapter)
        {
            m_Adapter = adapter;
        }


        public override void Find()
        {
            Logging.Log.Debug("start...");
            // Reset so a repeated search starts again at zero.
            m_Work = 0;
            NotifyBegin();
            try
            {
                // Device URLs already queried; a camera that answers twice, or appears in several
                // matches, is queried only once.
                var done = new HashSet<string>();
                foreach (DiscoveryRespnose.PROBE_MATCH_INFO match in Discover())
                {
                    if (m_Aborted) { break; }
                    if (match.xaddrs == null) { continue; }
                    // Prefers an IPv4 address among the advertised URLs and otherwise falls back
                    // to the first one.
                    string device = match.xaddrs.FirstOrDefault(x => Uri.TryCreate(x, UriKind.Absolute, out Uri u) && u.HostNameType == UriHostNameType.IPv4) ?? match.xaddrs[0];
                    if (!done.Add(device)) { continue; }
                    string name = (match.scopes ?? new string[0]).Where(s => s.StartsWith(NAME_SCOPE)).Select(s => Uri.UnescapeDataString(s.Substring(NAME_SCOPE.Length))).FirstOrDefault() ?? new Uri(device).Host;
                    NotifyProgress(Duty, m_Work, name);
                    // A failing device is logged and skipped, so the other devices are still
                    // queried.
                    try
                    {
                        FindProfiles(device, name);
                    }
                    catch (Exception e) { Logging.Log.Error("...{0}: {1}", device, e.Message); }
                }
            }
            catch (Exception e) { Logging.Log.Error("...discovery failed: {0}", e.Message); }
            // Set to Duty even after an abort or a discovery failure, so listeners always see the
            // search end complete.
            m_Work = Duty;
            Logging.Log.Debug("...end");
            NotifyEnd();
        }

        /// <summary>
        /// Sends the probe and collects the matches that answer it until PROBE_WAIT has passed.
        /// </summary>
        private List<DiscoveryRespnose.PROBE_MATCH_INFO> Discover()
        {
            var matches = new List<DiscoveryRespnose.PROBE_MATCH_INFO>();
            // Random message ID; only replies that quote it in RelatesTo are kept.
            string id = "uuid:" + Guid.NewGuid();
            // Binding to the adapter's address on any free port sends the probe out of that
            // interface and receives the unicast replies on the same socket.
            using (UdpClient udp = new UdpClient(new IPEndPoint(m_Adapter.Address, 0)))
            {
                byte[] probe = Encoding.UTF8.GetBytes(string.Format(PROBE, id));
                Logging.Log.Debug("...probe {0} from {1}", DiscoveryEndPoint, m_Adapter.Address);
                udp.Send(probe, probe.Length, DiscoveryEndPoint);
                // The short receive timeout lets the loop recheck m_Aborted and the deadline about
                // every 500 ms; each timeout is a SocketException that is ignored.
                udp.Client.ReceiveTimeout = 500;
                DateTime end = DateTime.Now.AddMilliseconds(PROBE_WAIT);
                while (!m_Aborted && DateTime.Now < end)
                {
                    try
                    {
                        IPEndPoint from = null;
                        byte[] reply = udp.Receive(ref from);
                        XmlDocument doc = new XmlDocument();
                        // No resolver, so a reply's DTD or entities cannot make the parser fetch
                        // anything.
                        doc.XmlResolver = null;
                        doc.LoadXml(Encoding.UTF8.GetString(reply));
                        DiscoveryRespnose response = new DiscoveryRespnose(doc);
                        if (response.RelatsTo == id)
                        {
                            matches.AddRange(response.ProbeMatches);
                        }
                    }
                    catch (SocketException) { }
                    catch (Exception e) { Logging.Log.Debug("...{0}", e.Message); }
                }
            }
            Logging.Log.Debug("...{0} match(es)", matches.Count);
            return matches;
        }

        /// <summary>
        /// Reads the device's clock (the security token's Created is in device time), its
        /// profiles and each profile's stream URI.
        /// </summary>
        private void FindProfiles(string device, string name)
        {
            // Cleared so that nothing from an earlier device carries over.
            m_Offset = TimeSpan.Zero;
            SystemDateAndTimeRespnose time = new SystemDateAndTimeRespnose(Post(device, Envelope(GET_TIME, false)));
            // For example, a device that reads 12:00:05 while the local clock reads 12:00:00 gives
            // +5 s, which Envelope adds to Created.
            m_Offset = time.UTCDateTime - DateTime.UtcNow;
            Logging.Log.Debug("...{0} UTC {1}", device, time.UTCDateTime);

            ProfilesRespnose profiles = new ProfilesRespnose(Post(device, Envelope(GET_PROFILES, true)));
            foreach (ProfilesRespnose.OnvifProfileInfo info in profiles.OnvifProfiles)
            {
                if (m_Aborted) { break; }
                StreamUriRespnose stream = new StreamUriRespnose(Post(device, Envelope(string.Format(GET_STREAM_URI, SecurityElement.Escape(info.Token)), true)));
                // Named after the device and the profile, for example "Front Door MainStream".
                H264FindResult result = new H264FindResult(name + " " + info.Name, stream.Uri, User, Password);
                result.CameraType = CameraType.OnvifCamera;
                VideoProfile profile = new VideoProfile();
                profile.VideoWidth = info.Width;
                profile.VideoHeight = info.Height;
                // The data size is set to the encoded video size.
                profile.DataWidth = info.Width;
                profile.DataHeight = info.Height;
                profile.FrameRate = info.FrameRate;
                profile.BitRate = info.BitRate;
                profile.SubType = info.VideoEencoding;
                result.AddProfile(profile);
                Logging.Log.Debug("...{0} {1}", result.Name, result.Location);
                NotifyFound(result);
            }
        }

        /// <summary>
        /// The SOAP envelope, with a WS-Security UsernameToken (password digest) when secure and a
        /// User is set.
        /// </summary>
        private string Envelope(string body, bool secure)
        {
            string header = "";
            // The time request is sent without security, and with an empty User every request is;
            // otherwise a UsernameToken is added.
            if (secure && User.Length > 0)
            {
                byte[] nonce = new byte[16];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) { rng.GetBytes(nonce); }
                // Created is written in the device's time, to the millisecond, so a device that
                // compares it with its own clock accepts it.
                string created = DateTime.UtcNow.Add(m_Offset).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                byte[] digest;
                using (SHA1 sha1 = SHA1.Create())
                {
                    // Digest is SHA-1 over the 16 nonce bytes followed by the UTF-8 bytes of
                    // Created and then the password; the header carries it and the nonce in
                    // Base64.
                    digest = sha1.ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(created + Password)).ToArray());
                }
                header = string.Format(SECURITY, SecurityElement.Escape(User), Convert.ToBase64String(digest), Convert.ToBase64String(nonce), created);
            }
            return string.Format(ENVELOPE, header, body);
        }

        /// <summary>
        /// Posts to the device directly and returns the reply's text, also for an error status,
        /// since a SOAP fault comes with one.
        /// </summary>
        private static string Post(string url, string envelope)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/soap+xml; charset=utf-8";
            // No proxy, so cameras on the local network are reached directly.
            request.Proxy = null;
            request.Timeout = TIMEOUT;
            byte[] data = Encoding.UTF8.GetBytes(envelope);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            WebResponse response;
            try
            {
                response = request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// How long Discover keeps collecting replies after the probe, in milliseconds.
        /// </summary>
        private const int PROBE_WAIT = 3000;
        private const string NAME_SCOPE = "onvif://www.onvif.org/name/";
        /// <summary>
        /// {0} is the probe's message ID; the probe asks only for devices of the type
        /// NetworkVideoTransmitter.
        /// </summary>
        private const string PROBE =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:dn=\"http://www.onvif.org/ver10/network/wsdl\">" +
            "<s:Header><a:MessageID>{0}</a:MessageID><a:To s:mustUnderstand=\"true\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To>" +
            "<a:Action s:mustUnderstand=\"true\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action></s:Header>" +
            "<s:Body><d:Probe><d:Types>dn:NetworkVideoTransmitter</d:Types></d:Probe></s:Body></s:Envelope>";
        /// <summary>
        /// {0} is the header (possibly empty) and {1} is the body.
        /// </summary>
        private const string ENVELOPE =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Header>{0}</s:Header><s:Body>{1}</s:Body></s:Envelope>";
        /// <summary>
        /// {0} is the escaped user, {1} the digest, {2} the nonce and {3} Created.
        /// </summary>
        private const string SECURITY =
            "<Security s:mustUnderstand=\"1\" xmlns=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"><UsernameToken>" +
            "<Username>{0}</Username>" +
            "<Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest\">{1}</Password>" +
            "<Nonce EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">{2}</Nonce>" +
            "<Created xmlns=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">{3}</Created>" +
            "</UsernameToken></Security>";
        private const string GET_TIME = "<GetSystemDateAndTime xmlns=\"http://www.onvif.org/ver10/device/wsdl\"/>";
        private const string GET_PROFILES = "<GetProfiles xmlns=\"http://www.onvif.org/ver10/media/wsdl\"/>";
        /// <summary>
        /// Asks for an RTP unicast stream over RTSP; {0} is the escaped profile token.
        /// </summary>
        private const string GET_STREAM_URI =
            "<GetStreamUri xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><StreamSetup>" +
            "<Stream xmlns=\"http://www.onvif.org/ver10/schema\">RTP-Unicast</Stream>" +
            "<Transport xmlns=\"http://www.onvif.org/ver10/schema\"><Protocol>RTSP</Protocol></Transport>" +
            "</StreamSetup><ProfileToken>{0}</ProfileToken></GetStreamUri>";

        private NetworkAdapter m_Adapter;
        /// <summary>
        /// The device clock minus the local clock, set by FindProfiles for the device being
        /// queried.
        /// </summary>
        private TimeSpan m_Offset;
        /// <summary>
        /// Progress count reported to listeners: 0 during the search, then Duty.
        /// </summary>
        private int m_Work;
    }
}
