/*
 * Runs the finders against local fakes on the loopback adapter: a FakeServer speaking ONVIF SOAP
 * over HTTP, RTSP or plain HTTP, and a UDP socket answering the discovery probe. FindOnvif
 * connects the probe answer to the device's port and collects the finder's events. The scan tests
 * check how the H.264 and MJPG scanners authenticate and what they read from the stream, and the
 * last test checks CameraListModel lookups.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Dorvoza.Tests
{
    public class FinderTests
    {
        /// <summary>
        /// The {0} slot takes the header and body fragments; the s, tt, d and a prefixes are
        /// declared here so those fragments can use them.
        /// </summary>
        const string SOAP = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">{0}</s:Envelope>";
        // High profile, 1920x1088 coded, cropped to 1080, VUI timing 25 fps, with emulation prevention bytes
        const string SPS = "Z2QAKKzZQHgCJ+XARAAAAwAEAAADAMoQ";

        static NetworkAdapter Loopback()
        {
            NetworkInterface lo = NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            return new NetworkAdapter(lo, IPAddress.Loopback, IPAddress.Parse("255.0.0.0"));
        }

        /// <summary>
        /// Disposes the algorithm it is given, so each caller passes a freshly created one.
        /// </summary>
        static string Hash(HashAlgorithm algorithm, byte[] data)
        {
            using (algorithm) { return Convert.ToBase64String(algorithm.ComputeHash(data)); }
        }

        static string Md5(string text)
        {
            // Lowercase hex, the form that Digest responses are compared in.
            using (MD5 md5 = MD5.Create()) { return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2"))); }
        }

        /// <summary>
        /// Runs an OnvifFinder against a fake device (account admin/secret, clock 2020-01-02
        /// 03:04:05 UTC) and returns what the finder reported.
        /// </summary>
        static List<string> FindOnvif(string password, List<FindResult> found)
        {
            using (var device = new FakeServer(request =>
            {
                string body;
                // This request is answered before any credential check. The clock it reports is
                // the one the Created check below expects.
                if (request.Contains("GetSystemDateAndTime"))
                {
                    body = "<tds:GetSystemDateAndTimeResponse xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\"><tds:SystemDateAndTime><tt:DateTimeType>NTP</tt:DateTimeType>" +
                        "<tt:UTCDateTime><tt:Time><tt:Hour>3</tt:Hour><tt:Minute>4</tt:Minute><tt:Second>5</tt:Second></tt:Time><tt:Date><tt:Year>2020</tt:Year><tt:Month>1</tt:Month><tt:Day>2</tt:Day></tt:Date></tt:UTCDateTime></tds:SystemDateAndTime></tds:GetSystemDateAndTimeResponse>";
                    return FakeServer.Reply("HTTP/1.1 200 OK", "", string.Format(SOAP, "<s:Body>" + body + "</s:Body>"));
                }
                // Returns the text of the first element written exactly as <name> or <name with
                // attributes>, or an empty string if there is none. An empty Nonce decodes to an
                // empty array.
                Func<string, string> field = name => Regex.Match(request, "<" + name + "( [^>]*)?>([^<]*)<").Groups[2].Value;
                byte[] nonce = Convert.FromBase64String(field("Nonce"));
                string created = field("Created");
                // Created must match the fake clock down to the tens of minutes, so it has to come
                // from the device's time, not the local clock. Password must be Base64(SHA1(nonce
                // + Created + password)), the WS-UsernameToken digest.
                if (field("Username") != "admin" || !created.StartsWith("2020-01-02T03:0")
                    || field("Password") != Hash(SHA1.Create(), nonce.Concat(Encoding.UTF8.GetBytes(created + "secret")).ToArray()))
                {
                    // Any failed check gets a SOAP NotAuthorized fault with status 400 instead of
                    // data.
                    body = "<s:Fault><s:Code><s:Value>s:Sender</s:Value><s:Subcode><s:Value>ter:NotAuthorized</s:Value></s:Subcode></s:Code><s:Reason><s:Text>Sender not Authorized</s:Text></s:Reason></s:Fault>";
                    return FakeServer.Reply("HTTP/1.1 400 Bad Request", "", string.Format(SOAP, "<s:Body>" + body + "</s:Body>"));
                }
                if (request.Contains("GetProfiles"))
                {
                    string profile = "<trt:Profiles token=\"{0}\"><tt:Name>{1}</tt:Name><tt:VideoEncoderConfiguration><tt:Encoding>H264</tt:Encoding><tt:Resolution><tt:Width>{2}</tt:Width><tt:Height>{3}</tt:Height></tt:Resolution>" +
                        "<tt:RateControl><tt:FrameRateLimit>{4}</tt:FrameRateLimit><tt:BitrateLimit>2048</tt:BitrateLimit></tt:RateControl><tt:H264><tt:H264Profile>Main</tt:H264Profile></tt:H264></tt:VideoEncoderConfiguration></trt:Profiles>";
                    // Gives three profiles. The third is rewritten to H265 and its H264 block
                    // dropped, so SubType must follow the Encoding element; the first, for
                    // example, is 1920x1080 at 25 fps.
                    body = "<trt:GetProfilesResponse xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\">" + string.Format(profile, "p1", "main", 1920, 1080, 25) + string.Format(profile, "p2", "sub", 640, 360, 15)
                        + string.Format(profile, "p3", "hevc", 1280, 720, 30).Replace("H264<", "H265<").Replace("<tt:H264><tt:H264Profile>Main</tt:H264Profile></tt:H264>", "") + "</trt:GetProfilesResponse>";
                }
                else
                {
                    // The profile token is echoed into the URI, so each result's Location shows
                    // which profile it was requested for (p1, p2, p3).
                    body = "<trt:GetStreamUriResponse xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\"><trt:MediaUri><tt:Uri>rtsp://127.0.0.1:554/live/" + field("ProfileToken") + "</tt:Uri></trt:MediaUri></trt:GetStreamUriResponse>";
                }
                return FakeServer.Reply("HTTP/1.1 200 OK", "", string.Format(SOAP, "<s:Body>" + body + "</s:Body>"));
            }))
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Answers exactly one probe: it copies the probe's MessageID into RelatesTo and
                // points XAddrs at the fake device's port. The escaped name scope becomes the name
                // "Fake Cam".
                new Thread(() =>
                {
                    // If no probe arrives, the timeout makes Receive throw and the thread ends.
                    udp.Client.ReceiveTimeout = 5000;
                    IPEndPoint from = null;
                    string probe = Encoding.UTF8.GetString(udp.Receive(ref from));
                    string id = Regex.Match(probe, "MessageID>([^<]+)<").Groups[1].Value;
                    string match = string.Format(SOAP, "<s:Header><a:MessageID>uuid:2</a:MessageID><a:RelatesTo>" + id + "</a:RelatesTo></s:Header><s:Body><d:ProbeMatches><d:ProbeMatch>" +
                        "<d:Types>dn:NetworkVideoTransmitter</d:Types><d:Scopes>onvif://www.onvif.org/hardware/X onvif://www.onvif.org/name/Fake%20Cam</d:Scopes>" +
                        "<d:XAddrs>http://127.0.0.1:" + device.Port + "/onvif/device_service</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion></d:ProbeMatch></d:ProbeMatches></s:Body>");
                    byte[] reply = Encoding.UTF8.GetBytes(match);
                    udp.Send(reply, reply.Length, from);
                }) { IsBackground = true }.Start();

                // DiscoveryEndPoint is static, so this points the finder's probe at the local
                // socket for every finder created afterwards.
                OnvifFinder.DiscoveryEndPoint = (IPEndPoint)udp.Client.LocalEndPoint;
                var events = new List<string>();
                var finder = new OnvifFinder(Loopback()) { User = "admin", Password = password };
                finder.Begin += (o, e) => events.Add("Begin");
                finder.Progress += (o, e) => events.Add("Progress " + e.Name);
                finder.Found += (o, e) => found.Add(e.Result);
                finder.End += (o, e) => events.Add("End");
                // The events are returned as soon as Find returns, and the tests expect End among
                // them, so Find completes its search before returning.
                finder.Find();
                return events;
            }
        }

        [Fact]
        public void OnvifFinderFindsEachProfileOfADeviceWithItsStreamUri()
        {
            var found = new List<FindResult>();
            // Each result's name joins the discovered device name with the profile name.
            Assert.Equal(new[] { "Begin", "Progress Fake Cam", "End" }, FindOnvif("secret", found));
            Assert.Equal(new[] { "Fake Cam main", "Fake Cam sub", "Fake Cam hevc" }, found.Select(r => r.Name));
            Assert.Equal(new[] { "rtsp://127.0.0.1:554/live/p1", "rtsp://127.0.0.1:554/live/p2", "rtsp://127.0.0.1:554/live/p3" }, found.Select(r => r.Location));
            Assert.All(found, r => Assert.Equal(CameraType.OnvifCamera, r.CameraType));
            Assert.Equal(new[] { "1920x1080 25 H264", "640x360 15 H264", "1280x720 30 H265" }, found.Select(r => r.Profiles.Single()).Select(p => p.SizeDisplay + " " + p.FrameRate + " " + p.SubType));
            // The password given to the finder is copied into each result.
            Assert.Equal("secret", found[0].Password);
        }

        [Fact]
        public void OnvifFinderFindsNothingWhenTheDeviceAnswersAFaultForAWrongPassword()
        {
            var found = new List<FindResult>();
            // Discovery still reports the device, but GetProfiles gets the fault, so no results
            // are produced.
            Assert.Equal(new[] { "Begin", "Progress Fake Cam", "End" }, FindOnvif("wrong", found));
            Assert.Empty(found);
        }

        [Fact]
        public void H264ScanReadsTheSizeFromTheSpsBehindDigestAuthentication()
        {
            using (var camera = new FakeServer(request =>
            {
                // Each reply echoes the request's CSeq, and the request URI is the second word of
                // the request line.
                string cseq = Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value;
                string url = request.Split(' ')[1];
                if (request.StartsWith("OPTIONS"))
                {
                    return FakeServer.Reply("RTSP/1.0 200 OK", "CSeq: " + cseq + "\r\nPublic: OPTIONS, DESCRIBE\r\n", "");
                }
                // Digest without qop: MD5(HA1:nonce:HA2), where HA1 = MD5(user:realm:password) and
                // HA2 = MD5(method:uri) over the exact request URI.
                string response = Md5(Md5("admin:cam:secret") + ":n0nce:" + Md5("DESCRIBE:" + url));
                if (!request.Contains("Digest username=\"admin\"") || !request.Contains("response=\"" + response + "\""))
                {
                    // Basic is offered first and Digest second, so the scanner must choose Digest
                    // rather than take the first header.
                    return FakeServer.Reply("RTSP/1.0 401 Unauthorized", "CSeq: " + cseq + "\r\nWWW-Authenticate: Basic realm=\"cam\"\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"n0nce\"\r\n", "");
                }
                // The audio media comes first, so the scanner must find the H264 video media;
                // sprop-parameter-sets lists the SPS, then the PPS.
                string sdp = "v=0\r\ns=cam\r\nm=audio 0 RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                    "a=fmtp:96 packetization-mode=1;profile-level-id=640028;sprop-parameter-sets=" + SPS + ",aO48sA==\r\na=control:track1\r\n";
                return FakeServer.Reply("RTSP/1.0 200 OK", "CSeq: " + cseq + "\r\nContent-Type: application/sdp\r\n", sdp);
            }))
            {
                var finder = new H264ScanFinder(Loopback());
                var location = new Uri("rtsp://127.0.0.1:" + camera.Port + "/live");
                var profile = new VideoProfile();
                Assert.True(finder.Scan("cam", location, "admin", "secret", ref profile));
                // SizeDisplay is the cropped size and DataWidth and DataHeight the coded size; the
                // frame rate also comes from the SPS.
                Assert.Equal("1920x1080 1920x1088 25 H264", string.Format("{0} {1}x{2} {3} {4}", profile.SizeDisplay, profile.DataWidth, profile.DataHeight, profile.FrameRate, profile.SubType));

                var other = new VideoProfile();
                Assert.False(finder.Scan("cam", location, "admin", "wrong", ref other));
                // A failed scan leaves the profile untouched, with width 0.
                Assert.Equal(0, other.VideoWidth);
            }
        }

        [Fact]
        public void H264ScanIsFalseForARefusedPort()
        {
            // Takes a free port and releases it at once, so connecting to it is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var profile = new VideoProfile();
            Assert.False(new H264ScanFinder(Loopback()).Scan("cam", new Uri("rtsp://127.0.0.1:" + port + "/"), "", "", ref profile));
        }

        [Fact]
        public void MjpgScanIsTrueForAMultipartStreamOnlyAfterBasicAuthentication()
        {
            using (var camera = new FakeServer(request =>
            {
                // This page answers 200 but as text/html, so a 200 alone must not make the scan
                // succeed.
                if (request.StartsWith("GET /index.html"))
                {
                    return FakeServer.Reply("HTTP/1.1 200 OK", "Content-Type: text/html\r\n", "<html></html>");
                }
                if (!request.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret"))))
                {
                    return FakeServer.Reply("HTTP/1.1 401 Unauthorized", "WWW-Authenticate: Basic realm=\"cam\"\r\n", "");
                }
                // Written without Content-Length, like an endless stream; only the status and
                // multipart content type tell the scanner it found MJPG.
                return "HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n--frame\r\nContent-Type: image/jpeg\r\n\r\n";
            }))
            {
                var finder = new MJPGScanFinder(Loopback());
                string root = "http://127.0.0.1:" + camera.Port;
                Assert.True(finder.Scan("cam", new Uri(root + "/video.mjpg"), "admin", "secret", "", ""));
                // With a wrong password the server keeps answering 401, so the scan is false.
                Assert.False(finder.Scan("cam", new Uri(root + "/video.mjpg"), "admin", "wrong", "", ""));
                Assert.False(finder.Scan("cam", new Uri(root + "/index.html"), "admin", "secret", "", ""));
            }
        }

        [Fact]
        public void CameraListModelFindsCamerasByLocationAndByMonitorProcess()
        {
            var model = new CameraListModel();
            // The two locations differ only in their port.
            var idle = new Camera("idle") { Location = "rtsp://10.0.0.1:554/a" };
            var watched = new Camera("watched") { Location = "rtsp://10.0.0.1:8554/a", Monitor = Process.GetCurrentProcess() };
            model.AddItem(idle);
            model.AddItem(watched);
            Assert.True(model.Contains("rtsp://10.0.0.1:8554/a"));
            // A location without a port does not match either camera, even though 554 is the usual
            // RTSP port.
            Assert.False(model.Contains("rtsp://10.0.0.1/a"));
            // GetItemOf matches on the Id of a camera's Monitor process; an id no camera has gives
            // null.
            Assert.Same(watched, model.GetItemOf(Process.GetCurrentProcess().Id));
            Assert.Null(model.GetItemOf(-1));
        }
    }
}
