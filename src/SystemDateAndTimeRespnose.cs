/*
 * Parses a SOAP-style XML reply that carries a SystemDateAndTime element and exposes its fields as
 * typed properties. The constructor checks for an Envelope root, turns a single Fault into an
 * exception, requires exactly one Body, and keeps the SystemDateAndTime element found under the
 * Body's first child. Each property searches that stored element again on every read. Namespaces
 * are never resolved; instead, the prefix is taken from the name of an existing node.
 */
using System.Xml;

namespace Dorvoza
{
    class SystemDateAndTimeRespnose
    {
        const string ENVELOPE = "Envelope";
        const string FAULT = "Fault";
        const string BODY = "Body";

        const string SYSTEM_DATE_TIME = "SystemDateAndTime";
        const string DATETIME_TYPE = "DateTimeType";
        const string DAYLIGHT_SAVINGS = "DaylightSavings";
        const string TIME_ZONE = "TimeZone";
        const string UTC_DATE_TIME = "UTCDateTime";
        const string LOCAL_DATE_TIME = "LocalDateTime";
        const string HOUR = "Hour";
        const string MINUTE = "Minute";
        const string SECOND = "Second";
        const string YEAR = "Year";
        const string MONTH = "Month";
        const string DAY = "Day";

        /// <summary>
        /// Set only by the constructor, and every property reads from it, so properties can only be
        /// used after construction succeeds.
        /// </summary>
        XmlElement m_SystemDateTime;

        public SystemDateAndTimeRespnose(string src)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(src);
        
            //---------
            //root
            XmlElement root = doc.DocumentElement;
            // The prefix is whatever comes before the local name in the qualified name:
            // "s:Envelope" gives "s:", and an unprefixed "Envelope" gives an empty string.
            string roots = root.Name.Substring(0, root.Name.IndexOf(root.LocalName));
            // Any root whose local name is not Envelope is rejected, whatever its prefix.
            if (!root.LocalName.Equals(ENVELOPE))
            {
                throw new System.Exception(string.Format("no {0}{1}", roots, ENVELOPE));
            }
            //---------
            //fault
            XmlNodeList faultnodes = doc.GetElementsByTagName(roots + FAULT);
            // Only exactly one Fault element is turned into an exception, and its message is built
            // from the fault's code, subcode and reason.
            if (faultnodes.Count == 1)
            {
                FaultResponse fault = new FaultResponse(faultnodes[0] as XmlElement);
                throw new System.Exception(string.Format("{0}/{1} {2}", fault.Code, fault.Subcode, fault.Reason));
            }
            //---------
            //body
            XmlNodeList bodynodes = doc.GetElementsByTagName(roots + BODY);
            if (bodynodes.Count != 1)
            {
                throw new System.Exception(string.Format("no {0}{1}", roots, BODY));
            }
            XmlElement body = bodynodes[0] as XmlElement;
            // The Body's first child node is taken as the response element, whatever its node
            // type, and its prefix is used for the next lookup.
            XmlNode resnode = body.FirstChild;
            string resp = resnode.Name.Substring(0, resnode.Name.IndexOf(resnode.LocalName));
            //---------
            //SystemDateAndTime
            XmlNodeList nickname = (resnode as XmlElement).GetElementsByTagName(resp + SYSTEM_DATE_TIME);
            if (nickname.Count != 1)
            {
                throw new System.Exception(string.Format("no {0}{1}", resp, SYSTEM_DATE_TIME));
            }

            m_SystemDateTime = nickname[0] as XmlElement;
        }

        public string DateTimeType
        {
            get
            {
                // The prefix of the first child of SystemDateAndTime is applied to every field
                // looked up here; for example, "tt:DateTimeType" yields "tt:".
                XmlNode tds = m_SystemDateTime.FirstChild;
                string prefix = tds.Name.Substring(0, tds.Name.IndexOf(tds.LocalName));
                XmlNodeList nodes = m_SystemDateTime.GetElementsByTagName(prefix + DATETIME_TYPE);
                // A missing or repeated element yields an empty string rather than an exception.
                if (nodes.Count != 1)
                {
                    return "";
                }
                return nodes[0].InnerText;
            }
        }
        public bool DaylightSavings
        {
            get
            {
                XmlNode tds = m_SystemDateTime.FirstChild;
                string prefix = tds.Name.Substring(0, tds.Name.IndexOf(tds.LocalName));
                XmlNodeList nodes = m_SystemDateTime.GetElementsByTagName(prefix + DAYLIGHT_SAVINGS);
                if (nodes.Count != 1)
                {
                    return false;
                }
                // bool.Parse accepts "true" or "false" in any case and throws FormatException for
                // any other text, such as "1".
                return bool.Parse(nodes[0].InnerText);
            }
        }
        public string TimeZone
        {
            get
            {
                XmlNode tds = m_SystemDateTime.FirstChild;
                string prefix = tds.Name.Substring(0, tds.Name.IndexOf(tds.LocalName));
                XmlNodeList nodes = m_SystemDateTime.GetElementsByTagName(prefix + TIME_ZONE);
                if (nodes.Count != 1)
                {
                    return "";
                }
                return nodes[0].InnerText;
            }
        }
        public System.DateTime UTCDateTime
        {
            get
            {
                XmlNode tds = m_SystemDateTime.FirstChild;
                string prefix = tds.Name.Substring(0, tds.Name.IndexOf(tds.LocalName));
                XmlNodeList nodes = m_SystemDateTime.GetElementsByTagName(prefix + UTC_DATE_TIME);
                // An absent or repeated UTCDateTime returns DateTime.MinValue, whereas present but
                // invalid parts fall back to the current time below.
                if (nodes.Count != 1)
                {
                    return System.DateTime.MinValue;
                }

                XmlElement node = nodes[0] as XmlElement;

                // DateTimeElement throws if any part is missing; these calls sit outside the try
                // block, so that exception reaches the caller.
                int nHour = DateTimeElement(node, HOUR);
                int nMinute = DateTimeElement(node, MINUTE);
                int nSecond = DateTimeElement(node, SECOND);
                int nYear = DateTimeElement(node, YEAR);
                int nMonth = DateTimeElement(node, MONTH);
                int nDay = DateTimeElement(node, DAY);
                // Only the DateTime constructor is guarded: for example, Month 13 or day 31 in
                // April throws ArgumentOutOfRangeException, which is then logged together with the
                // raw parts.
                try
                {
                    return new System.DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond);
                }
                catch (System.Exception ex)
                {
                    Logging.Log.Error(ex.ToString());
                    Logging.Log.Error("UTCDateTime {0}.{1}.{2} {3}:{4}:{5}", nYear, nMonth, nDay, nHour, nMinute, nSecond);
                }
                // The fallback is the current machine time converted to UTC, so an invalid
                // reported value is replaced after logging.
                return System.DateTime.Now.ToUniversalTime();
            }
        }
        public System.DateTime LocalDateTime
        {
            get
            {
                XmlNode tds = m_SystemDateTime.FirstChild;
                string prefix = tds.Name.Substring(0, tds.Name.IndexOf(tds.LocalName));
                XmlNodeList nodes = m_SystemDateTime.GetElementsByTagName(prefix + LOCAL_DATE_TIME);
                // Same lookup as UTCDateTime, but on LocalDateTime; a missing or repeated element
                // gives MinValue.
                if (nodes.Count != 1)
                {
                    return System.DateTime.MinValue;
                }

                XmlElement node = nodes[0] as XmlElement;

                int nHour = DateTimeElement(node, HOUR);
                int nMinute = DateTimeElement(node, MINUTE);
                int nSecond = DateTimeElement(node, SECOND);
                int nYear = DateTimeElement(node, YEAR);
                int nMonth = DateTimeElement(node, MONTH);
                int nDay = DateTimeElement(node, DAY);
                try
                {
                    return new System.DateTime(nYear, nMonth, nDay, nHour, nMinute, nSecond);
                }
                catch (System.Exception ex)
                {
                    Logging.Log.Error(ex.ToString());
                    Logging.Log.Error("LocalDateTime {0}.{1}.{2} {3}:{4}:{5}", nYear, nMonth, nDay, nHour, nMinute, nSecond);
                }
                // The local fallback is the machine's current local time, with no conversion.
                return System.DateTime.Now;
            }
        }

        /// <summary>
        /// Reads one integer part using the prefix of elm itself: for "tt:UTCDateTime" and "Hour"
        /// it searches for "tt:Hour" at any depth, so parts nested in child groups are found.
        /// </summary>
        private int DateTimeElement(XmlElement elm, string name)
        {
            string prefix = elm.Name.Substring(0, elm.Name.IndexOf(elm.LocalName));
            string dtname = prefix + name;
            XmlNodeList dtnodes = elm.GetElementsByTagName(dtname);
            if (dtnodes.Count != 1)
            {
                // Missing or duplicated parts throw instead of defaulting, and int.Parse also
                // throws on non-numeric text.
                throw new System.Exception("no " + dtname);
            }
            return int.Parse(dtnodes[0].InnerText);
        }
    }
}
