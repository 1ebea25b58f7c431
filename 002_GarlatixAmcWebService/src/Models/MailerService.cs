using Microsoft.Win32;

namespace Garlatix.AmcWebService.Models
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Web.Hosting;

    /// <summary>
    /// Events pushed within one 60-second window are written to a single text file, which the
    /// external mailer program then sends.
    /// </summary>
    public class MailerService
    {
        /// <summary>
        /// レジストリのメール件取得パス
        /// </summary>
        private const string REGISTRY_PATH_MAIL = @"SOFTWARE\garlatix\AMC Manager Service\Mail";

        /// <summary>
        /// メールを送るアプリケーション
        /// </summary>
        private const string MAILER_APP = @"AmcMailer.exe";

        /// <summary>
        /// AmcMailer.exe の格納ディレクトリ
        /// </summary>
        private const string BIN_DIRECTORY = "~/bin";

        /// <summary>
        /// ジャンプ先のURLフォーマット
        /// </summary>
        private const string URL_FORMAT = "amc-plus://garlatix.jp/open?host={0}&url={1}";

        /// <summary>
        /// タイマー起動間隔
        /// </summary>
        private const int INTERVAL_TIME = 60 * 1 * 1000;

        /// <summary>
        /// シングルトン
        /// </summary>
        private static MailerService _instance;
        public static MailerService Instance
        {
            get
            {
                // Request threads may ask at the same moment: only the first instance made is kept.
                if (_instance == null)
                {
                    System.Threading.Interlocked.CompareExchange(ref _instance, new MailerService(), null);
                }

                return _instance;
            }
        }

        /// <summary>
        /// タイマー待ち受け用のロック
        /// </summary>
        private object _lock;
        /// <summary>
        /// メール送信リスト
        /// </summary>
        private List<EventInfo> _mailItem;
        /// <summary>
        /// Null means no batch is pending. It is set in PushMailItem and cleared in OnTimerElapsed,
        /// both under _lock.
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MailerService()
        {
            this._lock = new object();
            this._mailItem = new List<EventInfo>();
        }

        /// <summary>
        /// ホスト名を取得して返す
        /// </summary>
        /// <returns>ホスト名</returns>
        private string GetHostName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// テンポラリ作業用フォルダの取得
        /// </summary>
        /// <returns>作業フォルダのパス</returns>
        private string GetTempFolderPath()
        {
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // StreamWriter does not create folders. If this folder is missing, CreateMailAsync
            // returns an empty string.
            return Path.Combine(common, "garlatix", "Sxsmp Service");
        }

        /// <summary>
        /// テキストファイルのパスを渡してメールを送信してもらう
        /// </summary>
        /// <param name="file">テキストファイルのパス</param>
        private async Task SendMailAsync(string file)
        {
            await Task.Run(() =>
            {
                // ファイルパスの作成 (~/bin from the application's folder: this runs on the timer's
                // thread, where there is no request and Mono's HostingEnvironment.MapPath gives null)
                string bindir = Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, MailerService.BIN_DIRECTORY.TrimStart('~', '/'));
                string exe = Path.Combine(bindir, MAILER_APP);
                
                // The registry key path, the mail file and the encoding name are each quoted so
                // that spaces in them survive. A mailer that cannot be started is logged, and the
                // file is deleted all the same.
                try
                {
                    using (Process p = Process.Start(exe, string.Format(@"-m ""{0}"" -h ""{1}"" -e ""{2}""", REGISTRY_PATH_MAIL, file, Resources.StringResources.Text_Encode)))
                    {
                        // Blocks this worker thread until the mailer exits. This way the file is
                        // deleted only after the mailer is done with it.
                        p.WaitForExit();
                        DebugLog.Output($"SendTestMail {p.ExitCode} ");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Output("SendMail {0} : {1}", exe, ex.Message);
                }
                if (file != null)
                {
                    File.Delete(file);
                }
            });
        }

        /// <summary>
        /// テキストファイルを作成
        /// </summary>
        /// <param name="list">メール送信予約リスト</param>
        private async Task<string> CreateMailAsync(List<EventInfo> list)
        {
            return await Task.Run(() =>
            {
                string folder = GetTempFolderPath();
                // The name has one-second resolution. Two batches created in the same second would
                // overwrite each other, because the writer opens with append false.
                string filename = $"mail_{DateTime.Now.ToString("yyMMddHHmmss")}.txt";

                string host = GetHostName();
                string file = Path.Combine(folder, filename);

                try
                {
                    using (StreamWriter writer = new StreamWriter(file, false))
                    {
                        writer.WriteLine(Resources.StringResources.Mail_Subject);
                        // 改行
                        writer.WriteLine(string.Empty);
                        writer.WriteLine(string.Format(Resources.StringResources.Mail_PreAmble, list.Count));
                        // 改行
                        writer.WriteLine("<br />");
                        writer.WriteLine("<br />");
                        foreach (var item in list)
                        {
                            writer.WriteLine(string.Format(Resources.StringResources.Mail_EventMessage, item.Message));
                            writer.WriteLine("<br />");
                            writer.WriteLine(string.Format(Resources.StringResources.Mail_DeviceHost, item.HostName, item.DeviceName));
                            writer.WriteLine("<br />");
                            writer.WriteLine(string.Format(Resources.StringResources.Mail_Location, item.Location));
                            writer.WriteLine("<br />");
                            writer.WriteLine(string.Format(Resources.StringResources.Mail_DateTime, item.OccurredTime.ToString(Resources.StringResources.Mail_DateTimeFormat)));
                            writer.WriteLine("<br />");
                            // Mail_Detail is used as a format string with the link as {0}. An item
                            // with no Url gets an empty url in its link.
                            writer.WriteLine(Resources.StringResources.Mail_Detail, string.Format(URL_FORMAT, host, Uri.EscapeUriString(item.Url ?? string.Empty)));
                            writer.WriteLine("<br />");
                            writer.WriteLine("<br />");
                        }
                        writer.WriteLine(Resources.StringResources.Mail_Attention1);
                        writer.WriteLine("<br />");
                        writer.WriteLine(Resources.StringResources.Mail_Attention2);
                        writer.WriteLine("<br />");
                        writer.WriteLine(Resources.StringResources.Mail_Separator);
                        writer.WriteLine("<br />");
                        writer.WriteLine(Resources.StringResources.Mail_Signature);
                        writer.WriteLine("<br />");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Output($"{ex.Message} : {ex.StackTrace}");
                    // The batch was already removed from _mailItem, so these items are not
                    // retried (the folder is the databases' one; without it nothing runs).
                    return string.Empty;
                }

                return file;
            });
        }

        /// <summary>
        /// メール送信のタイマー用 事前に決められた待機間をすぎると起動する
        /// </summary>
        /// <param name="sender">タイマー</param>
        /// <param name="e">動作パラメータ設定</param>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            DebugLog.Output("OnTimerElapsed");
            List<EventInfo> list = new List<EventInfo>();

            // 実行タイミングを併殺化制御してコレクションをわける
            lock (this._lock)
            {
                // リセット
                this._timer.Elapsed -= OnTimerElapsed;
                // Dropping the timer inside the lock means the next push starts a new 60-second
                // window. Events pushed after this point go into the next batch.
                this._timer.Dispose();
                this._timer = null;

                // Lock 中にコレクションを作成
                list.AddRange(this._mailItem);
                // Copying and clearing under the same lock keeps an item from being both lost and
                // sent twice.
                this._mailItem.Clear();
            }

            // The file is built and sent outside the lock, so pushes are not blocked.
            // CreateMailAsync and SendMailAsync catch and log their own errors, so task.Result is
            // an empty string on failure.
            CreateMailAsync(list).ContinueWith((task) =>
            {
                string file = task.Result;
                DebugLog.Output("Create File {0}", file);
                if (!string.IsNullOrEmpty(file))
                {
                    this.SendMailAsync(file).Wait();
                }
            });
        }

        /// <summary>
        /// メール送信のための処理リストを追加する
        /// </summary>
        /// <param name="url">メールに記載するURL</param>
        /// <param name="hostName">メールに記載するホスト名</param>
        /// <param name="deviceName">メールに記載するデバイス名</param>
        /// <param name="message">メール本文</param>
        public void PushMailItem(string url, string hostName, string deviceName, string message, string location, DateTime time)
        {
            DebugLog.Output("PushMailItem {0}", message);
            // リストの更新時に同時アクセスにならないように lock 中に追加する

            lock (this._lock)
            {
                this._mailItem.Add(new EventInfo(url, hostName, deviceName, message, location, time));
                // 起動されていなかった場合はインターバルをあけてから処理をする
                if (this._timer == null)
                {
                    // AutoReset is left at its default, but the handler disposes the timer on its
                    // first Elapsed, so it fires once per batch on a thread-pool thread.
                    this._timer = new System.Timers.Timer(INTERVAL_TIME);
                    this._timer.Elapsed += this.OnTimerElapsed;
                    this._timer.Start();
                }
            }
        }

        /// <summary>
        /// メールを送る本文の内容を保持する短期寿命のため DTO
        /// </summary>
        private class EventInfo
        {
            /// <summary>
            /// All fields are read-only. An item cannot change after it is queued.
            /// </summary>
            private readonly string _hostName;
            private readonly DateTime _occurredTime;
            private readonly string _deviceName;
            private readonly string _url;
            private readonly string _message;
            private readonly string _location;

            public string HostName => this._hostName;
            public DateTime OccurredTime => this._occurredTime;
            public string DeviceName => this._deviceName;
            public string Url => this._url;
            public string Message => this._message;
            public string Location => this._location;

            public EventInfo(string url, string hostName, string deviceName, string message, string location, DateTime time)
            {
                this._hostName = hostName;
                this._deviceName = deviceName;
                this._message = message;
                this._url = url;
                this._occurredTime = time;
                this._location = location;
            }
        }
    }
}
