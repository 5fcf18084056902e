/*
 * Abstract base control for viewers bound to a SystemStateNode. SetNode stores the node and picks
 * the params the view works on: the node's own object, a fresh copy, or ones passed in by the
 * caller. ApplyParams keeps them in MParams for subclasses to extend. A context menu saves the
 * current params as the node's EtalonParams, and drops are forwarded to the hosting MainContainer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Syncfusion.Windows.Forms.Tools;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	public abstract class ABaseView : UserControl, IViewer
	{
		protected BaseParams MParams;
        protected ContextMenu contextMenu;
        protected MenuItem MenuItemStoreParams;
        protected SystemStateNode TreeNode;
        protected bool isDisplayed;

		protected ABaseView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        public virtual void SaveParams() { }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.MenuItemStoreParams = new System.Windows.Forms.MenuItem();
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItemStoreParams});
            // 
            // MenuItemStoreParams
            // 
            this.MenuItemStoreParams.Index = 0;
            this.MenuItemStoreParams.Text = "Сохранить как настройки  по умолчанию";
            this.MenuItemStoreParams.Click += new System.EventHandler(this.menuItemStoreParams_Click);
            // 
            // ABaseView
            // 
            this.AllowDrop = true;
            this.Name = "ABaseView";
            this.Size = new System.Drawing.Size(150, 130);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ABaseView_DragEnter);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ABaseView_DragDrop);

        }

        private void ABaseView_DragEnter(object sender, DragEventArgs e)
        {
            // A drag is accepted only when the view sits in a DockHost whose parent is a
            // MainContainer; otherwise the effect stays unset and the drop is refused.
            if (!(Parent is DockHost))
                return;
            if (!(Parent.Parent is MainContainer))
                return;
            e.Effect = DragDropEffects.All;
        }

        private void ABaseView_DragDrop(object sender, DragEventArgs e)
        {
            // This repeats the DragEnter parent check, then hands the drop to the container.
            if (!(Parent is DockHost))
                return;
            if (!(Parent.Parent is MainContainer))
                return;
            ((MainContainer)Parent.Parent).Container_DragDrop(sender, e);
        }

		public SystemStateNode GetNode()
		{
			return TreeNode;
		}

		public bool Iam(Guid page)
		{
			// If TreeNode is unset, GetNode() returns null, so reading Id throws and the catch
			// returns false.
			try 
			{
				return this.GetNode().Id == page;
			}
			catch (Exception) 
			{
				return false;
			}
		}


		public virtual void SetNode(SystemStateNode node)
		{
			SetNode(node, null);
		}

		public virtual void SetNode(SystemStateNode node, BaseParams @params)
		{
			TreeNode = node;
			if (@params == null)
			{
				// Workspace, trade-table and spread params are used by reference, so the view
				// shares the node's object; other types get their own copy.
				if ( 
					(node.Params is WorkspaceParams)    || 
					(node.Params is SecTradeTableParams)  || 
					(node.Params is SecSpreadParams)  
				   )
				{
					this.ApplyParams(node.Params);
				}
				else 
				{
					Type paramClass = node.Params.GetType();
					// This requires a public parameterless constructor; otherwise GetConstructor
					// returns null and Invoke throws.
					ConstructorInfo constructor = paramClass.GetConstructor(Type.EmptyTypes);
					MParams = (BaseParams) constructor.Invoke(null);
					node.Params.CopyTo(MParams);
					// Passing null keeps the copy just stored in MParams, while overrides still
					// get the call.
					ApplyParams(null);
				}
			}
			else
			{
				this.ApplyParams(@params);
			}
		}

		public virtual void ApplyParams(BaseParams inParams)
		{
			if (inParams != null)
			{
				MParams = inParams;
			}
		}

		public BaseParams Params
		{
			get { return MParams; }
		}

        public virtual bool IsDisplayed
        {
            get { return this.isDisplayed; }
            set { this.isDisplayed = value; }
        }

        protected void menuItemStoreParams_Click(object sender, EventArgs e)
        {
            if (SystemMessage.Question("Вы действительно хотите сохранить текущие настройки как настройки по умолчанию?") == DialogResult.Yes)
            {
                this.SaveParams();
                // SaveParams runs first so an override can write view state into MParams before
                // that same object, not a copy, becomes the node's default.
                this.TreeNode.EtalonParams = this.Params;
            }
        }
	}
}
