/*
 * A WPF settings page that edits a camera's recording options: whether recording is on, which
 * storage target holds videos (a local folder or one of three cloud-synced folders), the base
 * folder, whether a subfolder is used, and whether series photos are included. Each property reads
 * and writes straight through to m_Camera.Configuration.Record and raises PropertyChanged so the
 * bound controls refresh, with the page set as its own DataContext. Enter, run from the
 * constructor, enables controls according to license capabilities from Availability.Get and resets
 * any setting the license does not allow. The click handlers choose a storage target through a
 * folder dialog, then call ShowSelectedFolderBackground to highlight the active storage button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorvoza
{
    /// <summary>
    /// 環境設定ページ5
    /// </summary>
    public partial class Page5 : Page, IConfigPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// カメラ
        /// </summary>
        private Camera m_Camera;
        /// <summary>
        /// アクセントカラーブラシ
        /// </summary>
        private Brush m_AccentColor;
        /// <summary>
        /// 背景カラーブラシ
        /// </summary>
        private Brush m_BackgroundColor;

        /// <summary>
        /// Raised through OnPropertyChanged by every property setter below, after the new value has
        /// been written into the camera configuration.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region プロパティ

        /// <summary>
        /// 録画有効プロパティ
        /// </summary>
        public bool RecordEnabled
        {
            // No value is cached on the page, so a read always returns what the camera
            // configuration currently holds.
            get { return m_Camera.Configuration.Record.IsEnabled; }
            set
            {
                m_Camera.Configuration.Record.IsEnabled = value;
                // The name passed must match the property name exactly, or bindings to this
                // property will not refresh.
                OnPropertyChanged("RecordEnabled");
            }
        }

        /// <summary>
        /// 動画保存先プロパティ
        /// </summary>
        public Record.Storage VideoStorage
        {
            get { return m_Camera.Configuration.Record.VideoStorage; }
            set
            {
                m_Camera.Configuration.Record.VideoStorage = value;
                OnPropertyChanged("VideoStorage");
            }
        }

        /// <summary>
        /// 動画保存ベースフォルダプロパティ
        /// </summary>
        public string VideoBaseFolder
        {
            get { return m_Camera.Configuration.Record.VideoBaseFolder; }
            set
            {
                m_Camera.Configuration.Record.VideoBaseFolder = value;
                OnPropertyChanged("VideoBaseFolder");
            }
        }

        /// <summary>
        /// サブフォルダ使用プロパティ
        /// </summary>
        public bool VideoSubFolder
        {
            get { return m_Camera.Configuration.Record.VideoSubFolder; }
            set
            {
                m_Camera.Configuration.Record.VideoSubFolder = value;
                OnPropertyChanged("VideoSubFolder");
            }
        }

        /// <summary>
        /// 連続撮影を含めるプロパティ
        /// </summary>
        public bool SeriesPhoto
        {
            get { return m_Camera.Configuration.Record.SeriesPhoto; }
            set
            {
                m_Camera.Configuration.Record.SeriesPhoto = value;
                OnPropertyChanged("SeriesPhoto");
            }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="camera">カメラ</param>
        public Page5(ref Camera camera)
        {
            InitializeComponent();

            // All five properties read and write through this field, so it must be set before
            // Enter runs below.
            m_Camera = camera;
            // FindResource throws if the key is not found, and the as cast gives null when the
            // resource is not a Brush, in which case the storage buttons get a null background.
            m_AccentColor = FindResource("AccentColor") as Brush;
            m_BackgroundColor = FindResource("BackgroundColor") as Brush;

            // Lets XAML bindings resolve against the properties of this page.
            DataContext = this;

            // ページ初期化
            Enter();
        }

        /// <summary>
        /// ページ入場中処理
        /// </summary>
        public void Enter()
        {
            // Without the video-saving capability, the else branch disables the check box and
            // resets every record setting to its default.
            if(Availability.Get(App.License, BoolCaps.SAVE_VIDEO_FILE))
            {
                // 有効
                CheckEnabled.IsEnabled = true;
                CheckEnabled.IsChecked = RecordEnabled;

                // The subfolder capability is checked only when video saving is licensed.
                if(Availability.Get(App.License, BoolCaps.VIDEO_SUB_FOLDER))
                {
                    // サブフォルダ有効
                    ButtonSubFolder.IsEnabled = true;

                    // With recording off, the base folder and subfolder flag return to their
                    // defaults, but VideoStorage is kept as it is.
                    if(RecordEnabled == false)
                    {
                        // 未使用
                        VideoBaseFolder = Record.DefaultVideoBaseFolder;
                        VideoSubFolder = false;
                    }
                }
                else
                {
                    // サブフォルダ無効
                    ButtonSubFolder.IsEnabled = false;
                    // The subfolder is forced off whenever the license lacks it, whether or not
                    // recording is enabled.
                    VideoSubFolder = false;
                }

                // Only the unlicensed case is handled here; otherwise the series-photo button's
                // enabled state is left unchanged.
                if(!Availability.Get(App.License, BoolCaps.SERIES_PHOTO))
                {
                    // 連続撮影検出ボタン無効
                    ButtonSeriesPhoto.IsEnabled = false;
                    SeriesPhoto = false;
                }
            }
            else
            {
                // 無効
                CheckEnabled.IsEnabled = false;
                CheckEnabled.IsChecked = false;

                // 初期化
                RecordEnabled = false;
                VideoStorage = Record.Storage.Local;
                VideoBaseFolder = Record.DefaultVideoBaseFolder;
                VideoSubFolder = false;
                SeriesPhoto = false;
            }

            // Called after every reset above, so the highlight reflects the final VideoStorage
            // value.
            ShowSelectedFolderBackground();
        }

        /// <summary>
        /// ページ退場中処理
        /// </summary>
        public void Leave()
        {
        }

        /// <summary>
        /// 選択フォルダ背景色表示
        /// </summary>
        private void ShowSelectedFolderBackground()
        {
            // At most one button gets the accent brush. For example, with VideoStorage == Dropbox,
            // only DboxButton is accented and the other three get the background brush.
            FolderButton.Background = VideoStorage == Record.Storage.Local ? m_AccentColor : m_BackgroundColor;
            DboxButton.Background = VideoStorage == Record.Storage.Dropbox ? m_AccentColor : m_BackgroundColor;
            GriveButton.Background = VideoStorage == Record.Storage.GoogleDrive ? m_AccentColor : m_BackgroundColor;
            OriveButton.Background = VideoStorage == Record.Storage.OneDrive ? m_AccentColor : m_BackgroundColor;
        }


        /// <summary>
        /// フォルダボタンクリックイベント
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Folder_Click(object sender, RoutedEventArgs e)
        {
            // This default is kept unless the user answers NO and then confirms a folder in the
            // dialog.
            string defaultFolder = ApplicationFolder.VideoDirectory;
            string selectedFolder = defaultFolder;

            MessageDialog.Result result = MessageDialog.ShowQuestion("操作ガイド", string.Format(Dorvoza.Properties.Messages.Default.MSG_ASK_USE_DEFAULT_VIDEO_BASE_DIR, defaultFolder), "IconQuestion");

            // Only a NO answer opens the folder picker; any other result keeps the default folder.
            if(result == MessageDialog.Result.NO)
            {
                // フォルダを指定する

                OpenFolderDialog dialog = new OpenFolderDialog();

                dialog.Dialog.Description = Dorvoza.Properties.Messages.Default.MSG_CAPTION_SAVE_VIDEO_FOLDER;
                // The picker starts at LocalStorage.LocalFolder, not at the default video
                // directory offered in the question.
                dialog.Dialog.SelectedPath = LocalStorage.LocalFolder;
                dialog.ShowDialog();

                if(dialog.Result == System.Windows.Forms.DialogResult.OK)
                {
                    selectedFolder = dialog.Dialog.SelectedPath;
                }
            }

            // Storage switches to Local even when the folder dialog is cancelled, because
            // selectedFolder still holds the default in that case.
            VideoStorage = Record.Storage.Local;
            VideoBaseFolder = selectedFolder;

            ShowSelectedFolderBackground();
        }

        /// <summary>
        /// Dropbox ボタンクリックイベント
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Dbox_Click(object sender, RoutedEventArgs e)
        {
            // When Dropbox is unavailable, an info message is shown and the handler returns
            // without touching the storage, folder or highlight.
            if(!Dropbox.IsAvailable)
            {
                MessageDialog dialog = new MessageDialog();

                dialog.ShowInfoMessage("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_NO_DROPBOX, "IconInfo");
                return;
            }

            OpenFolderDialog folderDialog = new OpenFolderDialog();

            folderDialog.Dialog.Description = Dorvoza.Properties.Messages.Default.MSG_CAPTION_SAVE_VIDEO_FOLDER;
            folderDialog.Dialog.SelectedPath = Dropbox.LocalFolder;
            folderDialog.ShowDialog();

            // On cancel, storage and folder keep their previous values; the highlight is still
            // refreshed below.
            if(folderDialog.Result == System.Windows.Forms.DialogResult.OK)
            {
                VideoStorage = Record.Storage.Dropbox;
                VideoBaseFolder = folderDialog.Dialog.SelectedPath;
            }

            ShowSelectedFolderBackground();
        }

        /// <summary>
        /// Googleドライブ ボタンクリックイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">ルートイベント引数</param>
        private void Grive_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the Dropbox handler, starting the picker at GoogleDrive.LocalFolder.
            if(!GoogleDrive.IsAvailable)
            {
                MessageDialog dialog = new MessageDialog();

                dialog.ShowInfoMessage("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_NO_GOOGLE_DRIVE, "IconInfo");
                return;
            }

            OpenFolderDialog folderDialog = new OpenFolderDialog();

            folderDialog.Dialog.Description = Dorvoza.Properties.Messages.Default.MSG_CAPTION_SAVE_VIDEO_FOLDER;
            folderDialog.Dialog.SelectedPath = GoogleDrive.LocalFolder;
            folderDialog.ShowDialog();

            if(folderDialog.Result == System.Windows.Forms.DialogResult.OK)
            {
                VideoStorage = Record.Storage.GoogleDrive;
                VideoBaseFolder = folderDialog.Dialog.SelectedPath;
            }

            ShowSelectedFolderBackground();
        }

        /// <summary>
        /// OneDrive ボタンクリックイベント
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Orive_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the Dropbox handler, starting the picker at OneDrive.LocalFolder.
            if(!OneDrive.IsAvailable)
            {
                MessageDialog dialog = new MessageDialog();

                dialog.ShowInfoMessage("操作ガイド", Dorvoza.Properties.Messages.Default.MSG_NO_ONE_DRIVE, "IconInfo");
                return;
            }

            OpenFolderDialog folderDialog = new OpenFolderDialog();

            folderDialog.Dialog.Description = Dorvoza.Properties.Messages.Default.MSG_CAPTION_SAVE_VIDEO_FOLDER;
            folderDialog.Dialog.SelectedPath = OneDrive.LocalFolder;
            folderDialog.ShowDialog();

            if(folderDialog.Result == System.Windows.Forms.DialogResult.OK)
            {
                VideoStorage = Record.Storage.OneDrive;
                VideoBaseFolder = folderDialog.Dialog.SelectedPath;
            }

            ShowSelectedFolderBackground();
        }

        /// <summary>
        /// 有効チェックボックスクリックイベント
        /// </summary>
        /// <param name="sender">イベントオブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Enabled_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is a two-state CheckBox; IsChecked.Value throws if IsChecked is
            // null.
            CheckBox checkBox = sender as CheckBox;
            bool enabled = checkBox.IsChecked.Value;

            RecordEnabled = enabled;

            // Turning recording off resets storage, folder and subfolder but leaves SeriesPhoto
            // unchanged; turning it on changes nothing else.
            if(enabled == false)
            {
                // 録画オフで保存先とサブフォルダは初期化する
                VideoStorage = Record.Storage.Local;
                VideoBaseFolder = Record.DefaultVideoBaseFolder;
                VideoSubFolder = false;
                ShowSelectedFolderBackground();
            }
        }

        /// <summary>
        /// プロパティ変更イベント発生
        /// </summary>
        /// <param name="name">変更したプロパティ名</param>
        protected virtual void OnPropertyChanged(string name)
        {
            // Returns early when no handler is attached, so raising the event needs no subscriber.
            if(PropertyChanged == null)
                return;

            PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }

}
