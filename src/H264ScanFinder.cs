/*
 * Finds H.264 cameras on one address by building an RTSP URI for each known camera path and
 * probing it. Find walks the path list, calls Scan for each one and raises Found for each URI that
 * answers with H.264 video, reporting progress before every try. Scan connects through the base
 * class and sends OPTIONS then DESCRIBE via Request and Send, which keep CSeq, status, body and
 * any authentication challenge in one connection context. ParseSdp then fills the media fields,
 * and ParseSps decodes the sequence parameter set for size and frame rate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Dorvoza
{
    /// <summary>
    /// Tries the known H.264 camera paths on one address over RTSP (OPTIONS and DESCRIBE); Scan
    /// reads the video size and frame rate from the SPS in the SDP.
    /// </summary>
    public class H264ScanFinder : Finder
    {
        /// <summary>
        /// Duty is the number of paths to try and Work is how many have been tried, so progress
        /// reads as Work of Duty.
        /// </summary>
        override public int Duty { get { return m_Cameras.Count; } }
        override public int Work { get { return m_Work; } }

        /// <summary>
        /// For Scan only: no paths to try.
        /// </summary>
        public H264ScanFinder(NetworkAdapter adapter)
        {
            m_Adapter = adapter;
            m_IP = "";
            // With no paths, Find raises only Begin and End.
            m_Cameras = new List<IPCamera>();
        }

        /// <summary>
        /// Port 0 takes the RTSP port 554.
        /// </summary>
        public H264ScanFinder(string ip, int port, NetworkAdapter adapter) : this(adapter)
        {
            m_IP = ip;
            // A port of 0 or less falls back to 554; the path list replaces the empty one set by
            // the chained constructor.
            m_Port = (port > 0) ? port : RTSP_PORT;
            m_Cameras = KnownIPCamera.LoadByEncoding(IPCameraEncoding.H264).Extends;
        }


        public override void Find()
        {
            Logging.Log.Debug("start...");
            m_Work = 0;
            NotifyBegin();
            foreach (IPCamera camera in m_Cameras)
            {
                // Abort is honoured only between paths; a Scan already running finishes first.
                if (m_Aborted) { break; }
                NotifyProgress(Duty, m_Work, camera.ToString());
                // The path is joined right after the port with nothing between, so the leading
                // slash has to come from the path itself.
                Uri location = new Uri(string.Format("rtsp://{0}:{1}{2}", m_IP, m_Port, camera.Path));
                VideoProfile profile = new VideoProfile();
                if (Scan(camera.ToString(), location, User, Password, ref profile))
                {
                    H264FindResult result = new H264FindResult(camera.ToString(), location, User, Password);
                    result.AddProfile(profile);
                    NotifyFound(result);
                }
                // Work counts every tried path, found or not.
                ++m_Work;
            }
            Logging.Log.Debug("...end");
            NotifyEnd();
        }

        /// <summary>
        /// True when the URI answers DESCRIBE with an H.264 video stream; profile gets its size
        /// and frame rate (from the SPS, else from a=framerate).
        /// </summary>
        public bool Scan(string name, Uri location, string user, string password, ref VideoProfile profile)
        {
            Logging.Log.Debug("scan {0} [{1}]...", name, location.OriginalString);
            // The context carries the URL, credentials, sequence number and authentication state
            // from OPTIONS to DESCRIBE, so the second request reuses what the first one learned
            // from a challenge.
            H264CameraConnectionContext ctx = new H264CameraConnectionContext();
            ctx.url = location.OriginalString;
            ctx.username = user;
            ctx.passwd = password;
            try
            {
                // The connection is closed before parsing; everything that parsing needs is
                // already in the context.
                using (TcpClient client = Connect(m_Adapter, location, RTSP_PORT))
                {
                    NetworkStream stream = client.GetStream();
                    // DESCRIBE runs only if OPTIONS got 200; either one failing logs the last
                    // status and ends the scan.
                    if (!Request(stream, ctx, "OPTIONS", "") || !Request(stream, ctx, "DESCRIBE", "Accept: application/sdp\r\n"))
                    {
                        Logging.Log.Debug("...RTSP {0}", ctx.status);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Log.Debug("...{0}", e.Message);
                return false;
            }

            // ctx.descr now holds the DESCRIBE body, since each Send overwrites it.
            ParseSdp(ctx);
            MediaDescription video = ctx.sdp.video;
            if (!ctx.isVideo || !video.codec.Equals("H264", StringComparison.OrdinalIgnoreCase))
            {
                Logging.Log.Debug("...no H264 video");
                return false;
            }
            H264CameraProfile h264 = new H264CameraProfile();
            // The SDP frame rate is the fallback; ParseSps overwrites it only when the SPS carries
            // timing info.
            h264.frame_rate = (int)Math.Round(video.frame_rate);
            try
            {
                // A broken or missing SPS is only logged: the stream still counts as found, with
                // whatever fields were set before the failure.
                ParseSps(video, h264);
            }
            catch (Exception e) { Logging.Log.Debug("...SPS: {0}", e.Message); }
            profile.VideoWidth = h264.video_width;
            profile.VideoHeight = h264.video_height;
            profile.DataWidth = h264.data_width;
            profile.DataHeight = h264.data_height;
            profile.FrameRate = h264.frame_rate;
            profile.SubType = video.codec;
            Logging.Log.Debug("...{0}x{1} {2}fps", profile.VideoWidth, profile.VideoHeight, profile.FrameRate);
            return true;
        }

        /// <summary>
        /// Sends the request, once more with authorization when the first answer is a 401
        /// challenge; true on 200.
        /// </summary>
        private bool Request(Stream stream, H264CameraConnectionContext ctx, string method, string headers)
        {
            // auth_required is sampled before sending, so a retry happens only when this very
            // answer brought the first challenge; once set it stays set, so DESCRIBE after an
            // authorized OPTIONS carries credentials on its first send.
            bool authorized = ctx.auth_required;
            Send(stream, ctx, method, headers);
            if (ctx.status == 401 && !authorized && ctx.auth_required)
            {
                // There is only one retry: a second 401 ends with false.
                Send(stream, ctx, method, headers);
            }
            return ctx.status == 200;
        }

        private void Send(Stream stream, H264CameraConnectionContext ctx, string method, string headers)
        {
            StringBuilder request = new StringBuilder();
            // CSeq increments on every send, including the authorized retry.
            request.AppendFormat("{0} {1} RTSP/1.0\r\nCSeq: {2}\r\n", method, ctx.url, ctx.seq++);
            if (ctx.auth_required)
            {
                // The challenge is rebuilt from the stored method and parameters so Authorization
                // can tell Basic from Digest; the digest uses this request's method and URL.
                request.AppendFormat("Authorization: {0}\r\n", Authorization(ctx.auth_method + " " + ctx.auth_params, method, ctx.url, ctx.username, ctx.passwd));
            }
            request.Append(headers).Append("\r\n");
            byte[] data = Encoding.UTF8.GetBytes(request.ToString());
            stream.Write(data, 0, data.Length);

            List<string> lines = new List<string>();
            ctx.status = ReadResponse(stream, lines);
            ctx.content_type = Header(lines, "Content-Type") ?? "";
            ctx.session = Header(lines, "Session") ?? ctx.session;
            // A missing or non-numeric Content-Length fails the parse and leaves 0, so no body is
            // read.
            int.TryParse(Header(lines, "Content-Length"), out ctx.content_length);
            byte[] body = new byte[ctx.content_length];
            // Reads until the body is full, since one Read may return fewer bytes; a stream that
            // ends before that throws, which Scan catches.
            for (int read = 0, n; read < body.Length; read += n)
            {
                if ((n = stream.Read(body, read, body.Length - read)) <= 0) { throw new EndOfStreamException(); }
            }
            ctx.descr = Encoding.UTF8.GetString(body);

            string challenge = Header(lines, "WWW-Authenticate");
            if (ctx.status == 401 && challenge != null)
            {
                ctx.auth_required = true;
                // The appended space makes a challenge with no parameters split at its end:
                // "Basic" gives method Basic and empty parameters, while "Digest realm=..." splits
                // right after Digest.
                int space = (challenge + " ").IndexOf(' ');
                ctx.auth_method = challenge.Substring(0, space);
                ctx.auth_params = challenge.Substring(space).Trim();
            }
        }

        /// <summary>
        /// Fills ctx.sdp from the description: each media's port, protocol, format, codec and
        /// clock, fmtp parameters, control and frame rate.
        /// </summary>
        private static void ParseSdp(H264CameraConnectionContext ctx)
        {
            MediaDescription media = null;
            // Lines before the first m= line, and lines under a media kind other than video or
            // audio, are skipped because media is null there.
            foreach (string raw in ctx.descr.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("m="))
                {
                    string[] m = line.Substring(2).Split(' ');
                    media = null;
                    if (m[0] == "video") { media = ctx.sdp.video; ctx.isVideo = true; }
                    if (m[0] == "audio") { media = ctx.sdp.audio; ctx.isAudio = true; }
                    // An m= line needs media, port, protocol and format; "m=video 0 RTP/AVP 96"
                    // gives port 0, protocol RTP/AVP and format 96.
                    if (media != null && m.Length > 3)
                    {
                        int.TryParse(m[1], out media.port);
                        media.protocol = m[2];
                        media.fmt = m[3];
                    }
                }
                else if (media == null) { continue; }
                else if (line.StartsWith("a=rtpmap:"))
                {
                    // The text after the first space is split on '/': "a=rtpmap:96 H264/90000"
                    // gives codec H264 and clock 90000.
                    string[] codec = line.Substring(line.IndexOf(' ') + 1).Split('/');
                    media.codec = codec[0];
                    media.clock = (codec.Length > 1) ? codec[1] : "";
                }
                else if (line.StartsWith("a=fmtp:"))
                {
                    media.fmtp = line.Substring(line.IndexOf(' ') + 1);
                    foreach (string param in media.fmtp.Split(';'))
                    {
                        // Splits at the first '=' only, because base64 values can end in '='; keys
                        // are lowercased and values are kept as they are.
                        string[] kv = param.Split(new char[] { '=' }, 2);
                        if (kv.Length < 2) { continue; }
                        string key = kv[0].Trim().ToLower(), value = kv[1].Trim();
                        if (key == "packetization-mode") { media.packetization_mode = value; }
                        if (key == "profile-level-id") { media.profile_level_id = value; }
                        if (key == "sprop-parameter-sets")
                        {
                            media.sprop_parameter_sets = value;
                            string[] sets = value.Split(',');
                            // The value is "SPS,PPS" in base64; a lone SPS leaves pps empty.
                            media.sps = sets[0];
                            media.pps = (sets.Length > 1) ? sets[1] : "";
                        }
                    }
                }
                else if (line.StartsWith("a=control:")) { media.cntl = line.Substring(10); }
                else if (line.StartsWith("a=framerate:"))
                {
                    // Invariant culture makes a rate like 29.97 parse the same in every locale; a
                    // value that fails to parse leaves 0.
                    double.TryParse(line.Substring(12), NumberStyles.Float, CultureInfo.InvariantCulture, out media.frame_rate);
                }
            }
        }

        /// <summary>
        /// Reads profile and level, the coded and cropped size and the VUI frame rate from the
        /// SPS (ITU-T H.264 7.3.2.1).
        /// </summary>
        private static void ParseSps(MediaDescription md, H264CameraProfile prof)
        {
            // Both sets are decoded, though only the SPS bits are read below.
            prof.sps = Nal(md.sps);
            prof.pps = Nal(md.pps);
            // RBSP: the header byte and the emulation prevention bytes (00 00 03) dropped
            List<byte> rbsp = new List<byte>();
            int zeros = 0;
            foreach (byte b in prof.sps.data.Skip(1))
            {
                // After two zero bytes, a 03 byte is an emulation prevention byte: it is dropped
                // and the zero count restarts, so 00 00 03 01 becomes 00 00 01.
                if (zeros >= 2 && b == 3) { zeros = 0; continue; }
                zeros = (b == 0) ? zeros + 1 : 0;
                rbsp.Add(b);
            }
            int pos = 0;
            // Reads n bits, most significant first, from the shared bit position pos; reading past
            // the end of the RBSP throws, which Scan catches.
            long U(int n)
            {
                long v = 0;
                for (; n > 0; n--, pos++) { v = (v << 1) | (uint)((rbsp[pos >> 3] >> (7 - (pos & 7))) & 1); }
                return v;
            }
            // Exp-Golomb code: z leading zeros, a 1, then z bits; the bits 00111 give z=2 and
            // suffix 3, so the value is 4-1+3=6.
            int Ue()
            {
                int z = 0;
                while (U(1) == 0) { z++; }
                return (int)((1L << z) - 1 + U(z));
            }
            // Signed mapping of Ue: an odd k gives (k+1)/2 and an even k gives -k/2, so 5 gives 3
            // and 6 gives -3.
            int Se()
            {
                int k = Ue();
                return ((k & 1) == 1) ? (k + 1) / 2 : -(k / 2);
            }

            md.profile_idc = (byte)U(8);
            md.profile_iop = (byte)U(8);
            md.level_idc = (byte)U(8);
            // Skips seq_parameter_set_id.
            Ue();
            int chromaFormat = 1, chromaArray = 1;
            // For the listed profile_idc values the SPS carries chroma format, bit depths and
            // scaling lists; other profiles keep the default chroma format of 1.
            if (new int[] { 100, 110, 122, 244, 44, 83, 86, 118, 128, 138, 139, 134, 135 }.Contains(md.profile_idc))
            {
                chromaArray = chromaFormat = Ue();
                // With chroma format 3 and separate colour planes, the chroma array type becomes
                // 0, which changes the crop units below.
                if (chromaFormat == 3 && U(1) == 1) { chromaArray = 0; }
                Ue(); Ue(); U(1);
                if (U(1) == 1)
                {
                    for (int i = 0; i < ((chromaFormat != 3) ? 8 : 12); i++)
                    {
                        if (U(1) == 0) { continue; }
                        for (int j = 0, last = 8, next = 8; j < ((i < 6) ? 16 : 64); j++)
                        {
                            // Scaling lists are read only to move past them; once next becomes 0,
                            // no more deltas are read for that list.
                            if (next != 0) { next = (last + Se() + 256) % 256; }
                            last = (next == 0) ? last : next;
                        }
                    }
                }
            }
            Ue();
            // The picture order count type decides which fields follow: type 0 has one, type 1 has
            // a flag, two offsets and a counted list, and type 2 has none.
            int pocType = Ue();
            if (pocType == 0) { Ue(); }
            if (pocType == 1)
            {
                U(1); Se(); Se();
                for (int i = Ue(); i > 0; i--) { Se(); }
            }
            // Skips max_num_ref_frames and gaps_in_frame_num_value_allowed_flag.
            Ue(); U(1);
            // Sizes come in 16-pixel macroblocks; when frameMbsOnly is 0 the height counts field
            // map units, hence the doubling below.
            int widthMbs = Ue() + 1, heightMaps = Ue() + 1;
            int frameMbsOnly = (int)U(1);
            if (frameMbsOnly == 0) { U(1); }
            U(1);
            prof.data_width = widthMbs * 16;
            // For example, 120 by 68 units with frames only gives 1920 by 1088 coded pixels.
            prof.data_height = (2 - frameMbsOnly) * heightMaps * 16;
            prof.video_width = prof.data_width;
            prof.video_height = prof.data_height;
            if (U(1) == 1)
            {
                // Crop offsets are in chroma units: for chroma format 1 that is 2 pixels each way
                // (doubled vertically for fields), so a bottom crop of 4 turns 1088 into 1080.
                int unitX = (chromaArray == 1 || chromaArray == 2) ? 2 : 1;
                int unitY = ((chromaArray == 1) ? 2 : 1) * (2 - frameMbsOnly);
                prof.video_width -= (Ue() + Ue()) * unitX;
                prof.video_height -= (Ue() + Ue()) * unitY;
            }
            // VUI fields before the timing info are skipped: aspect ratio (32 more bits when the
            // index is 255), overscan, video signal type with optional colour description, and
            // chroma location.
            if (U(1) == 1)
            {
                if (U(1) == 1 && U(8) == 255) { U(32); }
                if (U(1) == 1) { U(1); }
                if (U(1) == 1) { U(4); if (U(1) == 1) { U(24); } }
                if (U(1) == 1) { Ue(); Ue(); }
                if (U(1) == 1)
                {
                    long units = U(32), scale = U(32);
                    // Frame rate is time_scale over twice num_units_in_tick, so 60000/(2*1001) =
                    // 29.97 rounds to 30; a zero tick keeps the SDP rate.
                    if (units > 0) { prof.frame_rate = (int)Math.Round(scale / (2.0 * units)); }
                }
            }
        }

        /// <summary>
        /// A parameter set from sprop-parameter-sets (base64, padding optional).
        /// </summary>
        private static NALUnit Nal(string base64)
        {
            NALUnit nal = new NALUnit();
            // Restores stripped padding: a length of 10 gets two '=' and a multiple of 4 gets
            // none.
            nal.data = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
            nal.length = (uint)nal.data.Length;
            // The low five bits of the header byte are the NAL unit type; empty data gives 0.
            nal.nalu_type = (nal.data.Length > 0) ? (byte)(nal.data[0] & 0x1f) : (byte)0;
            return nal;
        }

        private const int RTSP_PORT = 554;

        private NetworkAdapter m_Adapter;
        private string m_IP;
        private int m_Port;
        private List<IPCamera> m_Cameras;
        private int m_Work;
    }
}
