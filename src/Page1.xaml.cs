/*
 * Lets the user edit one camera's settings in the configuration window: its name, its frame size
 * (only for video capture devices), motion sensitivity and alarm level, and it can export or
 * import the camera file. Enter copies camera values into the controls and Leave writes them back.
 * The constructor calls Enter once. The page binds to itself, so the percent and dB labels update
 * through PropertyChanged. The name is the exception: it is written to the camera on every text
 * change, not in Leave.
 */
#region Using directives

using Logging;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace Dorvoza
{
    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>
    public partial class Page1 : Page, IConfigPage, INotifyPropertyChanged
    {

        /// <summary>
        /// The constructor takes the camera by ref but stores only the reference, so edits go to
        /// the caller's Camera object; later reassigning the caller's variable is not seen here.
        /// </summary>
        private Camera m_Camera;
        private ConfigWindow m_ConfigWindow;


        /// <summary>
        /// These are plain auto-properties, so each change needs an explicit OnPropertyChanged call
        /// before the labels refresh.
        /// </summary>
        public string SenseValue { get; set; }
        public string AlarmValue { get; set; }


        public Page1(ref Camera camera, ConfigWindow wconf)
        {
            this.InitializeComponent();

            m_Camera = camera;

            m_ConfigWindow = wconf;

            // Only capture devices use the profile list, so other camera types hide the frame size
            // choice.
            FrameSizePanel.Visibility = (m_Camera.Type == CameraType.VideoCaptureDevice) ? Visibility.Visible : Visibility.Collapsed;

            // Import and export are enabled only when the license grants the IMPORT_EXPORT
            // capability.
            ImportExportPanel.IsEnabled = Availability.Get(App.License, BoolCaps.IMPORT_EXPORT);

            Enter();
        }

        public void Enter()
        {
            // Makes bindings on the page resolve against this page's SenseValue and AlarmValue.
            this.DataContext = this;

            textName.Text = m_Camera.Name;

            if (m_Camera.Type == CameraType.VideoCaptureDevice)
            {
                FrameSizeBox.DataContext = m_Camera.Profiles;

                // Selects the first profile whose width and height match the camera; frame rate
                // and subtype are not compared. With a 640x480 camera and profiles [320x240,
                // 640x480], index 1 is selected. With no match, the selection is left unchanged.
                int i = 0;

                foreach (VideoProfile profile in m_Camera.Profiles)
                {
                    if (profile.VideoWidth == m_Camera.VideoWidth && profile.VideoHeight == m_Camera.VideoHeight)
                    {
                        FrameSizeBox.SelectedIndex = i; break;
                    }
                    ++i;
                }
            }

            // Sensitivity is stored as a fraction of the slider maximum: 0.25 with a maximum of
            // 100 gives a slider value of 25 and the label "25%".
            sliderSense.Value = sliderSense.Maximum * m_Camera.Configuration.Sensitivity;
            SenseValue = ((int)Math.Round(sliderSense.Value)).ToString() + "%";
            OnPropertyChanged("SenseValue");

            // The alarm level is stored in slider units directly.
            sliderAlarm.Value = m_Camera.Configuration.AlarmLevel;
            AlarmValue = ((int)Math.Round(sliderAlarm.Value)).ToString() + "dB";
            OnPropertyChanged("AlarmValue");
        }


        public void Leave()
        {
            // With no size selected (none matched the camera's), the camera keeps its own.
            if (m_Camera.Type == CameraType.VideoCaptureDevice && FrameSizeBox.SelectedIndex >= 0)
            {
                // Indexing Profiles by the box's index relies on the box listing Profiles in the
                // same order, since Profiles is its DataContext.
                int i = FrameSizeBox.SelectedIndex;
                m_Camera.VideoWidth  = m_Camera.Profiles[i].VideoWidth;
                m_Camera.VideoHeight = m_Camera.Profiles[i].VideoHeight;
                m_Camera.FrameRate   = m_Camera.Profiles[i].FrameRate;
                m_Camera.SubType     = m_Camera.Profiles[i].SubType;
                m_Camera.BuildProfileDescription();
            }

            // The cast truncates to three decimals instead of rounding: a slider at 37.46 of 100
            // gives 374.6, then 374, then 0.374.
            m_Camera.Configuration.Sensitivity = ((int)(sliderSense.Value * 1000 / sliderSense.Maximum)) / 1000d;
            // Truncates to one decimal: 62.87 becomes 628, then 62.8.
            m_Camera.Configuration.AlarmLevel  = ((int)(sliderAlarm.Value * 10)) / 10d;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void textName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A blank or whitespace-only entry is stored as Camera.NoName, so the camera never
            // gets an empty name.
            string sName = textName.Text.Trim();

            if (sName.Length == 0) sName = Camera.NoName;

            m_Camera.Name = sName;
        }

        private void sliderSense_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label rounds while Leave truncates: 37.6 shows "38%" but is stored as 0.376.
            SenseValue = ((int)Math.Round(sliderSense.Value)).ToString() + "%";
            OnPropertyChanged("SenseValue");
        }

        private void sliderAlarm_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AlarmValue = ((int)Math.Round(sliderAlarm.Value)).ToString() + "dB";
            OnPropertyChanged("AlarmValue");
        }
        

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("show export dialog");

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The suggested file name is the camera name made safe for the file system.
            dlg.Dialog.FileName = ApplicationFolder.GetFileSystemSafeString(m_Camera.Name);
            dlg.Dialog.DefaultExt = ".mex";
            dlg.Dialog.FilterIndex = 0;
            dlg.Dialog.Filter = "エクスポートファイル (*.mex)|*.mex|すべてのファイル (*.*)|*.*";
            dlg.Dialog.Title = "ファイルの名前と保存場所を指定してください";
            dlg.Dialog.OverwritePrompt = true;
            dlg.ShowDialog();

            // Any result other than OK leaves the camera and its file untouched.
            if (dlg.Result != System.Windows.Forms.DialogResult.OK) return;

            try
            {
                string sPathName = dlg.Dialog.FileName;

                Log.Debug("export {0}...", sPathName);

                // Pending page edits are pushed into the camera first. The camera is then saved to
                // its own Path, and that file is copied over the chosen target. The camera's own
                // file is therefore rewritten as part of every export.
                m_ConfigWindow.LeavePages();
                Serializable.StoreAs(m_Camera.Path, typeof(Camera), m_Camera);
                System.IO.File.Copy(m_Camera.Path, sPathName, true);

                Log.Info("エクスポート完了 {0}", sPathName);

                MessageDialog ok = new MessageDialog();
                ok.ShowInfoMessage("エクスポート完了", string.Format(Properties.Messages.Default.MSG_SUCCESS_EXPORT, sPathName), "IconInfo");
            }
            catch (System.Exception ex)
            {
                // Failures in saving or copying are logged and shown to the user. If the copy
                // fails, the camera's own file has already been rewritten.
                Log.Error("エクスポート失敗 {0}", ex.Message);

                MessageDialog malert = new MessageDialog();
                malert.ShowErrorMessage("エクスポート失敗", ex.Message, "IconError");
            }
        }


        private void Import_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("show import dialog");

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dlg.Dialog.DefaultExt = ".mex";
            dlg.Dialog.FilterIndex = 0;
            dlg.Dialog.Filter = "エクスポートファイル (*.mex)|*.mex|すべてのファイル (*.*)|*.*";
            dlg.Dialog.Title = "エクスポートファイルを指定してください";
            dlg.Dialog.Multiselect = false;
            dlg.Dialog.ReadOnlyChecked = true;
            dlg.Dialog.ShowReadOnly = false;
            dlg.ShowDialog();

            if (dlg.Result != System.Windows.Forms.DialogResult.OK) return;

            try
            {
                string sPathName = dlg.Dialog.FileName;

                Log.Debug("import {0}...", sPathName);
                // A file that does not load as a Camera leaves cam null, and the checks below then
                // end in the catch block.
                Camera cam = Serializable.Load(sPathName, typeof(Camera)) as Camera;

                // Asks for confirmation when the camera type, location or frame size differs; any
                // answer but YES returns with nothing changed.
                if (!cam.Type.Equals(m_Camera.Type) || !cam.Location.Equals(m_Camera.Location) || cam.VideoWidth != m_Camera.VideoWidth || cam.VideoHeight != m_Camera.VideoHeight)
                {
                    MessageDialog question = new MessageDialog();
                    MessageDialog.Result res = question.ShowYesNoQuestion("操作ガイド", string.Format(Properties.Messages.Default.MSG_ASK_IMPORT_DEFERENT), "IconQuestion");

                    if (res != MessageDialog.Result.YES)
                    {
                        Log.Debug("cancel import1");
                        return;
                    }
                }

                // A second confirmation follows when the host name differs; both questions can
                // appear for one file.
                if (!cam.Configuration.HostName.Equals(m_Camera.Configuration.HostName))
                {
                    MessageDialog question = new MessageDialog();
                    MessageDialog.Result res = question.ShowYesNoQuestion("操作ガイド", string.Format(Properties.Messages.Default.MSG_ASK_IMPORT_FOREIGN), "IconQuestion");

                    if (res != MessageDialog.Result.YES)
                    {
                        Log.Debug("cancel import2");
                        return;
                    }
                }

                // Only the Configuration is taken from the file. Name, type and frame size stay as
                // they are, and the imported settings are restricted to what the license allows.
                m_Camera.Configuration = cam.Configuration;
                m_Camera.Configuration.Restrict(App.License);
                m_Camera.Configuration.SetCurrentHostName();

                // Runs after the configuration is replaced, so the pages are entered with the
                // imported values.
                m_ConfigWindow.EnterPages();

                Log.Info("インポート完了 {0}", sPathName);

                MessageDialog ok = new MessageDialog();
                ok.ShowInfoMessage("インポート完了", string.Format(Properties.Messages.Default.MSG_SUCCESS_IMPORT), "IconInfo");

            }
            catch (System.Exception ex)
            {
                Log.Error("インポート失敗 {0}", ex.Message);

                MessageDialog malert = new MessageDialog();
                malert.ShowErrorMessage("インポート失敗", ex.Message, "IconError");
            }
        }
    }
}
