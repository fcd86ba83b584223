using System.Windows.Controls;

namespace Dorvoza
{
	/// <summary>
	/// LicenseEULAPage.xaml の相互作用ロジック
	/// </summary>
	public partial class LicenseEULAPage : Page
	{
		/// <summary>
		/// Shows the licence terms text built into the program (Properties/EULA.txt).
		/// </summary>
		public LicenseEULAPage()
		{
			InitializeComponent();
			EULAText.Text = Properties.Resources.EULA;
		}
	}
}
