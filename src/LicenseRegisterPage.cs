/*
 * Lets the user pick a license file, checks it against the running license, copies it over the
 * application's license file and can restart the application so the new file takes effect. Any
 * failure along the way is logged and shown in an error dialog instead of propagating.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media.Animation;
using Logging;
using System.Windows.Threading;
using System.ComponentModel;

namespace Dorvoza
{
	/// <summary>
	/// LicenseRegisterPage.xaml の相互作用ロジック
	/// </summary>
	public partial class LicenseRegisterPage : Page
	{
		public LicenseRegisterPage(License lic)
		{
			this.InitializeComponent();
		}

		void Register_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			dialog.Dialog.DefaultExt = ".lic";
			dialog.Dialog.FilterIndex = 0;
			dialog.Dialog.Filter = "ライセンスファイル (*.lic)|*.lic|すべてのファイル (*.*)|*.*";
			dialog.Dialog.Title = "ライセンスファイルを指定してください";
			dialog.Dialog.Multiselect = false;
			dialog.Dialog.ReadOnlyChecked = true;
			dialog.Dialog.ShowReadOnly = false;
			dialog.ShowDialog();
			// Cancelling or closing the file dialog ends the handler with nothing changed.
			if(dialog.Result != System.Windows.Forms.DialogResult.OK) return;

			try{
				var file_path = dialog.Dialog.FileName;
				var new_license = new LicenseValidator().Validate(file_path, false);

				var MsgBox = new MessageDialog();
				// Both checks run before the copy, so a file for another product, or one whose
				// registration date is not yet past, leaves the installed license untouched.
				// SequenceEqual compares the product IDs element by element.
				if(!new_license.ProductID.SequenceEqual(App.License.ProductID)) throw new Exception(Properties.Messages.Default.MSG_FAIL_LICENSE_PRODUCT);
				if(new_license.RegistrationDate >= DateTime.Now) throw new Exception(Properties.Messages.Default.MSG_FAIL_LICENSE_TIME);

				Logging.Log.Debug("copy new license {0} from {1}", new_license.ToString(), file_path);
				// Overwrites any existing license file; if the copy fails, control falls to the
				// catch below.
				File.Copy(file_path, ApplicationFolder.LicenseFile, true);
				Logging.Log.Info("ライセンス設定成功: {0}", new_license.ToString());

				var result = MessageDialog.ShowQuestion("ライセンス設定完了", string.Format(Properties.Messages.Default.MSG_SUCCESS_LICENSE_UPDATE, new_license), "IconInfo");
				if(result == MessageDialog.Result.YES){
					Logging.Log.Info("アプリケーションを再起動します");
					App.MainWindow.FinalizeNotifyIcon();
					App.ClosingOption = App.ClosingOptions.QuitForce;
					App.Restart();
					Environment.Exit(0);
				}else{
					// Answering no keeps the application running, while the copied file is already
					// in place for the next start.
					Logging.Log.Debug("pending new license applied");
				}
			}catch(Exception ex)
			{
				Logging.Log.Error("ライセンス設定失敗: {0}", ex.Message);
				var MsgBox = new MessageDialog();
				MsgBox.ShowErrorMessage("ライセンス設定失敗", ex.Message, "IconError");
			}
		}
	}
}
