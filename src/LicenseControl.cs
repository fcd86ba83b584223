using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Dorvoza {
    /// <summary>
    /// Root element that holds the list of licence states.
    /// </summary>
    public class LicenseControl : Serializable {
        [XmlArray ("Licenses")]
        [XmlArrayItem ("License")]
        public List<LicenseStatus> Licenses { get; set; }

        public LicenseControl () {
            Licenses = new List<LicenseStatus> ();
        }
    }
}
