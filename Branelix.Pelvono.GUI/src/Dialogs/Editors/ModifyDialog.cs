/*
 * A Windows Forms dialog that creates or edits a client-side ModifyObject, shows its data in a
 * property table and saves it with a retry prompt. Each constructor builds the controls, gets the
 * object, attaches its GUI data to the table, and sizes the form from the height the GUI reports
 * for that object. OK saves and closes, Apply saves and stays open, and Cancel closes without
 * saving. Any other way of closing asks whether to save. A small struct holds a criterion number
 * with arrays of parameter names and default values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OracleClient;
using System.Reflection;
using log4net;

using Branelix.Auxiliary;
using Branelix.Tools.Components.ModifyControl;
using Branelix.Pelvono.GUI.Objects;

using Branelix.Zalsazo.GUI;
using Branelix.Zalsazo.LogicalRepresentation;


using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;


using Branelix.Zalsazo.Client.Objects;
using ClObj = Branelix.Zalsazo.Client.Objects;

namespace Branelix.Pelvono.GUI.Dialogs.Editors
{
	/// <summary>
	/// Диалог создания и редактирования объекта.
	/// </summary>
	public class ModifyDialog : System.Windows.Forms.Form
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private Branelix.Tools.Components.ModifyControl.PropertyTable _propertyTable;
		private System.Windows.Forms.Button _butCancel;
		private System.Windows.Forms.Button _butOk;
		private System.Windows.Forms.Button _butApply;
		private System.Windows.Forms.Label _labTitle;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container _components = null;
        /// <summary>
        /// Cleared by OK and Cancel so the Closing handler skips its save question for those paths.
        /// </summary>
        private Boolean _needToAskQuestionOnExit = true;

        /// <summary>
        /// Конструктор, создающий новый обьект
        /// </summary>
        /// <param name="objectType"></param>
		public ModifyDialog(System.Type objectType)
		{
			InitializeComponent();

			// The type must have a public parameterless constructor and derive from ModifyObject,
			// or this line throws.
			MModifyObject = (ClObj.ModifyObject) objectType.GetConstructor(System.Type.EmptyTypes).Invoke(null); 

			ModifyObjectGui.Data(MModifyObject).AttachToPropertyTable(_propertyTable);

			_labTitle.Text = MModifyObject.NewTitle;
			Text = MModifyObject.Title;
			_propertyTable.Height = ModifyObjectGui.Height(MModifyObject);
			// The extra 130 pixels leave room for the title above the table and the buttons below
			// it; a table height of 152 gives a form height of 282.
			Height = ModifyObjectGui.Height(MModifyObject) + 130;
		}

        /// <summary>
        /// Конструктор, модифицирующий обьект
        /// </summary>
        /// <param name="inObject"></param>
		public ModifyDialog(ClObj.ModifyObject inObject)
		{
			InitializeComponent();

			MModifyObject = inObject;

			ModifyObjectGui.Data(MModifyObject).AttachToPropertyTable(_propertyTable);

			// Differs from the other constructor only in using ChangeTitle instead of NewTitle.
			_labTitle.Text = MModifyObject.ChangeTitle;
			Text = MModifyObject.Title;
			_propertyTable.Height = ModifyObjectGui.Height(MModifyObject);
			Height = ModifyObjectGui.Height(MModifyObject) + 130;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(_components != null)
				{
					_components.Dispose();
				}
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ModifyDialog));
            this._propertyTable = new Branelix.Tools.Components.ModifyControl.PropertyTable();
            this._butCancel = new System.Windows.Forms.Button();
            this._butOk = new System.Windows.Forms.Button();
            this._butApply = new System.Windows.Forms.Button();
            this._labTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _propertyTable
            // 
            this._propertyTable.AutoFitWidth = true;
            this._propertyTable.DataSource = null;
            this._propertyTable.DockPadding.Left = 10;
            this._propertyTable.DockPadding.Right = 10;
            this._propertyTable.Location = new System.Drawing.Point(0, 44);
            this._propertyTable.Name = "_";
            this._propertyTable.Size = new System.Drawing.Size(400, 152);
            this._propertyTable.TabIndex = 0;
            // 
            // _butCancel
            // 
            this._butCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._butCancel.Location = new System.Drawing.Point(296, 204);
            this._butCancel.Name = "_butCancel";
            this._butCancel.Size = new System.Drawing.Size(92, 28);
            this._butCancel.TabIndex = 1;
            this._butCancel.Text = "Отмена";
            this._butCancel.Click += new System.EventHandler(this.butCancel_Click);
            // 
            // _butOk
            // 
            this._butOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._butOk.Location = new System.Drawing.Point(96, 204);
            this._butOk.Name = "_butOk";
            this._butOk.Size = new System.Drawing.Size(92, 28);
            this._butOk.TabIndex = 2;
            this._butOk.Text = "OK";
            this._butOk.Click += new System.EventHandler(this.butOK_Click);
            // 
            // _butApply
            // 
            this._butApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._butApply.Location = new System.Drawing.Point(196, 204);
            this._butApply.Name = "_butApply";
            this._butApply.Size = new System.Drawing.Size(92, 28);
            this._butApply.TabIndex = 3;
            this._butApply.Text = "Применить";
            this._butApply.Click += new System.EventHandler(this.butApply_Click);
            // 
            // _labTitle
            // 
            this._labTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._labTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this._labTitle.Location = new System.Drawing.Point(12, 8);
            this._labTitle.Name = "_labTitle";
            this._labTitle.Size = new System.Drawing.Size(372, 28);
            this._labTitle.TabIndex = 4;
            this._labTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ModifyDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(398, 240);
            this.Controls.Add(this._labTitle);
            this.Controls.Add(this._butApply);
            this.Controls.Add(this._butOk);
            this.Controls.Add(this._butCancel);
            this.Controls.Add(this._propertyTable);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModifyDialog";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MetricsModify_Closing);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Сохранить объект
        /// </summary>
        public void Save()
        {
            // Repeats Save(true) until it succeeds or the user chooses Cancel in the retry prompt,
            // logging each failure. Choosing Cancel returns normally with nothing saved, so
            // butOK_Click still closes the dialog afterwards.
            bool retry = true;

            while (retry)
            {
                try
                {
                    MModifyObject.Save(true);
                    retry = false;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                    if (SystemMessage.RetryOnError("Ошибка при сохранении данных! \nВозможно отсутсвует связь с сервером.")
                        == DialogResult.Cancel)
                    {
                        retry = false;
                    }

                }
            }
        }

        private void MetricsModify_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_needToAskQuestionOnExit)
            {
                // Yes saves before closing and No closes without saving. The close itself is never
                // cancelled because e.Cancel is not set.
                if (System.Windows.Forms.MessageBox.Show("Сохранить?", "Закрытие диалога", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Редактируемый обьект на клиенте 
        /// </summary>
        public ClObj.ModifyObject MModifyObject;

        /// <summary>
        /// Обработчик кнопки Отмена
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butCancel_Click(object sender, EventArgs e)
        {
            // Clearing the flag first stops the Closing handler from asking to save what the user
            // chose to discard.
            _needToAskQuestionOnExit = false;
            Close();
        }

        private void butApply_Click(object sender, System.EventArgs e)
        {
            // The flag stays set, so a later close by other means still asks whether to save.
            Save();
        }

        private void butOK_Click(object sender, System.EventArgs e)
        {
            Save();
            // Cleared after Save so the close that follows does not ask to save again.
            _needToAskQuestionOnExit = false;
            Close();
        }    
	}

	/// <summary>
	/// Структура, описывающая управляющие параметры критерия
	/// </summary>
	internal struct ReportConfigData 
	{
		public string CritNumber;
		public string[] ParamName;
		public string[] DefaultValue;

		public ReportConfigData(string num, string[] names, string[] values) 
		{
			// Stores the given array references as they are; the arrays are not copied.
			CritNumber = num;
			ParamName = names;
			DefaultValue = values;
		}
	}
}
