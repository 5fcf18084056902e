/*
 * A form with no control box shows a read-only table of new signals and drives SignalTableData.
 * SetNewSource binds or refreshes the table and shows the form only while the table has rows. The
 * refresh checkbox calls StartAll or StopAll and disables OK while it is ticked. OK hides the
 * form, accepts all signals and calls StartAll.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Data;

namespace Branelix.Pelvono.GUI.Dialogs
{
	public class SignalsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel _panel1;
		private Branelix.Tools.Components.TableControl.TableControl _table;
		private System.Windows.Forms.Button _btOk;
		private System.Windows.Forms.CheckBox _refreshCheckBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;

		public SignalsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( _components != null )
					_components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalsDialog));
			this._panel1 = new System.Windows.Forms.Panel();
			this._refreshCheckBox = new System.Windows.Forms.CheckBox();
			this._btOk = new System.Windows.Forms.Button();
			this._table = new Branelix.Tools.Components.TableControl.TableControl();
			this._panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._table)).BeginInit();
			this.SuspendLayout();
			// 
			// _panel1
			// 
			this._panel1.Controls.Add(this._refreshCheckBox);
			this._panel1.Controls.Add(this._btOk);
			this._panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._panel1.Location = new System.Drawing.Point(0, 432);
			this._panel1.Name = "_panel1";
			this._panel1.Size = new System.Drawing.Size(576, 117);
			this._panel1.TabIndex = 0;
			// 
			// _refreshCheckBox
			// 
			this._refreshCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
			this._refreshCheckBox.Location = new System.Drawing.Point(166, 12);
			this._refreshCheckBox.Name = "_refreshCheckBox";
			this._refreshCheckBox.Size = new System.Drawing.Size(282, 35);
			this._refreshCheckBox.TabIndex = 1;
			this._refreshCheckBox.Text = "Обновлять список сигналов";
			this._refreshCheckBox.CheckedChanged += new System.EventHandler(this.RefreshCheckBox_CheckedChanged);
			// 
			// _btOk
			// 
			this._btOk.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
			this._btOk.Location = new System.Drawing.Point(243, 58);
			this._btOk.Name = "_btOk";
			this._btOk.Size = new System.Drawing.Size(126, 36);
			this._btOk.TabIndex = 0;
			this._btOk.Text = "ОК";
			this._btOk.Click += new System.EventHandler(this.btOK_Click);
			// 
			// _table
			// 
			this._table.Dock = System.Windows.Forms.DockStyle.Fill;
			this._table.Location = new System.Drawing.Point(0, 0);
			this._table.Name = "_table";
			this._table.ShowGroupDropArea = true;
			this._table.Size = new System.Drawing.Size(576, 432);
			this._table.TabIndex = 1;
			this._table.TableDescriptor.AllowEdit = false;
			this._table.TableDescriptor.AllowNew = false;
			this._table.TableDescriptor.AllowRemove = false;
			// 
			// SignalsDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(8, 19);
			this.ClientSize = new System.Drawing.Size(576, 549);
			this.ControlBox = false;
			this.Controls.Add(this._table);
			this.Controls.Add(this._panel1);
			this.Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
			this.Name = "SignalsDialog";
			this.Text = "Новые сигналы.";
			this._panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._table)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The first non-empty table becomes DataSource, and later ones go through
		/// UpdateDataSource. An empty table leaves the old rows bound but hides the form.
		/// </summary>
		public void SetNewSource(DataTable dt)
		{
			bool hasNewSignals = dt.Rows.Count > 0;
			if (hasNewSignals)
				if (_table.DataSource==null)
					_table.DataSource = dt;
				else
					_table.UpdateDataSource(dt);

			// Ticking the box while hidden fires CheckedChanged, which disables OK and calls
			// StartAll. Example: 3 rows arriving while hidden, box ticked, form shown.
			if (hasNewSignals && !Visible)
				_refreshCheckBox.Checked = true;

			Visible = hasNewSignals;
		}

		private void btOK_Click(object sender, System.EventArgs e)
		{
			Visible = false;
            // Signals are accepted before StartAll runs again.
            SignalTableData.Signals.AcceptAll();
            SignalTableData.StartAll();
        }

		private void RefreshCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// OK stays disabled while ticked, so the user must untick, which calls StopAll, before
			// confirming.
			if (_refreshCheckBox.Checked)
			{
				_btOk.Enabled = false;
                SignalTableData.StartAll();
			}
			else
			{
                SignalTableData.StopAll();
				_btOk.Enabled = true;
			}
		}
	}
}
