using System;
using System.Windows;
using System.Windows.Controls;
using Logging;

namespace Dorvoza
{
	/// <summary>
	/// LicenseOrderPage.xaml の相互作用ロジック
	/// </summary>
	public partial class LicenseOrderPage : Page
	{
		Order m_Order = new Order();

		/// <summary>
		/// The form edits an Order that starts from the licence's product number, version and edition.
		/// </summary>
		public LicenseOrderPage(License lic)
		{
			InitializeComponent();
			m_Order.ProductID = lic.FormattedProductID;
			m_Order.Version = lic.Version;
			m_Order.Edition = lic.Edition;
			DataContext = m_Order;
		}

		/// <summary>
		/// The request as text, one item per line, dated now.
		/// </summary>
		string OrderText()
		{
			m_Order.OrderDate = DateTime.Now;
			Func<bool, string> need = b => b ? "要" : "不要";
			return string.Join("\n",
				"再配置依頼",
				"依頼日: " + m_Order.OrderDate.ToString("yyyy/MM/dd HH:mm"),
				"製品番号: " + m_Order.ProductID,
				"バージョン: " + m_Order.Version,
				"エディション: " + m_Order.Edition,
				"申請者: " + m_Order.Origin,
				"組織: " + m_Order.Organization,
				"部署: " + m_Order.Section,
				"氏名: " + m_Order.RealName,
				"メールアドレス: " + m_Order.MailAddress,
				"メーカー／機種: " + m_Order.MakerModel,
				"利用目的: " + m_Order.Purpose,
				"見積書: " + need(m_Order.NeedsQuotation),
				"請求書: " + need(m_Order.NeedsInvoice),
				"領収書: " + need(m_Order.NeedsReceipt),
				"説明書(紙): " + need(m_Order.NeedsAsPaper),
				"備考: " + m_Order.Remarks);
		}

		void QRCode_Click(object sender, RoutedEventArgs e)
		{
			Log.Info("再配置依頼をQRコードで表示しました");
			new QRCodeDialog().ShowQRCode(OrderText());
		}

		void Receipt_Click(object sender, RoutedEventArgs e)
		{
			Log.Info("再配置依頼の受付票を表示しました");
			var dialog = new LicenseOrderAcceptDialog();
			dialog.Message = OrderText();
			dialog.ShowDialog();
		}
	}
}
