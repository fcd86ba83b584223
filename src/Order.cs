/*
 * Holds an order as a record that reports its own changes. The constructor gives every backing
 * field a default value. Each public property setter stores its value and then raises
 * PropertyChanged through OnPropertyChanged, passing a name string equal to the property's own
 * name. No setter validates input or compares the old and new values, so every assignment produces
 * one notification, even when the value is unchanged or null.
 */
namespace Dorvoza
{
    using System;
    using System.ComponentModel;

    /// <summary>注文モデル</summary>
    public class Order: INotifyPropertyChanged
    {
        /// <summary>初期化</summary>
        public Order()
        {
            // The constructor writes the backing fields directly instead of going through the
            // properties, so creating an Order raises no PropertyChanged events. Zero ticks gives
            // DateTime.MinValue with an unspecified Kind.
            m_OrderDate = new DateTime(0);
            m_OrderNo = 0;
            m_Aprove = false;
            m_Origin = Dorvoza.Origin.Person;
            // Text fields start as empty strings rather than null, so a new Order can be read or
            // bound without null checks. The setters still accept null later.
            m_Organization = "";
            m_Section = "";
            m_RealName = "";
            m_MailAddress = "";
            m_ProductID = "";
            m_Version = "";
            m_Edition = Dorvoza.Edition.Lite;
            m_MakerModel = "";
            m_Purpose = "";
            // All four Needs flags start false and stay false until a setter turns them on.
            m_NeedsQuotation = false;
            m_NeedsInvoice = false;
            m_NeedsReceipt = false;
            m_NeedsAsPaper = false;
            m_Remarks = "";
        }

        /// <summary>注文日時</summary>
        public DateTime OrderDate
        {
            get { return m_OrderDate; }
            // The field is assigned before the event fires, so a handler that reads OrderDate
            // inside PropertyChanged already gets the new value. Every setter below uses the same
            // order.
            set { m_OrderDate = value; this.OnPropertyChanged("OrderDate"); }
        }
        /// <summary>注文番号</summary>
        public Int64 OrderNo
        {
            get { return m_OrderNo; }
            set { m_OrderNo = value; this.OnPropertyChanged("OrderNo"); }
        }
        /// <summary>承認(済)</summary>
        public bool Aprove
        {
            get { return m_Aprove; }
            set { m_Aprove = value; this.OnPropertyChanged("Aprove"); }
        }
        /// <summary>申請者</summary>
        public Origin Origin
        {
            get { return m_Origin; }
            set { m_Origin = value; this.OnPropertyChanged("Origin"); }
        }
        /// <summary>組織</summary>
        public string Organization
        {
            get { return m_Organization; }
            set { m_Organization = value; this.OnPropertyChanged("Organization"); }
        }
        /// <summary>部署</summary>
        public string Section
        {
            get { return m_Section; }
            set { m_Section = value; this.OnPropertyChanged("Section"); }
        }
        /// <summary>氏名</summary>
        public string RealName
        {
            get { return m_RealName; }
            set { m_RealName = value; this.OnPropertyChanged("RealName"); }
        }
        /// <summary>メールアドレス</summary>
        public string MailAddress
        {
            get { return m_MailAddress; }
            set { m_MailAddress = value; this.OnPropertyChanged("MailAddress"); }
        }
        /// <summary>製品ID</summary>
        public string ProductID
        {
            get { return m_ProductID; }
            set { m_ProductID = value; this.OnPropertyChanged("ProductID"); }
        }
        /// <summary>バージョン</summary>
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; this.OnPropertyChanged("Version"); }
        }
        /// <summary>エディション</summary>
        public Edition Edition
        {
            get { return m_Edition; }
            set { m_Edition = value; this.OnPropertyChanged("Edition"); }
        }
        /// <summary>メーカー／機種</summary>
        public string MakerModel
        {
            get { return m_MakerModel; }
            set { m_MakerModel = value; this.OnPropertyChanged("MakerModel"); }
        }
        /// <summary>利用目的</summary>
        public string Purpose
        {
            get { return m_Purpose; }
            set { m_Purpose = value; this.OnPropertyChanged("Purpose"); }
        }
        /// <summary>見積書要</summary>
        public bool NeedsQuotation
        {
            get { return m_NeedsQuotation; }
            set { m_NeedsQuotation = value; this.OnPropertyChanged("NeedsQuotation"); }
        }
        /// <summary>請求書要</summary>
        public bool NeedsInvoice
        {
            get { return m_NeedsInvoice; }
            set { m_NeedsInvoice = value; this.OnPropertyChanged("NeedsInvoice"); }
        }
        /// <summary>領収書要</summary>
        public bool NeedsReceipt
        {
            get { return m_NeedsReceipt; }
            set { m_NeedsReceipt = value; this.OnPropertyChanged("NeedsReceipt"); }
        }
        /// <summary>説明書要</summary>
        public bool NeedsAsPaper
        {
            get { return m_NeedsAsPaper; }
            set { m_NeedsAsPaper = value; this.OnPropertyChanged("NeedsAsPaper"); }
        }
        /// <summary>備考</summary>
        public string Remarks
        {
            get { return m_Remarks; }
            set { m_Remarks = value; this.OnPropertyChanged("Remarks"); }
        }

        /// <summary>
        /// Only the constructor and the property setters above change these fields. Outside
        /// construction, each change is therefore paired with exactly one notification.
        /// </summary>
        private DateTime m_OrderDate;
        private Int64 m_OrderNo;
        private bool m_Aprove;
        private Origin m_Origin;
        private string m_Organization;
        private string m_Section;
        private string m_RealName;
        private string m_MailAddress;
        private string m_ProductID;
        private string m_Version;
        private Edition m_Edition;
        private string m_MakerModel;
        private string m_Purpose;
        private bool m_NeedsQuotation;
        private bool m_NeedsInvoice;
        private bool m_NeedsReceipt;
        private bool m_NeedsAsPaper;
        private string m_Remarks;

        /// <summary>
        /// プロパティ変更通知イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知イベント発火
        /// </summary>
        /// <param name="name">プロパティ名</param>
        private void OnPropertyChanged(string name)
        {
            // When there are no subscribers the event field is null, and invoking it would throw
            // NullReferenceException, so the call is skipped.
            if (this.PropertyChanged != null)
            {
                // Listeners match on the name string. If a property is renamed but the literal in
                // its setter is not, views bound to that property will no longer refresh.
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
