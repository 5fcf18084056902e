/*
 * Holds two WinForms dialogs for a TableControl and a small text-to-value parser. ColumnDialog
 * lists the table's non-system columns as checkboxes and, on Save, syncs
 * TableDescriptor.VisibleColumns with them and calls SaveDescription. CustomFilterDialog is built
 * with a set of value choices, and the caller must set ColumnName before showing it. Its Load
 * handler binds the operator lists, and on OK it fills public fields for the caller to read after
 * the dialog closes. ObjectFromString.Parse turns a string into a string, char, int or double,
 * chosen by a full type name.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid.Grouping;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Branelix.Tools.Components.TableControl
{
    #region ColumnDialog

    /// <summary>
    /// Edits the table's column visibility in place, but only from ButSaveClick; checking and
    /// unchecking in the list touches nothing until then.
    /// </summary>
    internal class ColumnDialog : Form
    {
        #region Other

        /// <summary>
        /// Supplies the columns through TableDescription and holds the VisibleColumns list that
        /// Save edits.
        /// </summary>
        private TableControl _mTable;

        private CheckedListBox _columnListBox;
        private Button _butSave;
        private Button _butCancel;
        private LinkLabel _linkCheckAll;
        private LinkLabel _linkUncheckAll;
        private Container _components = null;

        /// <summary>
        /// InitializeComponent runs first because the loop below adds to _columnListBox, which it
        /// creates. The list holds the Column objects themselves, which is why ButSaveClick can
        /// cast items back to Column.
        /// </summary>
        public ColumnDialog(TableControl inTable)
        {
            InitializeComponent();
            _mTable = inTable;
            for (int i = 0; i < _mTable.TableDescription.DataColumnCount; i++)
            {
                // System columns are never listed; each entry starts checked if its SysName is
                // already visible.
                if (!_mTable.TableDescription.DataColumns[i].SystemColumn)
                    _columnListBox.Items.Add(_mTable.TableDescription.DataColumns[i], _mTable.TableDescriptor.VisibleColumns.Contains(_mTable.TableDescription.DataColumns[i].SysName));
            }
        }

        #endregion

        #region Private Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (_components != null)
                    _components.Dispose();
            base.Dispose(disposing);
        }

        #region InitializeComponent

        /// <summary>
        /// Positions, sizes and texts come from the form's resources, keyed by the strings passed
        /// to ApplyResources, so a key must stay in step with its resource entry.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ColumnDialog));
            _columnListBox = new System.Windows.Forms.CheckedListBox();
            _butSave = new System.Windows.Forms.Button();
            _butCancel = new System.Windows.Forms.Button();
            _linkCheckAll = new System.Windows.Forms.LinkLabel();
            _linkUncheckAll = new System.Windows.Forms.LinkLabel();
            SuspendLayout();
            // 
            // columnListBox
            // 
            _columnListBox.CheckOnClick = true;
            resources.ApplyResources(_columnListBox, "_columnListBox");
            _columnListBox.Name = "_columnListBox";
            // 
            // butSave
            // 
            resources.ApplyResources(_butSave, "_butSave");
            _butSave.Name = "_butSave";
            _butSave.Click += ButSaveClick;
            // 
            // butCancel
            // 
            resources.ApplyResources(_butCancel, "_butCancel");
            _butCancel.Name = "_butCancel";
            _butCancel.Click += ButCancelClick;
            // 
            // linkCheckAll
            // 
            resources.ApplyResources(_linkCheckAll, "_linkCheckAll");
            _linkCheckAll.Name = "_linkCheckAll";
            _linkCheckAll.TabStop = true;
            _linkCheckAll.LinkClicked += LinkCheckAllLinkClicked;
            // 
            // linkUncheckAll
            // 
            resources.ApplyResources(_linkUncheckAll, "_linkUncheckAll");
            _linkUncheckAll.Name = "_linkUncheckAll";
            _linkUncheckAll.TabStop = true;
            _linkUncheckAll.LinkClicked += LinkUncheckAllLinkClicked;
            // 
            // ColumnDialog
            //
            resources.ApplyResources(this, "$this");
            Controls.Add(_linkUncheckAll);
            Controls.Add(_linkCheckAll);
            Controls.Add(_butCancel);
            Controls.Add(_butSave);
            Controls.Add(_columnListBox);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "ColumnDialog";
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Only changes the checkboxes; the table is updated later, in ButSaveClick.
        /// </summary>
        private void LinkCheckAllLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            for (int i = 0; i < _columnListBox.Items.Count; i++)
                _columnListBox.SetItemCheckState(i, CheckState.Checked);
        }

        private void LinkUncheckAllLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            for (int i = 0; i < _columnListBox.Items.Count; i++)
                _columnListBox.SetItemCheckState(i, CheckState.Unchecked);
        }

        /// <summary>
        /// Order of steps is suspend, sync each item, resume, save the description, then close.
        /// </summary>
        private void ButSaveClick(object sender, EventArgs e)
        {
            // Layout is suspended so the batch of column changes is applied once on resume.
            _mTable.SuspendLayout();
            for (int i = 0; i < _columnListBox.Items.Count; i++)
            {
                bool isChecked = _columnListBox.GetItemChecked(i);
                Column column = _columnListBox.Items[i] as Column;
                // Add or remove only where the checkbox differs from the current state, so
                // VisibleColumns never gets a duplicate name. Items that are not a Column are
                // skipped.
                if (column != null && isChecked && !_mTable.TableDescriptor.VisibleColumns.Contains(column.SysName))
                    _mTable.TableDescriptor.VisibleColumns.Add(column.SysName);
                if (column != null && !isChecked && _mTable.TableDescriptor.VisibleColumns.Contains(column.SysName))
                    _mTable.TableDescriptor.VisibleColumns.Remove(column.SysName);
            }
            _mTable.ResumeLayout();
            // The changed column set is saved before the dialog closes.
            _mTable.SaveDescription();
            Close();
        }

        /// <summary>
        /// Closes without reading the list, so any checks made since opening are dropped.
        /// </summary>
        private void ButCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        #endregion
    }

    #endregion

    #region CustomFilterDialog

    /// <summary>
    /// Applies no filter itself: the caller checks DialogResult, then reads the IsAdd flags, filter
    /// strings, operators and LogicalOperator.
    /// </summary>
    public class CustomFilterDialog : Form
    {
        #region Private members

        /// <summary>
        /// Offered in both value combos after a leading blank entry; null leaves only the blank
        /// entry.
        /// </summary>
        private readonly object[] _choices;

        private Panel _panel1;
        private RadioButton _andRadioButton;
        private RadioButton _orRadioButton;
        private Label _mainLabel;
        private Label _columnLabel;
        private Button _buttonOk;
        private Button _buttonCancel;
        private ComboBox _operatorComboBox1;
        private ComboBox _valueComboBox1;
        private ComboBox _operatorComboBox2;
        private ComboBox _valueComboBox2;

        private readonly Container _components = null;

        #endregion

        #region Public members

        /// <summary>
        /// Set on OK only when operator and value of the first row are both filled; the caller
        /// should test it before using FilterString1 or CompareOperator1.
        /// </summary>
        public bool IsAddFirstFilter;
        public bool IsAddSecondFilter;
        public string ColumnName = string.Empty;
        public string FilterString1 = string.Empty;
        /// <summary>
        /// ButtonOK_Click does not reset this, so when the first row is skipped it keeps its
        /// previous value; IsAddFirstFilter tells whether it is current.
        /// </summary>
        public FilterCompareOperator CompareOperator1 = FilterCompareOperator.Custom;
        public string FilterString2 = string.Empty;
        public FilterCompareOperator CompareOperator2 = FilterCompareOperator.Custom;
        /// <summary>
        /// Defaults to And to match the radio button that starts checked.
        /// </summary>
        public FilterLogicalOperator LogicalOperator = FilterLogicalOperator.And;

        /// <summary>
        /// Only stores the choices; the combos are filled in CustomFilterDialog_Load when the form
        /// is shown.
        /// </summary>
        public CustomFilterDialog(object[] choices)
        {
            InitializeComponent();
            _choices = choices;
        }

        #endregion

        #region Private methods

        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// _buttonOk and _buttonCancel carry DialogResult values, and AcceptButton and CancelButton
        /// map Enter and Esc to them, so a modal ShowDialog closes after their Click handlers run.
        /// </summary>
        private void InitializeComponent()
        {
            _operatorComboBox1 = new ComboBox();
            _valueComboBox1 = new ComboBox();
            _operatorComboBox2 = new ComboBox();
            _valueComboBox2 = new ComboBox();
            _panel1 = new Panel();
            _orRadioButton = new RadioButton();
            _andRadioButton = new RadioButton();
            _mainLabel = new Label();
            _columnLabel = new Label();
            _buttonOk = new Button();
            _buttonCancel = new Button();
            _panel1.SuspendLayout();
            SuspendLayout();
            // 
            // operatorComboBox1
            // 
            _operatorComboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            _operatorComboBox1.Location = new Point(11, 80);
            _operatorComboBox1.MaxDropDownItems = 9;
            _operatorComboBox1.Name = "_operatorComboBox1";
            _operatorComboBox1.Size = new Size(309, 28);
            _operatorComboBox1.TabIndex = 0;
            // 
            // valueComboBox1
            // 
            _valueComboBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right);
            _valueComboBox1.Location = new Point(331, 80);
            _valueComboBox1.Name = "_valueComboBox1";
            _valueComboBox1.Size = new Size(302, 28);
            _valueComboBox1.TabIndex = 1;
            // 
            // operatorComboBox2
            // 
            _operatorComboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
            _operatorComboBox2.Location = new Point(11, 162);
            _operatorComboBox2.MaxDropDownItems = 9;
            _operatorComboBox2.Name = "_operatorComboBox2";
            _operatorComboBox2.Size = new Size(309, 28);
            _operatorComboBox2.TabIndex = 2;
            // 
            // valueComboBox2
            // 
            _valueComboBox2.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right);
            _valueComboBox2.Location = new Point(331, 162);
            _valueComboBox2.Name = "_valueComboBox2";
            _valueComboBox2.Size = new Size(302, 28);
            _valueComboBox2.TabIndex = 3;
            // 
            // panel1
            // 
            _panel1.Controls.Add(_orRadioButton);
            _panel1.Controls.Add(_andRadioButton);
            _panel1.Location = new Point(96, 121);
            _panel1.Name = "_panel1";
            _panel1.Size = new Size(139, 31);
            _panel1.TabIndex = 4;
            // 
            // orRadioButton
            // 
            _orRadioButton.Location = new Point(64, 0);
            _orRadioButton.Name = "_orRadioButton";
            _orRadioButton.Size = new Size(75, 31);
            _orRadioButton.TabIndex = 1;
            _orRadioButton.Text = "ИЛИ";
            _orRadioButton.CheckedChanged += OrRadioButton_CheckedChanged;
            // 
            // andRadioButton
            // 
            _andRadioButton.Checked = true;
            _andRadioButton.Location = new Point(0, 0);
            _andRadioButton.Name = "_andRadioButton";
            _andRadioButton.Size = new Size(64, 31);
            _andRadioButton.TabIndex = 0;
            _andRadioButton.TabStop = true;
            _andRadioButton.Text = "И";
            _andRadioButton.CheckedChanged += AndRadioButton_CheckedChanged;
            // 
            // mainLabel
            // 
            _mainLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right);
            _mainLabel.Location = new Point(11, 10);
            _mainLabel.Name = "_mainLabel";
            _mainLabel.Size = new Size(622, 29);
            _mainLabel.TabIndex = 5;
            _mainLabel.Text = "Показать только те строки, значения которых:";
            // 
            // columnLabel
            // 
            _columnLabel.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right);
            _columnLabel.Location = new Point(11, 41);
            _columnLabel.Name = "_columnLabel";
            _columnLabel.Size = new Size(622, 29);
            _columnLabel.TabIndex = 6;
            // 
            // buttonOk
            // 
            _buttonOk.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            _buttonOk.DialogResult = DialogResult.OK;
            _buttonOk.Location = new Point(325, 216);
            _buttonOk.Name = "_buttonOk";
            _buttonOk.Size = new Size(139, 30);
            _buttonOk.TabIndex = 7;
            _buttonOk.Text = "OK";
            _buttonOk.Click += ButtonOK_Click;
            // 
            // buttonCancel
            // 
            _buttonCancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            _buttonCancel.DialogResult = DialogResult.Cancel;
            _buttonCancel.Location = new Point(485, 214);
            _buttonCancel.Name = "_buttonCancel";
            _buttonCancel.Size = new Size(139, 29);
            _buttonCancel.TabIndex = 8;
            _buttonCancel.Text = "Отмена";
            _buttonCancel.Click += ButtonCancel_Click;
            // 
            // CustomFilterDialog
            // 
            AcceptButton = _buttonOk;
            AutoScaleBaseSize = new Size(8, 19);
            CancelButton = _buttonCancel;
            ClientSize = new Size(645, 257);
            Controls.Add(_buttonCancel);
            Controls.Add(_buttonOk);
            Controls.Add(_columnLabel);
            Controls.Add(_mainLabel);
            Controls.Add(_panel1);
            Controls.Add(_valueComboBox2);
            Controls.Add(_operatorComboBox2);
            Controls.Add(_valueComboBox1);
            Controls.Add(_operatorComboBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CustomFilterDialog";
            ShowInTaskbar = false;
            Text = "CustomFilterDialog";
            Load += CustomFilterDialog_Load;
            _panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs when the form is shown, so ColumnName set after that is not reflected in the label.
        /// </summary>
        private void CustomFilterDialog_Load(object sender, EventArgs e)
        {
            // Each combo gets its own table; binding both to one instance would share a currency
            // manager, and picking an operator in one would move the other.
            _operatorComboBox1.DataSource = GetOperatorComboTable();
            _operatorComboBox1.DisplayMember = "FilterString";
            _operatorComboBox1.ValueMember = "ValueString";

            _operatorComboBox2.DataSource = GetOperatorComboTable();
            _operatorComboBox2.DisplayMember = "FilterString";
            _operatorComboBox2.ValueMember = "ValueString";

            _valueComboBox1.Items.Clear();
            // The leading empty entry lets the user leave a value blank, which drops that
            // condition on OK.
            _valueComboBox1.Items.Add("");
            if (_choices != null) _valueComboBox1.Items.AddRange(_choices);

            _valueComboBox2.Items.Clear();
            _valueComboBox2.Items.Add("");
            if (_choices != null) _valueComboBox2.Items.AddRange(_choices);

            _columnLabel.Text = ColumnName;
        }

        #region ComboTable

        /// <summary>
        /// Builds a fresh table per call with eight rows, each pairing display text with an
        /// operator. Value1, Value2, Op1 and Op2 compare the combo's Text against these exact
        /// display strings, so changing a text here must be mirrored there.
        /// </summary>
        private DataTable GetOperatorComboTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("FilterString");
            dt.Columns.Add("ValueString", typeof(FilterCompareOperator));
            dt.Rows.Add("Равно", FilterCompareOperator.Equals);
            dt.Rows.Add("Не равно", FilterCompareOperator.NotEquals);
            dt.Rows.Add("Больше", FilterCompareOperator.GreaterThan);
            dt.Rows.Add("Больше или равно", FilterCompareOperator.GreaterThanOrEqualTo);
            dt.Rows.Add("Меньше", FilterCompareOperator.LessThan);
            dt.Rows.Add("Меньше или равно", FilterCompareOperator.LessThanOrEqualTo);
            dt.Rows.Add("Содержит", FilterCompareOperator.Match);
            dt.Rows.Add("Не cодержит", FilterCompareOperator.Like);
            dt.AcceptChanges();
            return dt;
        }

        #endregion

        /// <summary>
        /// Builds the first filter string from the value text. For "Contains" the text is escaped,
        /// so regex metacharacters match literally: "a.b" becomes a\.b.
        /// </summary>
        private string Value1
        {
            get
            {
                // For "does not contain" the typed value is wrapped in a negative-lookahead regex,
                // so "ab" becomes ^((?!ab).)*$ and a row passes only if "ab" appears nowhere in
                // it.
                if (_operatorComboBox1.Text == @"Не cодержит")
                    return string.Format(@"^((?!{0}).)*$", Regex.Escape(_valueComboBox1.Text));
                if (_operatorComboBox1.Text == @"Содержит")
                    return Regex.Escape(_valueComboBox1.Text);
                return _valueComboBox1.Text;
            }
        }

        /// <summary>
        /// Same as Value1, for the second operator and value pair.
        /// </summary>
        private string Value2
        {
            get
            {
                if (_operatorComboBox2.Text == @"Не cодержит")
                    return string.Format(@"^((?!{0}).)*$", Regex.Escape(_valueComboBox2.Text));
                if (_operatorComboBox2.Text == @"Содержит")
                    return Regex.Escape(_valueComboBox2.Text);
                return _valueComboBox2.Text;
            }
        }

        private FilterCompareOperator Op1
        {
            get
            {
                // The table maps "does not contain" to Like, but Match is returned here because
                // Value1 has already turned the text into a regex.
                if (_operatorComboBox1.Text == @"Не cодержит")
                    return FilterCompareOperator.Match;
                // SelectedValue is the ValueString cell of the bound row, a boxed
                // FilterCompareOperator, so the cast unboxes it directly.
                return (FilterCompareOperator)_operatorComboBox1.SelectedValue;

            }
        }

        private FilterCompareOperator Op2
        {
            get
            {
                // Matches Op1: the regex built in Value2 needs Match, not the Like stored in the
                // table.
                if (_operatorComboBox2.Text == @"Не cодержит")
                    return FilterCompareOperator.Match;
                return (FilterCompareOperator)_operatorComboBox2.SelectedValue;
            }
        }

        /// <summary>
        /// Copies the label text back into ColumnName, so the caller gets the name that was
        /// displayed.
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            // Flags and strings are reset on every OK, so nothing from an earlier run carries
            // over.
            IsAddFirstFilter = false;
            IsAddSecondFilter = false;
            FilterString1 = "";
            FilterString2 = "";
            ColumnName = _columnLabel.Text;
            // A condition is kept only when both operator and value text are non-empty; the second
            // is judged on its own, so it can be added without the first.
            if (_operatorComboBox1.Text != string.Empty && _valueComboBox1.Text != string.Empty)
            {
                FilterString1 = Value1;
                CompareOperator1 = Op1;
                IsAddFirstFilter = true;
            }
            // The early return leaves FilterString2 empty and IsAddSecondFilter false when the
            // second row is incomplete.
            if (_operatorComboBox2.Text == string.Empty || _valueComboBox2.Text == string.Empty) return;
            FilterString2 = Value2;
            CompareOperator2 = Op2;
            IsAddSecondFilter = true;
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void AndRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            LogicalOperator = FilterLogicalOperator.And;
        }

        private void OrRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            LogicalOperator = FilterLogicalOperator.Or;
        }

        #endregion

        #endregion
    }

    #endregion

    /// <summary>
    /// Matches only the four exact, case-sensitive full names below: "System.Int32" is handled,
    /// while "int" or "Int32" return null.
    /// </summary>
    public class ObjectFromString
    {
        /// <summary>
        /// With a null value, "System.String" returns null, but the Char, Int32 and Double branches
        /// throw when they use the value.
        /// </summary>
        public static object Parse(string value, string typeName)
        {
            // Строка
            if (typeName == "System.String")
                return value;
            // Одиночный символ
            if (typeName == "System.Char")
            {
                if (value != "")
                {
                    var chars = value.ToCharArray();
                    return chars[0];
                }
                // Empty input yields '_' as the character; otherwise only the first character is
                // kept.
                return '_';
            }
            // Целое число
            if (typeName == "System.Int32")
            {
                // Empty input gives 0; other text goes to Int32.Parse and throws on bad or
                // out-of-range values.
                return value == "" ? 0 : Int32.Parse(value);
            }
            // Вещественное число
            if (typeName == "System.Double")
            {
                // Both ',' and '.' become the current culture's decimal separator, so "1.5" and
                // "1,5" both parse to 1.5 whatever the culture.
                var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                // Both symbols become the decimal separator, so group separators are not accepted:
                // under a '.' culture "1,234.5" turns into "1.234.5" and double.Parse throws a
                // FormatException.
                value = value.Replace(@",", separator);
                value = value.Replace(@".", separator);

                // Empty input gives a boxed 0.0; anything else that double.Parse rejects throws.
                return value == "" ? 0.0 : double.Parse(value);
            }
            // Any type name not handled above returns null.
            return null;
        }

    }
}
