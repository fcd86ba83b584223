using System;
using System.Xml.Serialization;


namespace Dorvoza {
    public class Mail : Serializable, IFunction {
        [XmlAttribute ("IsEnabled")]
        public bool IsEnabled { get; set; }

        [XmlElement ("Timing")]
        public EventAction.Timing Timing { get; set; }

        public string SmtpHost { get; set; }

        public int SmtpPort { get; set; }

        [XmlElement ("Encryption")]
        public EncryptionMethod Encryption { get; set; }

        public string User { get; set; }

        [XmlIgnore]
        public string Password { get; set; }

        [XmlElement ("Password")]
        public string SecurPassword {
            get {
                return (Password.Length > 0) ? StringCipher.Encrypt (Password) : Password;
            }
            set {
                Password = (value.Length > 0) ? StringCipher.Decrypt (value) : value;
            }
        }

        public string Sender { get; set; } // 通常は自分の名前が登録されているアドレス帳の名前を使用

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public bool AttachImage { get; set; }


        public Mail () {
            IsEnabled = false;
            Timing = EventAction.Timing.OnEventEnd;
            SmtpHost = "";
            SmtpPort = 25;
            Encryption = EncryptionMethod.None;
            User = "";
            Password = "";
            Sender = "自分";
            From = "";
            To = "";
            Subject = "動体を検知しました";
            AttachImage = false;
        }


        /// <summary>
        /// Mail itself is never disabled by the licence; only the attachment and the no-motion
        /// timing are limited.
        /// </summary>
        public bool Restrict(License lic) {
            bool result = false;
            // 「カメラ無活動」の機能制限
            // AttachImage に限り timing によらない機能
            AttachImage = Availability.Get (lic, BoolCaps.MAIL_ATTACH_IMAGE);
            if (!Availability.Get(lic, BoolCaps.NOMOTION_DETECT) && Timing == EventAction.Timing.OnNoMotion) {
                result = true;
                Timing = EventAction.Timing.OnEventEnd;
            }

            if (result) {
                Logging.Log.Debug ("...mail function restricted");
            }

            return result;
        }


        public enum EncryptionMethod {
            None,
            SmtpOverSSL,
            StartTLS
        };
    }
}
