using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Базовый класс для всех форм редактирования.
	/// </summary>
	public class EditView : ABaseView
	{
        /// <summary>
        /// Fills the whole view. Derived edit forms place their controls inside this frame.
        /// </summary>
        private System.Windows.Forms.GroupBox _groupBox1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Конструкторы

		/// <summary>
		/// Инициализировать новый экземпляр класса.
		/// </summary>
		public EditView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#endregion

        #region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is released here; the remaining controls are released by
			// the base class.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #endregion

        #region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this._groupBox1 = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this._groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this._groupBox1.Location = new System.Drawing.Point(0, 0);
            this._groupBox1.Name = "_groupBox1";
            this._groupBox1.Size = new System.Drawing.Size(150, 150);
            this._groupBox1.TabIndex = 0;
            this._groupBox1.TabStop = false;
            this._groupBox1.Text = "groupBox1";
            // 
            // EditView
            // 
            this.Controls.Add(this._groupBox1);
            this.Name = "EditView";
            this.ResumeLayout(false);

        }
        #endregion
	}
}
