/*
 * Modal picker for a date and time, capped at the start of tomorrow. Value keeps the constructor's
 * value until the OK button copies the picker's choice, and Date and Time turn it into integers
 * through DateTimeFormat.
 */
using System;
using System.Resources;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.Dialogs
{
	/// <summary>
	/// Summary description for DateTimeDialog.
	/// </summary>
	public class DateTimeDialog : Form
	{
		private DateTime _mValue;
		private DateTimePicker _dateTimePicker;
		private Button _okButton;
		

		public DateTime Value
		{
			get	{return _mValue;}
		}

		public int Date
		{
			get {return DateTimeFormat.DateToInt(_mValue);}
		}

		public int Time
		{
			get {return DateTimeFormat.TimeToInt(_mValue);}
		}

		private System.ComponentModel.Container _components = null;

		public DateTimeDialog(	DateTime curDateTime)
		{
			InitializeComponent();

			// MaxDate is the midnight after today, and the picker rejects a curDateTime later than
			// that.
			_dateTimePicker.MaxDate = DateTime.Now.AddDays(1).Date;
			_dateTimePicker.Value	= curDateTime;
			_mValue				= curDateTime;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (_components != null) 
				{
					_components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(DateTimeDialog));
			this._dateTimePicker = new System.Windows.Forms.DateTimePicker();
			this._okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _dateTimePicker
			// 
			this._dateTimePicker.CustomFormat = "dd.MM.yyyy, H:mm:ss";
			this._dateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this._dateTimePicker.Location = new System.Drawing.Point(20, 12);
			this._dateTimePicker.Name = "DateTimePicker";
			this._dateTimePicker.Size = new System.Drawing.Size(176, 20);
			this._dateTimePicker.TabIndex = 0;

			// 
			// _okButton
			// 
			this._okButton.Location = new System.Drawing.Point(224, 12);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(116, 20);
			this._okButton.TabIndex = 1;
			this._okButton.Text = "Выбрать";
			this._okButton.Click += new System.EventHandler(this.OkButton_Click);

			// 
			// DateTimeDialog
			//

			this.AcceptButton = this._okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 44);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._dateTimePicker);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = FormUtils.DefaultFormIcon;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DateTimeDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Выбор даты и времени";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Closing the dialog any other way leaves Value at its initial value.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			_mValue = _dateTimePicker.Value;
			Close();
		}
	}
}
