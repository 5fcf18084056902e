/*
 * Shows and edits a shared CurrentSettings object: the current board, security and participant, a
 * time moment and a time interval. Each of the first three has a checkbox that chooses between one
 * selected value and all values. RefreshPanel copies the settings into the controls, and the
 * checkbox and date handlers copy user edits back. The three "..." buttons open a modal
 * CurrentValuesDialog on the same settings object and then call RefreshPanel. The _suspendEvents
 * flag lets RefreshPanel fill the date pickers without their handler writing half-updated values
 * back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using static Branelix.Pelvono.GUI.Tools.GlobalSettings;

namespace Branelix.Pelvono.GUI.Container
{
	/// <summary>
	/// Панель текущих значений. 
	/// </summary>
	public class CurrentVarsPanel : UserControl
	{
		#region Поля
		private TextBox _textBoxCurSecurity;
		private TextBox _textBoxCurParticipant;
		private Button _buttonCurSecurity;
		private Button _buttonCurParticipant;

		private DateTimePicker _dateTimePickerCurTimeMoment;
		public DateTimePicker DateTimePickerCurTimeIntervalFrom;
		public DateTimePicker DateTimePickerCurTimeIntervalTo;

		private Label _labelCurTimeIntervalFrom;
		private Label _labelCurTimeIntervalTo;

		private GroupBox _grpBoxCurTimeMoment;
		private GroupBox _grpBoxCurTimeInterval;
		private GroupBox _grpBoxCurSecurity;
		private GroupBox _grpBoxCurParticipant;

		/// <summary>
		/// Assigned from outside and handed to CurrentValuesDialog as is; RefreshPanel and the
		/// checkbox handlers do nothing while it is null.
		/// </summary>
		public CurrentSettings CurrentSettings;
		private CheckBox _securityCheckBox;
		private CheckBox _participantCheckBox;

		private GroupBox _groupBoxCurBoard;
		private TextBox _textBoxCurBoard;
		private Button _buttonCurBoard;
		private CheckBox _boardCheckBox;

		// Сигнализирует о том, что события ввода-вывода в данный момент приостановлены
		private bool _suspendEvents;

		private readonly System.ComponentModel.Container _components = null;
		#endregion



		#region Конструктор
		/// <summary>
		/// Конструктор. Создает новый экземпляр класса <see cref="CurrentVarsPanel"/>.
		/// </summary>
		public CurrentVarsPanel()
		{
			InitializeComponent();
		}
		#endregion Конструктор



		#region Закрытый метод Dispose(bool) - деструктор
		/// <summary>
		/// Деструктор. Очищает использованные ресурсы.
		/// </summary>
		/// <param name="disposing"><c>true</c> - если необходимо освободить управляемые
		/// ресурсы (действие по умолчанию), <c>false</c> - если требуется освобождение
		/// только неуправляемых ресурсов.</param>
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
		#endregion Закрытый метод Dispose(bool) - деструктор



		#region Закрытый метод InitializeComponent() - создает стандартные компоненты
		/// <summary>
		/// Docked groups stack in reverse order of Controls.Add, so the board group, added last,
		/// sits on top. Below it come the hidden time moment group, then the interval, security and
		/// participant groups, matching Y locations 0, 40, 80, 144 and 184.
		/// </summary>
		private void InitializeComponent()
		{
			_textBoxCurSecurity = new TextBox();
            _textBoxCurParticipant = new TextBox();
            _buttonCurSecurity = new Button();
            _buttonCurParticipant = new Button();
            _dateTimePickerCurTimeMoment = new DateTimePicker();
            DateTimePickerCurTimeIntervalFrom = new DateTimePicker();
            DateTimePickerCurTimeIntervalTo = new DateTimePicker();
            _labelCurTimeIntervalFrom = new Label();
            _labelCurTimeIntervalTo = new Label();
            _grpBoxCurTimeMoment = new GroupBox();
            _grpBoxCurTimeInterval = new GroupBox();
            _grpBoxCurSecurity = new GroupBox();
            _securityCheckBox = new CheckBox();
            _grpBoxCurParticipant = new GroupBox();
            _participantCheckBox = new CheckBox();
            _groupBoxCurBoard = new GroupBox();
            _boardCheckBox = new CheckBox();
            _textBoxCurBoard = new TextBox();
            _buttonCurBoard = new Button();
            _grpBoxCurTimeMoment.SuspendLayout();
            _grpBoxCurTimeInterval.SuspendLayout();
            _grpBoxCurSecurity.SuspendLayout();
            _grpBoxCurParticipant.SuspendLayout();
            _groupBoxCurBoard.SuspendLayout();
            SuspendLayout();
            // 
            // _textBoxCurSecurity
            // 
            _textBoxCurSecurity.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right);
            _textBoxCurSecurity.Location = new System.Drawing.Point(20, 16);
            _textBoxCurSecurity.Name = "_textBoxCurSecurity";
            _textBoxCurSecurity.ReadOnly = true;
            _textBoxCurSecurity.Size = new System.Drawing.Size(236, 20);
            _textBoxCurSecurity.TabIndex = 2;
            _textBoxCurSecurity.ShortcutsEnabled = false;
            _textBoxCurSecurity.Text = "textBoxCurSecurity";
            // 
            // _textBoxCurParticipant
            // 
            _textBoxCurParticipant.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right);
            _textBoxCurParticipant.Location = new System.Drawing.Point(20, 16);
            _textBoxCurParticipant.Name = "_textBoxCurParticipant";
            _textBoxCurParticipant.ReadOnly = true;
            _textBoxCurParticipant.Size = new System.Drawing.Size(236, 20);
            _textBoxCurParticipant.TabIndex = 3;
            _textBoxCurParticipant.ShortcutsEnabled = false;
            _textBoxCurParticipant.Text = "textBoxCurParticipant";
            // 
            // _buttonCurSecurity
            // 
            _buttonCurSecurity.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            _buttonCurSecurity.Location = new System.Drawing.Point(256, 16);
            _buttonCurSecurity.Name = "_buttonCurSecurity";
            _buttonCurSecurity.Size = new System.Drawing.Size(22, 20);
            _buttonCurSecurity.TabIndex = 8;
            _buttonCurSecurity.Text = "...";
            _buttonCurSecurity.Click += new System.EventHandler(buttonCurSecurity_Click);
            // 
            // _buttonCurParticipant
            // 
            _buttonCurParticipant.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            _buttonCurParticipant.Location = new System.Drawing.Point(256, 16);
            _buttonCurParticipant.Name = "_buttonCurParticipant";
            _buttonCurParticipant.Size = new System.Drawing.Size(22, 20);
            _buttonCurParticipant.TabIndex = 0;
            _buttonCurParticipant.Text = "...";
            _buttonCurParticipant.Click += new System.EventHandler(buttonCurParticipant_Click);
            // 
            // _dateTimePickerCurTimeMoment
            // 
            _dateTimePickerCurTimeMoment.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right);
            _dateTimePickerCurTimeMoment.CustomFormat = "dd.MM.yyyy";
            _dateTimePickerCurTimeMoment.Format = DateTimePickerFormat.Custom;
            _dateTimePickerCurTimeMoment.Location = new System.Drawing.Point(4, 16);
            _dateTimePickerCurTimeMoment.Name = "_dateTimePickerCurTimeMoment";
            _dateTimePickerCurTimeMoment.Size = new System.Drawing.Size(276, 20);
            _dateTimePickerCurTimeMoment.TabIndex = 12;
            _dateTimePickerCurTimeMoment.ValueChanged += new System.EventHandler(dateTimePickerCurTime_ValueChanged);
            // 
            // DateTimePickerCurTimeIntervalFrom
            // 
            DateTimePickerCurTimeIntervalFrom.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right);
            DateTimePickerCurTimeIntervalFrom.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            DateTimePickerCurTimeIntervalFrom.Format = DateTimePickerFormat.Custom;
            DateTimePickerCurTimeIntervalFrom.Location = new System.Drawing.Point(20, 16);
            DateTimePickerCurTimeIntervalFrom.Name = "DateTimePickerCurTimeIntervalFrom";
            DateTimePickerCurTimeIntervalFrom.Size = new System.Drawing.Size(260, 20);
            DateTimePickerCurTimeIntervalFrom.TabIndex = 9;
            DateTimePickerCurTimeIntervalFrom.ValueChanged += new System.EventHandler(dateTimePickerCurTime_ValueChanged);
            // 
            // DateTimePickerCurTimeIntervalTo
            // 
            DateTimePickerCurTimeIntervalTo.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right);
            DateTimePickerCurTimeIntervalTo.CustomFormat = "dd.MM.yyyy";
            DateTimePickerCurTimeIntervalTo.Format = DateTimePickerFormat.Custom;
            DateTimePickerCurTimeIntervalTo.Location = new System.Drawing.Point(20, 40);
            DateTimePickerCurTimeIntervalTo.Name = "DateTimePickerCurTimeIntervalTo";
            DateTimePickerCurTimeIntervalTo.Size = new System.Drawing.Size(260, 20);
            DateTimePickerCurTimeIntervalTo.TabIndex = 9;
            DateTimePickerCurTimeIntervalTo.ValueChanged += new System.EventHandler(dateTimePickerCurTime_ValueChanged);
            // 
            // _labelCurTimeIntervalFrom
            // 
            _labelCurTimeIntervalFrom.Location = new System.Drawing.Point(4, 16);
            _labelCurTimeIntervalFrom.Name = "_labelCurTimeIntervalFrom";
            _labelCurTimeIntervalFrom.Size = new System.Drawing.Size(18, 16);
            _labelCurTimeIntervalFrom.TabIndex = 10;
            _labelCurTimeIntervalFrom.Text = "с";
            _labelCurTimeIntervalFrom.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _labelCurTimeIntervalTo
            // 
            _labelCurTimeIntervalTo.Location = new System.Drawing.Point(4, 40);
            _labelCurTimeIntervalTo.Name = "_labelCurTimeIntervalTo";
            _labelCurTimeIntervalTo.Size = new System.Drawing.Size(18, 16);
            _labelCurTimeIntervalTo.TabIndex = 11;
            _labelCurTimeIntervalTo.Text = "по";
            _labelCurTimeIntervalTo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _grpBoxCurTimeMoment
            // 
            _grpBoxCurTimeMoment.Controls.Add(_dateTimePickerCurTimeMoment);
            _grpBoxCurTimeMoment.Dock = DockStyle.Top;
            _grpBoxCurTimeMoment.Location = new System.Drawing.Point(0, 40);
            _grpBoxCurTimeMoment.Name = "_grpBoxCurTimeMoment";
            _grpBoxCurTimeMoment.Size = new System.Drawing.Size(284, 40);
            _grpBoxCurTimeMoment.TabIndex = 13;
            _grpBoxCurTimeMoment.TabStop = false;
            _grpBoxCurTimeMoment.Text = "Текущий момент времени";
            _grpBoxCurTimeMoment.Visible = false;
            // 
            // _grpBoxCurTimeInterval
            // 
            _grpBoxCurTimeInterval.Controls.Add(DateTimePickerCurTimeIntervalFrom);
            _grpBoxCurTimeInterval.Controls.Add(DateTimePickerCurTimeIntervalTo);
            _grpBoxCurTimeInterval.Controls.Add(_labelCurTimeIntervalFrom);
            _grpBoxCurTimeInterval.Controls.Add(_labelCurTimeIntervalTo);
            _grpBoxCurTimeInterval.Dock = DockStyle.Top;
            _grpBoxCurTimeInterval.Location = new System.Drawing.Point(0, 80);
            _grpBoxCurTimeInterval.Name = "_grpBoxCurTimeInterval";
            _grpBoxCurTimeInterval.Size = new System.Drawing.Size(284, 64);
            _grpBoxCurTimeInterval.TabIndex = 0;
            _grpBoxCurTimeInterval.TabStop = false;
            _grpBoxCurTimeInterval.Text = "Текущий интервал времени";
            // 
            // _grpBoxCurSecurity
            // 
            _grpBoxCurSecurity.Controls.Add(_securityCheckBox);
            _grpBoxCurSecurity.Controls.Add(_textBoxCurSecurity);
            _grpBoxCurSecurity.Controls.Add(_buttonCurSecurity);
            _grpBoxCurSecurity.Dock = DockStyle.Top;
            _grpBoxCurSecurity.Location = new System.Drawing.Point(0, 144);
            _grpBoxCurSecurity.Name = "_grpBoxCurSecurity";
            _grpBoxCurSecurity.Size = new System.Drawing.Size(284, 40);
            _grpBoxCurSecurity.TabIndex = 0;
            _grpBoxCurSecurity.TabStop = false;
            _grpBoxCurSecurity.Text = "Текущий инструмент";
            // 
            // _securityCheckBox
            // 
            _securityCheckBox.Location = new System.Drawing.Point(3, 15);
            _securityCheckBox.Name = "_securityCheckBox";
            _securityCheckBox.Size = new System.Drawing.Size(16, 24);
            _securityCheckBox.TabIndex = 9;
            _securityCheckBox.CheckedChanged += new System.EventHandler(this.securityCheckBox_CheckedChanged);
            // 
            // _grpBoxCurParticipant
            // 
            _grpBoxCurParticipant.Controls.Add(_participantCheckBox);
            _grpBoxCurParticipant.Controls.Add(_buttonCurParticipant);
            _grpBoxCurParticipant.Controls.Add(_textBoxCurParticipant);
            _grpBoxCurParticipant.Dock = DockStyle.Top;
            _grpBoxCurParticipant.Location = new System.Drawing.Point(0, 184);
            _grpBoxCurParticipant.Name = "_grpBoxCurParticipant";
            _grpBoxCurParticipant.Size = new System.Drawing.Size(284, 40);
            _grpBoxCurParticipant.TabIndex = 0;
            _grpBoxCurParticipant.TabStop = false;
            _grpBoxCurParticipant.Text = "Текущий участник";
            // 
            // _participantCheckBox
            // 
            _participantCheckBox.Location = new System.Drawing.Point(3, 15);
            _participantCheckBox.Name = "_participantCheckBox";
            _participantCheckBox.Size = new System.Drawing.Size(16, 24);
            _participantCheckBox.TabIndex = 4;
            _participantCheckBox.CheckedChanged += new System.EventHandler(this.participantCheckBox_CheckedChanged);
            // 
            // _groupBoxCurBoard
            // 
            _groupBoxCurBoard.Controls.Add(_boardCheckBox);
            _groupBoxCurBoard.Controls.Add(_textBoxCurBoard);
            _groupBoxCurBoard.Controls.Add(_buttonCurBoard);
            _groupBoxCurBoard.Dock = DockStyle.Top;
            _groupBoxCurBoard.Location = new System.Drawing.Point(0, 0);
            _groupBoxCurBoard.Name = "_groupBoxCurBoard";
            _groupBoxCurBoard.Size = new System.Drawing.Size(284, 40);
            _groupBoxCurBoard.TabIndex = 10;
            _groupBoxCurBoard.TabStop = false;
            _groupBoxCurBoard.Text = "Текущий режим торгов";
            // 
            // _boardCheckBox
            // 
            _boardCheckBox.AutoSize = true;
            _boardCheckBox.Location = new System.Drawing.Point(3, 19);
            _boardCheckBox.Name = "_boardCheckBox";
            _boardCheckBox.Size = new System.Drawing.Size(15, 14);
            _boardCheckBox.TabIndex = 3;
            _boardCheckBox.UseVisualStyleBackColor = true;
            _boardCheckBox.CheckedChanged += new System.EventHandler(this.boardCheckBox_CheckedChanged);
            // 
            // _textBoxCurBoard
            // 
            _textBoxCurBoard.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right);
            _textBoxCurBoard.Location = new System.Drawing.Point(20, 16);
            _textBoxCurBoard.Name = "_textBoxCurBoard";
            _textBoxCurBoard.ReadOnly = true;
            _textBoxCurBoard.Size = new System.Drawing.Size(236, 20);
            _textBoxCurBoard.TabIndex = 2;
            _textBoxCurBoard.ShortcutsEnabled = false;
            _textBoxCurBoard.Text = "textBoxCurBoard";
            // 
            // _buttonCurBoard
            // 
            _buttonCurBoard.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            _buttonCurBoard.Location = new System.Drawing.Point(256, 16);
            _buttonCurBoard.Name = "_buttonCurBoard";
            _buttonCurBoard.Size = new System.Drawing.Size(22, 20);
            _buttonCurBoard.TabIndex = 0;
            _buttonCurBoard.Text = "...";
            _buttonCurBoard.Click += new System.EventHandler(this.buttonCurBoard_Click);
            // 
            // CurrentVarsPanel
            // 
            Controls.Add(_grpBoxCurParticipant);
            Controls.Add(_grpBoxCurSecurity);
            Controls.Add(_grpBoxCurTimeInterval);
            Controls.Add(_grpBoxCurTimeMoment);
            Controls.Add(_groupBoxCurBoard);
            Name = "CurrentVarsPanel";
            Size = new System.Drawing.Size(284, 224);
            _grpBoxCurTimeMoment.ResumeLayout(false);
            _grpBoxCurTimeInterval.ResumeLayout(false);
            _grpBoxCurSecurity.ResumeLayout(false);
            _grpBoxCurSecurity.PerformLayout();
            _grpBoxCurParticipant.ResumeLayout(false);
            _grpBoxCurParticipant.PerformLayout();
            _groupBoxCurBoard.ResumeLayout(false);
            _groupBoxCurBoard.PerformLayout();
            ResumeLayout(false);
		}
		#endregion


		#region Публичный метод RefreshPanel() - обновление панели текущих значений
		/// <summary>
		/// Обновляет текущие значения на панели в соответствии с объектом <see cref="CurrentSettings"/>.
		/// </summary>
		public void RefreshPanel()
		{
			// Set before any picker changes, because assigning _dateTimePickerCurTimeMoment.Value
			// fires dateTimePickerCurTime_ValueChanged. That handler would write the pickers' old
			// From and To into CurrentSettings before the next two lines read them.
			_suspendEvents = true;

			if (CurrentSettings != null)
			{
				// Checked means a single board is chosen, so it is the inverse of
				// CurrentBoardsAll.
				_boardCheckBox.Checked = !CurrentSettings.CurrentBoardsAll;
				// Assigning Checked raises CheckedChanged only when the state changes. The direct
				// call refreshes the text box also when the state is unchanged but CurrentSettings
				// names a different board. These handlers ignore _suspendEvents, so they may run
				// twice here.
				boardCheckBox_CheckedChanged(null, null);

				_securityCheckBox.Checked = !CurrentSettings.CurrentSecurityAll;
				// The handler may uncheck the box again when CurrentSecurityId is empty, which
				// turns CurrentSecurityAll back to true.
				securityCheckBox_CheckedChanged(null, null);

				_participantCheckBox.Checked = !CurrentSettings.CurrentParticipantAll;
				participantCheckBox_CheckedChanged(null, null);

				_dateTimePickerCurTimeMoment.Value = CurrentSettings.CurrentTimeMoment;
				DateTimePickerCurTimeIntervalFrom.Value = CurrentSettings.CurrentTimeIntervalFrom;
				DateTimePickerCurTimeIntervalTo.Value = CurrentSettings.CurrentTimeIntervalTo;
			}

			_suspendEvents = false;
		}
		#endregion Публичный метод RefreshPanel() - обновление панели текущих значений



		#region Закрытый метод buttonCurSecurity_Click (object, EventArgs) - кнопка установки текущего инструмента
		/// <summary>
		/// Вызывается при нажатии на кнопку установки текущего инструмента.
		/// </summary>
		private void buttonCurSecurity_Click(object sender, EventArgs e)
		{
			// The dialog edits the same CurrentSettings instance. RefreshPanel then shows whatever
			// it holds, whatever the dialog result was.
			CurrentValuesDialog dlg = new CurrentValuesDialog(ChooseCurrentDialogMode.Security, CurrentSettings);
			dlg.ShowDialog();
			RefreshPanel();
		}
		#endregion Закрытый метод buttonCurSecurity_Click (object, EventArgs) - кнопка установки текущего инструмента



		#region Закрытый метод buttonCurParticipant_Click (object, EventArgs) - кнопка установки текущего участника
		/// <summary>
		/// Вызывается при нажатии на кнопку установки текущего участника.
		/// </summary>
		private void buttonCurParticipant_Click(object sender, EventArgs e)
		{
			CurrentValuesDialog dlg = new CurrentValuesDialog(ChooseCurrentDialogMode.Participant, CurrentSettings);
			dlg.ShowDialog();
			RefreshPanel();
		}
		#endregion Закрытый метод buttonCurParticipant_Click (object, EventArgs) - кнопка установки текущего участника



		private void buttonCurBoard_Click(object sender, EventArgs e)
		{
			CurrentValuesDialog dlg = new CurrentValuesDialog(ChooseCurrentDialogMode.Board, CurrentSettings);
			dlg.ShowDialog();
			RefreshPanel();
		}


		#region Закрытый метод dateTimePickerCurTime_ValueChanged (object, EventArgs) - изменение значений компонента DateTimePicker
		/// <summary>
		/// Вызывается при изменении значения компонента <see cref="_dateTimePickerCurTimeMoment"/>,
		/// <see cref="DateTimePickerCurTimeIntervalFrom"/> или <see cref="DateTimePickerCurTimeIntervalTo"/>,
		/// сохраняет введенное значение в глобальном объекте <see cref="CurrentSettings"/>.
		/// </summary>
		private void dateTimePickerCurTime_ValueChanged(object sender, EventArgs e)
		{
			// True only while RefreshPanel is filling the pickers.
			if (_suspendEvents)
				return;
			// All three values are copied whichever picker fired, so after any user edit the
			// settings hold every picker's value.
			CurrentSettings.CurrentTimeMoment = _dateTimePickerCurTimeMoment.Value;
			CurrentSettings.CurrentTimeIntervalFrom = DateTimePickerCurTimeIntervalFrom.Value;
			CurrentSettings.CurrentTimeIntervalTo = DateTimePickerCurTimeIntervalTo.Value;
		}
		#endregion Закрытый метод dateTimePickerCurTime_ValueChanged (object, EventArgs) - изменение значений компонента DateTimePicker


		/// <summary>
		/// Обработчик события изменения состояния <see cref="_boardCheckBox"/>
		/// </summary>
		private void boardCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (CurrentSettings != null)
			{
				// Unchecked means all boards; unlike security and participant, the text box shows
				// SelectedBoards in both states.
				CurrentSettings.CurrentBoardsAll = !_boardCheckBox.Checked;
				_textBoxCurBoard.Text = CurrentSettings.SelectedBoards;
			}
		}


		#region Закрытый метод securityCheckBox_CheckedChanged(object, EventArgs) - флаг текущего инструмента
		/// <summary>
		/// Устанавливает значение <c>CurrentSecurityAll</c> глобального объекта 
		/// <see cref="CurrentSettings"/>, в соответствии с состоянием элемента управления 
		/// <see cref="_securityCheckBox"/>.
		/// </summary>
		private void securityCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (CurrentSettings != null)
			{
				CurrentSettings.CurrentSecurityAll = !_securityCheckBox.Checked;
				_textBoxCurSecurity.Text = CurrentSettings.CurrentSecurityAll ? "<Все>" : CurrentSettings.CurrentSecurityName;
				// A checked box with an empty id is undone, and setting Checked to false re-enters
				// this handler. Trace: id is "", the user checks the box, so All is false and the
				// text is the name. The box is then unchecked, so All becomes true and the text
				// becomes "<Все>".
				if (CurrentSettings.CurrentSecurityId.Equals("") && _securityCheckBox.Checked)
				{
					_securityCheckBox.Checked = false;
				}
			}
		}
		#endregion Закрытый метод securityCheckBox_CheckedChanged(object, EventArgs) - флаг текущего инструмента



		#region Закрытый метод participantCheckBox_CheckedChanged(object, EventArgs) - флаг текущего участника
		/// <summary>
		/// Устанавливает значение <c>CurrentParticipantAll</c> глобального объекта 
		/// <see cref="CurrentSettings"/>, в соответствии с состоянием элемента управления 
		/// <see cref="_participantCheckBox"/>.
		/// </summary>
		private void participantCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (CurrentSettings != null)
			{
				CurrentSettings.CurrentParticipantAll = !_participantCheckBox.Checked;
				_textBoxCurParticipant.Text = CurrentSettings.CurrentParticipantAll ? "<Все>" : CurrentSettings.CurrentParticipantName;
				// Same rule as for securities: with an empty CurrentParticipantId the box cannot
				// stay checked, and the nested call restores CurrentParticipantAll to true.
				if (CurrentSettings.CurrentParticipantId.Equals("") && _participantCheckBox.Checked)
				{
					_participantCheckBox.Checked = false;
				}
			}
		}
		#endregion Закрытый метод participantCheckBox_CheckedChanged(object, EventArgs) - флаг текущего участника
	}
}
