using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace melnedor.live.Tests
{
    /// <summary>Тесты идут в порядке объявления: выход закрывает клиент, следующий тест запускает его заново</summary>
    public class InDeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }

    [TestCaseOrderer("melnedor.live.Tests.InDeclarationOrder", "melnedor.live.Tests")]
    public class Form1Tests
    {
        const string Hash = "a1b2c3d4e5";
        static App main;

        /// <summary>Клиент с сохранённым ключом demo-token-1; запускается заново после выхода</summary>
        static App Main()
        {
            if (main == null || main.Form.IsDisposed)
            {
                main = App.Start("{\"ping_host\": \"127.0.0.1\", \"apiKey\": \"demo-token-1\"}");
                App.Wait(() => (bool)App.State(Hash)["connected"], "connection");
            }
            return main;
        }

        [Fact]
        public void StartMakesFilesFetchesHashAndConnects()
        {
            App app = Main();
            Assert.True(File.Exists(app.AppFile("logger.log")));
            var settings = app.Settings();
            Assert.Equal("false", settings["loggerError"]);
            Assert.Equal("Windows 10 Pro", settings["os_version"]);
            Assert.Equal(Hash, settings["user_hash"]);
            Assert.Equal("wss://streamdesk.example", settings["ws_host"]);
            Assert.Contains("TargetPath=", File.ReadAllText("\\melnedor.live.lnk"));
            Assert.True((bool)App.State(Hash)["connected"]);
        }

        [Fact]
        public void NoKeyAsksForItAndUnknownKeyAsksAgain()
        {
            Main();
            App app = App.Start("{\"ping_host\": \"127.0.0.1\"}", waitForConstructor: false);
            EnterKey("unknown-token");
            App.Answer("INVALID HASH.", DialogResult.Cancel);
            EnterKey("demo-token-2");
            App.Wait(() => (bool)App.State("f6e7d8c9b0")["connected"], "connection with the entered key");
            var settings = app.Settings();
            Assert.Equal("demo-token-2", settings["apiKey"]);
            Assert.Equal("f6e7d8c9b0", settings["user_hash"]);
        }

        static void EnterKey(string key)
        {
            Form2 dialog = App.Wait(() => Application.OpenForms.OfType<Form2>().FirstOrDefault(f => f.Visible), "API key dialog");
            dialog.Invoke((Action)(() =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = key;
                dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            }));
            App.Wait(() => !dialog.Visible, "closing API key dialog");
        }

        [Fact]
        public void ApiKeyIsShownAndCopied()
        {
            App app = Main();
            app.Click("menuItemSettings");
            App.Answer("Your API Key", DialogResult.Yes);
            Assert.Equal("demo-token-1", App.Wait(() => app.Ui(() => Clipboard.GetText()), "clipboard"));
        }

        [Fact]
        public void StartAndStopAreSentToTheServer()
        {
            App app = Main();
            app.Ui(() => app.Get<Button>("button2").PerformClick());
            App.Wait(() => !(bool)App.State(Hash)["playing"] && !app.Get<bool>("global_sharing"), "stop_play");
            app.Click("menuItemStart");
            App.Wait(() => (bool)App.State(Hash)["playing"] && app.Get<bool>("global_sharing"), "start_play");
        }

        [Fact]
        public void AccountLinksFillTheMenuAndOpen()
        {
            App app = Main();
            var items = app.Ui(() => app.Get<ContextMenu>("contextMenu1").MenuItems.Cast<MenuItem>().Take(4).Select(i => i.Visible + " " + i.Text).ToArray());
            Assert.Equal(new[] { "True Dashboard", "True Devices", "True Help", "True -" }, items);
            app.Click("menuItemHidden1");
            App.Wait(() => App.Opened().Contains("https://remotedeck.example/ru/profile/devices/"), "opened link");
        }

        [Fact]
        public void PublicLinkIsMadeOpenedAndRemoved()
        {
            App app = Main();
            string before = (string)App.State(Hash)["link"];
            app.Click("menuItemGetPublicLink");
            string link = App.Wait(() => (string)App.State(Hash)["link"] != before ? (string)App.State(Hash)["link"] : null, "public link");
            App.Wait(() => App.Opened().Contains(link), "opened public link");
            App.Wait(() => app.Ui(() => app.Get<MenuItem>("menuItemRemovePublicLink").Visible && !app.Get<MenuItem>("menuItemGetPublicLink").Visible), "Remove item");
            app.Click("menuItemRemovePublicLink");
            App.Wait(() => App.State(Hash)["link"].Type == Newtonsoft.Json.Linq.JTokenType.Null, "removed link");
            App.Wait(() => app.Ui(() => !app.Get<MenuItem>("menuItemRemovePublicLink").Visible && app.Get<MenuItem>("menuItemGetPublicLink").Visible), "Get item");
        }

        [Fact]
        public void LoggingOnlyErrorsOrEverything()
        {
            App app = Main();
            app.Click("menuItemLogOnlyError");
            App.Wait(() => Application.OpenForms.Cast<Form>().ToList().Any(f => f.Text == "MELNEDOR.LIVE NOTIFICATION"), "popup");
            App.Wait(() => app.Settings()["loggerError"] == "true", "loggerError true");
            Assert.True(app.Ui(() => app.Get<MenuItem>("menuItemLogAll").Visible && !app.Get<MenuItem>("menuItemLogOnlyError").Visible));
            long size = new FileInfo(app.AppFile("logger.log")).Length;
            App.Command(Hash, "{\"cmd\":\"unknown\"}");
            Thread.Sleep(1000);
            Assert.Equal(size, new FileInfo(app.AppFile("logger.log")).Length);
            app.Click("menuItemLogAll");
            App.Wait(() => app.Settings()["loggerError"] == "false", "loggerError false");
            App.Command(Hash, "{\"cmd\":\"unknown\"}");
            App.Wait(() => File.ReadAllText(app.AppFile("logger.log")).Contains("Unknown command: unknown"), "info written");
        }

        [Fact]
        public void AppFolderPathIsShownAndCopied()
        {
            App app = Main();
            app.Click(() => app.Get<ContextMenu>("contextMenu1").MenuItems[18].MenuItems[1]);
            App.Answer("App Folder Path", DialogResult.Yes);
            Assert.Equal(app.Get<string>("appDir"), App.Wait(() => app.Ui(() => Clipboard.GetText()), "clipboard"));
        }

        [Fact]
        public void AboutOffersTheSite()
        {
            App app = Main();
            app.Click("menuItemAbout");
            App.Answer("About melnedor.live", DialogResult.OK);
            App.Wait(() => App.Opened().Contains("https://melnedor.live/"), "opened site");
        }

        [Fact]
        public void VersionCheckOffersTheDownload()
        {
            App app = Main();
            app.Click("menuItemVersion");
            App.Answer("CHECK APP VERSION", DialogResult.Yes);
            App.Wait(() => App.Opened().Contains("https://melnedor.live/download/melnedor.live.exe"), "opened download");
            // сервер недоступен: ошибка пишется в журнал, клиент работает дальше
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                app.Click("menuItemVersion");
                App.Wait(() => File.ReadAllText(app.AppFile("logger.log")).Contains("menuItemVersion_Click---1149, Exception"), "error logged");
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
            Assert.True(app.Ui(() => app.Form.Visible && app.Get<NotifyIcon>("notifyMainIcon").Visible));
        }

        [Fact]
        public void DoubleClickOnTrayIconRestoresWindow()
        {
            App app = Main();
            app.Ui(() => app.Form.WindowState = FormWindowState.Minimized);
            app.Ui(() => typeof(Form1).GetMethod("notifyMainIcon_DoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(app.Form, new object[] { null, EventArgs.Empty }));
            Assert.Equal(FormWindowState.Normal, app.Ui(() => app.Form.WindowState));
        }

        [Fact]
        public void ExitClosesTheSocketAndTheApp()
        {
            App app = Main();
            app.Click("menuItemExit");
            App.Wait(() => app.Form.IsDisposed, "exit");
            App.Wait(() => !(bool)App.State(Hash)["connected"], "closed socket");
            Thread.Sleep(4000);
            Assert.False((bool)App.State(Hash)["connected"]);
        }

        [Fact]
        public void ServerCommandsFramesAndNewHash()
        {
            App app = Main();
            App.Command(Hash, "{\"cmd\":\"set_timeout\",\"timeout\":1000}");
            App.Wait(() => app.Get<int>("global_TIME_OUT") == 1000, "set_timeout");
            int frames = (int)App.State(Hash)["frames"], change = 0;
            // кадр уходит, только когда экран изменился: меняем текст кнопки окна
            Func<int, bool> framesAfter = n =>
            {
                app.Ui(() => app.Get<Button>("button1").Text = "Start " + change++);
                Thread.Sleep(300);
                return (int)App.State(Hash)["frames"] > n;
            };
            App.Wait(() => framesAfter(frames + 1), "frames");
            string link = new WebClient { Headers = { ["api_token"] = "demo-token-1" } }.DownloadString(App.Server + "/api/generate-stream-link/").Split('"')[3];
            var jpeg = new WebClient().DownloadData(link);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());

            App.Command(Hash, "{\"cmd\":\"stop_play\"}");
            App.Wait(() => !app.Get<bool>("global_sharing"), "stop_play");
            Thread.Sleep(1500);
            frames = (int)App.State(Hash)["frames"];
            Assert.False(framesAfter(frames) || framesAfter(frames) || framesAfter(frames) || framesAfter(frames));
            App.Command(Hash, "{\"cmd\":\"start_play\"}");
            App.Wait(() => framesAfter(frames), "frames again");

            App.Command(Hash, "{\"cmd\":\"get_log\"}");
            App.Wait(() => ((string)App.State(Hash)["log"]).Contains("Socket open"), "log sent");

            var socket = app.Get<WebSocketSharp.WebSocket>("Socket");
            socket.Close();
            App.Wait(() => socket.IsAlive && (bool)App.State(Hash)["connected"], "reconnect after a drop");
            App.Command(Hash, "{\"cmd\":\"new_hash\"}");
            App.Wait(() => app.Get<WebSocketSharp.WebSocket>("Socket") != socket && (bool)App.State(Hash)["connected"], "reconnect");
        }

        [Fact]
        public void InstallerRunsBeforeInstall()
        {
            var installutil = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe melnedor.live.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string output = installutil.StandardOutput.ReadToEnd();
            installutil.WaitForExit();
            Assert.Equal(0, installutil.ExitCode);
            Assert.Contains("OnBeforeInstall", output);
        }
    }
}
