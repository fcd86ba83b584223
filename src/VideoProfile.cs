/*
 * Holds one video format: frame size, data size, frame rate, bit rate and a subtype string, with
 * every number starting at zero and the subtype empty.
 */
namespace Dorvoza {
    public class VideoProfile {
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public int DataWidth { get; set; }
        public int DataHeight { get; set; }
        public int FrameRate { get; set; }
        public int BitRate { get; set; }
        public string SubType { get; set; }

        public string SizeDisplay {
            // Joins width and height, so 640 and 480 give "640x480".
            get { return VideoWidth + "x" + VideoHeight; }
        }

        public VideoProfile() {
            VideoWidth = 0;
            VideoHeight = 0;
            DataWidth = 0;
            DataHeight = 0;
            FrameRate = 0;
            BitRate = 0;
            SubType = "";
        }
    }
}
