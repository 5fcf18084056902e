/*
 * Hosts a two-column grid that a PropertyTableData fills with one row per property. Linked data
 * writes into the grid through UserEdit. When the control is disposed, the data is detached, which
 * first pulls the edited values back. While AutoFitWidth is on, each resize of the control or the
 * grid stretches the value column across the width left after the name column.
 */
namespace Branelix.Tools.Components.ModifyControl {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using Syncfusion.Windows.Forms.Grid;

  /// <summary>
  /// Summary description for PropertyTable.
  /// </summary>
  public class PropertyTable : UserControl {
    private Container _components = null;
    private PropertyTableData _mData;
    private GridControl _editor;
    private bool _mAutoFitWidth = true;


    /// <summary>
    /// The first assignment only stores the data without attaching it; later it swaps and attaches,
    /// first detaching the current data when it is linked to this table. AttachToPropertyTable sets this
    /// property back, and that call falls through the same checks.
    /// </summary>
    public PropertyTableData DataSource {
      get {
        return _mData;
      }
      set {
        if (_mData == null) {
          _mData = value;
        } else {
          if (_mData != value) {
            if (_mData.LinkedControl == this) {
              _mData.DetachFromPropertyTable();
            }
            _mData = value;
            if (_mData != null) _mData.AttachToPropertyTable(this);
          }
        }
      }
    }

    public GridControl UserEdit {
      get {
        return _editor;
      }
    }

    public bool AutoFitWidth {
      get {
        return _mAutoFitWidth;
      }
      set {
        _mAutoFitWidth = value;
      }
    }

    public PropertyTable() {
      InitializeComponent();
    }

    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if ( null != _components ) {
          _components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// ColCount 2 gives columns 1 and 2 for name and value; RowCount 4 is replaced when data is
    /// attached.
    /// </summary>
    private void InitializeComponent() {
      _editor = new GridControl();

      ((System.ComponentModel.ISupportInitialize)_editor).BeginInit();
      SuspendLayout();
      _editor.AllowSelection = GridSelectionFlags.Cell | GridSelectionFlags.Keyboard | GridSelectionFlags.AlphaBlend;
      _editor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _editor.ColCount = 2;
      _editor.DefaultRowHeight = 20;
      _editor.HScrollPixel = true;
      _editor.ListBoxSelectionMode = SelectionMode.One;
      _editor.Location = new Point(0, 0);
      _editor.Name = "_editor";
      _editor.Properties.ColHeaders = false;
      _editor.Properties.RowHeaders = false;
      _editor.ResizeColsBehavior = GridResizeCellsBehavior.ResizeSingle | GridResizeCellsBehavior.ResizeAll;
      _editor.RowCount = 4;
      _editor.Size = new Size(312, 384);
      _editor.SmartSizeBox = false;
      _editor.TabIndex = 0;
      _editor.Text = "Properties";
      _editor.ThemesEnabled = true;

      _editor.Resize += new System.EventHandler(Editor_Resize);
      
      Controls.Add(_editor);
      Name = "PropertyTable";
      Size = new Size(312, 384);

      Disposed += new System.EventHandler(Editor_Dispose);
      Resize += new EventHandler(Editor_Resize);

      ((System.ComponentModel.ISupportInitialize)_editor).EndInit();
      ResumeLayout(false);
    }

    private void Editor_Resize(object sender, System.EventArgs e) {
      if (_mAutoFitWidth)
        FitColsWidth();
    }

    /// <summary>
    /// Detaching runs Synchonize, so values edited in the grid are stored back into the rows before
    /// the control goes away.
    /// </summary>
    private void Editor_Dispose(object sender, EventArgs e) {
      if (_mData != null) {
        _mData.DetachFromPropertyTable();
      }
    }

    /// <summary>
    /// For example, a client width of 312 and a name column of 30 give a value column of 282; a
    /// name column wider than the client area gives 0.
    /// </summary>
    public void FitColsWidth() {
      int clientWidth = _editor.ClientSize.Width;

      int newValueWidth = clientWidth - _editor.ColWidths[1];

      if (newValueWidth > 0) {
        _editor.ColWidths[2] = newValueWidth;
      } else {
        _editor.ColWidths[2] = 0;
      }
    }
  }
  
}
