/*
 * Parses a WS-Discovery SOAP reply held in an XmlDocument and exposes its RelatesTo header value
 * and its probe matches. The constructor checks that the root is an Envelope, turns a single SOAP
 * Fault into an exception through FaultResponse, and keeps the single Header and Body elements.
 * The two properties then search those stored elements each time they are read. Prefixes are never
 * resolved through namespace URIs: each lookup copies the prefix text from a nearby element's
 * qualified name and puts it in front of the local name it searches for.
 */
using System;
using System.Xml;

namespace Dorvoza
{
    /// <summary>
    /// WS-Discovery Response
    /// </summary>
    class DiscoveryRespnose
    {
        #region CONST_STRING

        // SOAP Envelope
        private const string ENVELOPE = @"Envelope";
        /// <summary>
        /// 失敗時用
        /// </summary>
        private const string FAULT = @"Fault";
        /// <summary>
        /// ヘッダ
        /// </summary>
        private const string HEADER = @"Header";
        /// <summary>
        /// リクエストID
        /// </summary>
        private const string RELATES_TO = @"RelatesTo";
        /// <summary>
        /// ボディ
        /// </summary>
        private const string BODY = @"Body";

        // wsdd
        /// <summary>
        /// プローブ結果リスト
        /// </summary>
        private const string PROBE_MATCHS = @"ProbeMatches";
        /// <summary>
        /// プローブ結果
        /// </summary>
        private const string PROBE_MATCH = @"ProbeMatch";
        /// <summary>
        /// スコープリスト
        /// </summary>
        private const string SCOPES = @"Scopes";
        /// <summary>
        /// タイプ
        /// </summary>
        private const string TYPES = @"Types";
        /// <summary>
        /// 装置のアドレス
        /// </summary>
        private const string XADDRS = @"XAddrs";
        /// <summary>
        /// メタデータバージョン
        /// </summary>
        private const string METADATA_VER = @"MetadataVersion";
        #endregion

        #region VARIABLE
        /// <summary>
        /// Set once by the constructor to the only Header element in the document; RelatsTo
        /// searches under it, as ProbeMatches does under m_Body.
        /// </summary>
        private XmlElement m_Header;
        private XmlElement m_Body;
        #endregion

        /// <summary>
        /// レスポンスをパースして各メンバを初期化する
        /// </summary>
        /// <param name="doc">レスポンス</param>
        public DiscoveryRespnose(XmlDocument doc)
        {
            XmlElement docElem = doc.DocumentElement;
            // The prefix is the qualified name cut where the local name starts, colon kept.
            // "s:Envelope" gives "s:", and an unprefixed "Envelope" gives an empty string, so
            // later lookups become "s:Fault", "s:Header" and so on.
            String ns = docElem.Name.Substring(0, docElem.Name.IndexOf(docElem.LocalName));
            if (!docElem.LocalName.Equals(ENVELOPE))
            {
                throw new Exception(String.Format("no {0}{1}", ns, ENVELOPE));
            }

            // SOAP Fault の場合はエラーにして処理中断
            XmlNodeList faultList = doc.GetElementsByTagName(ns + FAULT);
            // Only a document with exactly one Fault element under the envelope's prefix becomes
            // an exception whose text joins code, subcode and reason.
            if (faultList.Count == 1)
            {
                FaultResponse faultResp = new FaultResponse(faultList[0] as XmlElement);
                throw new Exception(String.Format("{0}/{1} {2}", faultResp.Code, faultResp.Subcode, faultResp.Reason));
            }

            // The search covers the whole document by qualified name, so the Header must carry the
            // Envelope's prefix; zero or several matches throw.
            XmlNodeList headerList = doc.GetElementsByTagName(ns + HEADER);
            if (headerList.Count != 1)
            {
                throw new Exception(String.Format("no {0}{1}", ns, HEADER));
            }
            m_Header = headerList[0] as XmlElement;

            XmlNodeList bodyList = doc.GetElementsByTagName(ns + BODY);
            if (bodyList.Count != 1)
            {
                throw new Exception(String.Format("no {0}{1}", ns, BODY));
            }
            m_Body = bodyList[0] as XmlElement;
        }

        /// <summary>
        /// <h3>リレート</h3>
        /// 応答するメッセージの MessageID を含み、応答するメッセージが何に対する応答であるかを
        /// 示します。応答するメッセージが要求に対する応答の場合、このヘッダフィールドはオペレーショ
        /// ンのために 必須となります。
        /// </summary>
        public string RelatsTo
        {
            get
            {
                // The header entries may use a prefix other than the envelope's, so the prefix for
                // RelatesTo comes from the header's first child. For example, "a:MessageID" gives
                // "a:".
                XmlNode headerElem = m_Header.FirstChild;
                String ns = headerElem.Name.Substring(0, headerElem.Name.IndexOf(headerElem.LocalName));

                XmlNodeList releatsList = m_Header.GetElementsByTagName(ns + RELATES_TO);
                // A missing or repeated RelatesTo yields an empty string rather than an exception.
                if (releatsList.Count != 1)
                {
                    return "";
                }

                var node = releatsList[0];
                return node.InnerText;
            }
        }

        /// <summary>
        /// プローブマッチング結果リスト
        /// </summary>
        public PROBE_MATCH_INFO[] ProbeMatches
        {
            get
            {
                // The prefix for the discovery elements comes from the body's first child. For
                // example, "d:ProbeMatches" gives "d:".
                XmlNode bodyNode = m_Body.FirstChild;
                String ns = bodyNode.Name.Substring(0, bodyNode.Name.IndexOf(bodyNode.LocalName));
                XmlNodeList probeMatchsList = m_Body.GetElementsByTagName(ns + PROBE_MATCHS);
                // Without exactly one ProbeMatches element the result is an empty array, not null.
                if (probeMatchsList.Count != 1)
                {
                    return new PROBE_MATCH_INFO[0];
                }
                XmlNodeList probeMatchList = probeMatchsList[0].ChildNodes;
                // A first pass counts only the direct children named ProbeMatch, so the array can
                // be sized exactly. Other child nodes are ignored in both passes.
                int num = 0;
                for (int i = 0; i < probeMatchList.Count; i++)
                {
                    XmlNode probeMatchNode = probeMatchList[i];
                    if (probeMatchNode.Name.Equals(ns + PROBE_MATCH))
                    {
                        num++;
                    }
                }
                // Elements start as default structs, so any field whose sub-element is missing or
                // repeated stays null.
                PROBE_MATCH_INFO[] res = new PROBE_MATCH_INFO[num];
                num = 0;
                for (int i = 0; i < probeMatchList.Count; i++)
                {
                    XmlNode probeMatchNode = probeMatchList[i];
                    if (probeMatchNode.Name.Equals(ns + PROBE_MATCH))
                    {

                        // The tag search covers every descendant of this ProbeMatch, and a field
                        // is filled only when exactly one match exists.
                        XmlNodeList typesList = (probeMatchNode as XmlElement).GetElementsByTagName(ns + TYPES);
                        if (typesList.Count == 1)
                        {
                            res[num].types = typesList[0].InnerText;
                        }

                        XmlNodeList scopesList = (probeMatchNode as XmlElement).GetElementsByTagName(ns + SCOPES);
                        if ( scopesList.Count == 1 )
                        {
                            res[num].scopes = scopesList[0].InnerText.Split(' ');
                        }

                        XmlNodeList xaddrsList = (probeMatchNode as XmlElement).GetElementsByTagName(ns + XADDRS) ;
                        if ( xaddrsList.Count == 1 )
                        {
                            res[num].xaddrs = xaddrsList[0].InnerText.Split(' ');
                        }

                        XmlNodeList metadataVerList = (probeMatchNode as XmlElement).GetElementsByTagName(ns + METADATA_VER);
                        if (metadataVerList.Count == 1)
                        {
                            res[num].metadata_version = metadataVerList[0].InnerText;
                        }

                        num++;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// プローブマッチ情報
        /// </summary>
        public struct PROBE_MATCH_INFO
        {
            public string types;
            public string[] scopes;
            public string metadata_version;
            public string[] xaddrs;
        }
    }
}
