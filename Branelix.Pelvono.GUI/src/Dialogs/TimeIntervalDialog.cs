/*
 * Lets the user choose Today or History, an Online flag, a date range and display options, exposed
 * as public fields for callers. The pickers start from GlobalSettings.CurrentSettings. OK
 * (DialogResult.OK) writes the range back only when the save box is ticked and enabled, then
 * refreshes the main panel. Checkbox and radio changes rerun SetChange, which enables controls to
 * match the mode.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs
{
	public class TimeIntervalDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox _saveCheckBox;
		public System.Windows.Forms.CheckBox OnlineCheckBox;
		private System.Windows.Forms.GroupBox _groupBox1;
		private System.Windows.Forms.Button _button1;
		private System.Windows.Forms.Button _button2;
		public System.Windows.Forms.DateTimePicker BeginDateTime;
		public System.Windows.Forms.DateTimePicker EndDateTime;
		public System.Windows.Forms.RadioButton TodayRadioButton;
		public System.Windows.Forms.RadioButton HistoryRadioButton;
		public System.Windows.Forms.CheckBox AgrCheckBox;
		public System.Windows.Forms.CheckBox OrdersCheckBox;
		private System.Windows.Forms.Label _label1;
		private System.Windows.Forms.Label _label2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

		public TimeIntervalDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			BeginDateTime.Value = GlobalSettings.CurrentSettings.CurrentTimeIntervalFrom;
			EndDateTime.Value = GlobalSettings.CurrentSettings.CurrentTimeIntervalTo;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TimeIntervalDialog));
			this.BeginDateTime = new System.Windows.Forms.DateTimePicker();
			this.EndDateTime = new System.Windows.Forms.DateTimePicker();
			this._saveCheckBox = new System.Windows.Forms.CheckBox();
			this.OnlineCheckBox = new System.Windows.Forms.CheckBox();
			this._groupBox1 = new System.Windows.Forms.GroupBox();
			this._button1 = new System.Windows.Forms.Button();
			this._button2 = new System.Windows.Forms.Button();
			this.TodayRadioButton = new System.Windows.Forms.RadioButton();
			this.HistoryRadioButton = new System.Windows.Forms.RadioButton();
			this.AgrCheckBox = new System.Windows.Forms.CheckBox();
			this.OrdersCheckBox = new System.Windows.Forms.CheckBox();
			this._label1 = new System.Windows.Forms.Label();
			this._label2 = new System.Windows.Forms.Label();
			this._groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// BeginDateTime
			// 
			this.BeginDateTime.CustomFormat = "dd.MM.yyyy";
			this.BeginDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.BeginDateTime.Location = new System.Drawing.Point(72, 24);
			this.BeginDateTime.Name = "BeginDateTime";
			this.BeginDateTime.Size = new System.Drawing.Size(104, 20);
			this.BeginDateTime.TabIndex = 0;
			// 
			// EndDateTime
			// 
			this.EndDateTime.CustomFormat = "dd.MM.yyyy";
			this.EndDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.EndDateTime.Location = new System.Drawing.Point(72, 64);
			this.EndDateTime.Name = "EndDateTime";
			this.EndDateTime.Size = new System.Drawing.Size(104, 20);
			this.EndDateTime.TabIndex = 1;
			// 
			// _saveCheckBox
			// 
			this._saveCheckBox.Location = new System.Drawing.Point(32, 96);
			this._saveCheckBox.Name = "_saveCheckBox";
			this._saveCheckBox.Size = new System.Drawing.Size(176, 24);
			this._saveCheckBox.TabIndex = 2;
			this._saveCheckBox.Text = "Сделать интервал текущим";
			// 
			// OnlineCheckBox
			// 
			this.OnlineCheckBox.Location = new System.Drawing.Point(56, 8);
			this.OnlineCheckBox.Name = "OnlineCheckBox";
			this.OnlineCheckBox.TabIndex = 3;
			this.OnlineCheckBox.Text = "Online";
			this.OnlineCheckBox.CheckedChanged += new System.EventHandler(this.CheckedChanged);
			// 
			// _groupBox1
			// 
			this._groupBox1.Controls.Add(this._label2);
			this._groupBox1.Controls.Add(this._label1);
			this._groupBox1.Controls.Add(this.EndDateTime);
			this._groupBox1.Controls.Add(this._saveCheckBox);
			this._groupBox1.Controls.Add(this.BeginDateTime);
			this._groupBox1.Location = new System.Drawing.Point(24, 88);
			this._groupBox1.Name = "_groupBox1";
			this._groupBox1.Size = new System.Drawing.Size(240, 128);
			this._groupBox1.TabIndex = 4;
			this._groupBox1.TabStop = false;
			this._groupBox1.Text = "Интервал времени";
			// 
			// _button1
			// 
			this._button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._button1.Location = new System.Drawing.Point(40, 296);
			this._button1.Name = "_button1";
			this._button1.TabIndex = 5;
			this._button1.Text = "ОК";
			this._button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// _button2
			// 
			this._button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._button2.Location = new System.Drawing.Point(168, 296);
			this._button2.Name = "_button2";
			this._button2.TabIndex = 6;
			this._button2.Text = "Отмена";
			// 
			// TodayRadioButton
			// 
			this.TodayRadioButton.Location = new System.Drawing.Point(56, 32);
			this.TodayRadioButton.Name = "TodayRadioButton";
			this.TodayRadioButton.TabIndex = 7;
			this.TodayRadioButton.Text = "Сегодня";
			this.TodayRadioButton.CheckedChanged += new System.EventHandler(this.CheckedChanged);
			// 
			// HistoryRadioButton
			// 
			this.HistoryRadioButton.Checked = true;
			this.HistoryRadioButton.Location = new System.Drawing.Point(56, 56);
			this.HistoryRadioButton.Name = "HistoryRadioButton";
			this.HistoryRadioButton.TabIndex = 8;
			this.HistoryRadioButton.TabStop = true;
			this.HistoryRadioButton.Text = "История";
			// 
			// AgrCheckBox
			// 
			this.AgrCheckBox.Location = new System.Drawing.Point(56, 224);
			this.AgrCheckBox.Name = "AgrCheckBox";
			this.AgrCheckBox.Size = new System.Drawing.Size(184, 24);
			this.AgrCheckBox.TabIndex = 9;
			this.AgrCheckBox.Text = "Агрегировать по дням";
			this.AgrCheckBox.Visible = false;
			this.AgrCheckBox.CheckedChanged += new System.EventHandler(this.CheckedChanged);
			// 
			// OrdersCheckBox
			// 
			this.OrdersCheckBox.Location = new System.Drawing.Point(56, 256);
			this.OrdersCheckBox.Name = "OrdersCheckBox";
			this.OrdersCheckBox.Size = new System.Drawing.Size(176, 24);
			this.OrdersCheckBox.TabIndex = 10;
			this.OrdersCheckBox.Text = "Отображать заявки";
			// 
			// _label1
			// 
			this._label1.Location = new System.Drawing.Point(32, 24);
			this._label1.Name = "_label1";
			this._label1.Size = new System.Drawing.Size(16, 20);
			this._label1.TabIndex = 3;
			this._label1.Text = "С";
			// 
			// _label2
			// 
			this._label2.Location = new System.Drawing.Point(32, 64);
			this._label2.Name = "_label2";
			this._label2.Size = new System.Drawing.Size(24, 20);
			this._label2.TabIndex = 4;
			this._label2.Text = "ПО";
			// 
			// TimeIntervalDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(306, 351);
			this.Controls.Add(this.OrdersCheckBox);
			this.Controls.Add(this.AgrCheckBox);
			this.Controls.Add(this.HistoryRadioButton);
			this.Controls.Add(this.TodayRadioButton);
			this.Controls.Add(this._button2);
			this.Controls.Add(this._button1);
			this.Controls.Add(this._groupBox1);
			this.Controls.Add(this.OnlineCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
			this.MaximizeBox = false;
			this.Name = "TimeIntervalDialog";
			this.Text = "Выбор времени";
			this._groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// The Enabled test matters because SetChange disables the box without unticking it. A
			// tick left from before Today or Online was chosen is therefore ignored.
			if (_saveCheckBox.Checked && _saveCheckBox.Enabled)
			{
				GlobalSettings.CurrentSettings.CurrentTimeIntervalFrom=BeginDateTime.Value;
				GlobalSettings.CurrentSettings.CurrentTimeIntervalTo=EndDateTime.Value;
				GlobalSettings.MUserInterface.RefreshPanel();
			}
		}

		/// <summary>
		/// SetChange does not run in the constructor, so every control stays enabled until the
		/// first change event. Today disables the range, save and aggregation controls. History
		/// enables Begin, while End and save are enabled only when Online is unticked.
		/// </summary>
		private void SetChange()
		{
			if (TodayRadioButton.Checked)
			{
				BeginDateTime.Enabled=false;
				EndDateTime.Enabled=false;
				_saveCheckBox.Enabled=false;
				AgrCheckBox.Enabled=false;
				OrdersCheckBox.Enabled=true;
			}
			else
			{
				BeginDateTime.Enabled=true;
				if (OnlineCheckBox.Checked)
				{
					EndDateTime.Enabled=false;
					_saveCheckBox.Enabled=false;
				}
				else
				{
					EndDateTime.Enabled=true;
					_saveCheckBox.Enabled=true;
				}
				AgrCheckBox.Enabled=true;
				// AgrCheckBox is hidden, yet its Checked value still blocks OrdersCheckBox.
				OrdersCheckBox.Enabled=!AgrCheckBox.Checked;
			}
		}

		/// <summary>
		/// Online, Today and Agr share this handler; History has none. Switching radios always
		/// changes Today's state too, so both directions reach SetChange.
		/// </summary>
		private void CheckedChanged(object sender, System.EventArgs e)
		{
			SetChange();
		}
	}
}
