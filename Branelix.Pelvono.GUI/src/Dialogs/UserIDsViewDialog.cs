/*
 * Shows, in a read-only grid, the distinct rows of FRC_USERGROUPS_VIEW whose CLGROUPID equals the
 * given id. The constructor configures the grid and then fills it from a single request sent
 * through GlobalSettings.Sdbc. A failed request is reported in a message box and leaves the grid
 * empty, and the OK button closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.Tools;

namespace Branelix.Pelvono.GUI.Dialogs
{
	/// <summary>
	/// Summary description for UserIDsViewDialog.
	/// </summary>
	internal class UserIDsViewDialog : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button _butOk;
        private System.Windows.Forms.DataGridView _userIDsDataGridView;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

		/// <summary>
		/// InitializeComponent must run first because InitializeTable and FillTable use the grid it
		/// creates.
		/// </summary>
		public UserIDsViewDialog(string userId)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            InitializeTable();
            FillTable(userId);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_components != null)
				{
					_components.Dispose();
				}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserIDsViewDialog));
            this._butOk = new System.Windows.Forms.Button();
            this._userIDsDataGridView = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this._userIDsDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // _butOk
            // 
            resources.ApplyResources(this._butOk, "_butOk");
            this._butOk.Name = "_butOk";
            this._butOk.Click += new System.EventHandler(this.butCancel_Click);
            // 
            // _userIDsDataGridView
            // 
            resources.ApplyResources(this._userIDsDataGridView, "_userIDsDataGridView");
            this._userIDsDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this._userIDsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._userIDsDataGridView.Name = "_userIDsDataGridView";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._userIDsDataGridView);
            this.Controls.Add(this._butOk);
            this.Name = "UserIDsViewDialog";
            ((System.ComponentModel.ISupportInitialize)(this._userIDsDataGridView)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
		
		private void InitializeTable()
		{
            _userIDsDataGridView.AllowUserToAddRows = false;
            _userIDsDataGridView.AllowUserToDeleteRows = false;
            _userIDsDataGridView.AllowUserToResizeRows = false;
            _userIDsDataGridView.ReadOnly = true;
            _userIDsDataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            _userIDsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		}

		/// <summary>
		/// A null id leaves the grid empty; otherwise single quotes are doubled so the id can sit
		/// inside the quoted SQL literal.
		/// </summary>
		private void FillTable(string userId)
		{
			if(userId == null)
			{
				return;
			}

            string sql = "select distinct CLGROUPID, FIRMID, CLIENTCODE, USERDETAILS, FIRMNAME, FIRMINN from FRC_USERGROUPS_VIEW where CLGROUPID='" + userId.Replace("'", "''") + "'";

            // Names and types are paired by index with the six columns of the select list, all
            // read as strings.
            var names = new[]
                            {
                                "CLGROUPID",
                                "FIRMID",
                                "CLIENTCODE",
                                "USERDETAILS",
                                "FIRMNAME",
                                "FIRMINN"
                            };
            var types = new[]
                            {
                                typeof (string),
                                typeof (string),
                                typeof (string),
                                typeof (string),
                                typeof (string),
                                typeof (string)
                            };
            var sb = new SqlBranch(sql, names, types);
			// The request carries the query branch, the universal form id and the current user id
			// as text.
			var request = new XmlRequest(new[] {sb}, GlobalSettings.UniversalFormId, string.Format("{0}", GlobalSettings.UserId));
			try
			{
				DbResponse response = GlobalSettings.Sdbc.SendRequest(request);
				System.Data.DataTable table = response.Table;
                _userIDsDataGridView.DataSource = table;
                _userIDsDataGridView.Refresh();
			}
			catch (Exception e)
			{
				// The error is only shown; the dialog still opens with an empty grid.
				MessageBox.Show("Ошбика при запросе к базе данных. Обратитесь к разработчикам. " + e.Message, "Ошибка",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Wired to the OK button despite its name; it just closes the form.
		/// </summary>
		private void butCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
