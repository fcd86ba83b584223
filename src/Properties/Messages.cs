/*
 * Holds the texts that the program shows to the user, as Japanese string literals returned from
 * properties of one shared instance. There is no lookup and no culture selection: each property
 * always returns the same text. Texts that contain {0} are meant to be passed to string.Format by
 * the caller, for example with a path, a count or an error text.
 */
namespace Dorvoza.Properties
{
    /// <summary>
    /// The messages shown to the user; {0} is filled in by the caller where it formats one in.
    /// </summary>
    public sealed class Messages
    {
        /// <summary>
        /// The single shared instance, created once when the class is first used.
        /// </summary>
        private static readonly Messages m_Default = new Messages();

        public static Messages Default { get { return m_Default; } }

        /// <summary>
        /// Asks whether to change the LINE access token; {0} is the new value.
        /// </summary>
        public string MSG_ASK_CHANGE_LINE_TOKEN { get { return "LINE のアクセストークンを次の値に変更しますか？\n\n{0}"; } }
        public string MSG_ASK_FORCE_QUIT { get { return "監視中のカメラがあります。監視を停止して終了しますか？"; } }
        public string MSG_ASK_IMPORT_DEFERENT { get { return "インポートする設定は別のカメラのものです。それでもインポートしますか？"; } }
        public string MSG_ASK_IMPORT_FOREIGN { get { return "インポートする設定は別のパソコンで作られたものです。それでもインポートしますか？"; } }
        /// <summary>
        /// Asks whether to reset the recording folder to the default folder; {0} shows that folder.
        /// </summary>
        public string MSG_ASK_USE_DEFAULT_VIDEO_BASE_DIR { get { return "録画フォルダを既定のフォルダに戻しますか？\n\n{0}"; } }
        public string MSG_BUSY_FINDING { get { return "カメラを検索しています。検索が終わるまでお待ちください。"; } }
        /// <summary>
        /// Says this edition allows at most {0} cameras and asks the user to delete some.
        /// </summary>
        public string MSG_CAMERA_COUNT_LIMIT { get { return "このエディションで使えるカメラは {0} 台までです。カメラを削除してください。"; } }
        public string MSG_CAPTION_LOG_DIR { get { return "ログを保存するフォルダを選んでください。"; } }
        public string MSG_CAPTION_SAVE_VIDEO_FOLDER { get { return "録画を保存するフォルダを選んでください。"; } }
        public string MSG_CAPTION_WORKING_DIR { get { return "コマンドの作業フォルダを選んでください。"; } }
        public string MSG_DONOT_QUIT_WHILE_FINDING { get { return "カメラの検索中は終了できません。検索が終わるか停止してから終了してください。"; } }
        /// <summary>
        /// Says the camera could not be connected and refers to the log; {0} adds detail.
        /// </summary>
        public string MSG_FAIL_CONNECT_DEVICE { get { return "カメラに接続できませんでした。詳しくはログをご覧ください。\n\n{0}"; } }
        public string MSG_FAIL_LICENSE_PRODUCT { get { return "このライセンスはこのパソコンのものではありません。"; } }
        /// <summary>
        /// Says the licence cannot be checked because the program contains no public key to check
        /// it with.
        /// </summary>
        public string MSG_FAIL_LICENSE_KEY { get { return "ライセンスを確かめる公開鍵がこのプログラムに入っていないため、ライセンスを確かめられません。"; } }
        public string MSG_FAIL_LICENSE_SIGNATURE { get { return "ライセンスファイルの署名が正しくありません。"; } }
        /// <summary>
        /// Says the licence's registration time is wrong and asks the user to check the PC clock.
        /// </summary>
        public string MSG_FAIL_LICENSE_TIME { get { return "ライセンスの登録日時が正しくありません。パソコンの時計をご確認ください。"; } }
        public string MSG_FAIL_READ_LICENSE { get { return "ライセンスを読み込めませんでした。\n\n{0}"; } }
        /// <summary>
        /// Says the settings could not be read; {0} is the reason.
        /// </summary>
        public string MSG_FAIL_READ_SETTINGS { get { return "設定を読み込めませんでした。\n\n{0}"; } }
        public string MSG_FINDING { get { return "カメラを検索中です。検索が終わってから操作してください。"; } }
        public string MSG_HAS_NO_WRITE_ACCESS_TO_FOLDER { get { return "このフォルダには書き込めません。別のフォルダを選んでください。"; } }
        public string MSG_LINE_MANDATORY_ITEMS { get { return "LINE のアクセストークンを入力してください。"; } }
        public string MSG_MAIL_MANDATORY_ITEMS { get { return "SMTP サーバ、ポート、送信元と宛先のメールアドレスを入力してください。"; } }
        public string MSG_NO_DROPBOX { get { return "Dropbox のフォルダが見つかりません。"; } }
        public string MSG_NO_GOOGLE_DRIVE { get { return "Google ドライブのフォルダが見つかりません。"; } }
        public string MSG_NO_ONE_DRIVE { get { return "OneDrive のフォルダが見つかりません。"; } }
        public string MSG_NOT_CONFIG_DETECTING { get { return "監視中のカメラは設定できません。監視を停止してから設定してください。"; } }
        public string MSG_NOT_DELETE_DETECTIONG { get { return "監視中のカメラは削除できません。監視を停止してから削除してください。"; } }
        public string MSG_NOT_DELETE_FINDING { get { return "カメラの検索中は削除できません。検索が終わってから削除してください。"; } }
        public string MSG_PAID_EDITION_ONLY { get { return "この機能は有償エディションでご利用いただけます。"; } }
        /// <summary>
        /// Says a LINE test notification was sent and refers to the log; {0} adds detail.
        /// </summary>
        public string MSG_SEND_TEST_LINE { get { return "LINE にテスト通知を送りました。結果はログをご覧ください。\n\n{0}"; } }
        public string MSG_SEND_TEST_MAIL { get { return "テストメールを送りました。結果はログをご覧ください。\n\n{0}"; } }
        public string MSG_SUCCESS_EXPORT { get { return "設定をエクスポートしました。\n\n{0}"; } }
        public string MSG_SUCCESS_IMPORT { get { return "設定をインポートしました。"; } }
        /// <summary>
        /// Says licence {0} was registered and asks whether to restart so it takes effect.
        /// </summary>
        public string MSG_SUCCESS_LICENSE_UPDATE { get { return "ライセンス {0} を登録しました。再起動して適用しますか？"; } }
        /// <summary>
        /// Says camera {0}'s image size has changed and that the app will restart.
        /// </summary>
        public string MSG_VIDEO_SIZE_CHANGED { get { return "カメラ {0} の画像サイズが変わりました。アプリを再起動します。"; } }
    }
}
