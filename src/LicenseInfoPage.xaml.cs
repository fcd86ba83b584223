/*
 * Shows a License's details on a WPF page by copying them into string properties that the XAML
 * binds to, with the page itself as DataContext. Reload fills the properties and raises change
 * notices, and the copy button puts the product number on the clipboard.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Dorvoza
{
    /// <summary>
    /// LicenseInfoPage.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseInfoPage : Page , INotifyPropertyChanged
    {
        public String AppName { get; set; }
        public String Versions { get; set; }
        public String Edition { get; set; }
        public String RegistrationDate { get; set; }
        public String ExpirationDate { get; set; } 
        public String ProductNo { get; set; }
        public String Licensee { get; set; }

        #region INotifyPropertyChangedの実装
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            // Returns early when nothing is subscribed, since invoking a null event would throw.
            if ( PropertyChanged == null )
                return;
            PropertyChanged ( this , new PropertyChangedEventArgs ( name ) );
        }
        #endregion

        public LicenseInfoPage(License lic)
        {
            // Reload runs before DataContext is set, so the bindings see filled values when the
            // context attaches.
            InitializeComponent();
            Reload(lic);
            DataContext = this;
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the formatted product number set by Reload, then confirms with an info
            // dialog.
            Clipboard.SetText(ProductNo);
            MessageDialog.ShowInfo ( "お知らせ" , "クリップボードに製品番号をコピーしました" , "IconInfo" );
        }

        public void Reload ( License lic )
        {
            AppName = lic.ProductName;
            Versions = string.Format ( "{0} (オリジナル {1})" , Assembly.GetEntryAssembly().GetName().Version.ToString(3) , lic.Version );
            this.Edition = lic.ToString();
            this.ProductNo = lic.FormattedProductID;
            this.RegistrationDate = lic.RegistrationDate.ToShortDateString();
            this.ExpirationDate = lic.ExpirationDate.ToShortDateString();
            // An empty name falls back to a generic word, and a non-empty organization is prefixed
            // with a space, so organization "X" and name "Y" give "X Y".
            Licensee = lic.Licensee.Name.Length > 0 ? lic.Licensee.Name : "あなた";
            if ( lic.Licensee.Organization.Length > 0 )
                Licensee = lic.Licensee.Organization + " " + Licensee;
            // Only these five properties raise change notices; AppName and Versions do not.
            OnPropertyChanged ( "Edition" );
            OnPropertyChanged ( "ProductNo" );
            OnPropertyChanged ( "RegistrationDate" );
            OnPropertyChanged ( "ExpirationDate" );
            OnPropertyChanged ( "Licensee" );
        }

    }
}
