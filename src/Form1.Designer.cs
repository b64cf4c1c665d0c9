namespace melnedor.live
{
    partial class Form1
    {
        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Требуемый метод для поддержки конструктора.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.notifyMainIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItemHidden0 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden1 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden2 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden3 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden4 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden5 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden6 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden7 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden8 = new System.Windows.Forms.MenuItem();
            this.menuItemHidden9 = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator1 = new System.Windows.Forms.MenuItem();
            this.menuItemStart = new System.Windows.Forms.MenuItem();
            this.menuItemStop = new System.Windows.Forms.MenuItem();
            this.menuItemGetPublicLink = new System.Windows.Forms.MenuItem();
            this.menuItemRemovePublicLink = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator2 = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItemVersion = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem menuItemSettingsGroup = new System.Windows.Forms.MenuItem();
            this.menuItemSettings = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem menuItemAppFolderPath = new System.Windows.Forms.MenuItem();
            System.Windows.Forms.MenuItem menuItemSettingsSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemLogOnlyError = new System.Windows.Forms.MenuItem();
            this.menuItemLogAll = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator3 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 30);
            this.button1.Text = "Start";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(122, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 30);
            this.button2.Text = "Stop";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // notifyMainIcon
            // 
            this.notifyMainIcon.ContextMenu = this.contextMenu1;
            this.notifyMainIcon.Icon = global::melnedor.live.Properties.Resources.sq;
            this.notifyMainIcon.Text = "melnedor.live";
            this.notifyMainIcon.Visible = true;
            this.notifyMainIcon.DoubleClick += new System.EventHandler(this.notifyMainIcon_DoubleClick);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemHidden0,
            this.menuItemHidden1,
            this.menuItemHidden2,
            this.menuItemHidden3,
            this.menuItemHidden4,
            this.menuItemHidden5,
            this.menuItemHidden6,
            this.menuItemHidden7,
            this.menuItemHidden8,
            this.menuItemHidden9,
            this.menuItemSeparator1,
            this.menuItemStart,
            this.menuItemStop,
            this.menuItemGetPublicLink,
            this.menuItemRemovePublicLink,
            this.menuItemSeparator2,
            this.menuItemAbout,
            this.menuItemVersion,
            menuItemSettingsGroup,
            this.menuItemSeparator3,
            this.menuItemExit});
            // 
            // menuItemHidden0
            // 
            this.menuItemHidden0.Index = 0;
            this.menuItemHidden0.Visible = false;
            this.menuItemHidden0.Click += new System.EventHandler(this.menuItemHidden0_Click);
            // 
            // menuItemHidden1
            // 
            this.menuItemHidden1.Index = 1;
            this.menuItemHidden1.Visible = false;
            this.menuItemHidden1.Click += new System.EventHandler(this.menuItemHidden1_Click);
            // 
            // menuItemHidden2
            // 
            this.menuItemHidden2.Index = 2;
            this.menuItemHidden2.Visible = false;
            this.menuItemHidden2.Click += new System.EventHandler(this.menuItemHidden2_Click);
            // 
            // menuItemHidden3
            // 
            this.menuItemHidden3.Index = 3;
            this.menuItemHidden3.Visible = false;
            this.menuItemHidden3.Click += new System.EventHandler(this.menuItemHidden3_Click);
            // 
            // menuItemHidden4
            // 
            this.menuItemHidden4.Index = 4;
            this.menuItemHidden4.Visible = false;
            this.menuItemHidden4.Click += new System.EventHandler(this.menuItemHidden4_Click);
            // 
            // menuItemHidden5
            // 
            this.menuItemHidden5.Index = 5;
            this.menuItemHidden5.Visible = false;
            this.menuItemHidden5.Click += new System.EventHandler(this.menuItemHidden5_Click);
            // 
            // menuItemHidden6
            // 
            this.menuItemHidden6.Index = 6;
            this.menuItemHidden6.Visible = false;
            this.menuItemHidden6.Click += new System.EventHandler(this.menuItemHidden6_Click);
            // 
            // menuItemHidden7
            // 
            this.menuItemHidden7.Index = 7;
            this.menuItemHidden7.Visible = false;
            this.menuItemHidden7.Click += new System.EventHandler(this.menuItemHidden7_Click);
            // 
            // menuItemHidden8
            // 
            this.menuItemHidden8.Index = 8;
            this.menuItemHidden8.Visible = false;
            this.menuItemHidden8.Click += new System.EventHandler(this.menuItemHidden8_Click);
            // 
            // menuItemHidden9
            // 
            this.menuItemHidden9.Index = 9;
            this.menuItemHidden9.Visible = false;
            this.menuItemHidden9.Click += new System.EventHandler(this.menuItemHidden9_Click);
            // 
            // menuItemSeparator1
            // 
            this.menuItemSeparator1.Index = 10;
            this.menuItemSeparator1.Text = "-";
            this.menuItemSeparator1.Visible = false;
            // 
            // menuItemStart
            // 
            this.menuItemStart.Index = 11;
            this.menuItemStart.Text = "Start";
            this.menuItemStart.Click += new System.EventHandler(this.button1_Click);
            // 
            // menuItemStop
            // 
            this.menuItemStop.Index = 12;
            this.menuItemStop.Text = "Stop";
            this.menuItemStop.Click += new System.EventHandler(this.button2_Click);
            // 
            // menuItemGetPublicLink
            // 
            this.menuItemGetPublicLink.Index = 13;
            this.menuItemGetPublicLink.Text = "Get public link";
            this.menuItemGetPublicLink.Click += new System.EventHandler(this.menuItemGetPublicLink_Click);
            // 
            // menuItemRemovePublicLink
            // 
            this.menuItemRemovePublicLink.Index = 14;
            this.menuItemRemovePublicLink.Text = "Remove public link";
            this.menuItemRemovePublicLink.Visible = false;
            this.menuItemRemovePublicLink.Click += new System.EventHandler(this.menuItemRemovePublicLink_Click);
            // 
            // menuItemSeparator2
            // 
            this.menuItemSeparator2.Index = 15;
            this.menuItemSeparator2.Text = "-";
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 16;
            this.menuItemAbout.Text = "About";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // menuItemVersion
            // 
            this.menuItemVersion.Index = 17;
            this.menuItemVersion.Text = "Check version";
            this.menuItemVersion.Click += new System.EventHandler(this.menuItemVersion_Click);
            // 
            // menuItemSettingsGroup
            // 
            menuItemSettingsGroup.Index = 18;
            menuItemSettingsGroup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSettings,
            menuItemAppFolderPath,
            menuItemSettingsSeparator,
            this.menuItemLogOnlyError,
            this.menuItemLogAll});
            menuItemSettingsGroup.Text = "Settings";
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Index = 0;
            this.menuItemSettings.Text = "API key";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItemAppFolderPath
            // 
            menuItemAppFolderPath.Index = 1;
            menuItemAppFolderPath.Text = "App folder path";
            menuItemAppFolderPath.Click += new System.EventHandler(this.appFolderPath_Click);
            // 
            // menuItemSettingsSeparator
            // 
            menuItemSettingsSeparator.Index = 2;
            menuItemSettingsSeparator.Text = "-";
            // 
            // menuItemLogOnlyError
            // 
            this.menuItemLogOnlyError.Index = 3;
            this.menuItemLogOnlyError.Text = "Log only errors";
            this.menuItemLogOnlyError.Click += new System.EventHandler(this.logOnlyErrors_Click);
            // 
            // menuItemLogAll
            // 
            this.menuItemLogAll.Index = 4;
            this.menuItemLogAll.Text = "Log everything";
            this.menuItemLogAll.Click += new System.EventHandler(this.logEverything_Click);
            // 
            // menuItemSeparator3
            // 
            this.menuItemSeparator3.Index = 19;
            this.menuItemSeparator3.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 20;
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(234, 54);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
            this.Icon = global::melnedor.live.Properties.Resources.sq;
            this.Name = "Form1";
            this.Text = "melnedor.live";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
    }
}
