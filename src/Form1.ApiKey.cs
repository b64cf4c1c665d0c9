/*
 * Turns the stored API key into a user hash and websocket host, keeps them in localsettings.json,
 * and reconnects the socket with them. GetNewHashAndReconnectToNewHost and Form2Handler both call
 * GetNewHashByApi, which posts the key through HashResult and returns a fixed three-key
 * dictionary. They then merge "user_hash", "ws_host" (and in Form2Handler "apiKey") into the
 * settings file, copy the values into the userHash, wsHost and apiKey fields, and call
 * SocketConnection. Form2Handler opens a modal dialog to ask for a new key whenever the server
 * data is missing or the key cannot be used. The rest sets icon blink delays, adds an autorun
 * shortcut, sends start/stop play commands over the socket and switches the log filter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using IWshRuntimeLibrary;
using WebSocketSharp;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tulpep.NotificationWindow;

namespace melnedor.live
{
    public partial class Form1 : Form
    {
        // получение нового хэша с сервера
        private void GetNewHashAndReconnectToNewHost(string host = "")
        {

            string Message = string.Empty;
            string hash = string.Empty;
            string wsHost = string.Empty;


            // GetNewHashByApi also writes apiKey back into the settings file before the reply is
            // checked.
            var hashprofile = GetNewHashByApi(apiKey);

            if (hashprofile.ContainsKey("message"))
            {
                Message = hashprofile["message"];
            }
            else
            {
                Form2Handler();
            }

            // Only the exact "not found" text opens a dialog; any other non-success reply is just
            // logged. In both cases hash and wsHost stay empty when the settings write below runs.
            if (Message != "success")
            {
                AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "Message from server is not success");
                if (Message == "RDPClient matching query does not exist.")
                {
                    string text = Message + Environment.NewLine + "Please go to Settings and enter valid hash from your Account page." + Environment.NewLine + "Press OK to visit REMOTEDECK";
                    string caption = "INVALID HASH.";
                    if (sysLang == "ru")
                    {
                        Message = "Не найдено совпадений с таким значением хэш.";
                        text = Message + "." + Environment.NewLine + "Пожалуйста, зайдите в Settings и введите действительный хэш из вашего Личного кабинета." + Environment.NewLine + "Нажмите OK чтобы посетить REMOTEDECK";
                        caption = "НЕ ДЕЙСТВИТЕЛЬНЫЙ ХЭШ.";
                    }
                    var buttons = MessageBoxButtons.OKCancel;
                    if (MessageBox.Show(text, caption, buttons) == DialogResult.OK)
                    {
                        OpenLink("https://remotedeck.example/ru/profile/devices/");
                    }
                }
            }
            else
            {
                if (hashprofile.ContainsKey("hash"))
                {
                    AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "Message from server contains hash");
                    // An empty server hash opens the key dialog only when no hash is already
                    // known; otherwise hash stays empty here.
                    if (string.IsNullOrWhiteSpace(hashprofile["hash"]))
                    {
                        if (string.IsNullOrWhiteSpace(userHash))
                        {
                            AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "Hash is null or whitespace");
                            Form2Handler();
                        }
                    }
                    else
                    {
                        AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "Got hash from server");
                        hash = hashprofile["hash"];
                        SaveHashToLocalSettings(hash);
                    }
                }
                if (hashprofile.ContainsKey("host"))
                {
                    AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "Message from server contains ws_host");
                    if (string.IsNullOrWhiteSpace(hashprofile["host"]))
                    {
                        // An empty server host falls back to the host argument, which defaults to
                        // "", and the dialog opens only when that is empty too.
                        if (string.IsNullOrWhiteSpace(host))
                        {
                            AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "ws_host is null or whitespace");
                            Form2Handler();
                        }
                        else
                        {
                            wsHost = host;
                            SaveHostToLocalSettings(wsHost);
                        }
                    }
                    else
                    {
                        AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "Got ws_host from server");
                        wsHost = hashprofile["host"];
                        SaveHostToLocalSettings(wsHost);
                    }
                }
            }

            AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "New hash is " + hash);
            AddLog("info", nameof(GetNewHashAndReconnectToNewHost), "New ws_host is " + wsHost);

            // Path.Combine gets a single concatenated string, so appDir must end with a separator
            // for the file to land inside it.
            if (!File.Exists(Path.Combine(this.appDir + "localsettings.json")))
            {
                File.Create(Path.Combine(this.appDir + "localsettings.json")).Close();
            }

            localsettingsPath = Path.Combine(this.appDir + "localsettings.json");
            // A freshly created file reads as "", which Json.NET deserializes to null, so the ??
            // below starts an empty dictionary.
            string json = File.ReadAllText(localsettingsPath);
            try
            {
                // Only the two keys are replaced, so other settings such as apiKey and logger
                // options stay in the file.
                dynamic jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();

                jsonObj["user_hash"] = hash;
                jsonObj["ws_host"] = wsHost;

                string output = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(localsettingsPath, output);

                // The fields change only after the file write succeeds; if it throws, the old
                // values stay and SocketConnection still runs with them.
                this.userHash = hash;
                this.wsHost = wsHost;

            }
            catch (Exception ex)
            {
                AddLog("error", nameof(GetNewHashAndReconnectToNewHost), "1144, Exception: " + ex.Message);
            }
            SocketConnection();
        }

        // чтение токена из локальных настроек
        private bool ReadApiKeyFromLocalSettings()
        {
            // The reader is opened outside the try, so a missing file throws to the caller instead
            // of returning false.
            StreamReader sr = new StreamReader(localsettingsPath);
            string json = sr.ReadToEnd();
            sr.Close();

            try
            {
                var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(json);
                // Returns true only when "apiKey" is present. An empty file deserializes to null,
                // so ContainsKey throws, and the catch logs it and returns false.
                if (jsonObj.ContainsKey("apiKey"))
                {
                    this.apiKey = jsonObj["apiKey"];
                    return true;
                }
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(ReadApiKeyFromLocalSettings), "1053, Exception: " + ex.Message);
            }
            return false;
        }

        // определение задержки
        private void BlinkingIcon()
        {
            // Example: global_TIME_OUT 3000 gives dotDelay 1000 and cleanDelay 2000; a value of 1
            // splits evenly into 500 and 500; 0 or less turns blinking off.
            if (global_TIME_OUT < 1)
            {
                dotDelay = 0;
                cleanDelay = 0;
                return;
            }
            if (global_TIME_OUT == 1)
            {
                dotDelay = 500;
                cleanDelay = 500;
                return;
            }
            dotDelay = 1000;
            cleanDelay = global_TIME_OUT - dotDelay;
        }
        private void AddToAutoRun()
        {
            AddLog("info", nameof(AddToAutoRun), "Autorun start");
            // The shortcut sits in the current user's Startup folder and is named after the
            // product, so repeated calls rewrite the same .lnk file.
            string startup = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            IWshShortcut link = (IWshShortcut)wshShell.CreateShortcut(startup + @"\" + System.Windows.Forms.Application.ProductName + ".lnk");
            link.TargetPath = System.Windows.Forms.Application.ExecutablePath;
            link.WorkingDirectory = System.Windows.Forms.Application.StartupPath;
            link.Description = "Launch My Application";
            link.Save();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Sends {"client":"windows","cmd":"start_play"} over the websocket. Any exception,
                // a null Socket included, is logged and not rethrown.
                var controlResponse = new Dictionary<string, string> { { "client", "windows" }, { "cmd", "start_play" } };
                string controlResponseJson = JsonConvert.SerializeObject(controlResponse);
                this.Socket.Send(controlResponseJson);
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(button1_Click), "1108, Exception: " + ex.Message);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                // Same message as button1_Click with cmd "stop_play".
                var controlResponse = new Dictionary<string, string> { { "client", "windows" }, { "cmd", "stop_play" } };
                string controlResponseJson = JsonConvert.SerializeObject(controlResponse);
                this.Socket.Send(controlResponseJson);
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(button2_Click), "1123, Exception: " + ex.Message);
            }
        }
        private void Form2Handler()
        {
            using (Form2 form2 = new Form2())
            {
                // ShowDialog blocks until the dialog closes; ReturnValue1 then holds the user's
                // input.
                form2.ShowDialog();
                Dictionary<string, string> input = form2.ReturnValue1;
                // An empty result exits the app when the key or host is still missing; otherwise
                // the app restarts with the settings it already has.
                if (input.Count == 0)
                {
                    if (string.IsNullOrWhiteSpace(this.apiKey) || string.IsNullOrWhiteSpace(this.wsHost))
                    {
                        System.Windows.Forms.Application.Exit();
                        return;
                    }
                    form2.Close();
                    System.Windows.Forms.Application.Restart();
                    return;
                }
                string hash = "";
                string wsHost = "";
                // A non-empty result must contain "api", or the indexer throws
                // KeyNotFoundException.
                var newApi = input["api"];
                string Message = "error";
                AddLog("info", nameof(Form2Handler), "Going to get new hash by api");

                var hashprofile = GetNewHashByApi(newApi);

                if (hashprofile.ContainsKey("message"))
                {
                    Message = hashprofile["message"];
                }
                else
                {
                    // Each recursive call runs a full dialog, save and reconnect cycle. When it
                    // returns, this call goes on with its own local values.
                    Form2Handler();
                }

                // Same reply handling as GetNewHashAndReconnectToNewHost, except empty hash or
                // host values always reopen the dialog. There is no fallback to an existing hash
                // or host.
                if (Message != "success")
                {
                    AddLog("info", nameof(Form2Handler), "Message from server is not success");
                    if (Message == "RDPClient matching query does not exist.")
                    {
                        string text = Message + Environment.NewLine + "Please go to Settings and enter valid hash from your Account page." + Environment.NewLine + "Press OK to visit REMOTEDECK";
                        string caption = "INVALID HASH.";
                        if (this.sysLang == "ru")
                        {
                            Message = "Не найдено совпадений с таким значением хэш.";
                            text = Message + "." + Environment.NewLine + "Пожалуйста, зайдите в Settings и введите действительный хэш из вашего Личного кабинета." + Environment.NewLine + "Нажмите OK чтобы посетить REMOTEDECK";
                            caption = "НЕ ДЕЙСТВИТЕЛЬНЫЙ ХЭШ.";
                        }
                        var buttons = MessageBoxButtons.OKCancel;
                        if (MessageBox.Show(text, caption, buttons) == DialogResult.OK)
                        {
                            OpenLink("https://remotedeck.example/ru/profile/devices/");
                        }
                    }
                }
                else
                {
                    if (hashprofile.ContainsKey("hash"))
                    {
                        AddLog("info", nameof(Form2Handler), "Message from server contains hash");
                        if (string.IsNullOrWhiteSpace(hashprofile["hash"]))
                        {
                            AddLog("info", nameof(Form2Handler), "Hash is null or whitespace");
                            // After the nested call returns, hash is still empty here and is
                            // written to the file below.
                            Form2Handler();
                        }
                        else
                        {
                            AddLog("info", nameof(Form2Handler), "Got hash from server");
                            hash = hashprofile["hash"];
                        }
                    }
                    if (hashprofile.ContainsKey("host"))
                    {
                        AddLog("info", nameof(Form2Handler), "Message from server contains ws_host");
                        if (string.IsNullOrWhiteSpace(hashprofile["host"]))
                        {
                            AddLog("info", nameof(Form2Handler), "ws_host is null or whitespace");
                            Form2Handler();
                        }
                        else
                        {
                            AddLog("info", nameof(Form2Handler), "Got ws_host from server");
                            wsHost = hashprofile["host"];
                        }
                    }
                }

                AddLog("info", nameof(Form2Handler), "New hash is " + hash);
                AddLog("info", nameof(Form2Handler), "New ws_host is " + wsHost);

                if (!File.Exists(Path.Combine(this.appDir + "localsettings.json")))
                {
                    File.Create(Path.Combine(this.appDir + "localsettings.json")).Close();
                }

                localsettingsPath = Path.Combine(this.appDir + "localsettings.json");
                string json = File.ReadAllText(localsettingsPath);
                try
                {
                    dynamic jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();

                    jsonObj["user_hash"] = hash;
                    // Unlike the reconnect path, this write also stores the newly entered key.
                    jsonObj["apiKey"] = newApi;
                    jsonObj["ws_host"] = wsHost;

                    this.apiKey = newApi;

                    string output = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                    File.WriteAllText(localsettingsPath, output);

                    this.userHash = hash;
                    this.wsHost = wsHost;

                }
                catch (Exception ex)
                {
                    AddLog("error", nameof(Form2Handler), "1260, Exception: " + ex.Message);
                }
                // The live socket is closed first so SocketConnection does not leave a second
                // connection open.
                if (Socket != null && Socket.IsAlive)
                {
                    Socket.Close();
                }
                SocketConnection();
            }
        }

        async Task<Dictionary<string, string>> HashResult(string api)
        {
            // Only logs whether a key was given, not the key itself.
            AddLog("info", nameof(HashResult) + " method", "apiKey: " + (string.IsNullOrEmpty(api) ? "empty" : "set"));
            var values = new Dictionary<string, string>
            {
                { "api_token", api }
            };

            // The key is sent as the form field api_token in an application/x-www-form-urlencoded
            // POST body.
            var formContent = new FormUrlEncodedContent(values);

            // Network errors are not caught here; they reach GetNewHashByApi's .Result as an
            // AggregateException.
            var response = await client.PostAsync(getHashUrl, formContent);
            // The body is read whatever the HTTP status code, so error pages also reach the
            // parser.
            var responseString = await response.Content.ReadAsStringAsync();
            AddLog("info", nameof(HashResult) + " method", "Response string: " + responseString);
            Dictionary<string, string> jsonvalue = new Dictionary<string, string>();
            try
            {
                // JSON primitives become strings. Nested objects or arrays throw, and the empty
                // dictionary is returned. A literal "null" body gives null.
                jsonvalue = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(HashResult), "1295, Exception: " + ex.Message);
            }
            return jsonvalue;
        }

        private Dictionary<string, string> GetNewHashByApi(string api)
        {
            string err = "error";
            string whost = "";
            string whash = "";
            AddLog("info", nameof(GetNewHashByApi), "Run Task to get hash from server");
            // Task.Run moves HashResult onto the thread pool, so blocking the UI thread with
            // .Result does not deadlock its awaits.
            Dictionary<string, string> hashResult = Task.Run(() => HashResult(api)).Result;
            AddLog("info", nameof(GetNewHashByApi), "Save API KEY in local settings");
            CheckOrCreateApiKeyInLocalSettings(api);            
            try
            {                
                // A null hashResult makes ContainsKey throw, and the empty catch keeps the
                // defaults.
                if (hashResult.ContainsKey("message"))
                {
                    err = hashResult["message"];
                }
                if (hashResult.ContainsKey("hash"))
                {
                    whash = hashResult["hash"];
                }
                if (hashResult.ContainsKey("ws_host"))
                {
                    whost = hashResult["ws_host"];
                }
            }
            catch (Exception)
            {
            }
            // Always returns exactly these three keys, with "ws_host" renamed to "host". Example:
            // {"message":"success","hash":"h1","ws_host":"w1"} becomes
            // {"message":"success","hash":"h1","host":"w1"}; an empty reply becomes
            // {"message":"error","hash":"","host":""}.
            return new Dictionary<string, string> { { "message", err }, { "hash", whash}, { "host", whost } };
        }

        private void CheckOrCreateApiKeyInLocalSettings(string newApi)
        {

            if (!File.Exists(Path.Combine(this.appDir + "localsettings.json")))
            {
                File.Create(Path.Combine(this.appDir + "localsettings.json")).Close();
            }

            localsettingsPath = Path.Combine(this.appDir + "localsettings.json");
            string json = File.ReadAllText(localsettingsPath);
            try
            {
                // Merges only apiKey into the file and leaves the other keys as they are. The
                // field is updated only after the write succeeds.
                dynamic jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
                jsonObj["apiKey"] = newApi;


                string output = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(localsettingsPath, output);

                this.apiKey = newApi;
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(CheckOrCreateApiKeyInLocalSettings), "1360, Exception: " + ex.Message);
            }
        }

        private void LogOnlyError_Click(object sender, EventArgs e)
        {
            // Stores the flag as the string "true" or "false", not a JSON boolean, then reapplies
            // the filter.
            UpdateLocalSettingsLoggerError("true");
            ChangeLoggerFilter();
        }

        private void LogAll_Click(object sender, EventArgs e)
        {
            UpdateLocalSettingsLoggerError("false");
            ChangeLoggerFilter();
        }
    }


}
