/*
 * One camera entry of the known-camera list, mapped to XML with Path as the element text and the
 * other properties as attributes. The defaults are an empty vendor and model, channel 0, any
 * encoding and the path "/".
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace Dorvoza
{
    public class IPCamera
    {
        [XmlAttribute]
        public IPCameraEncoding Encoding { get; set; }
        [XmlAttribute]
        public String Vendor { get; set; }
        [XmlAttribute]
        public int Channel { get; set; }
        [XmlText]
        public String Path { get; set; }
        [XmlAttribute]
        public String Model { get; set; }
        public IPCamera()
        {
            Path = "/";
            Encoding = IPCameraEncoding.ANY;
            Vendor = "";
            Channel = 0;
            Model = "";
        }
        public override string ToString()
        {
            // Appends the model and " ch.N" only when present; e.g. vendor "V", an empty model and
            // channel 2 give "V ch.2".
            string str = Vendor;
            if (Model.Length > 0)
            {
                str = str + " " + Model;
            }
            if (Channel > 0)
            {
                str = str + String.Format(" ch.{0}", Channel);
            }
            return str;
        }
        public string ToFullString()
        {
            return String.Format("{0} ({1}) {2}",
                             ToString(),
                             Encoding,
                             Path);
        }
    }
}
