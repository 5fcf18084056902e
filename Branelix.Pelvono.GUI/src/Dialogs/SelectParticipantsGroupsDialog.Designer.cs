using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.Dialogs
{
  partial class SelectParticipantsGroupsDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectParticipantsGroupsDialog));
      this.okButton = new System.Windows.Forms.Button();
      this.canselButton = new System.Windows.Forms.Button();
      this.participantsDataGridView = new System.Windows.Forms.DataGridView();
      this.label2 = new System.Windows.Forms.Label();
      this.participantDetailsTextBox = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.participantClientCodeTextBox = new System.Windows.Forms.TextBox();
      this.refreshButton = new System.Windows.Forms.Button();
      this.rowsCountLabel = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.participantFirmIDTextBox = new System.Windows.Forms.TextBox();
      this.label4 = new System.Windows.Forms.Label();
      this.participantFirmNameTextBox = new System.Windows.Forms.TextBox();
      ((System.ComponentModel.ISupportInitialize)(this.participantsDataGridView)).BeginInit();
      this.SuspendLayout();
      // 
      // okButton
      // 
      this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.okButton.Location = new System.Drawing.Point(430, 383);
      this.okButton.Name = "okButton";
      this.okButton.Size = new System.Drawing.Size(75, 23);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "Ок";
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new System.EventHandler(this.OkButtonClick);
      // 
      // canselButton
      // 
      this.canselButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.canselButton.Location = new System.Drawing.Point(511, 383);
      this.canselButton.Name = "canselButton";
      this.canselButton.Size = new System.Drawing.Size(75, 23);
      this.canselButton.TabIndex = 2;
      this.canselButton.Text = "Отмена";
      this.canselButton.UseVisualStyleBackColor = true;
      this.canselButton.Click += new System.EventHandler(this.CanselButtonClick);
      // 
      // participantsDataGridView
      // 
      this.participantsDataGridView.AllowUserToAddRows = false;
      this.participantsDataGridView.AllowUserToDeleteRows = false;
      this.participantsDataGridView.AllowUserToResizeRows = false;
      this.participantsDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.participantsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.participantsDataGridView.Location = new System.Drawing.Point(13, 64);
      this.participantsDataGridView.Name = "participantsDataGridView";
      this.participantsDataGridView.ReadOnly = true;
      this.participantsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.participantsDataGridView.Size = new System.Drawing.Size(573, 313);
      this.participantsDataGridView.TabIndex = 3;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(88, 18);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(82, 13);
      this.label2.TabIndex = 12;
      this.label2.Text = "USERDETAILS";
      // 
      // participantDetailsTextBox
      // 
      this.participantDetailsTextBox.Location = new System.Drawing.Point(91, 38);
      this.participantDetailsTextBox.Name = "participantDetailsTextBox";
      this.participantDetailsTextBox.Size = new System.Drawing.Size(80, 20);
      this.participantDetailsTextBox.TabIndex = 11;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(10, 18);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(75, 13);
      this.label1.TabIndex = 10;
      this.label1.Text = "CLIENTCODE";
      // 
      // participantClientCodeTextBox
      // 
      this.participantClientCodeTextBox.Location = new System.Drawing.Point(12, 38);
      this.participantClientCodeTextBox.Name = "participantClientCodeTextBox";
      this.participantClientCodeTextBox.Size = new System.Drawing.Size(73, 20);
      this.participantClientCodeTextBox.TabIndex = 9;
      // 
      // refreshButton
      // 
      this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.refreshButton.Location = new System.Drawing.Point(430, 35);
      this.refreshButton.Name = "refreshButton";
      this.refreshButton.Size = new System.Drawing.Size(156, 23);
      this.refreshButton.TabIndex = 13;
      this.refreshButton.Text = "Обновить список";
      this.refreshButton.UseVisualStyleBackColor = true;
      this.refreshButton.Click += new System.EventHandler(this.RefreshButtonClick);
      // 
      // rowsCountLabel
      // 
      this.rowsCountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.rowsCountLabel.AutoSize = true;
      this.rowsCountLabel.Location = new System.Drawing.Point(13, 392);
      this.rowsCountLabel.Name = "rowsCountLabel";
      this.rowsCountLabel.Size = new System.Drawing.Size(56, 13);
      this.rowsCountLabel.TabIndex = 14;
      this.rowsCountLabel.Text = "Записей: ";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(253, 18);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(44, 13);
      this.label3.TabIndex = 18;
      this.label3.Text = "FIRMID";
      // 
      // participantFirmIDTextBox
      // 
      this.participantFirmIDTextBox.Location = new System.Drawing.Point(256, 38);
      this.participantFirmIDTextBox.Name = "participantFirmIDTextBox";
      this.participantFirmIDTextBox.Size = new System.Drawing.Size(80, 20);
      this.participantFirmIDTextBox.TabIndex = 17;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(175, 18);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(64, 13);
      this.label4.TabIndex = 16;
      this.label4.Text = "FIRMNAME";
      // 
      // participantFirmNameTextBox
      // 
      this.participantFirmNameTextBox.Location = new System.Drawing.Point(177, 38);
      this.participantFirmNameTextBox.Name = "participantFirmNameTextBox";
      this.participantFirmNameTextBox.Size = new System.Drawing.Size(73, 20);
      this.participantFirmNameTextBox.TabIndex = 15;
      // 
      // SelectParticipantsGroupsDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(598, 418);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.participantFirmIDTextBox);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.participantFirmNameTextBox);
      this.Controls.Add(this.rowsCountLabel);
      this.Controls.Add(this.refreshButton);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.participantDetailsTextBox);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.participantClientCodeTextBox);
      this.Controls.Add(this.participantsDataGridView);
      this.Controls.Add(this.canselButton);
      this.Controls.Add(this.okButton);
      this.Icon = FormUtils.DefaultFormIcon;
      this.Name = "SelectParticipantsGroupsDialog";
      this.Text = "Выбрать группы клиентов";
      ((System.ComponentModel.ISupportInitialize)(this.participantsDataGridView)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button canselButton;
    private System.Windows.Forms.DataGridView participantsDataGridView;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TextBox participantDetailsTextBox;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TextBox participantClientCodeTextBox;
    private System.Windows.Forms.Button refreshButton;
    private System.Windows.Forms.Label rowsCountLabel;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox participantFirmIDTextBox;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TextBox participantFirmNameTextBox;
  }
}
