// Stand-in for Tulpep.NotificationWindow's PopupNotifier (no registry serves it): a small window with the title and
// text in the corner of the screen that closes itself after a few seconds.
using System.Drawing;
using System.Windows.Forms;

namespace Tulpep.NotificationWindow
{
    public class PopupNotifier
    {
        public string TitleText { get; set; }
        public string ContentText { get; set; }

        public void Popup()
        {
            var window = new Form
            {
                Text = TitleText,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                Size = new Size(320, 100)
            };
            window.Controls.Add(new Label { Text = TitleText + "\n\n" + ContentText, Dock = DockStyle.Fill, Padding = new Padding(8) });
            var area = Screen.PrimaryScreen.WorkingArea;
            window.Location = new Point(area.Right - window.Width - 10, area.Bottom - window.Height - 10);
            var timer = new Timer { Interval = 3000 };
            timer.Tick += (s, e) => { timer.Dispose(); window.Close(); };
            window.Show();
            timer.Start();
        }
    }
}
