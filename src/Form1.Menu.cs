/*
 * Handles the main form's menu and tray commands, such as showing and copying values, switching
 * logging mode, checking for a newer version and creating or removing a public stream link. Each
 * dialog starts with English text and swaps in Russian text when sysLang is "ru". Every link goes
 * through OpenLink, which falls back to xdg-open when starting it through the shell fails.
 * Public-link requests run on thread-pool tasks and update the shared shareLink field before
 * CheckStreamLinkStatus is called.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Net;
using WebSocketSharp;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;
using Tulpep.NotificationWindow;
using File = System.IO.File;
using Newtonsoft.Json;
using IWshRuntimeLibrary;

namespace melnedor.live
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Static, so a single instance is shared by every Form1 for the whole process.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        private void appFolderPath_Click(object sender, EventArgs e)
        {
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            string title = "App Folder Path";
            string message = appDir + Environment.NewLine + "Put this path to explorer and press Enter" +
                             Environment.NewLine + Environment.NewLine + "Would you like to copy it?";
            
            // Only "ru" overrides the English defaults; any other sysLang value keeps them.
            switch (sysLang)
            {
                case "ru":
                    title = "Путь к папке приложения";
                    message = appDir + Environment.NewLine + "Вставьте этот путь в Проводник и нажмите Enter" +
                              Environment.NewLine + Environment.NewLine + "Хотите скопировать его?";
                    break;
            }

            if (MessageBox.Show(message, title, buttons) == DialogResult.Yes)
            {
                // Clipboard.SetText throws when another process holds the clipboard open, so the
                // copy is retried up to ten times with 10 ms pauses, about 100 ms in all; if every
                // try fails, nothing is copied and no error is shown.
                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        System.Windows.Forms.Clipboard.SetText(appDir);
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(10);
                    }
                }
            }
        }
        
        private void menuItemSettings_Click(object Sender, EventArgs e)
        {
            // With a key present, the key is shown for copying; otherwise Form2Handler runs
            // instead.
            if (!string.IsNullOrWhiteSpace(apiKey))
            {
                MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                string title = "Your API Key";
                string message = "KEY: " + apiKey + Environment.NewLine + "Would you like to copy it?";

                switch (sysLang)
                {
                    case "ru":
                        title = "Ваш ключ API";
                        message = "API: " + apiKey + Environment.NewLine + "Хотите скопировать его?";
                        break;
                }

                if (MessageBox.Show(message, title, buttons) == DialogResult.Yes)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        try
                        {
                            System.Windows.Forms.Clipboard.SetText(apiKey);
                            // A successful copy returns here, so SocketConnection below is
                            // skipped.
                            return;
                        }
                        catch
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
            }
            else
            {
                Form2Handler();
            }

            // Reached after Form2Handler, after a No answer, or after all ten copy attempts
            // failed.
            SocketConnection();
        }
        
        private void logOnlyErrors_Click(object Sender, EventArgs e)
        {
            // Delegates the mode change to LogOnlyError_Click, then confirms it with a popup whose
            // text is English only.
            LogOnlyError_Click(Sender, e);
            showBalloon("MELNEDOR.LIVE NOTIFICATION", "Logger only writes errors.");
        }

        private void logEverything_Click(object Sender, EventArgs e)
        {
            LogAll_Click(Sender, e);
            showBalloon("MELNEDOR.LIVE NOTIFICATION", "Logger writes everything.");
        }

        private void menuItemAbout_Click(object Sender, EventArgs e)
        {
            string message = "Application version: " + appVersion + Environment.NewLine +
                             "For more info visit our web site.";
            message += Environment.NewLine + Environment.NewLine + "Go to MELNEDOR.LIVE page?";
            string title = "About melnedor.live";
            switch (sysLang)
            {
                case "ru":
                    message = "Версия приложения: " + appVersion + Environment.NewLine +
                              "Для подробной информации посетите наш сайт.";
                    message += Environment.NewLine + Environment.NewLine + "Перейти к MELNEDOR.LIVE?";
                    title = "О melnedor.live";
                    break;
            }
            MessageBoxButtons buttons = MessageBoxButtons.OKCancel;

            // Only OK opens the site; Cancel or closing the box does nothing.
            if (MessageBox.Show(message, title, buttons, MessageBoxIcon.Information) == DialogResult.OK)
            {
                OpenLink("https://melnedor.live/");
            }
        }
        
        private void menuItemVersion_Click(object Sender, EventArgs e)
        {
            string lastVersion = "";
            string linkToDownload = "";
            // Set default values
            string message = "Your version is up to date";
            string caption = "CHECK APP VERSION";
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            switch (sysLang)
            {
                case "ru":
                    message = "У вас последняя версия приложения";
                    caption = "Проверка обновления";
                    break;
            }
            string resultGetLastVersion;
            try
            {
                // Runs synchronously on the UI thread, so the menu waits for the response; any
                // failure is logged and the method returns without showing a dialog.
                resultGetLastVersion = new WebClient().DownloadString("https://melnedor.live/api/get-last-version/windows/");
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(menuItemVersion_Click), "1149, Exception: " + ex.Message);
                return;
            }
            // Expects a body like {"data":{"last-version":...,"link":...}}; without "data",
            // lastVersion stays empty, so unless appVersion is also empty the download prompt
            // still appears and the empty link is then rejected below.
            if (resultGetLastVersion.Contains("data"))
            {
                JObject res = CheckVersion(resultGetLastVersion);
                lastVersion = res["last-version"].ToString();
                linkToDownload = res["link"].ToString();
            }
            
            // The strings are compared exactly, so any difference counts as outdated; for example
            // "1.2" against "1.2.0" prompts a download.
            if (lastVersion != appVersion)
            {
                message = "Your version is not valid." + Environment.NewLine + "Download last version?";
                switch (sysLang)
                {
                    case "ru":
                        message = "Ваша версия приложения устарела." + Environment.NewLine + "Скачать новую версию?";
                        break;
                }
                // YesNo is needed because only a Yes answer leads to the download; the OK-only
                // up-to-date box can never return Yes.
                buttons = MessageBoxButtons.YesNo;
            }

            if (MessageBox.Show(message, caption, buttons, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                // Only absolute http or https links are opened, so an empty, relative or
                // other-scheme link is ignored without a message.
                if (Uri.TryCreate(linkToDownload, UriKind.Absolute, out Uri downloadUri) &&
                    (downloadUri.Scheme == Uri.UriSchemeHttps || downloadUri.Scheme == Uri.UriSchemeHttp))
                {
                    OpenLink(downloadUri.AbsoluteUri);
                }
            }
        }
        
        private void notifyMainIcon_DoubleClick(object Sender, EventArgs e)
        {
            // Show the form when the user double clicks on the notify icon.

            // Set the WindowState to normal if the form is minimized.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;

            // Activate the form.
            Activate();
        }

        private void menuItemGetPublicLink_Click(object sender, EventArgs e)
        {
            // Runs on a thread-pool task so the request does not block the UI thread; errors are
            // caught and logged inside GetPublicLink.
            Task.Run(() =>
            {
                GetPublicLink(sender, e);
            });
        }

        private void menuItemRemovePublicLink_Click(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                RemovePublicLink(sender, e);
            });
        }
        
        private void GetPublicLink(object sender, EventArgs e)
        {
            try
            {
                // The response must be a JSON object with a "link" key; a missing key or a
                // non-JSON body throws and is logged below.
                var dictFromJson = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(HttpGet(getPublicLinkUrl));
                shareLink = dictFromJson["link"];
                AddLog("info", nameof(GetPublicLink), "Public link: " + shareLink);
                OpenLink(shareLink);
                // Called after shareLink is updated so the status check sees the new link.
                CheckStreamLinkStatus();
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(GetPublicLink), "1410, Exception: " + ex.Message);
            }
        }

        private void RemovePublicLink(object sender, EventArgs e)
        {
            try
            {
                AddLog("info", nameof(RemovePublicLink), "Response: " + HttpGet(removePublicLinkUrl));
                shareLink = "";
                // Cleared before the status check so it reflects the removed link; if the request
                // throws, shareLink keeps its old value.
                CheckStreamLinkStatus();
            }
            catch (Exception ex)
            {
                AddLog("error", nameof(RemovePublicLink), "1425, Exception: " + ex.Message);
            }
        }

        // открытие ссылки в браузере: Mono не открывает ссылку через Process.Start(url), тогда через xdg-open
        private void OpenLink(string url)
        {
            try
            {
                // Only Win32Exception triggers the fallback; any other exception from
                // Process.Start reaches the caller.
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // The URL is wrapped in quotes so it is passed to xdg-open as one argument even if
                // it contains spaces.
                Process.Start("xdg-open", "\"" + url + "\"");
            }
        }

        private JObject CheckVersion(string json)
        {
            // Returns only the inner "data" object, which menuItemVersion_Click reads for
            // "last-version" and "link".
            return (JObject)JObject.Parse(json)["data"];
        }

        private void showBalloon(string title, string body)
        {
            // A new notifier is created on each call, so each message gets its own popup.
            PopupNotifier popup = new PopupNotifier();
            popup.TitleText = title;
            popup.ContentText = body;
            popup.Popup();
        }

        private void menuItemExit_Click(object Sender, EventArgs e)
        {
            // The socket is closed and the tray icon hidden before the application exits, so no
            // stale icon remains in the notification area.
            CloseSocket(Socket);
            notifyMainIcon.Visible = false;
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Each hidden item stores its target URL in Tag; the sender must be a MenuItem with Tag
        /// set, otherwise the cast or ToString throws.
        /// </summary>
        private void menuItemHidden0_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden1_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden2_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden3_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden4_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden5_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden6_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden7_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        private void menuItemHidden8_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
        
        /// <summary>
        /// Same as the other hidden items: it opens whatever URL the clicked item's Tag holds.
        /// </summary>
        private void menuItemHidden9_Click(object Sender, EventArgs e)
        {
            OpenLink(((MenuItem)Sender).Tag.ToString());
        }
    }
}

#pragma warning restore CA1416 // Validate platform compatibility
