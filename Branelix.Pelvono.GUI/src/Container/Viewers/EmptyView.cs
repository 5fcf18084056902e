/*
 * Displays the text of a node's scalar parameters in one bold, centred label that fills the view,
 * with no context menu.
 */
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.SystemStateTree;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Пустой, несодержательный, вид.
	/// </summary>
	public class EmptyView : ABaseView
	{
        private Label _mLabel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

        /// <summary>
        /// InitializeComponent creates the label here, and SetNode writes its text into it.
        /// </summary>
        public EmptyView()
		{
			InitializeComponent();
		}

		#region Dispose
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
		#endregion

		#region Основные функции

		public override void SetNode(SystemStateNode node)
        {
			base.SetNode(node);
			
			// Requires node.Params to be ScalarParams; any other type makes this cast throw.
			_mLabel.Text = ((ScalarParams)node.Params).Data;
			// Clearing the context menu leaves right-clicks on this view with no menu.
			ContextMenu = null;
        }
		#endregion

        #region InitializeComponent
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            this._mLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mLabel
            // 
            this._mLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._mLabel.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._mLabel.Location = new System.Drawing.Point(0, 0);
            this._mLabel.Name = "_mLabel";
            this._mLabel.Size = new System.Drawing.Size(304, 160);
            this._mLabel.TabIndex = 0;
            this._mLabel.Text = "mLabel";
            this._mLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // EmptyView
            // 
            this.Controls.Add(this._mLabel);
            this.Name = "EmptyView";
            this.Size = new System.Drawing.Size(304, 160);
            this.ResumeLayout(false);

        }
		#endregion
	}
}
