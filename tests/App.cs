using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace melnedor.live.Tests
{
    /// <summary>
    /// Клиент, запущенный как в Program.Main (new Form1(), Application.Run) на своём потоке, с папкой настроек во временной папке
    /// </summary>
    public class App
    {
        public const string Server = "https://streamdesk.example";
        public static readonly string Browser = Path.Combine(Path.GetTempPath(), "melnedor-browser.log");
        public Form1 Form;
        public string Dir;

        public static App Start(string settingsJson, bool waitForConstructor = true)
        {
            var app = new App { Dir = Path.Combine(Path.GetTempPath(), "melnedor-" + Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(app.Dir);
            System.IO.File.WriteAllText(Path.Combine(app.Dir, "cfg\\MelnedorLive\\localsettings.json"), settingsJson);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(app.Dir, "cfg"));
            string browserScript = Path.Combine(Path.GetTempPath(), "melnedor-browser.sh");
            System.IO.File.WriteAllText(browserScript, "#!/bin/sh\necho \"$1\" >> " + Browser + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + browserScript).WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", browserScript);
            var constructed = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                app.Form = new Form1();
                constructed.Set();
                Application.Run(app.Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (waitForConstructor && !constructed.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("Form1 was not constructed");
            }
            return app;
        }

        public string AppFile(string name) => Path.Combine(Dir, "cfg\\MelnedorLive\\" + name);

        public Dictionary<string, string> Settings() =>
            JsonConvert.DeserializeObject<Dictionary<string, string>>(System.IO.File.ReadAllText(AppFile("localsettings.json")));

        public T Get<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);

        public void Set(string name, object value) => typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(Form, value);

        /// <summary>Выполняет действие на потоке формы</summary>
        public void Ui(Action action)
        {
            Wait(() => Form != null && Form.IsHandleCreated, "form handle");
            Form.Invoke(action);
        }

        public T Ui<T>(Func<T> func)
        {
            T result = default(T);
            Ui(() => { result = func(); });
            return result;
        }

        /// <summary>Нажимает пункт меню на потоке формы, не дожидаясь окон, которые он открывает</summary>
        public void Click(string menuItem) => Click(() => Get<MenuItem>(menuItem));

        public void Click(Func<MenuItem> menuItem)
        {
            Wait(() => Form != null && Form.IsHandleCreated, "form handle");
            Form.BeginInvoke((Action)(() => menuItem().PerformClick()));
        }

        /// <summary>Ждёт открытое окно с заголовком title и отвечает ему answer</summary>
        public static void Answer(string title, DialogResult answer)
        {
            Form dialog = Wait(() => Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Text == title && f.Visible), "window " + title);
            dialog.Invoke((Action)(() => dialog.DialogResult = answer));
            Wait(() => !dialog.Visible, "closing " + title);
        }

        public static T Wait<T>(Func<T> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                T value = default(T);
                try { value = condition(); } catch (Exception) { }
                if (!EqualityComparer<T>.Default.Equals(value, default(T)))
                {
                    return value;
                }
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Waited for " + what);
                }
                Thread.Sleep(100);
            }
        }

        public static JObject State(string hash) => JObject.Parse(new WebClient().DownloadString(Server + "/stub/state/" + hash));

        public static void Command(string hash, string json) => new WebClient().UploadString(Server + "/stub/command/" + hash, json);

        public static string[] Opened() => System.IO.File.Exists(Browser) ? System.IO.File.ReadAllLines(Browser) : new string[0];
    }
}
