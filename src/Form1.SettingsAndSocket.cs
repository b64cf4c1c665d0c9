using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using melnedor.live.Properties;
using Tulpep.NotificationWindow;
using WebSocketSharp;

namespace melnedor.live
{
    public partial class Form1 : Form
    {
        private void CheckOrCreateLocalSettings()
        {
            if (!File.Exists(appDir + "localsettings.json"))
            {
                File.Create(appDir + "localsettings.json").Close();
            }

            localsettingsPath = Path.Combine(appDir + "localsettings.json");
            try
            {
                var config = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(File.ReadAllText(localsettingsPath)) ?? new Dictionary<string, dynamic>();
                if (!config.ContainsKey("loggerError"))
                {
                    config["loggerError"] = loggerError;
                    string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(localsettingsPath, newJson);
                }

                if (!(config["loggerError"] == "false" || config["loggerError"] == "true"))
                {
                    config["loggerError"] = "false";
                    string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(localsettingsPath, newJson);
                }

                this.loggerError = config["loggerError"];
                if (config.ContainsKey("ping_host"))
                {
                    this.pingHost = config["ping_host"];
                }
                ChangeLoggerFilter();
            }
            catch (Exception e)
            {
                AddLog("error", "CheckOrCreateLocalSettings", "350, Exception: " + e.Message);
            }
        }
        private void GetApiAndHostFromLocal()
        {
            string host = String.Empty;
            string hash = String.Empty;

            bool isNetworkAvailable = PingNetwork(pingHost);
            if (!isNetworkAvailable)
            {
                System.Threading.Thread.Sleep(3000);
                GetApiAndHostFromLocal();
            }

            if (File.Exists(Path.Combine(appDir + "localsettings.json")))
            {
                string path = Path.Combine(appDir + "localsettings.json");
                string dataJson = string.Empty;
                using (StreamReader reader = new StreamReader(path))
                {
                    dataJson = reader.ReadToEnd();
                }

                try
                {
                    Dictionary<string, string> config = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataJson);
                    if (config.ContainsKey("apiKey"))
                    {
                        string apikey = config["apiKey"];
                        if (!String.IsNullOrWhiteSpace(apikey))
                        {
                            var respDict = GetNewHashByApi(apikey);
                            if (respDict.ContainsKey("host") && respDict.ContainsKey("hash"))
                            {
                                host = respDict["host"];
                                hash = respDict["hash"];
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AddLog("error", "GetApiAndHostFromLocal",  "391, Exception: " + e.Message);                 
                }
            }

            if (!String.IsNullOrWhiteSpace(hash) && !String.IsNullOrWhiteSpace(host))
            {
                if (hash != userHash || host != wsHost)
                {
                    userHash = hash;
                    wsHost = host;

                    localsettingsPath = Path.Combine(appDir + "localsettings.json");
                    string dataJson = File.ReadAllText(localsettingsPath);
                    try
                    {
                        Dictionary<string, string> config = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataJson);
                        config["user_hash"] = userHash;
                        config["ws_host"] = wsHost;
                        string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                        File.WriteAllText(localsettingsPath, newJson);
                    }
                    catch (Exception e)
                    {
                        AddLog("error", "GetApiAndHostFromLocal", "414, Exception: " + e.Message);
                    }
                }
            }
        }
        private void SaveHostToLocalSettings(string newHost)
        {
            if (!(string.IsNullOrWhiteSpace(newHost)) && newHost != wsHost)
            {
                wsHost = newHost;
                localsettingsPath = Path.Combine(appDir + "localsettings.json");
                string dataJson = File.ReadAllText(localsettingsPath);
                try
                {
                    Dictionary<string, string> config = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataJson);
                    config["ws_host"] = wsHost;
                    string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(localsettingsPath, newJson);
                }
                catch (Exception e)
                {
                    AddLog("error", "SaveHostToLocalSettings", "437, Exception: " + e.Message);
                }
            }
        }
        private void SaveHashToLocalSettings(string newHash)
        {
            if (!(string.IsNullOrWhiteSpace(newHash)) && newHash != userHash)
            {
                userHash = newHash;
                localsettingsPath = Path.Combine(appDir + "localsettings.json");
                string dataJson = File.ReadAllText(localsettingsPath);
                try
                {
                    Dictionary<string, string> config = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataJson);
                    config["user_hash"] = userHash;
                    string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(localsettingsPath, newJson);
                }
                catch (Exception e)
                {
                    AddLog("error", "SaveHashToLocalSettings", "461, Exception: " + e.Message);
                }
            }
        }
        private void AddOSVersion()
        {
            if (!File.Exists(Path.Combine(appDir + "localsettings.json")))
            {
                File.Create(Path.Combine(appDir + "localsettings.json")).Close();
            }

            localsettingsPath = Path.Combine(appDir + "localsettings.json");
            try
            {
                var config = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(localsettingsPath)) ?? new Dictionary<string, object>();

                string subKey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
                AddLog("info", "Get os version", "subKey: " + subKey);
                RegistryKey key = Registry.LocalMachine;
                AddLog("info", "Get os version", $"key: {key}");

                RegistryKey skey = key.OpenSubKey(subKey);
                AddLog("info", "Get os version", $"skey: {skey}");

                string name = skey.GetValue("ProductName").ToString();
                AddLog("info", "Get os version", "name: " + name);

                config["os_version"] = name;
                string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(localsettingsPath, newJson);

                os_version = name;                            
            }
            catch (Exception e)
            {
                AddLog("error", "AddOSVersion", "451, Exception: " + e.Message + ".");
            }
        }
        private void ChangeLoggerFilter()
        {
            if (this.loggerError == "false")
            {
                menuItemLogOnlyError.Visible = true;
                menuItemLogAll.Visible = false;
            }
            else
            {
                this.loggerError = "true";
                menuItemLogAll.Visible = true;
                menuItemLogOnlyError.Visible = false;
            }
        }
        private void UpdateLocalSettingsLoggerError(string res)
        {
            try
            {
                localsettingsPath = Path.Combine(appDir + "localsettings.json");
                string dataJson = File.ReadAllText(localsettingsPath);
                Dictionary<string, string> config = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataJson);
                config["loggerError"] = res;
                string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(localsettingsPath, newJson);
                loggerError = config["loggerError"];
            }
            catch (Exception e)
            {
                AddLog("error", "UpdateLocalSettingsLoggerError", "488, Exception: " + e.Message);
            }
        }
        private void SaveWsHostToLocalSettings(string host)
        {
            if (!File.Exists(Path.Combine(appDir + "localsettings.json")))
            {
                File.Create(Path.Combine(appDir + "localsettings.json")).Close();
            }

            localsettingsPath = Path.Combine(appDir + "localsettings.json");
            try
            {
                dynamic config = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(localsettingsPath)) ?? new Dictionary<string, object>();
                config["ws_host"] = host;
                string newJson = JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(localsettingsPath, newJson);

                wsHost = host;
            }
            catch (Exception e)
            {
                AddLog("error", "SaveWsHostToLocalSettings", "514, Exception: " + e.Message);
            }
        }
        private bool PingNetwork(string hostNameOrAddress)
        {
            bool isNetworkAvailable = false;

            using (var ping = new System.Net.NetworkInformation.Ping())
            {
                var data = "aaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 3000;
                try
                {
                    System.Net.NetworkInformation.PingReply reply = ping.Send(hostNameOrAddress, timeout, buffer);
                    isNetworkAvailable = reply?.Status == System.Net.NetworkInformation.IPStatus.Success;
                    AddLog("info", "PingNetwork", "Network is available.");
                }
                catch (Exception e)
                {
                    isNetworkAvailable = false;
                    AddLog("error", "PingNetwork", "538, Network is NOT available. Exception: " + e.Message);
                }
            }

            return isNetworkAvailable;
        }
        private string CopyLogFileToSend()
        {
            string rValue = string.Empty;
            try
            {
                File.Copy(logFile, Path.Combine(appDir + "copyLogFile.log"), true);
            }
            catch (Exception e)
            {
                AddLog("error", "CopyLogFileToSend", "554, Exception: " + e.Message);
            }

            // Собираем данные в кодированном base64 виде
            string serverFile = string.Empty;
            try
            {
                serverFile = Path.Combine(appDir + "copyLogFile.log");
            }
            catch (Exception e)
            {
                AddLog("error", "CopyLogFileToSend", "565, Exception: " + e.Message);
            }
            finally
            {
                if (!File.Exists(Path.Combine(appDir + "copyLogFile.log")))
                {
                    File.Create(Path.Combine(appDir + "copyLogFile.log")).Close();
                }
            }

            if (!string.IsNullOrWhiteSpace(serverFile))
            {
                rValue = Convert.ToBase64String(File.ReadAllBytes(serverFile));
            }
            return rValue;
        }

        /// <summary>
        /// Закрывает соединение по сокету если объект создан и соединение установлено
        /// (намеренно: без переподключения в WsOnOnClose)
        /// </summary>
        /// <param name="ws">Сокет для закрытия</param>
        private void CloseSocket(WebSocket ws)
        {
            if (ws != null)
            {
                ws.OnClose -= WsOnOnClose;
            }
            if (ws != null && ws.IsAlive)
            {
                ws.Close();
            }
        }

        /// <summary>
        /// Команды сервера по сокету
        /// </summary>
        private void WsOnOnMessage(object sender, MessageEventArgs e)
        {
            AddLog("info", "SocketConnection", "Message: " + e.Data);
            try
            {
                var message = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(e.Data);
                string cmd = message.ContainsKey("cmd") ? (string)message["cmd"] : "";
                switch (cmd)
                {
                    case "start_play":
                        global_sharing = true;
                        break;
                    case "stop_play":
                        global_sharing = false;
                        break;
                    case "set_timeout":
                        global_TIME_OUT = Convert.ToInt32(message["timeout"]);
                        BlinkingIcon();
                        screenTimer.Interval = global_TIME_OUT;
                        break;
                    case "get_log":
                        var logResponse = new Dictionary<string, string> { { "client", "windows" }, { "cmd", "log" }, { "log", CopyLogFileToSend() } };
                        Socket.Send(JsonConvert.SerializeObject(logResponse));
                        break;
                    case "new_hash":
                        System.Threading.Tasks.Task.Run(() => GetNewHashAndReconnectToNewHost(wsHost));
                        break;
                    default:
                        AddLog("info", "SocketConnection", "Unknown command: " + cmd);
                        break;
                }
            }
            catch (Exception ex)
            {
                AddLog("error", "SocketConnection", "612, Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Отправка кадра экрана, если он изменился, и мигание иконки
        /// </summary>
        private void SendScreen(object sender, ElapsedEventArgs e)
        {
            if (!global_sharing || !Socket.IsAlive)
            {
                return;
            }
            try
            {
                byte[] screen;
                Rectangle bounds = Screen.PrimaryScreen.Bounds;
                using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
                using (MemoryStream stream = new MemoryStream())
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                    }
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    EncoderParameters parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)global_quality);
                    bitmap.Save(stream, jpeg, parameters);
                    screen = stream.ToArray();
                }
                if (!screen.SequenceEqual(last_screen))
                {
                    Socket.Send(screen);
                    last_screen = screen;
                    LastSendDateTime = DateTime.Now;
                }
                BeginInvoke((Action)(() => notifyMainIcon.Icon = Resources.sq_live));
                System.Threading.Thread.Sleep(dotDelay);
                BeginInvoke((Action)(() => notifyMainIcon.Icon = Resources.sq));
            }
            catch (Exception ex)
            {
                AddLog("error", "SendScreen", "629, Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Когда сокет закрывается, переконектится о сти
        /// </summary>
        private void WsOnOnClose(object sender, CloseEventArgs closeEventArgs)
        {
            AddLog("error", "SocketConnection", "641, Socket close WsOnOnClose");
            AddLog("info", "closeEventArgs.WasClean:", $"{closeEventArgs.WasClean}");
            AddLog("info", "ws.IsAlive:", $"{Socket.IsAlive}");
            while (!Socket.IsAlive)
            {
                AddLog("info", "SocketConnection", "648, Socket try connect");
                System.Threading.Thread.Sleep(3000);
                Socket.Connect();
            }
        }
    }
}
