/*
 * Shows and edits the current time interval, instrument and participants held in an external
 * CurrentSettings object. InitializeComponent builds the controls, and RefreshPanel copies the
 * check-box states and the participants text from the settings into them. The two "..." buttons
 * open dialogs on the same settings object and call RefreshPanel when the dialog closes. The check
 * boxes and date pickers write back into CurrentSettings through their change handlers. The
 * constructor's RefreshPanel does nothing, because CurrentSettings is null until the owner assigns
 * it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Dialogs;

namespace Branelix.Pelvono.GUI.Container {
    #region CurrentVarsRestsPanel

    /// <summary>
    /// Holds no data of its own; every value shown comes from CurrentSettings, and every edit is
    /// written straight into it.
    /// </summary>
    public class CurrentVarsRestsPanel : UserControl {
        // элементы фйнального остатка
        private TextBox _textBoxCurSecurity;
        private TextBox _textBoxCurParticipantsGroup;
        private Button _buttonCurSecurity;
        private Button _buttonCurParticipant;
        public DateTimePicker DateTimePickerCurTimeIntervalFrom;
        public DateTimePicker DateTimePickerCurTimeIntervalTo;
        private Label _labelCurTimeIntervalFrom;
        private Label _labelCurTimeIntervalTo;
        private GroupBox _grpBoxCurTimeInterval;
        private GroupBox _grpBoxCurSecurity;
        private GroupBox _grpBoxCurParticipant;
        /// <summary>
        /// The owner assigns this from outside and should then call RefreshPanel, since the field
        /// has no setter logic to update the controls.
        /// </summary>
        public CurrentSettings CurrentSettings;
        private CheckBox _securityCheckBox;
        private CheckBox _participantsGroupCheckBox;


        /// <summary>
        /// Lifetime of the participants tooltip, in milliseconds, passed to ToolTip.Show.
        /// </summary>
        private const int VisibleTime = 2000;
        /// <summary>
        /// While true, the picker handler does not write into CurrentSettings; RefreshPanel sets it
        /// around its own control updates so that reloading the controls from settings does not
        /// echo back into settings.
        /// </summary>
        private bool _suspendEvents = false;

        private readonly System.ComponentModel.Container _components = null;

        /// <summary>
        /// InitializeComponent must run first, because RefreshPanel reads the controls it creates.
        /// </summary>
        public CurrentVarsRestsPanel() {
            InitializeComponent();
            RefreshPanel();
        }

        protected override void Dispose( bool disposing ){
            if( disposing ){
                if(_components != null){
                    _components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        private void InitializeComponent() {
            _textBoxCurSecurity = new TextBox();
            _textBoxCurParticipantsGroup = new TextBox();
            _buttonCurSecurity = new Button();
            _buttonCurParticipant = new Button();
            DateTimePickerCurTimeIntervalFrom = new DateTimePicker();
            DateTimePickerCurTimeIntervalTo = new DateTimePicker();
            _labelCurTimeIntervalFrom = new Label();
            _labelCurTimeIntervalTo = new Label();
            _grpBoxCurTimeInterval = new GroupBox();
            _grpBoxCurSecurity = new GroupBox();
            _securityCheckBox = new CheckBox();
            _grpBoxCurParticipant = new GroupBox();
            _participantsGroupCheckBox = new CheckBox();
            _grpBoxCurTimeInterval.SuspendLayout();
            _grpBoxCurSecurity.SuspendLayout();
            _grpBoxCurParticipant.SuspendLayout();
            SuspendLayout();
            // 
            // _textBoxCurSecurity
            // 
            _textBoxCurSecurity.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            _textBoxCurSecurity.Location = new Point(20, 16);
            _textBoxCurSecurity.Name = "_textBoxCurSecurity";
            _textBoxCurSecurity.ReadOnly = true;
            _textBoxCurSecurity.Size = new Size(236, 20);
            _textBoxCurSecurity.TabIndex = 2;
            _textBoxCurSecurity.Text = "textBoxCurSecurity";
            // 
            // _textBoxCurParticipantsGroup
            // 
            _textBoxCurParticipantsGroup.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            _textBoxCurParticipantsGroup.Location = new Point(20, 19);
            _textBoxCurParticipantsGroup.Name = "_textBoxCurParticipantsGroup";
            _textBoxCurParticipantsGroup.ReadOnly = true;
            _textBoxCurParticipantsGroup.Size = new Size(236, 20);
            _textBoxCurParticipantsGroup.TabIndex = 3;
            _textBoxCurParticipantsGroup.Text = "textBoxCurParticipantsGroup";
            _textBoxCurParticipantsGroup.MouseEnter += new EventHandler(this.textBoxCurParticipantsGroup_MouseEnter);
            // 
            // _buttonCurSecurity
            // 
            _buttonCurSecurity.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _buttonCurSecurity.Location = new Point(256, 16);
            _buttonCurSecurity.Name = "_buttonCurSecurity";
            _buttonCurSecurity.Size = new Size(22, 20);
            _buttonCurSecurity.TabIndex = 8;
            _buttonCurSecurity.Text = "...";
            _buttonCurSecurity.Click += new EventHandler(this.buttonCurSecurity_Click);
            // 
            // _buttonCurParticipant
            // 
            _buttonCurParticipant.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _buttonCurParticipant.Location = new Point(256, 19);
            _buttonCurParticipant.Name = "_buttonCurParticipant";
            _buttonCurParticipant.Size = new Size(22, 20);
            _buttonCurParticipant.TabIndex = 0;
            _buttonCurParticipant.Text = "...";
            _buttonCurParticipant.Click += new EventHandler(this.buttonCurParticipantsGroup_Click);
            // 
            // DateTimePickerCurTimeIntervalFrom
            // 
            DateTimePickerCurTimeIntervalFrom.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            DateTimePickerCurTimeIntervalFrom.CustomFormat = "dd.MM.yyyy";
            DateTimePickerCurTimeIntervalFrom.Format = DateTimePickerFormat.Custom;
            DateTimePickerCurTimeIntervalFrom.Location = new Point(20, 16);
            DateTimePickerCurTimeIntervalFrom.Name = "DateTimePickerCurTimeIntervalFrom";
            DateTimePickerCurTimeIntervalFrom.Size = new Size(260, 20);
            DateTimePickerCurTimeIntervalFrom.TabIndex = 9;
            DateTimePickerCurTimeIntervalFrom.ValueChanged += new EventHandler(this.dateTimePickerCurTime_ValueChanged);
            // 
            // DateTimePickerCurTimeIntervalTo
            // 
            DateTimePickerCurTimeIntervalTo.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            DateTimePickerCurTimeIntervalTo.CustomFormat = "dd.MM.yyyy";
            DateTimePickerCurTimeIntervalTo.Format = DateTimePickerFormat.Custom;
            DateTimePickerCurTimeIntervalTo.Location = new Point(20, 40);
            DateTimePickerCurTimeIntervalTo.Name = "DateTimePickerCurTimeIntervalTo";
            DateTimePickerCurTimeIntervalTo.Size = new Size(260, 20);
            DateTimePickerCurTimeIntervalTo.TabIndex = 9;
            DateTimePickerCurTimeIntervalTo.ValueChanged += new EventHandler(this.dateTimePickerCurTime_ValueChanged);
            // 
            // _labelCurTimeIntervalFrom
            // 
            _labelCurTimeIntervalFrom.Location = new Point(4, 16);
            _labelCurTimeIntervalFrom.Name = "_labelCurTimeIntervalFrom";
            _labelCurTimeIntervalFrom.Size = new Size(18, 16);
            _labelCurTimeIntervalFrom.TabIndex = 10;
            _labelCurTimeIntervalFrom.Text = "с";
            _labelCurTimeIntervalFrom.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _labelCurTimeIntervalTo
            // 
            _labelCurTimeIntervalTo.Location = new Point(4, 40);
            _labelCurTimeIntervalTo.Name = "_labelCurTimeIntervalTo";
            _labelCurTimeIntervalTo.Size = new Size(18, 16);
            _labelCurTimeIntervalTo.TabIndex = 11;
            _labelCurTimeIntervalTo.Text = "по";
            _labelCurTimeIntervalTo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _grpBoxCurTimeInterval
            // 
            _grpBoxCurTimeInterval.Controls.Add(DateTimePickerCurTimeIntervalFrom);
            _grpBoxCurTimeInterval.Controls.Add(DateTimePickerCurTimeIntervalTo);
            _grpBoxCurTimeInterval.Controls.Add(_labelCurTimeIntervalFrom);
            _grpBoxCurTimeInterval.Controls.Add(_labelCurTimeIntervalTo);
            _grpBoxCurTimeInterval.Dock = DockStyle.Top;
            _grpBoxCurTimeInterval.Location = new Point(0, 0);
            _grpBoxCurTimeInterval.Name = "_grpBoxCurTimeInterval";
            _grpBoxCurTimeInterval.Size = new Size(284, 64);
            _grpBoxCurTimeInterval.TabIndex = 0;
            _grpBoxCurTimeInterval.TabStop = false;
            _grpBoxCurTimeInterval.Text = "Текущий интеревал времени";
            // 
            // _grpBoxCurSecurity
            // 
            _grpBoxCurSecurity.Controls.Add(_securityCheckBox);
            _grpBoxCurSecurity.Controls.Add(_textBoxCurSecurity);
            _grpBoxCurSecurity.Controls.Add(_buttonCurSecurity);
            _grpBoxCurSecurity.Dock = DockStyle.Top;
            _grpBoxCurSecurity.Location = new Point(0, 64);
            _grpBoxCurSecurity.Name = "_grpBoxCurSecurity";
            _grpBoxCurSecurity.Size = new Size(284, 40);
            _grpBoxCurSecurity.TabIndex = 0;
            _grpBoxCurSecurity.TabStop = false;
            _grpBoxCurSecurity.Text = "Текущий инструмент";
            // 
            // _securityCheckBox
            // 
            _securityCheckBox.Location = new Point(3, 15);
            _securityCheckBox.Name = "_securityCheckBox";
            _securityCheckBox.Size = new Size(16, 24);
            _securityCheckBox.TabIndex = 9;
            _securityCheckBox.CheckedChanged += new EventHandler(this.securityCheckBox_CheckedChanged);
            // 
            // _participantsGroupCheckBox
            // 
            _participantsGroupCheckBox.Location = new System.Drawing.Point(3, 18);
            _participantsGroupCheckBox.Name = "_participantsGroupCheckBox";
            _participantsGroupCheckBox.Size = new System.Drawing.Size(16, 24);
            _participantsGroupCheckBox.TabIndex = 4;
            _participantsGroupCheckBox.CheckedChanged += new System.EventHandler(this.participantsGroupCheckBox_CheckedChanged);
            // 
            // _grpBoxCurParticipant
            // 
            _grpBoxCurParticipant.Controls.Add(_participantsGroupCheckBox);
            _grpBoxCurParticipant.Controls.Add(_buttonCurParticipant);
            _grpBoxCurParticipant.Controls.Add(_textBoxCurParticipantsGroup);
            _grpBoxCurParticipant.Dock = DockStyle.Top;
            _grpBoxCurParticipant.Location = new Point(0, 104);
            _grpBoxCurParticipant.Name = "_grpBoxCurParticipant";
            _grpBoxCurParticipant.Size = new Size(284, 45);
            _grpBoxCurParticipant.TabIndex = 0;
            _grpBoxCurParticipant.TabStop = false;
            _grpBoxCurParticipant.Text = "Текущие участники";
            // 
            // RestsFinalPanel
            // 
            Controls.Add(_grpBoxCurParticipant);
            Controls.Add(_grpBoxCurSecurity);
            Controls.Add(_grpBoxCurTimeInterval);
            Name = "CurrentVarsRestsFinalPanel";
            Size = new Size(284, 149);
            _grpBoxCurTimeInterval.ResumeLayout(false);
            _grpBoxCurSecurity.ResumeLayout(false);
            _grpBoxCurSecurity.PerformLayout();
            _grpBoxCurParticipant.ResumeLayout(false);
            _grpBoxCurParticipant.PerformLayout();
            ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Reloads every control from CurrentSettings; with no settings attached it changes
        /// nothing, so it is safe to call from the constructor before CurrentSettings is set.
        /// </summary>
        public void RefreshPanel() {
            _suspendEvents = true;

            if (CurrentSettings != null) {
                // The check box means "a specific instrument", so it holds the inverse of
                // CurrentSecurityAll.
                _securityCheckBox.Checked = !CurrentSettings.CurrentSecurityAll;
                // Called directly because the Checked setter raises CheckedChanged only when the
                // value actually changes; this keeps the text box in sync even when the box was
                // already in the right state.
                securityCheckBox_CheckedChanged(null, null);


                // Final-rests mode reads the inverted groups flag, the other mode reads the
                // inverted CurrentParticipantsAll (no single participant chosen), the flags that
                // the change handler checks, so a checked box means a specific selection in both
                // modes.
                _participantsGroupCheckBox.Checked = CurrentSettings.IsRestsFinal ? !CurrentSettings.CurrentParticipantsGroupsAll : !CurrentSettings.CurrentParticipantsAll;


                // The text box mirrors the settings' ParticipantsGroups string rather than
                // building one from the check box.
                _textBoxCurParticipantsGroup.Text = CurrentSettings.ParticipantsGroups;
            }

            _suspendEvents = false;
        }

        #region GUI Actions...

        /// <summary>
        /// The dialog gets the same CurrentSettings instance in Security mode, so its edits are
        /// already in the settings when it closes.
        /// </summary>
        private void buttonCurSecurity_Click(object sender, EventArgs e) {
            CurrentValuesDialog dlg = new CurrentValuesDialog(ChooseCurrentDialogMode.Security,CurrentSettings);
            dlg.ShowDialog();
            // Reloaded whatever the dialog result, since the dialog edits CurrentSettings
            // directly.
            RefreshPanel();
        }

       


        /// <summary>
        /// Same pattern as the instrument button: the dialog edits the shared settings, and the
        /// panel is reloaded afterwards whatever the result.
        /// </summary>
        private void buttonCurParticipantsGroup_Click(object sender, EventArgs e) {
            SelectParticipantsGroupsDialog dlg = new SelectParticipantsGroupsDialog(CurrentSettings);

            DialogResult dialogResult = dlg.ShowDialog();
            RefreshPanel();
        }


        private void dateTimePickerCurTime_ValueChanged(object sender, EventArgs e) {
            // Also reached during InitializeComponent, when CurrentSettings is still null; that
            // case is skipped as well.
            if (_suspendEvents || CurrentSettings == null) return;
            // Both ends are stored on each change, whichever picker fired, so the settings always
            // hold the pair currently on screen.
            CurrentSettings.CurrentTimeIntervalFrom = DateTimePickerCurTimeIntervalFrom.Value;
            CurrentSettings.CurrentTimeIntervalTo = DateTimePickerCurTimeIntervalTo.Value;
        }

        /// <summary>
        /// Example: checking the box with CurrentSecurityId "" sets CurrentSecurityAll false and
        /// shows CurrentSecurityName, then unchecks the box; the re-entered call sets
        /// CurrentSecurityAll true and shows "&lt;Все&gt;".
        /// </summary>
        private void securityCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (CurrentSettings != null) {
                CurrentSettings.CurrentSecurityAll = !_securityCheckBox.Checked;
                _textBoxCurSecurity.Text = CurrentSettings.CurrentSecurityAll ? "<Все>" : CurrentSettings.CurrentSecurityName;
                // With no instrument chosen (empty id) the box cannot stay checked, so it is
                // unchecked again, which re-enters this handler and sets CurrentSecurityAll back
                // to true.
                if (CurrentSettings.CurrentSecurityId.Equals("") && _securityCheckBox.Checked) {
                    _securityCheckBox.Checked = false;
                }
            }
        }

        /// <summary>
        /// Clears the selections on uncheck and keeps the box unchecked while the active mode's
        /// "all" flag is set.
        /// </summary>
        private void participantsGroupCheckBox_CheckedChanged(object sender, EventArgs e) {
            if (CurrentSettings != null) {
                // Unchecking clears both the group list and the single participant, whichever mode
                // is active.
                if (!_participantsGroupCheckBox.Checked) {
                    // An empty array rather than null.
                    CurrentSettings.CurrentParticipantsGroups = new string[] { };
                    CurrentSettings.CurrentParticipant = "";
                }
                // When the "all" flag for the current mode is set, a specific selection is not
                // allowed, so the box is forced back to unchecked.
                if ((CurrentSettings.IsRestsFinal && (CurrentSettings.CurrentParticipantsGroupsAll && _participantsGroupCheckBox.Checked)) ||
                    (!CurrentSettings.IsRestsFinal && (CurrentSettings.CurrentParticipantsAll && _participantsGroupCheckBox.Checked))) {
                    // Setting Checked raises CheckedChanged again, and that nested call takes the
                    // unchecked branch, which empties the group list and the participant.
                    _participantsGroupCheckBox.Checked = false;
                }

                // Read after any clearing above, so the text reflects the settings as they stand
                // now.
                _textBoxCurParticipantsGroup.Text = CurrentSettings.ParticipantsGroups;
            }
        }





        #endregion GUI Actions...

        #region Передавать значение текстового поля при событии MouseEnter

        private void textBoxCurParticipantsGroup_MouseEnter( object sender, System.EventArgs e ) {
            // The cast relies on this handler being attached only to text boxes; here that is
            // _textBoxCurParticipantsGroup.
            TextBox tb = (TextBox) sender;
            // A new ToolTip is created on every mouse entry and shown for VisibleTime milliseconds
            // (2000), so long group lists can be read in full.
            ToolTip tt = new ToolTip();
            tt.Show( tb.Text, tb, 0, 0, VisibleTime );
        }
        #endregion
    }

    #endregion CurrentVarsRestsPanel
}
