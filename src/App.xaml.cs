/*
 * Startup, shutdown and instance control for a WPF tray-style application. Application_Startup
 * runs once in a fixed order: parse switches, handle uninstall, deal with an already-running
 * instance, kill leftover monitor processes, load the config, open the log, check the clock, load
 * the license, fetch announcements, then build the main window behind a splash screen. Startup
 * trace lines are buffered in a list until the log file exists and are then flushed into it.
 * Static properties expose the config, license, main window and entry-assembly metadata to the
 * rest of the program. Restart relaunches the executable with the restart switch so the new
 * process waits for this one to exit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IWshRuntimeLibrary;

using System.Data.SQLite;
using System.Windows;
using System.Windows.Threading;

using System.Reflection;   // for アプリのメタデータ
using System.IO;

using System.Diagnostics;  //for プロセス名取得
using System.Threading;
using System.Net.Sockets;
using System.Web.Script.Serialization;

namespace Dorvoza
{
  /// <summary>
  /// App.xaml の相互作用ロジック (interaction logic)
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// スプラッシュの最短表示時間 (ミリ秒)
    /// </summary>
    private const int MINIMUM_SPLASH_TIME = 1000;

    /// <summary>
    /// スプラッシュのフェード時間 (ミリ秒)
    /// </summary>
    private const int SPLASH_FADE_TIME = 500;

    /// <summary>
    /// 再起動元プロセスの終了待ち時間 (ミリ秒)
    /// </summary>
    private const int PRIMARY_RESTART_TIMEOUT = 5000;

    /// <summary>
    /// 再起動元プロセスを殺した後の終了待ち時間 (ミリ秒)
    /// </summary>
    private const int SECONDARY_RESTART_TIMEOUT = 3000;

    /// <summary>
    /// Executable name searched for in every running process's module path at startup; matching
    /// processes are killed.
    /// </summary>
    public static readonly string REALTIMEMONITOR = "Lorbetia5RVP.exe";
    /// <summary>
    /// Joined with either the default log directory or the configured folder to form the log path.
    /// </summary>
    public static readonly string LOGFILENAME = "Dorvoza.log";
    /// <summary>
    /// スプラッシュイメージの名前
    /// </summary>
    private string SPLASHIMAGE = "Resources/splash.png";

    /// <summary>
    /// NTPサーバ
    /// </summary>
    private static readonly string NTP_HOST = "ntp.nict.jp";
    
    /// <summary>
    /// 開発者提供のホームページ
    /// </summary>
    private static readonly string HOMEPAGE = "https://updates.example/";

    /// <summary>
    /// ブラック&ホワイトリストのURI
    /// </summary>
    private static readonly string WHITE_BLACK_LIST = HOMEPAGE+"lics5/WHITE_BLACK_LIST";

    /// <summary>
    /// アナウンスメント・ファイルのURI
    /// </summary>
    private static readonly string ANNOUNCE_URL = HOMEPAGE+"ANNOUNCE";

    /// <summary>
    /// このプロセス起動モード再起動
    /// </summary>
    private static readonly string RESTART_SWITCH  = "/r";

    /// <summary>
    /// このプロセス起動モード最小化
    /// </summary>
    private static readonly string MINIMIZE_SWITCH = "/m";

    /// <summary>
    /// このプロセス起動モード最大化
    /// </summary>
    private static readonly string MAXIMIZE_SWITCH = "/M";

    /// <summary>
    /// このプロセス起動モードアンインストール
    /// </summary>
    private static readonly string RUN_UNINSTALL = "/u";

    /// <summary>
    /// このプロセスへのメッセージ 最大化
    /// </summary>
    public static readonly int WM_LORBETIA_MAXIMIZE = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_MAXIMIZE");
    
    /// <summary>
    /// このプロセスへのメッセージ 最小化
    /// </summary>
    public static readonly int WM_LORBETIA_MINIMIZE = WindowsUtil.RegisterWindowMessage("MSG_LORBETIA_MINIMIZE");

    /// <summary>
    /// アプリケーションの構成情報であるアプリケーション・コンフィグレーション・インスタンス
    /// </summary>
    private static AppConfig m_Config = new AppConfig();

    /// <summary>
    /// アプリケーションの構成情報であるアプリケーション・コンフィグレーション・インスタンスへのアクセサ
    /// </summary>
    public static AppConfig Config
    {
      // Returns the default instance until Application_Startup replaces m_Config with the loaded
      // file, so values read earlier are defaults.
      get
      {
        return m_Config;
      }
    }

    /// <summary>
    /// アプリケーションの認可情報の実行時記憶であるライセンス・プロパティ
    /// </summary>
    public static License         License { get; set; }

    /// <summary>
    /// アプリケーションのメインウインドウであるメインウインドウ・プロパティ
    /// </summary>
    public static MainWindow      MainWindow { get; set; }

    /// <summary>
    /// アプリケーションのメインハンドル
    /// </summary>
    public static string          MainWindowHandle { get { return MainWindow.Handle.ToInt32().ToString("X8"); } }

    /// <summary>
    /// メインウインドウのクローズオプション
    /// </summary>
    public static ClosingOptions  ClosingOption { get; set; }

    /// <summary>
    /// このプロダクトの名前
    /// </summary>
    public static string AppName
    {
      // Reads the entry assembly's title attribute; the same string is used as the window title to
      // find a running instance and as the startup shortcut name.
      get
      {
        var asm   = Assembly.GetEntryAssembly();
        var attrs = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
        return ((AssemblyTitleAttribute)attrs[0]).Title;
      }
    }

    /// <summary>
    /// このプロダクトの実行ファイルのパス
    /// </summary>
    public static string AppPath
    {
      get
      {
        var asm = Assembly.GetEntryAssembly();
        // Path of the running executable; used as the shortcut target and its working directory.
        return asm.Location;
      }
    }

    /// <summary>
    /// このプロダクトの著作権
    /// </summary>
    public static string Copyright
    {
      get
      {
        var asm = Assembly.GetEntryAssembly();
        var attrs = asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
        return ((AssemblyCopyrightAttribute)attrs[0]).Copyright;
      }
    }

    /// <summary>
    /// 開発者提供ホームページのURL
    /// </summary>
    public static string Homepage
    {
      get
      {
        return HOMEPAGE;
      }
    }

    /// <summary>
    /// このプロダクトの説明
    /// </summary>
    public static string Description
    {
      get
      {
        var asm = Assembly.GetEntryAssembly();
        var attrs = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
        return ((AssemblyDescriptionAttribute)attrs[0]).Description;
      }
    }

    /// <summary>
    /// このプロダクトのバージョン
    /// </summary>
    public static Version Version
    {
      get
      {
        var asm = Assembly.GetEntryAssembly();
        return asm.GetName().Version;
      }
    }

    /// <summary>
    /// このプロダクトの製造時刻
    /// </summary>
    public static DateTime BuildDate
    {
      get
      {
        var asm = Assembly.GetEntryAssembly();
        // Uses the executable file's last-write time, so copying or touching the file changes the
        // reported value.
        var info = new FileInfo(asm.Location);
        return info.LastWriteTime;
      }
    }

    /// <summary>
    /// このプロダクトの告知
    /// </summary>
    public static Announce Announce
    {
      get
      {
        return m_Announce;
      }
    }

    /// <summary>
    /// このプロダクトの告知
    /// </summary>
    private static Announce m_Announce = new Announce();

    /// <summary>
    /// アプリケーションのショートカット
    /// </summary>
    public static string StartupShortCut
    {
      get
      {
        // Per-user Startup folder; the shortcut's presence there is what counts as registered.
        var dir = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
        return Path.Combine(dir, AppName + ".lnk");
      }
    }

    /// <summary>
    /// The find panel's IP and port boxes bind with UpdateSourceTrigger=PropertyChanged to
    /// setters that normalise the text; they keep what is typed only with WPF 4.0's behaviour.
    /// </summary>
    public App()
    {
      // Set in the constructor, ahead of any TextBox being created.
      FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
    }

    /// <summary>
    /// このプロダクトの起動処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      // -----
      // 起動挙動推定の鍵を探す。
      // -----

      List<string> StartupTrace = new List<string>();
      // Unlike StartupEventArgs.Args, this array includes the executable path at index 0.
      var argv = Environment.GetCommandLineArgs();

      var restart  = false;
      bool? minimize = null;
      var uninstall = false;

      if (argv.Length > 0)
      {
        StartupTrace.Add("exe path " + argv[0]);
      }

      // argv[0] is not a switch, so three entries log "2 command line switch" and one entry logs
      // "no command line switch".
      StartupTrace.Add(string.Format("{0} command line switch", argv.Length > 1 ? "" + (argv.Length - 1) : "no"));

      int c = 0;
      foreach (var s in argv)
      {
        if (c > 0)
        {
          // Logged index is c-1, so the first real switch appears as [0].
          StartupTrace.Add(string.Format("...[{0}] {1}", c - 1, s));
        }
        ++c;

        // Matching is exact and case-sensitive, so "/m" minimizes and "/M" maximizes; if both are
        // given, the later one wins because minimize is overwritten.
        if (s.Equals(RESTART_SWITCH ))  restart  = true;
        if (s.Equals(MINIMIZE_SWITCH))  minimize = true;
        if (s.Equals(MAXIMIZE_SWITCH))  minimize = false;
        if (s.Equals(RUN_UNINSTALL  ))  uninstall = true;
      }

      // -----
      // アンインストール。注: この時点で、ログ・ファイルがまだないし、ウインドウもまだない。
      // -----
      if (uninstall)
      {
        // Runs before the log is opened; login is still false here, so UnRegisterStartup writes
        // nothing to the log.
        if (IsRegisterStartup())
        {
          UnRegisterStartup(login);
        }

        Shutdown(0);
        return;
      }

      // -----
      // プロセス比較
      // -----
      var myself = Process.GetCurrentProcess();
      // Null unless a window titled AppName belongs to another process.
      var brother = FindBrotherProcess3();

      // -----
      // 再起動or起動
      // -----
      if (restart)
      {
        StartupTrace.Add(string.Format("started as restart mode pid=0x{0}", myself.Id.ToString("X8")));
        if (brother != null)
        {
          StartupTrace.Add("some brother is running");
          try
          {
            // 相棒の終了を待って、、
            Process p = (brother as Brother?).Value.proc;
            StartupTrace.Add(string.Format("brother pid=0x{0}", p.Id.ToString("X8")));
            StartupTrace.Add(string.Format("waiting for brother exit in {0} seconds", PRIMARY_RESTART_TIMEOUT / 1000d));
            var start = DateTime.Now.Ticks;
            // Waits up to 5 s, then kills and waits up to 3 s more, so the worst case is about 8 s
            // before giving up.
            if (!p.WaitForExit(PRIMARY_RESTART_TIMEOUT))
            {
              // 簡単には死ななかった
              try
              {
                StartupTrace.Add(string.Format("try kill the brother..."));
                p.Kill();
                StartupTrace.Add("...killed");
              }
              catch (Exception x)
              {
                StartupTrace.Add(string.Format("...failed: {0}", x.Message));
              }

              StartupTrace.Add(string.Format("waiting for that more {0} seconds", SECONDARY_RESTART_TIMEOUT / 1000d));
              // If the process is still alive after the kill attempt, this instance quits rather
              // than run alongside it.
              if (!p.WaitForExit(SECONDARY_RESTART_TIMEOUT))
              {
                // しぶといやつだな。。
                MessageBox.Show("再起動失敗\n\n再起動元のプロセスが終了しません。", "システム障害", MessageBoxButton.OK, MessageBoxImage.Warning);
                Shutdown();
                return;
              }
            }

            // じゃぁ、復活じゃぁ。 
            var end = DateTime.Now.Ticks;
            // Ticks are 100 ns units; the elapsed time includes any kill and second wait.
            StartupTrace.Add(string.Format("brother exited, elapsed time {0} milliseconds", new TimeSpan(end - start).TotalMilliseconds));
          }
          catch (Exception x)
          {
            MessageBox.Show(string.Format("再起動失敗\n\n{0}", x.Message), "システム障害", MessageBoxButton.OK, MessageBoxImage.Warning);
            Shutdown();
            return;
          }
        }
        else
        {
          StartupTrace.Add("no brother running");
        }
      }
      else
      {
        StartupTrace.Add(string.Format("started as normal mode pid=0x{0}", myself.Id.ToString("X8")));
        // Normal mode with an instance already running: ask it to show itself and then quit, so
        // only one instance stays.
        if (brother != null)
        {
          StartupTrace.Add("some brother is running");
          var hWnd = ((Brother)brother).hWnd;
          StartupTrace.Add(string.Format("brother hWnd=0x{0}", hWnd.ToInt32().ToString("X8")));
          // A non-zero return is treated as failure; in both cases this process shuts down.
          var hr = WindowsUtil.SendMessage(hWnd, WM_LORBETIA_MAXIMIZE, IntPtr.Zero, IntPtr.Zero);
          if (hr != 0)
          {
            MessageBox.Show("SendMessage(WM_LORBETIA_MAXIMIZE) failed 0x" + hr.ToString("X8"), "システム障害", MessageBoxButton.OK, MessageBoxImage.Warning);
            Shutdown();
            return;
          }

          // 復元後、終了
          Shutdown();
          return;
        }
        else
        {
          StartupTrace.Add("no brother running");
        }
      }

      // -----
      // 残っているリアルタイム監視プロセスを終了させる。
      // -----
      StartupTrace.Add("search remaining zombi processs");
      // MainModule throws for processes whose modules cannot be read; those are skipped by the
      // empty catch.
      var prs = Process.GetProcesses();
      foreach (var i in prs)
      {
        try
        {
          var fn = i.MainModule.FileName;
          // Matches only when the name appears after position 0 of the module path, as it does in
          // a full path.
          if (fn.IndexOf(REALTIMEMONITOR) > 0)
          {
            StartupTrace.Add(string.Format("...killing {0} (0x{1})", fn, i.Id.ToString("X8")));
            i.Kill();
            StartupTrace.Add("...killed");
          }
        }
        catch (Exception)
        {
          /* catch的種因はとくにないので、無視する*/
        }
      }

      // -----
      // 構成ファイル
      // -----
      StartupTrace.Add("load app config");
      var config_path = ApplicationFolder.AppConfigFile;
      try
      {
        // On failure, the file is deleted and loaded again from the same path; a second failure
        // ends the application.
        m_Config = Serializable.Load(config_path, typeof(AppConfig)) as AppConfig;
      }
      catch (Exception x)
      {
        StartupTrace.Add("...load failed: " + x.Message);
        MessageBox.Show(string.Format("アプリの構成ファイルが壊れているので修復します\n\n{0}\n\n{1}", config_path, x.Message), "システム障害", MessageBoxButton.OK, MessageBoxImage.Warning);
        try
        {
          StartupTrace.Add("...try recover");
          File.Delete(config_path);
          // Re-reads the property after the delete before loading again.
          config_path = ApplicationFolder.AppConfigFile;
          m_Config = Serializable.Load(config_path, typeof(AppConfig)) as AppConfig;
        }
        catch (Exception y)
        {
          StartupTrace.Add("...recover failed: " + y.Message);
          MessageBox.Show(string.Format("アプリの構成ファイル修復失敗 {0} {1}", config_path, y.Message), "システム障害", MessageBoxButton.OK, MessageBoxImage.Warning);
          Shutdown();
          return;
        }
      }

      // -----
      // 構成ファイルから、起動時の最小化とログファイルの場所を決める。
      // -----
      m_Config.MinimizeOnStartupActual = !minimize.HasValue ? m_Config.MinimizeOnStartup : minimize.Value;
      // Must be set before Logging.Log.Open below, since Open uses this path.
      Logging.Log.FILE = Path.Combine(m_Config.UseDefaultLogFolder ? ApplicationFolder.LogDirectory : m_Config.LogFolderPath, LOGFILENAME);

      // -----
      // ログファイルをあけて、起動時の記録を流す。
      // -----
      try
      {
        // Set before Open, so Application_Exit will log and close once startup has reached this
        // point.
        login = true;
        Logging.Log.Open();
        Logging.Log.Info("開始");
        Logging.Log.Info("{0} {1} {2} build {3}", AppName, Version.ToString(3), Copyright, BuildDate);

        Logging.Log.Debug("startup trace...");
        foreach (var s in StartupTrace)
        {
          Logging.Log.Debug("..." + s);
        }
      }
      catch (Exception x)
      {
        var msg = "ログ開始失敗\n\n" + Logging.Log.FILE + "\n\n\n\n" + x.Message;
        MessageBox.Show(msg, "システム障害", MessageBoxButton.OK, MessageBoxImage.Warning);
        // After the message box, the exception leaves the Startup handler instead of continuing
        // without a log.
        throw new Exception(msg);
      }
      
      // -----
      // よんだ設定の中身を流す
      // -----
      DumpConfig();

      // -----
      // システム時刻の確認
      // -----
      try
      {
        Logging.Log.Debug(string.Format("connecting to {0}...", NTP_HOST));
        var ntp = new NtpClient();
        ntp.Connect(NTP_HOST);
        var packet = ntp.GetData();
        var diff = packet.DifferentTimeSpan;
        Logging.Log.Debug(string.Format("...server time {0}", packet.ReceiveTimestamp.ToLocalTime()));
        Logging.Log.Debug(string.Format("...different {0} sec", diff.TotalSeconds));
        // A difference over one minute is thrown only to reach the catch below, e.g. 90 s is 1.5
        // minutes and is logged as an error; startup still continues.
        if (Math.Abs(diff.TotalMinutes) > 1)
        {
          throw new Exception("invalid system time");
        }
      }
      catch (Exception x)
      {
        Logging.Log.Error("NTP failed: " + x.Message);
      }

      // -----
      // よんだ認可の中身を流す
      // -----
      LoadLicense();
      m_Config.Restrict(License);

      // -----
      // 告知
      // -----
      try
      {
        Logging.Log.Debug("load announce...");
        // If the download throws, m_Announce keeps the empty instance created with the field, and
        // the failure is only logged.
        m_Announce = Serializable.Load(new Uri(ANNOUNCE_URL), typeof(Announce)) as Announce;
        Logging.Log.Debug("...latest version {0}", m_Announce.LatestVersion.ToString());
        Logging.Log.Debug("...stable version {0}", m_Announce.StableVersion.ToString());

        if (m_Announce.Messages.Count > 0)
        {
          Logging.Log.Debug("...{0} message(s)", m_Announce.Messages.Count);
          foreach (var m in m_Announce.Messages)
          {
            Logging.Log.Debug("......id={0} lvl={1} edt={2} pid={3} obs={4}", m.Id, m.Level, m.Editions, m.ProductID, m.Obsolete);
          }
        }
        else
        {
          Logging.Log.Debug("...no message");
        }
      }
      catch (Exception x)
      {
        Logging.Log.Error("get announce failed: {0}", x.Message);
      }

      // -----
      // スプラッシュ
      // -----
      var splash = new SplashScreen(SPLASHIMAGE);
      // autoClose is false, so the splash stays until the explicit Close below; topMost keeps it
      // above other windows.
      splash.Show(false, true);

      // -----
      // メインウインド
      // -----
      var sw = new System.Diagnostics.Stopwatch();
      sw.Start();

      // Default close behaviour is set before the main window is constructed.
      ClosingOption = ClosingOptions.Quit;
      MainWindow = new MainWindow();

      sw.Stop();
      // Keeps the splash up at least 1000 ms: building the window in 300 ms sleeps 700 ms, and
      // 1200 ms sleeps nothing.
      var wait = MINIMUM_SPLASH_TIME - (int)sw.ElapsedMilliseconds;
      if (wait > 0)
      {
        Thread.Sleep(wait);
      }
      // Fades out over 500 ms while the main window is shown.
      splash.Close(TimeSpan.FromMilliseconds(SPLASH_FADE_TIME));
      MainWindow.Show();
    }

    /// <summary>
    /// このプロダクトの終了処理
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Application_Exit(object sender, ExitEventArgs e)
    {
      // Skipped on exits that happen before the log was opened, such as the uninstall and
      // duplicate-instance paths.
      if (login)
      {
        Logging.Log.Info("終了");
        Logging.Log.Close();
      }
    }

    /// <summary>
    /// ログ開始済み
    /// </summary>
    private bool login = false;

    /// <summary>
    /// 2重起動監視プロセス認識情報
    /// </summary>
    private struct Brother
    {
      /// <summary>
      /// プロセス
      /// </summary>
      public Process proc;

      /// <summary>
      /// プロセスのメインウインドウのハンドル
      /// </summary>
      public IntPtr hWnd;
    }

    /// <summary>
    /// メインウインドウのクローズオプション
    /// </summary>
    public enum ClosingOptions
    {
      /// <summary>
      /// Values written to ClosingOption; startup sets Quit.
      /// </summary>
      Minimize = 0,
      Quit = 1,
      QuitForce = 2,
      Shutdown = 3,
    }

    /// <summary>
    /// 2重起動プロセスを捜す。自分自身は除外する。
    /// </summary>
    /// <returns></returns>
    private Brother? FindBrotherProcess3()
    {
      var myself = Process.GetCurrentProcess();

      // Searches by exact window title, so only one matching window is examined.
      var bh = WindowsUtil.FindWindow(null, App.AppName);
      if (IntPtr.Zero != bh)
      {
        uint pid = 0;
        WindowsUtil.GetWindowThreadProcessId(bh, out pid);

        // Looked up before the pid check, so a window owned by this same process still results in
        // null below.
        var brother = Process.GetProcessById((int)pid);

        if (pid != myself.Id)
        {
          return new Brother() { proc = brother, hWnd = bh };
        }
      }

      return null;
    }

    /// <summary>
    /// 構成情報をログに流す (実行時の、認可の内容は流さない)
    /// </summary>
    private void DumpConfig()
    {
      // Writes the loaded AppConfig settings; m_Config.Restrict later changes the config, so these
      // lines show it before that.
      Logging.Log.Debug("app config...");
      Logging.Log.Debug("...MinimizeOnStartup: {0}", m_Config.MinimizeOnStartup);
      Logging.Log.Debug("...MinimizeOnStartupActual: {0}", m_Config.MinimizeOnStartupActual);
      Logging.Log.Debug("...SaftyExit: {0}", m_Config.SaftyExit);
      Logging.Log.Debug("...ShowNotifyBalloonOnStartup: {0}", m_Config.ShowNotifyBalloonOnStartup);
      Logging.Log.Debug("...ShowNotifyBalloonOnEvent: {0}", m_Config.ShowNotifyBalloonOnEvent);
      Logging.Log.Debug("...UseDefaultLogFolder: {0}", m_Config.UseDefaultLogFolder);
      Logging.Log.Debug("...LogFolderPath: {0}", m_Config.LogFolderPath);
    }

    /// <summary>
    /// 認可を読み、内容を流す
    /// </summary>
    private void LoadLicense()
    {
      Logging.Log.Debug("license...");
      // True when the downloaded list marks this product ID obsolete; it is checked again at the
      // end for logging.
      var b = false;

      try
      {
        // Hardware values logged only for diagnostics before validation.
        Logging.Log.Debug("...{0}", Certificate.Dump("ComputerSystem", "Manufacturer"));
        Logging.Log.Debug("...{0}", Certificate.Dump("ComputerSystem", "Model"));
        Logging.Log.Debug("...{0}", Certificate.Dump("ComputerSystem", "NumberOfLogicalProcessors"));
        Logging.Log.Debug("...{0}", Certificate.Dump("ComputerSystem", "NumberOfProcessors"));
        Logging.Log.Debug("...{0}", Certificate.Dump("ComputerSystemProduct", "IdentifyingNumber"));
        Logging.Log.Debug("...{0}", Certificate.Dump("ComputerSystemProduct", "UUID"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BaseBoard", "Manufacturer"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BaseBoard", "Product"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BaseBoard", "Version"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BaseBoard", "SerialNumber"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BIOS", "Manufacturer"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BIOS", "SMBIOSBIOSVersion"));
        Logging.Log.Debug("...{0}", Certificate.Dump("BIOS", "SerialNumber"));

        var license_path = ApplicationFolder.LicenseFile;
        // Certificate.Certfy must also accept the validated license, otherwise it is rejected as a
        // product mismatch.
        var registered = new LicenseValidator().Validate(license_path, true);
        if (!Certificate.Certfy(registered))
        {
          throw new Exception(Dorvoza.Properties.Messages.Default.MSG_FAIL_LICENSE_PRODUCT);
        }

        // A registration date equal to or later than the current time is rejected as a clock
        // problem.
        if (registered.RegistrationDate >= DateTime.Now)
        {
          throw new Exception(Dorvoza.Properties.Messages.Default.MSG_FAIL_LICENSE_TIME);
        }

        try
        {
          // A failed download or parse of the list is only logged, leaving b false so the license
          // is used as validated.
          var wb = Serializable.Load(new Uri(WHITE_BLACK_LIST), typeof(LicenseControl)) as LicenseControl;
          foreach (var w in wb.Licenses)
          {
            // An entry applies only when its product ID sequence matches exactly and it is flagged
            // Obsolete; the first such match stops the search.
            if (w.ProductID.SequenceEqual(registered.ProductID) && w.Obsolete)
            {
              b = true;
              break;
            }
          }
        }
        catch (Exception x)
        {
          Logging.Log.Error("b&h list check failed: {0}", x.Message);
        }

        if (b)
        {
          registered.Edition = Dorvoza.Edition.Free;
          // Expiration one second after registration makes the license already expired as well as
          // Free.
          registered.ExpirationDate = registered.RegistrationDate + new TimeSpan(0, 0, 1);
        }
        License = registered;
      }
      catch (Exception x)
      {
        Logging.Log.Error("システム障害: {0}", x.Message);
        MessageDialog msg = new MessageDialog();
        msg.ShowErrorMessage("システム障害", string.Format(Dorvoza.Properties.Messages.Default.MSG_FAIL_READ_LICENSE, x.Message), "IconError");
        Logging.Log.Info("終了");
        // Any validation failure shows an error dialog and ends the process immediately with code
        // 0.
        Environment.Exit(0);
      }

      // Reached only when License was assigned above.
      Logging.Log.Debug("...licensee: {0}", License.Licensee.Name);
      Logging.Log.Debug("...orgnization: {0}", License.Licensee.Organization);
      Logging.Log.Debug("...reg. date: {0}", License.RegistrationDate.ToShortDateString());
      Logging.Log.Debug("...exp. date: {0}", License.ExpirationDate.ToShortDateString());
      Logging.Log.Debug("...edition: {0}", License.Edition);
      Logging.Log.Debug("...product id: {0}", License.FormattedProductID);
      if (b)
      {
        Logging.Log.Debug("...obsoleted: {0}", b);
      }
    }

    /// <summary>
    /// このプロダクトの再起動
    /// </summary>
    public static void Restart()
    {
      // Relaunches the same executable with /r; the new process waits for this one to exit,
      // killing it after the timeout.
      var path = Assembly.GetEntryAssembly().Location;
      Logging.Log.Debug("launch new process {0}...", path);
      var myself = Process.Start(path, RESTART_SWITCH);
      // HasExited is checked right after launch, so "success" only means the child had not already
      // ended.
      Logging.Log.Debug("...{0}", myself.HasExited ? "fail": "success");
      Logging.Log.Debug("...pid: 0x{0}", myself.Id.ToString("X8"));
      // Closing the main window starts this process's shutdown, which the new instance is waiting
      // for.
      MainWindow.Close();
    }

    /// <summary>
    /// 起動後自動実行設定されているか?
    /// </summary>
    /// <returns></returns>
    public static bool IsRegisterStartup()
    {
      // Registration is just the existence of the shortcut file.
      return File.Exists(StartupShortCut);
    }

    /// <summary>
    /// 起動後自動実行設定をけす
    /// </summary>
    /// <param name="login"></param>
    /// <returns></returns>
    public static bool UnRegisterStartup(bool login = true)
    {
      // Returns true when no shortcut exists or it was deleted, and false if deleting throws;
      // login is false when called before the log is open.
      try
      {
        if (!IsRegisterStartup())
        {
          return true;
        }

        File.Delete(StartupShortCut);
        if (login)
        {
          Logging.Log.Debug("startup shortcut removed");
        }
        return true;
      }
      catch (Exception x)
      {
        if (login)
        {
          Logging.Log.Error("UnRegisterStartup() failed: " + x.Message);
        }
      }

      return false;
    }

    /// <summary>
    /// 起動後自動実行設定
    /// </summary>
    /// <param name="login"></param>
    /// <returns></returns>
    public static bool RegisterStartup(bool login = true)
    {
      try
      {
        // Uses the Windows Script Host COM object to write the .lnk file at StartupShortCut.
        WshShell Shell = new WshShell();
        WshShortcut Shortcut = (WshShortcut)Shell.CreateShortcut(StartupShortCut);

        Shortcut.TargetPath = AppPath;
        Shortcut.WorkingDirectory = Path.GetDirectoryName(AppPath);
        Shortcut.Description = Description;
        // Nothing is written to disk until Save; any COM or I/O exception gives a false result.
        Shortcut.Save();

        if (login)
        {
          Logging.Log.Debug("startup shortcut created");
        }

        return true;
      }
      catch (Exception x)
      {
        if (login)
        {
          Logging.Log.Error("RegisterStartup() failed: " + x.Message);
        }
      }

      return false;
    }



  }
}
