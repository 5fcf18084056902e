/*
 * Shows a fixed dialog with the record count of four tables and a checkbox per table, all checked
 * at first. The caller passes the counts to the constructor, shows the form, and reads the public
 * checkboxes after OK closes it.
 */
using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Dialogs
{
    /// <summary>
    /// Summary description for SelectSpreadTables.
    /// </summary>
    public class SelectSpreadTables : Form
	{
		private Button OKButton;
        private Label label1;
        private Label label2;
        private Label labTrades;
        private Label labSpread;
        private Label labOrders;
        private Label labWithdrow;
        private Label recTrades;
        private Label recSpread;
        private Label recOrders;
        private Label recWithdrow;
        public CheckBox chkTrades;
        public CheckBox chkSpread;
        public CheckBox chkOrders;
        public CheckBox chkWithdrow;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public SelectSpreadTables(int nrecTrades, int nrecSpread, int nrecOrders, int nrecWithdrow)
		{
			InitializeComponent();
            // The format groups digits in threes with literal spaces whatever the culture, so
            // 1234567 shows as 1 234 567 and 0 shows as "0"; leading groups left empty keep only
            // their spaces.
            recTrades.Text = nrecTrades.ToString("### ### ### ##0");
            recSpread.Text = nrecSpread.ToString("### ### ### ##0");
            recOrders.Text = nrecOrders.ToString("### ### ### ##0");
            recWithdrow.Text = nrecWithdrow.ToString("### ### ### ##0");
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer container only when disposing explicitly and only if it was
			// created.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.OKButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labTrades = new System.Windows.Forms.Label();
            this.labSpread = new System.Windows.Forms.Label();
            this.labOrders = new System.Windows.Forms.Label();
            this.labWithdrow = new System.Windows.Forms.Label();
            this.recTrades = new System.Windows.Forms.Label();
            this.recSpread = new System.Windows.Forms.Label();
            this.recOrders = new System.Windows.Forms.Label();
            this.recWithdrow = new System.Windows.Forms.Label();
            this.chkTrades = new System.Windows.Forms.CheckBox();
            this.chkSpread = new System.Windows.Forms.CheckBox();
            this.chkOrders = new System.Windows.Forms.CheckBox();
            this.chkWithdrow = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Location = new System.Drawing.Point(121, 162);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 0;
            this.OKButton.Text = "OK";
            this.OKButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(100, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Количество записей:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(234, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Загружать?";
            // 
            // labTrades
            // 
            this.labTrades.AutoSize = true;
            this.labTrades.Location = new System.Drawing.Point(12, 36);
            this.labTrades.Name = "labTrades";
            this.labTrades.Size = new System.Drawing.Size(44, 13);
            this.labTrades.TabIndex = 3;
            this.labTrades.Text = "Сделки";
            this.labTrades.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labSpread
            // 
            this.labSpread.AutoSize = true;
            this.labSpread.Location = new System.Drawing.Point(12, 66);
            this.labSpread.Name = "labSpread";
            this.labSpread.Size = new System.Drawing.Size(38, 13);
            this.labSpread.TabIndex = 4;
            this.labSpread.Text = "Спред";
            this.labSpread.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labOrders
            // 
            this.labOrders.AutoSize = true;
            this.labOrders.Location = new System.Drawing.Point(12, 96);
            this.labOrders.Name = "labOrders";
            this.labOrders.Size = new System.Drawing.Size(44, 13);
            this.labOrders.TabIndex = 5;
            this.labOrders.Text = "Заявки";
            this.labOrders.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labWithdrow
            // 
            this.labWithdrow.AutoSize = true;
            this.labWithdrow.Location = new System.Drawing.Point(12, 126);
            this.labWithdrow.Name = "labWithdrow";
            this.labWithdrow.Size = new System.Drawing.Size(82, 13);
            this.labWithdrow.TabIndex = 6;
            this.labWithdrow.Text = "Снятие заявок";
            this.labWithdrow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // recTrades
            // 
            this.recTrades.Location = new System.Drawing.Point(100, 36);
            this.recTrades.Name = "recTrades";
            this.recTrades.Size = new System.Drawing.Size(76, 13);
            this.recTrades.TabIndex = 7;
            this.recTrades.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // recSpread
            // 
            this.recSpread.Location = new System.Drawing.Point(100, 66);
            this.recSpread.Name = "recSpread";
            this.recSpread.Size = new System.Drawing.Size(76, 13);
            this.recSpread.TabIndex = 8;
            this.recSpread.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // recOrders
            // 
            this.recOrders.Location = new System.Drawing.Point(100, 96);
            this.recOrders.Name = "recOrders";
            this.recOrders.Size = new System.Drawing.Size(76, 13);
            this.recOrders.TabIndex = 9;
            this.recOrders.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // recWithdrow
            // 
            this.recWithdrow.Location = new System.Drawing.Point(100, 126);
            this.recWithdrow.Name = "recWithdrow";
            this.recWithdrow.Size = new System.Drawing.Size(76, 13);
            this.recWithdrow.TabIndex = 10;
            this.recWithdrow.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkTrades
            // 
            this.chkTrades.AutoSize = true;
            this.chkTrades.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkTrades.Checked = true;
            this.chkTrades.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkTrades.Location = new System.Drawing.Point(258, 36);
            this.chkTrades.Name = "chkTrades";
            this.chkTrades.Size = new System.Drawing.Size(15, 14);
            this.chkTrades.TabIndex = 11;
            this.chkTrades.UseVisualStyleBackColor = true;
            // 
            // chkSpread
            // 
            this.chkSpread.AutoSize = true;
            this.chkSpread.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkSpread.Checked = true;
            this.chkSpread.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSpread.Location = new System.Drawing.Point(258, 66);
            this.chkSpread.Name = "chkSpread";
            this.chkSpread.Size = new System.Drawing.Size(15, 14);
            this.chkSpread.TabIndex = 12;
            this.chkSpread.UseVisualStyleBackColor = true;
            // 
            // chkOrders
            // 
            this.chkOrders.AutoSize = true;
            this.chkOrders.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkOrders.Checked = true;
            this.chkOrders.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOrders.Location = new System.Drawing.Point(258, 95);
            this.chkOrders.Name = "chkOrders";
            this.chkOrders.Size = new System.Drawing.Size(15, 14);
            this.chkOrders.TabIndex = 13;
            this.chkOrders.UseVisualStyleBackColor = true;
            // 
            // chkWithdrow
            // 
            this.chkWithdrow.AutoSize = true;
            this.chkWithdrow.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkWithdrow.Checked = true;
            this.chkWithdrow.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkWithdrow.Location = new System.Drawing.Point(258, 126);
            this.chkWithdrow.Name = "chkWithdrow";
            this.chkWithdrow.Size = new System.Drawing.Size(15, 14);
            this.chkWithdrow.TabIndex = 14;
            this.chkWithdrow.UseVisualStyleBackColor = true;
            // 
            // SelectSpreadTables
            // 
            this.AcceptButton = this.OKButton;
            this.ClientSize = new System.Drawing.Size(317, 197);
            this.ControlBox = false;
            this.Controls.Add(this.chkWithdrow);
            this.Controls.Add(this.chkOrders);
            this.Controls.Add(this.chkSpread);
            this.Controls.Add(this.chkTrades);
            this.Controls.Add(this.recWithdrow);
            this.Controls.Add(this.recOrders);
            this.Controls.Add(this.recSpread);
            this.Controls.Add(this.recTrades);
            this.Controls.Add(this.labWithdrow);
            this.Controls.Add(this.labOrders);
            this.Controls.Add(this.labSpread);
            this.Controls.Add(this.labTrades);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.OKButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SelectSpreadTables";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Выбор таблиц для загрузки";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
	}
}
