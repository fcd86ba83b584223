using System;
using System.Xml;

namespace Dorvoza
{
    /// <summary>
    /// Fault応答
    /// </summary>
    class FaultResponse
    {
        private const string CODE = @"Code";
        private const string SUBCODE = @"Subcode";
        private const string VALUE = @"Value";
        private const string REASON = @"Reason";
        private const string XTEXT = @"Text";

        private string m_Code;
        private string m_Subcode;
        private string m_Reason;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resp"></param>
        public FaultResponse( XmlElement resp )
        {
            // Code, Value, Subcode, Reason and Text are looked up with the Fault element's own
            // prefix, so a child under a different prefix is not found.
            String ns = resp.Name.Substring(0, resp.Name.IndexOf(resp.LocalName));

            // 失敗時は理由を保持する
            XmlNodeList codeList = resp.GetElementsByTagName(ns + CODE);
            if (codeList.Count == 1)
            {
                // Code's own Value and Subcode's Value: the indexer looks at direct children only.
                var code = codeList[0] as XmlElement;
                var value = code[ns + VALUE];
                if (value != null) { m_Code = value.InnerText; }

                var subvalue = code[ns + SUBCODE]?[ns + VALUE];
                if (subvalue != null) { m_Subcode = subvalue.InnerText; }
            }

            XmlNodeList reasonList = resp.GetElementsByTagName(ns + REASON);
            if (reasonList.Count == 1)
            {
                var textList = (reasonList[0] as XmlElement).GetElementsByTagName(ns + XTEXT);
                if ( textList.Count == 1 ) { m_Reason = textList[0].InnerText; }
            }
        }

        /// <summary>
        /// <h3>コード</h3>
        /// フォルトのエラーのリスト (ネットワークフォルトとリモート SOAP 送信者フォルトの
        /// エラーの組合せ)。例: (s:Sender, ter:OpNotSupported) - この場合、"s" と "ter"
        /// は名前空間の接頭辞。
        /// </summary>
        public string Code { get { return m_Code; } }

        /// <summary>
        /// <h3>サブコード</h3>
        /// 追加のフォルトに関連する情報を記載したオプションのフィールド
        /// </summary>
        public string Subcode { get { return m_Subcode; } }

        /// <summary>
        /// <h3>理由</h3>
        /// フォルトを人が読める文章で記載
        /// </summary>
        public string Reason { get { return m_Reason; } }
    }
}
