using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace melnedor.live
{
    /// <summary>
    /// Окно ввода ключа API
    /// </summary>
    public class Form2 : Form
    {
        public Dictionary<string, string> ReturnValue1 { get; set; } = new Dictionary<string, string>();
        private Label label1;
        private TextBox textBox1;
        private Button buttonOk;
        private Button buttonCancel;

        public Form2()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBox1 = new TextBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Text = "Enter your API key from your Account page:";
            this.textBox1.Location = new System.Drawing.Point(15, 40);
            this.textBox1.Size = new System.Drawing.Size(350, 20);
            this.buttonOk.Location = new System.Drawing.Point(209, 75);
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(290, 75);
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(380, 112);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "melnedor.live API key";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.ReturnValue1 = new Dictionary<string, string> { { "api", this.textBox1.Text } };
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
