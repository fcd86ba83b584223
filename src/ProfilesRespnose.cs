/*
 * Parses the SOAP reply to a GetProfiles request and turns the listed media profiles into
 * OnvifProfileInfo values. The constructor loads the XML text and throws OnvifException for a
 * non-Envelope root, a single Fault, or a missing Body, GetProfilesResponse or Profiles. It then
 * stores the Profiles nodes. Each read of OnvifProfiles rebuilds the list by passing every stored
 * node to AddProfile. AddProfile keeps only profiles that have an H.264 or H.265 video encoder
 * with a width and height. A profile that fails to parse is logged and left out, and the remaining
 * profiles are still processed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Logging;

namespace Dorvoza
{
    /// <summary>
    /// メディアプロファイル一覧取得応答
    /// </summary>
    class ProfilesRespnose
    {
        #region CONST_STRING
        private const string ENVELOPE = @"Envelope";
        private const string FAULT = @"Fault";
        private const string BODY = @"Body";
        private const string RESPONSE = @"GetProfilesResponse";

        // Profiles
        private const string PROFILES = @"Profiles";
        private const string PROFILE_TOKEN = @"token";
        private const string PROFNAME = @"Name";

        private const string VENCCONFIG = @"VideoEncoderConfiguration";
        private const string VENCODING = @"Encoding";
        private const string VWIDTH = @"Width";
        private const string VHEIGHT = @"Height";
        private const string VQUARITY = @"Quality";
        private const string FRAME_RATE_LIMIT = @"FrameRateLimit";
        private const string BITRATE_LIMIT = @"BitrateLimit";
        private const string H264PROF = @"H264Profile";

        #endregion

        /// <summary>
        /// Holds every Profiles element under the response that carries the response's prefix, at
        /// any depth. The constructor guarantees at least one.
        /// </summary>
        private XmlNodeList m_Profs;

        /// <summary>
        /// レスポンスをパースして各メンバを初期化する
        /// </summary>
        /// <param name="src">レスポンス</param>
        public ProfilesRespnose(string src)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // text.
            doc.XmlResolver = null;
            doc.LoadXml(src);

            XmlElement docElem = doc.DocumentElement;
            // "s:Envelope" gives the prefix "s:", and an unprefixed root gives an empty prefix.
            String ns = docElem.Name.Substring(0, docElem.Name.IndexOf(docElem.LocalName));
            if ( !docElem.LocalName.Equals(ENVELOPE) )
            {
                throw new OnvifException(ns,String.Format("no {0}", ENVELOPE));
            }

            // SOAP Fault の場合はエラーにして処理中断
            XmlNodeList faultList = doc.GetElementsByTagName(ns + FAULT);
            // Only exactly one Fault element throws here. Its code, subcode and reason go into the
            // message.
            if ( faultList.Count == 1 )
            {
                FaultResponse faultResp = new FaultResponse(faultList[0] as XmlElement);
                throw new OnvifException(ns, String.Format("Fault Response: {0} {1} {2}", faultResp.Code, faultResp.Subcode, faultResp.Reason));
            }

            XmlNodeList bodyList = doc.GetElementsByTagName(ns + BODY);
            if ( bodyList.Count != 1 )
            {
                throw new OnvifException(ns, String.Format("no {0}", BODY));
            }
            var bodyNode = bodyList[0] as XmlElement;

            // local nsを取得するため
            var bnode = bodyNode.FirstChild;
            // The response element may use a prefix other than the envelope's, so the prefix is
            // taken from the body's first child. For example, "trt:GetProfilesResponse" gives
            // "trt:".
            string nsw = bnode.Name.Substring(0, bnode.Name.IndexOf(bnode.LocalName));

            XmlNodeList responseList = bodyNode.GetElementsByTagName(nsw + RESPONSE);
            if ( responseList.Count != 1 )
            {
                throw new OnvifException(nsw, String.Format("no {0}", RESPONSE));
            }
            // Profiles elements are found only if they carry that same prefix.
            m_Profs = (responseList[0] as XmlElement).GetElementsByTagName(nsw + PROFILES);
            if (m_Profs.Count == 0)
            {
                throw new OnvifException(nsw, String.Format("no {0}", PROFILES));
            }
        }

        /// <summary>
        /// メディアプロファイルリスト
        /// </summary>
        public List<OnvifProfileInfo> OnvifProfiles
        {
            get
            {
                List<OnvifProfileInfo> profs = new List<OnvifProfileInfo>();
                // Each node is parsed on its own. An exception, such as a FormatException from a
                // non-numeric width, is logged and only that profile is dropped.
                foreach (XmlElement elem in m_Profs)
                {
                    try
                    {
                        AddProfile(ref profs, elem);
                    } catch ( Exception ex)
                    {
                        Log.Debug(ex.Message);
                    }
                }
                return profs;
            }
        }
        /// <summary>
        /// Appends the parsed profile only when every required part is present. A missing Name
        /// throws, while other missing or rejected parts log and return; either way nothing is
        /// added.
        /// </summary>
        void AddProfile(ref List<OnvifProfileInfo> list, XmlElement prof)
        {
            // local nsを取得するため
            var profnode = prof.FirstChild;
            // The children of a profile use their own prefix, read from the profile's first child.
            // For example, "tt:Name" gives "tt:".
            string nsw = profnode.Name.Substring(0, profnode.Name.IndexOf(profnode.LocalName));

            XmlNodeList nameList = prof.GetElementsByTagName(nsw + PROFNAME);
            if ( nameList.Count == 0 )
            {
                throw new OnvifException(nsw, String.Format("no {0}", PROFNAME));
            }

            OnvifProfileInfo pro = new OnvifProfileInfo();
            pro.Name = nameList[0].InnerText;
            // GetAttribute returns an empty string when the token attribute is absent.
            pro.Token = prof.GetAttribute(PROFILE_TOKEN);

            XmlNodeList vencConfigList = prof.GetElementsByTagName(nsw + VENCCONFIG);
            if (vencConfigList.Count == 0)
            {
                Log.Debug(String.Format("skip {0}: no {1}", pro.Name, VENCCONFIG));
                return;
            }
            // Only the first video encoder configuration found under the profile is read.
            XmlElement vConf = vencConfigList[0] as XmlElement;

            XmlNodeList vencList = vConf.GetElementsByTagName(nsw + VENCODING);
            if ( vencList.Count > 0 )
            {
                pro.VideoEencoding = vencList[0].InnerText;
                // The check is case-insensitive through ToUpper, so "h264" passes while "JPEG"
                // skips the profile.
                if ( !pro.VideoEencoding.ToUpper().Equals("H264") && !pro.VideoEencoding.ToUpper().Equals("H265")  )
                {
                    Log.Debug(String.Format("skip {0}: video encoding {1}", pro.Name, pro.VideoEencoding));
                    return;
                }
            }
            else
            {
                Log.Debug(String.Format("skip {0}: no {1}", pro.Name, VENCODING));
                return;
            }

            // H264Profile is required for H.264 profiles only; an H.265 entry has none.
            vencList = vConf.GetElementsByTagName(nsw + H264PROF);
            if ( vencList.Count > 0 )
            {
                pro.H264Prof = vencList[0].InnerText;
            }
            else if ( pro.VideoEencoding.ToUpper().Equals("H264") )
            {
                Log.Debug(String.Format("skip {0}: no {1}", pro.Name, H264PROF));
                return;
            }

            // Width and Height are required and parsed as Int32. Text that is not an integer
            // throws, and the caller then drops the profile.
            vencList = vConf.GetElementsByTagName(nsw + VWIDTH);
            if ( vencList.Count > 0 )
            {
                pro.Width = Int32.Parse(vencList[0].InnerText);
            }
            else
            {
                Log.Debug(String.Format("skip {0}: no {1}", pro.Name, VWIDTH));
                return;
            }

            vencList = vConf.GetElementsByTagName(nsw + VHEIGHT);
            if ( vencList.Count > 0 )
            {
                pro.Height = Int32.Parse(vencList[0].InnerText);
            }
            else
            {
                Log.Debug(String.Format("skip {0}: no {1}", pro.Name, VHEIGHT));
                return;
            }

            // Quality, FrameRateLimit and BitrateLimit are optional and stay 0 when absent. A
            // non-integer value such as "5.5" makes Int32.Parse throw, and the profile is dropped.
            vencList = vConf.GetElementsByTagName(nsw + VQUARITY);
            if ( vencList.Count > 0 )
            {
                pro.Quality = Int32.Parse(vencList[0].InnerText);
            }

            vencList = vConf.GetElementsByTagName(nsw + FRAME_RATE_LIMIT);
            if ( vencList.Count > 0 )
            {
                pro.FrameRate = Int32.Parse(vencList[0].InnerText);
            }

            vencList = vConf.GetElementsByTagName(nsw + BITRATE_LIMIT);
            if ( vencList.Count > 0 )
            {
                pro.BitRate = Int32.Parse(vencList[0].InnerText);
            }

            list.Add(pro);
            Log.Debug("add " + pro.Name);
        }

        /// <summary>
        /// ONVIFプロファイル情報構造体
        /// </summary>
        public struct OnvifProfileInfo
        {
            /// <summary>
            /// Integer fields that are never set keep their default of 0. H264Prof stays null for
            /// an H.265 profile without an H264Profile element.
            /// </summary>
            public string Token;
            public string Name;
            public string VideoEencoding;
            public string H264Prof;
            public int Width;
            public int Height;
            public int Quality;
            public int FrameRate;
            public int BitRate;
        }
    }
}
