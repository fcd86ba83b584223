/*
 * Defines the data of an announcement: the latest and stable versions plus a list of messages,
 * each with XML attributes, text content and helpers for showing it in WPF. Members marked
 * XmlIgnore are worked out on read or held only at runtime, such as the read flag and icon styles.
 * A message's edition filter reads a space- or comma-separated Editions list, where "All" matches
 * any edition. VersionInfo keeps a System.Version but puts it in XML as a three-part string.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Windows;

namespace Dorvoza {
    public class Announce : Serializable {
        public VersionInfo LatestVersion { get; set; }
        public VersionInfo StableVersion { get; set; }
        public List<Message> Messages { get; set; }

        /// <summary>
        /// Every version and list starts non-null, so a new instance can be read without null
        /// checks.
        /// </summary>
        public Announce() {
            LatestVersion = new VersionInfo();
            StableVersion = new VersionInfo();
            Messages = new List<Message>();
        }
    }

    public class Message {
        [XmlAttribute]
        public MessageLevel Level { get; set; }            // Hint, Info, Alert

        [XmlAttribute]
        public string Title { get; set; }                      // メッセージタイトル

        [XmlAttribute]
        public DateTime IssueDate { get; set; }                // 発行日

        [XmlAttribute]
        public string Id { get; set; }                         // メッセージを固有識別する識別子

        [XmlAttribute]
        public string Editions { get; set; }                   // メッセージを表示する製品エディション

        [XmlAttribute]
        public string ProductID { get; set; }                  // メッセージの対象となる適用を指定

        [XmlAttribute]
        public bool Obsolete { get; set; }                     // メッセージを表示しない時に指定

        [XmlText]
        public string Contents { get; set; }                   // メッセージの内容

        /// <summary>
        /// Token in Editions that makes IsFor match every edition.
        /// </summary>
        [XmlIgnore]
        public static readonly string ALL = "All";
        [XmlIgnore]
        public bool IsForPro {
            get {
                return IsFor(Edition.Pro);
            }
        }
        [XmlIgnore]
        public bool IsForLite {
            get {
                return IsFor(Edition.Lite);
            }
        }
        [XmlIgnore]
        public bool IsForFree {
            get {
                return IsFor(Edition.Free);
            }
        }

        [XmlIgnore]
        public string IssueDateString {
            get { 
                return FileUtil.ToDateString(IssueDate); 
            }
        }

        /// <summary>
        /// Each Level picks its own icon resource, and any value outside the three falls back to
        /// IconQuestion; the cast gives null if the resource is not a Style.
        /// </summary>
        [XmlIgnore]
        public Style IconStyle {
            get {
                switch (Level) {
                case MessageLevel.Hint: return Application.Current.FindResource("IconLightBulb") as Style;
                case MessageLevel.Info: return Application.Current.FindResource("IconInfo") as Style;
                case MessageLevel.Alert: return Application.Current.FindResource("IconAlert") as Style;
                }
                return Application.Current.FindResource("IconQuestion") as Style;
            }
        }

        [XmlIgnore]
        public Style AlreadyReadStyle {
            // Null when unread, so no check icon is shown.
            get {
                if (!AlreadyRead) {
                    return null;
                }
                return Application.Current.FindResource("IconCheck") as Style;
            }
        }

        /// <summary>
        /// Runtime state only; it is never written to XML.
        /// </summary>
        [XmlIgnore]
        public bool AlreadyRead { get; set; }

        public Message() {
            Level = MessageLevel.Info;
            Title = "";
            IssueDate = DateTime.Now;
            Id = "";
            // An empty Editions makes IsFor false for every edition, since the single empty token
            // fails Enum.Parse.
            Editions = "";
            ProductID = "";
            Obsolete = false;
            Contents = "";
            AlreadyRead = false;
        }

        /// <summary>
        /// エディション指定（特定のエディションのみ表示対象とする）
        /// </summary>
        /// <param name="edition">比較対象のエディション</param>
        /// <returns>true-エディションが一致</returns>
        private bool IsFor(Edition edition) {
            // エディションの選択はエディションをスペース区切りで羅列する
            string[] values = Editions.Split(new char[]{' ', ','});

            // Example: "Pro, Lite" splits into "Pro", "" and "Lite"; the empty token throws in
            // Enum.Parse and is skipped, so Pro and Lite match and Free does not.
            foreach (var value in values) {
                try {
                    if (value == ALL) {
                        return true;
                    }
                    // Enum.Parse is case-sensitive here, so an unknown or differently cased name
                    // throws and is ignored like an empty token.
                    Edition check = (Edition)Enum.Parse(typeof(Edition), value);
                    if (edition == check) {
                        return true;
                    }
                }
                catch (Exception) {
                    // nop
                }
            }
            return false;
        }
    }

    public class VersionInfo : Serializable {
        [XmlIgnore]
        public Version m_Version;
        public string Version {
            get { return m_Version.ToString(3); }
            // The Version string constructor needs at least major.minor, and it throws on other
            // formats; a missing build part is taken as 0, so the getter can write three parts.
            set { Version v = new Version(value); m_Version = new Version(v.Major, v.Minor, Math.Max(v.Build, 0)); }
        }

        public DateTime BuildDate { get; set; }

        public VersionInfo() {
            // Starts at 0.0.0 with the current time as build date.
            m_Version = new Version(0, 0, 0);
            BuildDate = DateTime.Now;
        }

        public VersionInfo(int major, int minor, int build) {
            m_Version = new Version(major, minor, build);
            BuildDate = DateTime.Now;
        }

        public override string ToString() {
            if (Version.ToString().Length == 0) {
                return "";
            }
            // Gives the three-part version and the build date in parentheses; "/" in the format is
            // the culture's date separator.
            return Version + " (" + BuildDate.ToString("yyyy/MM/dd HH:mm") + ")";
        }
    }
}
