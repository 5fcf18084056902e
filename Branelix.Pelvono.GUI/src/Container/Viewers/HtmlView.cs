using System.Windows.Forms;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Данный вид предназначен для представления текстовой информации.
	/// </summary>
	public class HtmlView : ABaseView
	{
		#region Private
        
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		#endregion

		#region Конструктор
        
		/// <summary>
		/// Инициализировать вид.
		/// </summary>
		public HtmlView()
		{
			// The view has no child controls of its own; the designer only sets its name.
			InitializeComponent();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is released; everything else is left to the base view.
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
            // 
            // HtmlView
            // 
            this.Name = "HtmlView";
		}
		#endregion
	}
}
