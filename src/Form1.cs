using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Net;
using WebSocketSharp;
using System.Globalization;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using System.Threading;
using System.Net.Sockets;
using System.ComponentModel;
using melnedor.live.Properties;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Interop;

namespace melnedor.live
{
    public partial class Form1 : Form
    {
        public WebSocket Socket;
        private IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItemStart;
        private System.Windows.Forms.MenuItem menuItemStop;
        private System.Windows.Forms.MenuItem menuItemSettings;
        private System.Windows.Forms.MenuItem menuItemLogOnlyError;
        private System.Windows.Forms.MenuItem menuItemLogAll;
        private System.Windows.Forms.MenuItem menuItemAbout;
        private System.Windows.Forms.MenuItem menuItemVersion;
        private System.Windows.Forms.MenuItem menuItemGetPublicLink;
        private System.Windows.Forms.MenuItem menuItemRemovePublicLink;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemSeparator1;
        private System.Windows.Forms.MenuItem menuItemSeparator2;
        private System.Windows.Forms.MenuItem menuItemSeparator3;
        private System.Windows.Forms.MenuItem menuItemHidden0;
        private System.Windows.Forms.MenuItem menuItemHidden1;
        private System.Windows.Forms.MenuItem menuItemHidden2;
        private System.Windows.Forms.MenuItem menuItemHidden3;
        private System.Windows.Forms.MenuItem menuItemHidden4;
        private System.Windows.Forms.MenuItem menuItemHidden5;
        private System.Windows.Forms.MenuItem menuItemHidden6;
        private System.Windows.Forms.MenuItem menuItemHidden7;
        private System.Windows.Forms.MenuItem menuItemHidden8;
        private System.Windows.Forms.MenuItem menuItemHidden9;
        private System.Windows.Forms.NotifyIcon notifyMainIcon;
        private System.Windows.Forms.NotifyIcon notifyMainIcon2;
        public int global_TIME_OUT = 10000;
        public bool global_sharing = true;
        public int global_quality = 100;
        public byte[] last_screen = { };
        public string localsettingsPath = "";
        public int global_last_activity;
        public string logFile = "", userHash = "";
        public string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        CultureInfo culture = new CultureInfo("ru-RU");
        IWshRuntimeLibrary.WshShell wshShell = new IWshRuntimeLibrary.WshShell();
        string logString = "";
        int dotDelay = 5000;
        int cleanDelay = 5000;
        string loggerError = "false";
        string os_version = "";
        private DateTime LastSendDateTime = DateTime.Now;
        private string apiKey = "";
        private string getPublicLinkUrl = "https://streamdesk.example/api/generate-stream-link/";
        private string removePublicLinkUrl = "https://streamdesk.example/api/delete-stream-link/";
        private bool publicItemVisible = true;
        private string apiUrl = "https://streamdesk.example/api/get-links/";
        private string checkStreamLinkUrl = "https://streamdesk.example/api/check-stream-link/";
        private string getHashUrl = "https://streamdesk.example/live/tools/hash/get-by-token/";
        DateTime utcDate;
        string appDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MelnedorLive\\";
        string sysLang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
        private string wsHost = "wss://streamdesk.example";
        private string shareLink = "";
        private string pingHost = "8.8.8.8";
        private System.Timers.Timer screenTimer;

        /// <summary>
        /// Основной конструктор программы
        /// </summary>
        public Form1()
        {
            try
            {
                // 1. Просто инициализация компонентов
                InitializeComponent();
                // 2. Создаём директорию
                CreateAppDirectory();
                // 3. Запускаем логгер
                StartLogger();
                // 4. При наличии файла настроек, загружаем основные праметры в соответсвующие переменные и/или в соответсвующие контролы
                CheckOrCreateLocalSettings();
                // 5. Добавляем версию ОС
                AddOSVersion();
                // 6. Cоздаем и сохраняем в реестр параметр, по которому определяем поведение в автозапуске
                AddToAutoRun();
                // получаем настройки хоста и api key
                GetApiAndHostFromLocal();
                // 7. Создаём соединение с WS сервером
                SocketConnection();
            }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.ToString()); }
        }       

        // 1.1. Функция создания директории
        private void CreateAppDirectory()
        {            
            try { Directory.CreateDirectory(this.appDir); }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message); }
        }
        // 7.1. Соединение с WS сервером
        private void SocketConnection()
        {
            if (!ReadApiKeyFromLocalSettings() || string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(userHash) || string.IsNullOrWhiteSpace(wsHost))
            {
                AddLog("info", "SocketConnection", "No api key, hash or ws_host");
                Form2Handler();
                return;
            }
            CloseSocket(Socket);
            Socket = new WebSocket(wsHost + "/ws/" + userHash + "/");
            Socket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
            Socket.OnOpen += (sender, e) =>
            {
                AddLog("info", "SocketConnection", "Socket open");
                GetApiLinksForMenu();
                CheckStreamLinkStatus();
            };
            Socket.OnError += (sender, e) => AddLog("error", "SocketConnection", "620, Exception: " + e.Message);
            Socket.OnMessage += WsOnOnMessage;
            Socket.OnClose += WsOnOnClose;
            if (screenTimer == null)
            {
                screenTimer = new System.Timers.Timer(global_TIME_OUT);
                screenTimer.Elapsed += SendScreen;
                screenTimer.Start();
            }
            Socket.Connect();
        }
        private string HttpGet(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Headers.Add("api_token", apiKey);
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            using (System.IO.Stream stream = resp.GetResponseStream())
            using (var sr = new StreamReader(stream))
                return sr.ReadToEnd();
        }
        private void CheckStreamLinkStatus()
        {
            int addIndex = menuItemGetPublicLink.Index, removeIndex = menuItemRemovePublicLink.Index;
            var parameters = new Dictionary<string, string> { { "api_token", apiKey } };
            string response = string.Empty;
            string asJSON = JsonConvert.SerializeObject(parameters, Newtonsoft.Json.Formatting.None);

            // Convert to a byte array
            byte[] byteArray = Encoding.UTF8.GetBytes(asJSON);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(checkStreamLinkUrl);
            request.ContentLength = byteArray.Length;
            request.Method = "POST";

            // write the data to be posted to the Request Stream
            using (System.IO.Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
            using (System.IO.Stream stream = webResponse.GetResponseStream())
            {
                if (stream != null)
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        response = sr.ReadToEnd();
                    }
            }
            AddLog("info", "CheckStreamLinkStatus", "166, Response: " + response);
            try
            {     
                var dictFromJson = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(response);
                if (dictFromJson["result"])
                {
                    addIndex = menuItemRemovePublicLink.Index;
                    removeIndex = menuItemGetPublicLink.Index;
                }
                System.Windows.Forms.Menu.MenuItemCollection collection = this.contextMenu1.MenuItems;

                collection[addIndex].Visible = true;
                collection[removeIndex].Visible = false;
            }
            catch (Exception eX)
            {
                AddLog("error", "CheckStreamLinkStatus", "180, Exception: " + eX.Message);
            }                        
        }
        private void GetApiLinksForMenu()
        {
            string response = string.Empty;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiUrl);
            request.Headers.Add("api_token", apiKey);            
            using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
            using (System.IO.Stream stream = webResponse.GetResponseStream())
            {
                if (stream != null)
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        response = sr.ReadToEnd();
                    }
            }
            AddLog("info", "GetApiLinksForMenu", "176, Response: " + response);
            if (string.IsNullOrEmpty(response))
            {
                AddLog("info", "GetApiLinksForMenu", "186, Response: Empty string.");
                return;
            }

            try
            {
                var dictFromJson = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(response);
                if ((int)dictFromJson["results"].Count > 0 && int.TryParse((string)dictFromJson["count"].ToString(), out int tResult) && tResult > 0)
                {
                    int tIndex = 0;
                    foreach (var itemArray in dictFromJson["results"])
                    {
                        var item = itemArray.ToObject<Dictionary<string, dynamic>>();
                        Convert.ToInt32(item["pk"]);
                        var title = item["title"];
                        var link = item["link"];
                        System.Windows.Forms.Menu.MenuItemCollection collection = this.contextMenu1.MenuItems;
                        collection[tIndex].Text = title;
                        collection[tIndex].Visible = true;
                        collection[tIndex].Tag = link;
                        tIndex += 1;                        
                    }
                    System.Windows.Forms.MenuItem itemAfter = this.contextMenu1.MenuItems[tIndex];
                    itemAfter.Text = "-";
                    itemAfter.Visible = true;
                }                
            }
            catch (Exception eX)
            {
                AddLog("error", "GetApiLinksForMenu", "236, Exception: " + eX.Message);
            }            
        }

        //логгер

        /// <summary>
        /// Проверяем параметр "errorlogger" в локальном файле настроек
        /// </summary>
        private string LoggerOnlyError()
        {
            if (loggerError != "true" && loggerError != "false")
            {
                CheckOrCreateLocalSettings();
                LoggerOnlyError();
            }
            return loggerError;
        }
        private void AddLog(string logLevel, string methodName, string logMessage)
        {
            if (!(LoggerOnlyError() == "true" && logLevel != "error"))//если запись в лог разрешена всегда, или запись ошибок и уровень события = ошибка.
            {
                LoggerSizeCheck();
                utcDate = DateTime.UtcNow;
                string tString = String.Format("{0}, {1:G}", utcDate.ToString(culture), utcDate.Kind);
                logString = logLevel + "----" + tString + "---" + methodName + "---" + logMessage + ".";
                WriteToLog(logString);
            }
        }
        private void WriteToLog(string text)
        {            
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(logFile, true, Encoding.Default))
                    {
                        writer.WriteLine(text);
                        break;
                    }
                }
                catch { Thread.Sleep(20); }
            }
        }
        /// <summary>
        /// Размер файла Logger до 50 Mб
        /// </summary>
        private void LoggerSizeCheck()
        {
            if (File.Exists(appDir + "logger.log"))
            {
                FileInfo tFile = new FileInfo(appDir + "logger.log");
                if (tFile.Length >= 50000000)
                {
                    for (int i = 0; i < 100; i++)
                    {
                        try
                        {
                            tFile.Delete();
                            break;
                        }
                        catch { }
                        Thread.Sleep(10);
                    }
                    StartLogger();
                    return;
                }
            }
            else
            {
                StartLogger();
                return;
            }
        }
        /// <summary>
        /// Стартуем лог
        /// </summary>
        private void StartLogger()
        {
            if (!File.Exists(appDir + "logger.log"))
            {
                File.Create(appDir + "logger.log").Close();
            }
            logFile = Path.Combine(new[] { appDir + "logger.log" });
        }       
    }
}
