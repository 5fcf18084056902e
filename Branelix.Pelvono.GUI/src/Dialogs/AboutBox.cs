/*
 * Shows a fixed, always-on-top dialog with an icon, read-only text and an OK button;
 * InitializeComponent fills the text from resources plus the executing assembly's full name, and
 * the Load handler then swaps in the default form icon and prepends a product header.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.Dialogs
{
	public class AboutBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button _button1;
		private System.Windows.Forms.PictureBox _pictureBox1;
		private System.Windows.Forms.TextBox _textBox1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

		public AboutBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		// Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( _components != null )
				{
					_components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (AboutBox));
			this._button1 = new System.Windows.Forms.Button();
			this._pictureBox1 = new System.Windows.Forms.PictureBox();
			this._textBox1 = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize) (this._pictureBox1)).BeginInit();
			this.SuspendLayout();
			//
			//_button1
			//
			this._button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._button1.Location = new System.Drawing.Point(408, 208);
			this._button1.Name = "_button1";
			this._button1.Size = new System.Drawing.Size(75, 23);
			this._button1.TabIndex = 0;
			this._button1.Text = "&OK";
			//
			//_pictureBox1
			//
			this._pictureBox1.Image = ((System.Drawing.Image) (resources.GetObject("pictureBox1.Image")));
			this._pictureBox1.Location = new System.Drawing.Point(16, 16);
			this._pictureBox1.Name = "_pictureBox1";
			this._pictureBox1.Size = new System.Drawing.Size(40, 40);
			this._pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this._pictureBox1.TabIndex = 1;
			this._pictureBox1.TabStop = false;
			//
			//_textBox1
			//
			this._textBox1.BackColor = System.Drawing.SystemColors.Control;
			this._textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._textBox1.Cursor = System.Windows.Forms.Cursors.Default;
			this._textBox1.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this._textBox1.Location = new System.Drawing.Point(64, 16);
			this._textBox1.Multiline = true;
			this._textBox1.Name = "_textBox1";
			this._textBox1.ReadOnly = true;
			this._textBox1.Size = new System.Drawing.Size(384, 184);
			this._textBox1.TabIndex = 2;
			this._textBox1.Text = resources.GetString("textBox1.Text");
            this._textBox1.Text += "\r\n\r\n" + Assembly.GetExecutingAssembly().FullName;
			//
			//AboutBox
			//
			this.AcceptButton = this._button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(514, 256);
			this.ControlBox = false;
			this.Controls.Add(this._textBox1);
			this.Controls.Add(this._pictureBox1);
			this.Controls.Add(this._button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = FormUtils.DefaultFormIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "О программе";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.AboutProject_Load);
			((System.ComponentModel.ISupportInitialize) (this._pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void AboutProject_Load(object sender, System.EventArgs e)
		{			
			_pictureBox1.Image = FormUtils.DefaultFormIcon.ToBitmap();
			ShowIcon = true;
            // The header holds the product name, description, version and current year. Only the
            // text from index 70 onward is kept below it, and a text shorter than 70 characters
            // makes Substring throw.
            _textBox1.Text = string.Format("{0} {1} Версия: {2}\r\n(С) Branelix, " + DateTime.Now.Year,
                                           GlobalSettings.ProductName,
                                           GlobalSettings.ProductDescription,
                                           GlobalSettings.ProductVersion)
                             + "\r\n\r\n" + _textBox1.Text.Substring(70);
		}
	}
}
