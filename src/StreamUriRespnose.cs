/*
 * Parses the SOAP reply to a GetStreamUri request and exposes the stream address it carries. The
 * constructor loads the text, rejects a non-Envelope root and turns a single Fault into an
 * exception through FaultResponse. It also requires exactly one Body, GetStreamUriResponse and
 * MediaUri, and keeps the MediaUri element. The Uri property reads the Uri child from that element
 * on each access.
 */
using System;
using System.Xml;

namespace Dorvoza
{
    /// <summary>
    /// ストリームURI取得応答
    /// </summary>
    class StreamUriRespnose
    {
        #region CONST_STRING
        private const string ENVELOPE = @"Envelope";
        private const string FAULT = @"Fault";
        private const string BODY = @"Body";
        private const string RESPONSE = @"GetStreamUriResponse";
        private const string MEDIAURI = @"MediaUri";
        private const string URI = @"Uri";
        #endregion

        private XmlElement m_MediaUri;

        /// <summary>
        /// レスポンスをパースして各メンバを初期化する
        /// </summary>
        /// <param name="src">レスポンス</param>
        public StreamUriRespnose(string src)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(src);

            XmlElement docElem = doc.DocumentElement;
            String ns = docElem.Name.Substring(0, docElem.Name.IndexOf(docElem.LocalName));
            if (!docElem.LocalName.Equals(ENVELOPE))
            {
                throw new Exception(String.Format("no {0}{1}", ns, ENVELOPE));
            }

            // SOAP Fault の場合はエラーにして処理中断
            XmlNodeList faultList = doc.GetElementsByTagName(ns + FAULT);
            if (faultList.Count == 1)
            {
                FaultResponse faultResp = new FaultResponse(faultList[0] as XmlElement);
                throw new Exception(String.Format("{0}/{1} {2}", faultResp.Code, faultResp.Subcode, faultResp.Reason));
            }

            XmlNodeList bodyList = doc.GetElementsByTagName(ns + BODY);
            if ( bodyList.Count != 1 )
            {
                throw new Exception(String.Format("no {0}{1}", ns, BODY));
            }
            XmlElement body = bodyList[0] as XmlElement;

            // local nsを取得するため
            var bnode = body.FirstChild;
            // The response element's prefix comes from the body's first child, for example
            // "trt:GetStreamUriResponse" gives "trt:". MediaUri must carry the same prefix.
            string nsw = bnode.Name.Substring(0, bnode.Name.IndexOf(bnode.LocalName));

            XmlNodeList responseList = body.GetElementsByTagName(nsw + RESPONSE);
            if ( responseList.Count != 1 )
            {
                throw new Exception(String.Format("no {0}{1}", nsw, RESPONSE));
            }

            XmlNodeList mediaUriList = (responseList[0] as XmlElement).GetElementsByTagName(nsw + MEDIAURI);
            if ( mediaUriList.Count != 1 )
            {
                throw new Exception(String.Format("no {0}{1}", nsw, MEDIAURI));
            }
            m_MediaUri = mediaUriList[0] as XmlElement;
        }

        /// <summary>
        /// <h3>URI</h3>
        /// 応答メッセージ中のストリーミング URI (例: RTSP ストリームの場合、RTSP メッセージ対応)
        /// </summary>
        public Uri Uri
        {
            get {
                // local nsを取得するため
                var node = m_MediaUri.FirstChild;
                // The Uri element's prefix is read from MediaUri's first child, so "tt:Uri" gives
                // "tt:". If several elements match, the first is used.
                string nsw = node.Name.Substring(0, node.Name.IndexOf(node.LocalName));
                XmlNodeList uriList = m_MediaUri.GetElementsByTagName(nsw + URI);
                if (uriList.Count == 0)
                {
                    throw new Exception(String.Format("no {0}{1}", nsw, URI));
                }
                return new Uri( uriList[0].InnerText );
            }
        }
    }
}
