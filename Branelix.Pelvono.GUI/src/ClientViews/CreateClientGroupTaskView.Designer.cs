namespace Branelix.Pelvono.GUI.ClientViews
{
	partial class CreateClientGroupTaskView
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.groupParameters = new System.Windows.Forms.GroupBox();
			this.lblTimeStep = new System.Windows.Forms.Label();
			this.cmbTimeStep = new System.Windows.Forms.ComboBox();
			this.txtThreshold = new System.Windows.Forms.TextBox();
			this.lblThreshold = new System.Windows.Forms.Label();
			this.txtShiftTimeRange = new System.Windows.Forms.TextBox();
			this.lblShiftTimeRange = new System.Windows.Forms.Label();
			this.txtTimeRange = new System.Windows.Forms.TextBox();
			this.lblTimeRange = new System.Windows.Forms.Label();
			this.btnChooseSecurity = new System.Windows.Forms.Button();
			this.btnChooseBoard = new System.Windows.Forms.Button();
			this.gbPeriod = new System.Windows.Forms.GroupBox();
			this.dtpToTime = new System.Windows.Forms.DateTimePicker();
			this.dtpToDate = new System.Windows.Forms.DateTimePicker();
			this.lblToDate = new System.Windows.Forms.Label();
			this.dtpFromTime = new System.Windows.Forms.DateTimePicker();
			this.lblFromDate = new System.Windows.Forms.Label();
			this.dtpFromDate = new System.Windows.Forms.DateTimePicker();
			this.txtSecurity = new System.Windows.Forms.TextBox();
			this.lblSecurity = new System.Windows.Forms.Label();
			this.lblBoard = new System.Windows.Forms.Label();
			this.txtBoard = new System.Windows.Forms.TextBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.groupParameters.SuspendLayout();
			this.gbPeriod.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupParameters
			// 
			this.groupParameters.Controls.Add( this.lblTimeStep );
			this.groupParameters.Controls.Add( this.cmbTimeStep );
			this.groupParameters.Controls.Add( this.txtThreshold );
			this.groupParameters.Controls.Add( this.lblThreshold );
			this.groupParameters.Controls.Add( this.txtShiftTimeRange );
			this.groupParameters.Controls.Add( this.lblShiftTimeRange );
			this.groupParameters.Controls.Add( this.txtTimeRange );
			this.groupParameters.Controls.Add( this.lblTimeRange );
			this.groupParameters.Controls.Add( this.btnChooseSecurity );
			this.groupParameters.Controls.Add( this.btnChooseBoard );
			this.groupParameters.Controls.Add( this.gbPeriod );
			this.groupParameters.Controls.Add( this.txtSecurity );
			this.groupParameters.Controls.Add( this.lblSecurity );
			this.groupParameters.Controls.Add( this.lblBoard );
			this.groupParameters.Controls.Add( this.txtBoard );
			this.groupParameters.Location = new System.Drawing.Point( 12, 40 );
			this.groupParameters.Name = "groupParameters";
			this.groupParameters.Size = new System.Drawing.Size( 286, 270 );
			this.groupParameters.TabIndex = 0;
			this.groupParameters.TabStop = false;
			this.groupParameters.Text = "Параметры задания";
			// 
			// lblTimeStep
			// 
			this.lblTimeStep.AutoSize = true;
			this.lblTimeStep.Location = new System.Drawing.Point( 10, 242 );
			this.lblTimeStep.Name = "lblTimeStep";
			this.lblTimeStep.Size = new System.Drawing.Size( 111, 13 );
			this.lblTimeStep.TabIndex = 13;
			this.lblTimeStep.Text = "Гранулярность шага";
			// 
			// cmbTimeStep
			// 
			this.cmbTimeStep.FormattingEnabled = true;
			this.cmbTimeStep.Location = new System.Drawing.Point( 148, 240 );
			this.cmbTimeStep.Name = "cmbTimeStep";
			this.cmbTimeStep.Size = new System.Drawing.Size( 103, 21 );
			this.cmbTimeStep.TabIndex = 3;
			// 
			// txtThreshold
			// 
			this.txtThreshold.Location = new System.Drawing.Point( 148, 190 );
			this.txtThreshold.Name = "txtThreshold";
			this.txtThreshold.Size = new System.Drawing.Size( 103, 20 );
			this.txtThreshold.TabIndex = 12;
			// 
			// lblThreshold
			// 
			this.lblThreshold.AutoSize = true;
			this.lblThreshold.Location = new System.Drawing.Point( 10, 194 );
			this.lblThreshold.Name = "lblThreshold";
			this.lblThreshold.Size = new System.Drawing.Size( 74, 13 );
			this.lblThreshold.TabIndex = 11;
			this.lblThreshold.Text = "Порог частот";
			// 
			// txtShiftTimeRange
			// 
			this.txtShiftTimeRange.Location = new System.Drawing.Point( 148, 215 );
			this.txtShiftTimeRange.Name = "txtShiftTimeRange";
			this.txtShiftTimeRange.Size = new System.Drawing.Size( 103, 20 );
			this.txtShiftTimeRange.TabIndex = 10;
			// 
			// lblShiftTimeRange
			// 
			this.lblShiftTimeRange.AutoSize = true;
			this.lblShiftTimeRange.Location = new System.Drawing.Point( 10, 218 );
			this.lblShiftTimeRange.Name = "lblShiftTimeRange";
			this.lblShiftTimeRange.Size = new System.Drawing.Size( 129, 13 );
			this.lblShiftTimeRange.TabIndex = 9;
			this.lblShiftTimeRange.Text = "Ширина окна смещения";
			// 
			// txtTimeRange
			// 
			this.txtTimeRange.Location = new System.Drawing.Point( 148, 166 );
			this.txtTimeRange.Name = "txtTimeRange";
			this.txtTimeRange.Size = new System.Drawing.Size( 103, 20 );
			this.txtTimeRange.TabIndex = 8;
			// 
			// lblTimeRange
			// 
			this.lblTimeRange.AutoSize = true;
			this.lblTimeRange.Location = new System.Drawing.Point( 10, 170 );
			this.lblTimeRange.Name = "lblTimeRange";
			this.lblTimeRange.Size = new System.Drawing.Size( 73, 13 );
			this.lblTimeRange.TabIndex = 7;
			this.lblTimeRange.Text = "Ширина окна";
			// 
			// btnChooseSecurity
			// 
			this.btnChooseSecurity.Location = new System.Drawing.Point( 256, 50 );
			this.btnChooseSecurity.Name = "btnChooseSecurity";
			this.btnChooseSecurity.Size = new System.Drawing.Size( 23, 23 );
			this.btnChooseSecurity.TabIndex = 6;
			this.btnChooseSecurity.Text = "...";
			this.btnChooseSecurity.UseVisualStyleBackColor = true;
			this.btnChooseSecurity.Click += new System.EventHandler( this.btnChooseSecurity_Click );
			// 
			// btnChooseBoard
			// 
			this.btnChooseBoard.Location = new System.Drawing.Point( 256, 23 );
			this.btnChooseBoard.Name = "btnChooseBoard";
			this.btnChooseBoard.Size = new System.Drawing.Size( 23, 23 );
			this.btnChooseBoard.TabIndex = 5;
			this.btnChooseBoard.Text = "...";
			this.btnChooseBoard.UseVisualStyleBackColor = true;
			this.btnChooseBoard.Click += new System.EventHandler( this.btnChooseBoard_Click );
			// 
			// gbPeriod
			// 
			this.gbPeriod.Controls.Add( this.dtpToTime );
			this.gbPeriod.Controls.Add( this.dtpToDate );
			this.gbPeriod.Controls.Add( this.lblToDate );
			this.gbPeriod.Controls.Add( this.dtpFromTime );
			this.gbPeriod.Controls.Add( this.lblFromDate );
			this.gbPeriod.Controls.Add( this.dtpFromDate );
			this.gbPeriod.Location = new System.Drawing.Point( 10, 82 );
			this.gbPeriod.Name = "gbPeriod";
			this.gbPeriod.Size = new System.Drawing.Size( 269, 75 );
			this.gbPeriod.TabIndex = 4;
			this.gbPeriod.TabStop = false;
			this.gbPeriod.Text = "Временной период";
			// 
			// dtpToTime
			// 
			this.dtpToTime.CustomFormat = "HH:mm:ss";
			this.dtpToTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpToTime.Location = new System.Drawing.Point( 138, 45 );
			this.dtpToTime.Name = "dtpToTime";
			this.dtpToTime.ShowUpDown = true;
			this.dtpToTime.Size = new System.Drawing.Size( 89, 20 );
			this.dtpToTime.TabIndex = 5;
			// 
			// dtpToDate
			// 
			this.dtpToDate.CustomFormat = "dd.MM.yyyy";
			this.dtpToDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpToDate.Location = new System.Drawing.Point( 29, 45 );
			this.dtpToDate.Name = "dtpToDate";
			this.dtpToDate.Size = new System.Drawing.Size( 89, 20 );
			this.dtpToDate.TabIndex = 4;
			// 
			// lblToDate
			// 
			this.lblToDate.AutoSize = true;
			this.lblToDate.Location = new System.Drawing.Point( 6, 48 );
			this.lblToDate.Name = "lblToDate";
			this.lblToDate.Size = new System.Drawing.Size( 21, 13 );
			this.lblToDate.TabIndex = 3;
			this.lblToDate.Text = "По";
			// 
			// dtpFromTime
			// 
			this.dtpFromTime.CustomFormat = "HH:mm:ss";
			this.dtpFromTime.DropDownAlign = System.Windows.Forms.LeftRightAlignment.Right;
			this.dtpFromTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpFromTime.Location = new System.Drawing.Point( 138, 19 );
			this.dtpFromTime.Name = "dtpFromTime";
			this.dtpFromTime.ShowUpDown = true;
			this.dtpFromTime.Size = new System.Drawing.Size( 89, 20 );
			this.dtpFromTime.TabIndex = 2;
			// 
			// lblFromDate
			// 
			this.lblFromDate.AutoSize = true;
			this.lblFromDate.Location = new System.Drawing.Point( 9, 21 );
			this.lblFromDate.Name = "lblFromDate";
			this.lblFromDate.Size = new System.Drawing.Size( 14, 13 );
			this.lblFromDate.TabIndex = 1;
			this.lblFromDate.Text = "С";
			// 
			// dtpFromDate
			// 
			this.dtpFromDate.CustomFormat = "dd.MM.yyyy";
			this.dtpFromDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpFromDate.Location = new System.Drawing.Point( 29, 18 );
			this.dtpFromDate.Name = "dtpFromDate";
			this.dtpFromDate.Size = new System.Drawing.Size( 89, 20 );
			this.dtpFromDate.TabIndex = 0;
			// 
			// txtSecurity
			// 
			this.txtSecurity.AcceptsReturn = true;
			this.txtSecurity.Location = new System.Drawing.Point( 92, 51 );
			this.txtSecurity.Name = "txtSecurity";
			this.txtSecurity.Size = new System.Drawing.Size( 159, 20 );
			this.txtSecurity.TabIndex = 3;
			// 
			// lblSecurity
			// 
			this.lblSecurity.AutoSize = true;
			this.lblSecurity.Location = new System.Drawing.Point( 7, 54 );
			this.lblSecurity.Name = "lblSecurity";
			this.lblSecurity.Size = new System.Drawing.Size( 68, 13 );
			this.lblSecurity.TabIndex = 2;
			this.lblSecurity.Text = "Инструмент";
			// 
			// lblBoard
			// 
			this.lblBoard.AutoSize = true;
			this.lblBoard.Location = new System.Drawing.Point( 7, 25 );
			this.lblBoard.Name = "lblBoard";
			this.lblBoard.Size = new System.Drawing.Size( 79, 13 );
			this.lblBoard.TabIndex = 1;
			this.lblBoard.Text = "Режим торгов";
			// 
			// txtBoard
			// 
			this.txtBoard.Location = new System.Drawing.Point( 92, 22 );
			this.txtBoard.Name = "txtBoard";
			this.txtBoard.Size = new System.Drawing.Size( 159, 20 );
			this.txtBoard.TabIndex = 0;
			// 
			// btnAdd
			// 
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnAdd.Location = new System.Drawing.Point( 142, 318 );
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size( 75, 23 );
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "Добавить";
			this.btnAdd.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 223, 318 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Отмена";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// lblName
			// 
			this.lblName.AutoSize = true;
			this.lblName.Location = new System.Drawing.Point( 10, 16 );
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size( 83, 13 );
			this.lblName.TabIndex = 14;
			this.lblName.Text = "Наименование";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point( 105, 13 );
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size( 193, 20 );
			this.txtName.TabIndex = 14;
			// 
			// CreateClientGroupTaskView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 308, 361 );
			this.Controls.Add( this.txtName );
			this.Controls.Add( this.lblName );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnAdd );
			this.Controls.Add( this.groupParameters );
			this.Name = "CreateClientGroupTaskView";
			this.Text = "Задание на расчет групп клиентов";
			this.groupParameters.ResumeLayout( false );
			this.groupParameters.PerformLayout();
			this.gbPeriod.ResumeLayout( false );
			this.gbPeriod.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.GroupBox groupParameters;
		private System.Windows.Forms.TextBox txtSecurity;
		private System.Windows.Forms.Label lblSecurity;
		private System.Windows.Forms.Label lblBoard;
		private System.Windows.Forms.TextBox txtBoard;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox gbPeriod;
		private System.Windows.Forms.Label lblFromDate;
		private System.Windows.Forms.DateTimePicker dtpFromDate;
		private System.Windows.Forms.Label lblTimeStep;
		private System.Windows.Forms.ComboBox cmbTimeStep;
		private System.Windows.Forms.TextBox txtThreshold;
		private System.Windows.Forms.Label lblThreshold;
		private System.Windows.Forms.TextBox txtShiftTimeRange;
		private System.Windows.Forms.Label lblShiftTimeRange;
		private System.Windows.Forms.TextBox txtTimeRange;
		private System.Windows.Forms.Label lblTimeRange;
		private System.Windows.Forms.Button btnChooseSecurity;
		private System.Windows.Forms.Button btnChooseBoard;
		private System.Windows.Forms.DateTimePicker dtpToTime;
		private System.Windows.Forms.DateTimePicker dtpToDate;
		private System.Windows.Forms.Label lblToDate;
		private System.Windows.Forms.DateTimePicker dtpFromTime;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
	}
}
