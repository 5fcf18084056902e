namespace Branelix.Pelvono.GUI.ClientViews
{
	partial class ChooseDictItemDialog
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
			this.dgDictionary = new System.Windows.Forms.DataGridView();
			this.lblDictName = new System.Windows.Forms.Label();
			( (System.ComponentModel.ISupportInitialize)( this.dgDictionary ) ).BeginInit();
			this.SuspendLayout();
			// 
			// dgDictionary
			// 
			this.dgDictionary.AllowUserToAddRows = false;
			this.dgDictionary.AllowUserToDeleteRows = false;
			this.dgDictionary.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dgDictionary.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgDictionary.Location = new System.Drawing.Point( 12, 40 );
			this.dgDictionary.MultiSelect = false;
			this.dgDictionary.Name = "dgDictionary";
			this.dgDictionary.ReadOnly = true;
			this.dgDictionary.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgDictionary.Size = new System.Drawing.Size( 473, 231 );
			this.dgDictionary.TabIndex = 0;
			// 
			// lblDictName
			// 
			this.lblDictName.AutoSize = true;
			this.lblDictName.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 204 ) ) );
			this.lblDictName.Location = new System.Drawing.Point( 12, 16 );
			this.lblDictName.Name = "lblDictName";
			this.lblDictName.Size = new System.Drawing.Size( 161, 13 );
			this.lblDictName.TabIndex = 1;
			this.lblDictName.Text = "<Информация о словаре>";
			// 
			// ChooseDictItemDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 497, 281 );
			this.Controls.Add( this.lblDictName );
			this.Controls.Add( this.dgDictionary );
			this.Name = "ChooseDictItemDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Выбор параметра";
			( (System.ComponentModel.ISupportInitialize)( this.dgDictionary ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.DataGridView dgDictionary;
		private System.Windows.Forms.Label lblDictName;
	}
}
