using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Dorvoza
{
    /// <summary>
    /// One media section of a stream description; strings start empty rather than null so they can
    /// be read before parsing fills them.
    /// </summary>
    public class MediaDescription
    {
        public string protocol = "";
        public int port;
        public string fmt = "";
        public string codec = "";
        public string clock = "";
        public string fmtp = "";
        public string cntl = "";
        public double frame_rate = 0;
        public string packetization_mode = "";
        public string profile_level_id = "";
        public string sprop_parameter_sets = "";
        public string sps = "";
        public string pps = "";
        public byte profile_idc;
        public byte profile_iop;
        public byte level_idc;
    }

    public class Sdp
    {
        public MediaDescription video = new MediaDescription();
        public MediaDescription audio = new MediaDescription();
    };

    public class H264CameraConnectionContext
    {
        // status

        public int status = 0;
        public int content_length = 0;
        public bool auth_required = false;
        public bool isVideo = false;
        public bool isAudio = false;

        // parameters

        public string url = "";
        public string username = "";
        public string passwd = "";
        /// <summary>
        /// Command sequence number, starting at 1 and meant to go up with each request sent.
        /// </summary>
        public int seq = 1;

        // sdp

        public string descr = "";
        public string content_type = "";

        // command

        public List<string> commands = new List<string>();

        // auth

        public string auth_method = "";
        public string auth_params = "";
        public Sdp sdp = new Sdp();

        // print
        public string session = "";
    }

    public class H264CameraStatistics
    {
        /// <summary>
        /// One counter per NAL unit type; the type is a 5-bit field, so 32 slots cover values 0 to
        /// 31.
        /// </summary>
        public ulong[] nalu_count = new ulong[32];
        public ulong rtcp_count = 0;
        public ulong rtsp_count = 0;
        public ulong rtsp_error = 0;
        public ulong nal_error = 0;
        public double actual_frame_rate = 0.0;
        /// <summary>
        /// The rate the stream declares, kept next to the measured actual_frame_rate so the two can
        /// be compared.
        /// </summary>
        public uint nominal_frame_rate = 0;
    }

    public class H264CameraProfile
    {
        public int data_width = 0;
        public int data_height = 0;
        public int video_width = 0;
        public int video_height = 0;
        public int frame_rate = 0;
        public int bit_rate = 0;
        /// <summary>
        /// Starts as an empty unit with a zero-length data array until parameter sets are received.
        /// </summary>
        public NALUnit sps = new NALUnit();
        public NALUnit pps = new NALUnit();
    }

    public class NALUnit
    {
        public byte nalu_type;      //!< NALU type (nalu_type xNalUnitType)
        public UInt64 timestamp;    //!< timestamp
        public uint length;         //!< length of the NAL unit (Excluding the start code, which does not exist in a NAL unit.) = end of the nalu data off set
        public byte[] data = new byte[0]; //!< There are only SPS and PPS data, true data(H264 of the movie) are in the stream.
    };
}
