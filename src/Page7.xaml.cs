/*
 * Lets the user set up, per camera, an external command for each of four events (event start,
 * alarm, event end, no motion), plus a shared working directory. Enter copies the camera's command
 * settings into the controls and hooks the exit and error handlers, while Leave writes the
 * controls back into the same configuration object. Each test button first calls Leave, fills in
 * sample environment values, then runs that one command. Finishing or failing commands report back
 * through message dialogs queued on the page's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;

namespace Dorvoza
{
    /// <summary>
    /// Page7.xaml の相互作用ロジック
    /// </summary>
    public partial class Page7 : Page , IConfigPage
    {
        /// <summary>
        /// Holds the caller's camera object, so Leave and the test buttons write straight into that
        /// camera's configuration rather than into a copy.
        /// </summary>
        Camera m_Camera;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="camera"></param>
        public Page7( ref Camera camera )
        {
            this.InitializeComponent();

            m_Camera = camera;

            // Enter runs at construction, so the controls already show the stored settings when
            // the page first appears.
            this.Enter();
        }

        /// <summary>
        /// ページに入ってきたとき
        /// </summary>
        public void Enter()
        {
            CheckEventStart.IsChecked = m_Camera.Configuration.Commands.OnEventStart.IsEnabled;
            // The licence decides only whether the user can toggle the checkbox; a stored enabled
            // state is still shown, and the panel below follows the checked state rather than the
            // licence.
            CheckEventStart.IsEnabled = Availability.Get( App.License , BoolCaps.COMMANDS );
            
            CmdEventStart.Text = m_Camera.Configuration.Commands.OnEventStart.Text;

            // The command text panel stays greyed out while its checkbox is clear, and each click
            // handler keeps it in step afterwards.
            PanelEventStart.IsEnabled = CheckEventStart.IsChecked.Value;

            // ClearEvents runs before the two handlers are added, and the same pattern repeats for
            // each of the four commands on every Enter.
            m_Camera.Configuration.Commands.OnEventStart.ClearEvents();
            m_Camera.Configuration.Commands.OnEventStart.Exited += this.Command_Exited;
            m_Camera.Configuration.Commands.OnEventStart.ErrorOccured += this.Command_ErrorOccured;

            CheckAlarm.IsChecked = m_Camera.Configuration.Commands.OnAlarm.IsEnabled;
            CheckAlarm.IsEnabled = Availability.Get( App.License , BoolCaps.COMMANDS );
           
            CmdAlarm.Text = m_Camera.Configuration.Commands.OnAlarm.Text;

            PanelAlarm.IsEnabled = CheckAlarm.IsChecked.Value;
            
            m_Camera.Configuration.Commands.OnAlarm.ClearEvents();
            m_Camera.Configuration.Commands.OnAlarm.Exited += this.Command_Exited;
            m_Camera.Configuration.Commands.OnAlarm.ErrorOccured += this.Command_ErrorOccured;

            CheckEventEnd.IsChecked = m_Camera.Configuration.Commands.OnEventEnd.IsEnabled;
            CheckEventEnd.IsEnabled = Availability.Get( App.License , BoolCaps.COMMANDS );
            
            CmdEventEnd.Text = m_Camera.Configuration.Commands.OnEventEnd.Text;
            
            PanelEventEnd.IsEnabled = CheckEventEnd.IsChecked.Value;
            
            m_Camera.Configuration.Commands.OnEventEnd.ClearEvents();
            m_Camera.Configuration.Commands.OnEventEnd.Exited += this.Command_Exited;
            m_Camera.Configuration.Commands.OnEventEnd.ErrorOccured += this.Command_ErrorOccured;

            CheckNoMotion.IsChecked = m_Camera.Configuration.Commands.OnNoMotion.IsEnabled;
            CheckNoMotion.IsEnabled = Availability.Get( App.License , BoolCaps.COMMANDS );
           
            CmdNoMotion.Text = m_Camera.Configuration.Commands.OnNoMotion.Text;
           
            PanelNoMotion.IsEnabled = CheckNoMotion.IsChecked.Value;
            
            m_Camera.Configuration.Commands.OnNoMotion.ClearEvents();
            m_Camera.Configuration.Commands.OnNoMotion.Exited += this.Command_Exited;
            m_Camera.Configuration.Commands.OnNoMotion.ErrorOccured += this.Command_ErrorOccured;

            // The working directory is shared by all four commands, unlike the per-event text and
            // enabled flags.
            TextWorkingDir.Text = m_Camera.Configuration.Commands.WorkingDirectory;

            this.EnableWorkingDir();
        }

        /// <summary>
        /// ページを去るとき
        /// </summary>
        public void Leave()
        {
            // Leave has no validation: whatever the controls hold, including empty text, replaces
            // the stored values.
            m_Camera.Configuration.Commands.OnEventStart.IsEnabled = CheckEventStart.IsChecked.Value;
            m_Camera.Configuration.Commands.OnEventStart.Text = CmdEventStart.Text;

            m_Camera.Configuration.Commands.OnAlarm.IsEnabled = CheckAlarm.IsChecked.Value;
            m_Camera.Configuration.Commands.OnAlarm.Text = CmdAlarm.Text;

            m_Camera.Configuration.Commands.OnEventEnd.IsEnabled = CheckEventEnd.IsChecked.Value;
            m_Camera.Configuration.Commands.OnEventEnd.Text = CmdEventEnd.Text;

            m_Camera.Configuration.Commands.OnNoMotion.IsEnabled = CheckNoMotion.IsChecked.Value;
            m_Camera.Configuration.Commands.OnNoMotion.Text = CmdNoMotion.Text;

            m_Camera.Configuration.Commands.WorkingDirectory = TextWorkingDir.Text;
        }

        /// <summary>
        /// イベント発生開始時にプログラムを実行するチェックボックスをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CheckEventStart_Click( object sender , RoutedEventArgs e )
        {
            PanelEventStart.IsEnabled = CheckEventStart.IsChecked.Value;

            // After any checkbox changes, the shared working-directory panel is recomputed from
            // all four checkboxes.
            this.EnableWorkingDir();
        }

        /// <summary>
        /// 鳴動中にプログラムを実行するチェックボックスをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CheckAlarm_Click( object sender , RoutedEventArgs e )
        {
            PanelAlarm.IsEnabled = CheckAlarm.IsChecked.Value;

            this.EnableWorkingDir();
        }

        /// <summary>
        /// イベント発生終了時にプログラムを実行するチェックボックスをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CheckEventEnd_Click( object sender , RoutedEventArgs e )
        {
            PanelEventEnd.IsEnabled = CheckEventEnd.IsChecked.Value;
            
            this.EnableWorkingDir();
        }

        /// <summary>
        /// 動きがないときにプログラムを実行するチェックボックスをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CheckNoMotion_Click( object sender , RoutedEventArgs e )
        {
            PanelNoMotion.IsEnabled = CheckNoMotion.IsChecked.Value;

            this.EnableWorkingDir();
        }

        /// <summary>
        /// イベント発生開始時に実行するプログラムのテストボタンをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestEventStart_Click( object sender , RoutedEventArgs e )
        {
            // A command that is empty or only whitespace is not tested, and nothing is saved in
            // that case.
            if ( CmdEventStart.Text.Trim().Length == 0 ) return;

            // Leave copies every control on the page into the configuration, so a test run uses
            // the text just typed, and all four commands' edits are stored as a side effect.
            this.Leave();

            // The variables are filled in just before Execute, so the test process sees values of
            // this moment.
            SetEnvilonmentVariables( m_Camera.Configuration.Commands.OnEventStart );

            m_Camera.Configuration.Commands.OnEventStart.Execute();
        }

        /// <summary>
        /// 鳴動中に実行するプログラムのテストボタンをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestAlarm_Click( object sender , RoutedEventArgs e )
        {
            if ( CmdAlarm.Text.Trim().Length == 0 ) return;

            this.Leave();

            SetEnvilonmentVariables( m_Camera.Configuration.Commands.OnAlarm );

            m_Camera.Configuration.Commands.OnAlarm.Execute();
        }

        /// <summary>
        /// イベント発生終了時に実行するプログラムのテストボタンをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestEventEnd_Click( object sender , RoutedEventArgs e )
        {
            if ( CmdEventEnd.Text.Trim().Length == 0 ) return;

            this.Leave();

            SetEnvilonmentVariables( m_Camera.Configuration.Commands.OnEventEnd );

            m_Camera.Configuration.Commands.OnEventEnd.Execute();
        }

        /// <summary>
        /// 動きがないときに実行するプログラムのテストボタンをクリックしたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TestNoMotion_Click( object sender , RoutedEventArgs e )
        {
            if ( CmdNoMotion.Text.Trim().Length == 0 ) return;

            this.Leave();

            SetEnvilonmentVariables( m_Camera.Configuration.Commands.OnNoMotion );

            m_Camera.Configuration.Commands.OnNoMotion.Execute();
        }

        /// <summary>
        /// イベント検知時に外部プログラムに渡す情報を設定する
        /// </summary>
        /// <param name="cmd"></param>
        void SetEnvilonmentVariables( Command cmd )
        {
            // The list is cleared first because every test run adds the same eleven names again.
            cmd.EnvilonmentVariables.Clear();

            cmd.EnvilonmentVariables.Add( "LORBETIA_CAMERA_NAME" , m_Camera.Name );
            // The numeric and enum values are turned into strings by concatenating with an empty
            // string, which uses their ToString.
            cmd.EnvilonmentVariables.Add( "LORBETIA_CAMERA_TYPE" , m_Camera.Type + "" );
            cmd.EnvilonmentVariables.Add( "LORBETIA_VIDEO_WIDTH" , m_Camera.VideoWidth + "" );
            cmd.EnvilonmentVariables.Add( "LORBETIA_VIDEO_HEIGHT" , m_Camera.VideoHeight + "" );
            // State, magnitude and duration have no real event behind a test run, so they are
            // always "0".
            cmd.EnvilonmentVariables.Add( "LORBETIA_STATE" , "0" );
            // The start time is the current local time in a sortable form with a 24-hour clock, to
            // the second.
            cmd.EnvilonmentVariables.Add( "LORBETIA_EVENT_START" , DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" ) );
            cmd.EnvilonmentVariables.Add( "LORBETIA_EVENT_MAGNITUDE" , "0" );
            cmd.EnvilonmentVariables.Add( "LORBETIA_EVENT_DURATION" , "0" );
            cmd.EnvilonmentVariables.Add( "LORBETIA_ALARM_LEVEL" , m_Camera.Configuration.AlarmLevel + "" );
            cmd.EnvilonmentVariables.Add( "LORBETIA_SENSITIVITY" , m_Camera.Configuration.Sensitivity + "" );
            // A missing video folder is passed as an empty string rather than left out, so the
            // variable is always set.
            cmd.EnvilonmentVariables.Add( "LORBETIA_VIDEO_FOLDER" , m_Camera.Configuration.Record.VideoFolder ?? "" );
        }

        /// <summary>
        /// 外部プログラム終了時に行う処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args">プログラムの完了コード</param>
        void Command_Exited( object sender , CommandExecArgs args )
        {
            // The dialog is queued on the page's Dispatcher, so it is built on the UI thread
            // whatever thread raises Exited, and this handler returns without waiting for it.
            this.Dispatcher.BeginInvoke( new Action( () =>
                {
                    MessageDialog dlg = new MessageDialog();
                    
                    // args.Result is the program's completion code, shown as plain text in an info
                    // dialog.
                    dlg.ShowInfoMessage( "プログラム終了" , string.Format( "完了コード {0}" , args.Result ) , "IconInfo" );
                }
            ) );
        }

        /// <summary>
        /// 外部プログラム実行失敗時に行う処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void Command_ErrorOccured( object sender , CommandExecArgs args )
        {
            // Queued on the dispatcher for the same reason as the exit handler; args.Message
            // supplies the failure text.
            this.Dispatcher.BeginInvoke( new Action( () =>
				{
					MessageDialog dlg = new MessageDialog();

					dlg.ShowErrorMessage( "プログラム実行失敗" , args.Message , "IconError" );
				}
            ) );
        }

        /// <summary>
        /// イベント検知時に外部プログラム実行時のワーキングディレクトリを変更可能にする
        /// </summary>
        void EnableWorkingDir()
        {
            // The panel is enabled when at least one of the four commands is checked; with all
            // four clear, the directory cannot be changed.
            PanelWorkingDir.IsEnabled = ( CheckEventStart.IsChecked.Value ||
                CheckAlarm.IsChecked.Value || CheckEventEnd.IsChecked.Value || CheckNoMotion.IsChecked.Value );
        }

        /// <summary>
        /// イベント検知時に外部プログラムのワーキングディレクトリを変更ボタンをクリックした時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WorkingDir_Click( object sender , RoutedEventArgs e )
        {
            // The folder picker starts at the directory currently in the text box.
            OpenFolderDialog dlg = new OpenFolderDialog();

            dlg.Dialog.Description = Properties.Messages.Default.MSG_CAPTION_WORKING_DIR;
            dlg.Dialog.SelectedPath = TextWorkingDir.Text;

            dlg.ShowDialog();

            // Only a confirmed choice changes the text box; on cancel the shown directory stays as
            // it was, and Leave stores whatever the text box shows.
            if ( dlg.Result == Forms.DialogResult.OK )
            {
                m_Camera.Configuration.Commands.WorkingDirectory = TextWorkingDir.Text;

                TextWorkingDir.Text = dlg.Dialog.SelectedPath;
            }
        }
    }
}
