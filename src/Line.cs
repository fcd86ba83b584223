using System;
using System.Diagnostics;
using System.Xml.Serialization;


namespace Dorvoza {
    public class Line : Serializable, IFunction {
        [XmlAttribute ("IsEnabled")]
        public bool IsEnabled { get; set; }

        [XmlElement ("Timing")]
        public EventAction.Timing Timing { get; set; }

        [XmlIgnore]
        public string Token { get; set; }

        [XmlElement ("Token")]
        public string SecurToken {
            get {
                // As with the camera password, empty stays empty and anything else is encrypted
                // only in the XML.
                return (Token.Length > 0) ? StringCipher.Encrypt (Token) : Token;
            }
            set {
                Token = (value.Length > 0) ? StringCipher.Decrypt (value) : value;
            }
        }

        public bool AttachImage { get; set; }


        public Line () {
            IsEnabled = false;
            Timing = EventAction.Timing.OnEventStart;
            Token = "";
            AttachImage = false;
        }


        /// <summary>
        /// Returns true when anything was downgraded. With the feature on, AttachImage follows the
        /// licence and overwrites the user's choice.
        /// </summary>
        public bool Restrict (License lic) {
            bool result = false;
            bool availability = Availability.Get (lic, BoolCaps.LINE_NOTIFICATION);
            if (!availability) {
                // ライセンス上の機能制限処理
                IsEnabled = false;
                AttachImage = false;
                result = true;
            } else {
                AttachImage = Availability.Get (lic, BoolCaps.LINE_ATTACH_IMAGE);
                if (!AttachImage) {
                    result = true;
                }

                // 「カメラ無活動」の機能制限
                if (!Availability.Get (lic, BoolCaps.NOMOTION_DETECT) && Timing == EventAction.Timing.OnNoMotion) {
                    result = true;
                    Timing = EventAction.Timing.OnEventEnd;
                }
            }

            if (result) {
                Logging.Log.Debug ("...line function restricted");
            }

            return result;
        }
    }
}
