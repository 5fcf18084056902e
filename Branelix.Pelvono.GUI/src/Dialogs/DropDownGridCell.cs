/*
 * Supplies a grid cell type whose drop-down shows a whole grid control. The model owns that inner
 * grid, and each renderer it creates borrows the same instance when a cell is initialised, then
 * hands it to the drop-down container as its content.
 */
using System.Windows.Forms;
using System.Runtime.Serialization;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace Branelix.Pelvono.GUI.Dialogs
{
  public class DropDownGridCellModel : GridDropDownGridCellModel
  {
    GridControlBase _embbeddedGrid;

    protected DropDownGridCellModel(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public DropDownGridCellModel(GridModel grid) : base(grid)
    {
    }

    /// <summary>
    /// Created on first read when none was assigned, so the renderer always gets a grid. Assigning
    /// replaces it for later cell initialisations.
    /// </summary>
    public GridControlBase EmbeddedGrid
    {
      get
      {
        if (_embbeddedGrid == null)
          _embbeddedGrid = new GridControlBaseImp();

        return _embbeddedGrid;
      }
      set
      {
        _embbeddedGrid = value;
      }
    }

    public override GridCellRendererBase CreateRenderer(GridControlBase control)
    {
      return new DropDownGridCellRenderer(control, this);
    }
  }

  public class DropDownGridCellRenderer : GridDropDownGridCellRenderer
  {
    GridControlBase _grid;

    public DropDownGridCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
    {
      // Please remove if you want to add TextBox to the left of ComboBox.
      DisableTextBox = true;

      // Configure GridCellComboBoxButton on this container.
      DropDownButton = new GridCellComboBoxButton(this);

      // Stays null until OnInitialize copies the model's grid, and CreateInnerControl uses this
      // field, so it depends on OnInitialize having run first.
      _grid = null;
    }

    protected override void OnInitialize(int rowIndex, int colIndex)
    {
      // Set pointer to embedded control
      _grid = ((DropDownGridCellModel)Model).EmbeddedGrid;
      
      // Finally, Dock GridControl on Container.
      _grid.Dock = DockStyle.Fill;

      base.OnInitialize(rowIndex, colIndex);
    }

    protected override void InitializeDropDownContainer()
    {
      // The base call builds DropDownContainer, so the flag can only be set after it.
      base.InitializeDropDownContainer();
      DropDownContainer.IgnoreDialogKey = true;
    }

    protected override Control CreateInnerControl(out GridControlBase grid)
    {
      // use pointer to embedded control in DropDownContainer.
      grid = _grid;
      grid.Dock = DockStyle.Fill;
      grid.CausesValidation = false;

      return grid;
    }
  }
}
