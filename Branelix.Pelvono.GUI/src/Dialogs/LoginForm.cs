/*
 * Runs the login dialog: it loads saved connection settings from an XML file, lets the user pick a
 * market and authorizes against the database through a shared connector. On Load the settings are
 * deserialized, or left at constructor defaults if that fails, and then copied with app.config
 * values into GlobalSettings. The text box and combo box handlers keep GlobalSettings in step
 * while the user types. On login the choice and last user are written back to the same file, then
 * the connector authorizes, the user id is read from UG_USERS and a probe query checks rights on
 * the market. Callers read IsAuthorized or Sdbc after the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Configuration;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using log4net;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Auxiliary;

namespace Branelix.Pelvono.GUI.Dialogs
{
	/// <summary>
	/// Summary description for LoginForm.
	/// </summary>
	public class LoginForm : Form
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in the constructor so handlers have an object before Load, then replaced by the
        /// deserialized copy; the property grid edits this same instance, so grid changes are saved
        /// on the next login.
        /// </summary>
        private LoginSettings _settings;
        /// <summary>
        /// Stays null until a login attempt, and is set back to null when authorization, the user
        /// lookup or the rights probe fails.
        /// </summary>
        public IDbConnector Sdbc;
        private Button _butExit;
        private Button _butLogin;
        private Label _label1;
        private Label _label2;
        private ComboBox _marketComboBox;
        private TextBox _uLogin;
		public Label Label2;
        private PropertyGrid _pg;
        private Button _button1;
        private TextBox _uPass;
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private readonly System.ComponentModel.Container _components = null;

		public LoginForm()
		{
			InitializeComponent();
            _settings = new LoginSettings();
		}

        /// <summary>
        /// Returns -1 for a missing key (int.Parse(null) throws) or a non-integer value such as
        /// "abc", so callers get -1 and no exception.
        /// </summary>
        private int IntSetting(string key)
        {
            try
            {
                return int.Parse(ConfigurationManager.AppSettings[key]);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public bool IsAuthorized
        {
            get 
            {
                return Sdbc == null ? false : Sdbc.IsAuthorized;    
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (_components != null)
                    _components.Dispose();
			}
            base.Dispose(disposing);
		}

        /// <summary>
        /// Steps run in a fixed order: persist the choice, authorize, register the user, look up
        /// the user id, probe market rights, and only then close.
        /// </summary>
        private void butLogin_Click(object sender, EventArgs e)
        {
            // сохранить его, а также логин, который был введен
            _settings.Default = _marketComboBox.SelectedIndex;
            _settings.LastUser = _uLogin.Text;
            try
            {
                // The two parts are joined with no separator, so DataDir must already end with
                // one.
                string filename = GlobalSettings.DataDir + GlobalSettings.ConnectionSettingsFileName;
                Log.Debug("[savefile] сериализация настроек пользователя в файл '" + filename + "'");
                XmlSerializer serializer = new XmlSerializer(typeof(LoginSettings));
                TextWriter writer = new StreamWriter(filename);
                serializer.Serialize(writer, _settings);
                writer.Close();
            }
            catch (Exception ex)
            {
                // A failed save is only logged and the login attempt still goes ahead.
                Log.Error("[savefile] исключение во время сохранения выбора пользователя", ex);
            }

            try
            {
                GlobalSettings.UserLogin = _uLogin.Text;
                GlobalSettings.UserPasswd = _uPass.Text;
                // The combo box was filled in Markets order, so the selected index is the Markets
                // index; an index of -1 throws here and ends up in the catch below.
                GlobalSettings.Market = _settings.Markets[_marketComboBox.SelectedIndex];
                GlobalSettings.LoadMethod = _settings.LoadMethod;
                
                Log.Info("попытка авторизации пользователя '" + _uLogin.Text + "' на '" + GlobalSettings.Market.Name + "'");
                Sdbc = ZalsazoDbConnector.GetInstance();
                Sdbc.SetUserIdentity(GlobalSettings.UserLogin, GlobalSettings.UserPasswd);
                Sdbc.Authorize();

            }
            catch (Exception ex)
            {
                Log.Error("ошибка во время авторизации пользователя " + _uLogin.Text, ex);
            }

            // Covers both a refused authorization and any exception above, since Sdbc is then null
            // or not authorized.
            if (!IsAuthorized)
            {
                Sdbc = null;
                MessageBoxManager.Retry = "Повторить";
                MessageBoxManager.Cancel = "Отмена";
                // The Retry and Cancel captions are registered only around this one prompt and
                // unregistered after it.
                MessageBoxManager.Register();
                // Cancel closes the form; Retry leaves it open for another attempt with the same
                // inputs.
                if (SystemMessage.RetryOnError("Неудачная попытка авторизации.") == DialogResult.Cancel)
                {
                    Close();
                }
                MessageBoxManager.Unregister();
            }
            else
            {
                // Runs before the user id lookup; its failure is only logged and does not stop the
                // login.
                CheckUser();
                try
                {
                    // Matching ignores case on both sides, single quotes are doubled (O'Neil
                    // becomes O''Neil), and a null login is treated as empty.
                    var response = Sdbc.ExecuteSelectSql(string.Format("SELECT User_ID FROM PELVONO.UG_USERS WHERE LOWER(USER_CODE) = LOWER('{0}')", (GlobalSettings.UserLogin ?? string.Empty).Replace("'", "''")),
                        new string[] { "User_ID" }, new Type[] { typeof(int) });
                    // Any exception from the query or this cast goes to the catch below, which
                    // treats the user as unregistered.
                    GlobalSettings.UserId = (int)response.HashTable["User_ID"];
                }
                catch (Exception ex)
                {
                    Sdbc = null;
                    Log.Error("Пользователя '" + _uLogin.Text + "' нет в таблице UG_USERS", ex);
                    if (SystemMessage.RetryOnError("Незарегистрированный пользователь.") == DialogResult.Cancel)
                        Close();
                    // Returns without closing unless Cancel was chosen, so the user can try again.
                    return;
                }
                try
                {
                    // The result is ignored; the query is only a probe. Only DbXmlRequestError
                    // counts as missing rights, and any other exception propagates out of the
                    // handler.
                    Sdbc.ExecuteSelectSql("SELECT UserID FROM FRC_UserSettings WHERE USERID = 0", new string[] { "UserID" }, new Type[] { typeof(int) });
                }
                catch (DbXmlRequestError ex)
                {
                    Sdbc = null;
                    Log.Error("У пользователя '" + _uLogin.Text + "' нет прав на этот рынок", ex);
                    if (SystemMessage.RetryOnError("У вас нет прав для работы на этом рынке.") == DialogResult.Cancel)
                        Close();
                    return;
                }

                // Reached only after authorization, the id lookup and the rights probe have all
                // passed, leaving Sdbc set.
                Close();
            }
        }

        private void CheckUser()
        {
            try
            {
                // Wraps the call in an anonymous PL/SQL block, with quotes doubled as in the
                // lookup query.
                string sql = string.Format(@"begin pelvono.CheckUser('{0}'); end;", (_uLogin.Text ?? string.Empty).Replace("'", "''"));
                ZalsazoDbConnector.GetInstance().ExecuteQueries(new List<string> { sql });
            }
            catch (Exception ex)
            {
                // Logged at Info level only, so the login goes on.
                Log.Info(ex.Message);
            }
        }

        private void butExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills the form from saved settings and app.config and publishes the values to
        /// GlobalSettings before the user acts.
        /// </summary>
        private void LoginForm_Load(object sender, EventArgs e)
		{
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LoginSettings));
                Log.Debug("[fileload] читаю конфиг из " + GlobalSettings.DataDir + GlobalSettings.ConnectionSettingsFileName);
                TextReader reader = new StreamReader(GlobalSettings.DataDir + GlobalSettings.ConnectionSettingsFileName);
                // If reading or parsing fails, the catch leaves _settings at the constructor
                // defaults.
                _settings = (LoginSettings) serializer.Deserialize(reader);
                reader.Close();
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }
            _uLogin.Text = _settings.LastUser;
            // Setting Text raises the TextChanged handlers, so GlobalSettings also gets the last
            // user and an empty password here.
            _uPass.Text = "";
            _settings.CheckDefault();
            GlobalSettings.ConnectionTimeout = _settings.ConnectionTimeout;
            GlobalSettings.DbConnector = ConfigurationManager.AppSettings["DbConnector"];
            GlobalSettings.OraSid = ConfigurationManager.AppSettings["OraSID"];
            // Each of these becomes -1 when the key is missing or not an integer.
            GlobalSettings.SpreadRecNum = IntSetting("SpreadRecNum");
            GlobalSettings.DefaultGraphRefreshTime = IntSetting("GraphRefreshTime");
            GlobalSettings.DefaultTableMaxRecords = IntSetting("TableMaxRecords");
            GlobalSettings.DefaultTableRefreshTime = IntSetting("TableRefreshTime");
            GlobalSettings.DefaultGraphMaxPoints = IntSetting("GraphMaxPoints");
            GlobalSettings.PreLoginUrl = _settings.LoginUrl;
            GlobalSettings.LoginSendUrl = _settings.LoginSendUrl;
            GlobalSettings.RequestSendUrl = _settings.RequestSendUrl;
            GlobalSettings.AdminSchema = _settings.AdminSchema;
            GlobalSettings.ReportSendUrl = _settings.ReportSendUrl;
            GlobalSettings.ReportStopFormatUrl = _settings.ReportStopFormatUrl;
            GlobalSettings.NonStandardDealUrl = _settings.NonStandardDealUrl;
            GlobalSettings.NonStandardQueryUrl = _settings.NonStandardQueryUrl;
            GlobalSettings.NonStandardReportUrl = _settings.NonStandardReportUrl;
            GlobalSettings.ReportSecStopUrl = _settings.ReportSecStopUrl;
            // Clears the designer's sample items and adds names in Markets order, keeping combo
            // index equal to Markets index for later lookups.
            _marketComboBox.Items.Clear();
            foreach (var s in _settings.Markets)
                _marketComboBox.Items.Add(s.Name);
            try
            {
                // A stored Default the combo box rejects is ignored, and the selection stays as it
                // was.
                _marketComboBox.SelectedIndex = _settings.Default;
            }
            catch (Exception) { }
            GlobalSettings.UserLogin = _uLogin.Text;
            GlobalSettings.UserPasswd = _uPass.Text;
            GlobalSettings.Market = _settings.Markets[_marketComboBox.SelectedIndex];
            Log.Info("Диалог авторизации (Вход в систему)");
            _uPass.Select();
            // The collapsed height hides the property grid placed below the buttons; button1_Click
            // uses the same collapsed size.
            Size = new System.Drawing.Size(398, 197);
            _pg.SelectedObject = _settings;
            _pg.Refresh();
            // button1_Click is this button's only handler, so the grid toggle is hidden after
            // Load.
            _button1.Visible = false;
		}

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LoginForm));
            this._uLogin = new TextBox();
            this._uPass = new TextBox();
            this._label1 = new Label();
            this._label2 = new Label();
            this._butLogin = new Button();
            this._butExit = new Button();
            this._marketComboBox = new ComboBox();
            this.Label2 = new Label();
            this._pg = new PropertyGrid();
            this._button1 = new Button();
            this.SuspendLayout();
            // 
            // _uLogin
            // 
            this._uLogin.Location = new Point(128, 64);
            this._uLogin.Name = "_uLogin";
            this._uLogin.Size = new Size(410, 26);
            this._uLogin.TabIndex = 1;
            this._uLogin.Text = "admindb";
            this._uLogin.TextChanged += new EventHandler(this._uLogin_TextChanged);
            // 
            // _uPass
            // 
            this._uPass.ImeMode = ImeMode.NoControl;
            this._uPass.Location = new Point(128, 105);
            this._uPass.Name = "_uPass";
            this._uPass.PasswordChar = '*';
            this._uPass.Size = new Size(410, 26);
            this._uPass.TabIndex = 2;
            this._uPass.Text = "PASSWORD_PLACEHOLDER";
            this._uPass.TextChanged += new EventHandler(this._uPass_TextChanged);
            // 
            // _label1
            // 
            this._label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            this._label1.Location = new Point(19, 64);
            this._label1.Name = "_label1";
            this._label1.Size = new Size(96, 30);
            this._label1.TabIndex = 5;
            this._label1.Text = "Логин:";
            this._label1.TextAlign = ContentAlignment.MiddleRight;
            // 
            // _label2
            // 
            this._label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            this._label2.Location = new Point(19, 105);
            this._label2.Name = "_label2";
            this._label2.Size = new Size(96, 29);
            this._label2.TabIndex = 6;
            this._label2.Text = "Пароль:";
            this._label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // _butLogin
            // 
            this._butLogin.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            this._butLogin.Location = new Point(128, 137);
            this._butLogin.Name = "_butLogin";
            this._butLogin.Size = new Size(192, 35);
            this._butLogin.TabIndex = 3;
            this._butLogin.Text = "Авторизация";
            this._butLogin.Click += new EventHandler(this.butLogin_Click);
            // 
            // _butExit
            // 
            this._butExit.DialogResult = DialogResult.Cancel;
            this._butExit.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            this._butExit.Location = new Point(339, 137);
            this._butExit.Name = "_butExit";
            this._butExit.Size = new Size(199, 35);
            this._butExit.TabIndex = 4;
            this._butExit.Text = "Выход";
            this._butExit.Click += new EventHandler(this.butExit_Click);
            // 
            // _marketComboBox
            // 
            this._marketComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this._marketComboBox.Items.AddRange(new object[] {
            "dasd",
            "dsadas"});
            this._marketComboBox.Location = new Point(128, 18);
            this._marketComboBox.Name = "_marketComboBox";
            this._marketComboBox.Size = new Size(410, 28);
            this._marketComboBox.TabIndex = 0;
            this._marketComboBox.SelectedIndexChanged += new EventHandler(this._marketComboBox_SelectedIndexChanged);
            // 
            // Label2
            // 
            this.Label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            this.Label2.Location = new Point(26, 18);
            this.Label2.Name = "Label2";
            this.Label2.Size = new Size(96, 30);
            this.Label2.TabIndex = 9;
            this.Label2.Text = "Рынок:";
            this.Label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // _pg
            // 
            this._pg.Location = new Point(128, 178);
            this._pg.Name = "_pg";
            this._pg.Size = new Size(348, 290);
            this._pg.TabIndex = 14;
            this._pg.Visible = false;
            // 
            // _button1
            // 
            this._button1.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
            this._button1.ImageAlign = ContentAlignment.BottomLeft;
            this._button1.Location = new Point(482, 178);
            this._button1.Name = "_button1";
            this._button1.Size = new Size(58, 28);
            this._button1.TabIndex = 15;
            this._button1.Text = "...";
            this._button1.TextAlign = ContentAlignment.TopCenter;
            this._button1.UseVisualStyleBackColor = true;
            this._button1.Click += new EventHandler(this.button1_Click);
            // 
            // LoginForm
            // 
            this.AcceptButton = this._butLogin;
            this.AutoScaleBaseSize = new Size(8, 19);
            this.CancelButton = this._butExit;
            this.ClientSize = new Size(552, 269);
            this.Controls.Add(this._button1);
            this.Controls.Add(this._pg);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this._marketComboBox);
            this.Controls.Add(this._butExit);
            this.Controls.Add(this._butLogin);
            this.Controls.Add(this._label2);
            this.Controls.Add(this._label1);
            this.Controls.Add(this._uPass);
            this.Controls.Add(this._uLogin);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = FormUtils.DefaultFormIcon;
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Введите Ваш логин и пароль";
            this.Load += new EventHandler(this.LoginForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// Shows or hides the settings grid and sets the form height to match, 397 when shown and
        /// 197 when hidden.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            _pg.Visible = !_pg.Visible;
            if (!_pg.Visible)
            {
                Size = new System.Drawing.Size(398, 197);
            }
            else
            {
                Size = new System.Drawing.Size(398, 397);
            }
        }

        /// <summary>
        /// Keeps the saved last user and GlobalSettings in step with each edit and refreshes the
        /// grid that shows _settings.
        /// </summary>
        private void _uLogin_TextChanged(object sender, EventArgs e)
        {
            _settings.LastUser = _uLogin.Text;
            GlobalSettings.UserLogin = _uLogin.Text;
            _pg.Refresh();
        }

        private void _uPass_TextChanged(object sender, EventArgs e)
        {
            GlobalSettings.UserPasswd = _uPass.Text;
            _pg.Refresh();
        }

        /// <summary>
        /// Records the new choice as the saved default, which is written to the file on login.
        /// </summary>
        private void _marketComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _settings.Default = _marketComboBox.SelectedIndex;
            GlobalSettings.Market = _settings.Markets[_marketComboBox.SelectedIndex];
            _pg.Refresh();
        }
	}
}
