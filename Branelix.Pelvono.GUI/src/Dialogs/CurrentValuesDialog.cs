/*
 * Shows a tabbed, read-only grid chooser for the current security, participant or trading board,
 * and writes the double-clicked row back into a CurrentSettings object. The mode-specific
 * constructor calls Init, which looks up one state-tree node per tab, builds a grid for each node
 * with AddTable, subscribes a ForUpdateData handler to each node's update event and then requests
 * the data. Each update is posted through BeginInvoke to OnUpdateData, which rebinds that grid,
 * restores its read-only settings, highlights the current value and picks its visible columns. The
 * grid list, the node array and the handler array are parallel by index, and the Closed handler
 * unsubscribes the handlers by that same index.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid.Grouping;
using System.Data;
using Branelix.Auxiliary;
using Branelix.Pelvono.GUI.Container;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params.WhereTable;
using Branelix.Pelvono.GUI.Tools;
using log4net;

namespace Branelix.Pelvono.GUI.Dialogs
{
	/// <summary>
	/// Summary description for CurrentValuesDialog.
	/// </summary>
	public class CurrentValuesDialog : Form
	{
		private TabControl _tabControl1;
		
		/// <summary>
		/// Decides which tables Init builds, which columns OnUpdateData shows and which settings a
		/// double-click writes.
		/// </summary>
		private ChooseCurrentDialogMode _mode;
		/// <summary>
		/// Grids in tab order; entry i matches _node[i], _onUpdateHandler[i] and the Index in that
		/// grid's TagStruct.
		/// </summary>
		private ArrayList _gridGroupingControls = new ArrayList();
		private SystemStateNode [] _node;
		/// <summary>
		/// Kept so that CurrentValuesDialog_Closed removes exactly the delegates that Init added.
		/// </summary>
		private BaseUpdatableData.OnUpdateHandler[] _onUpdateHandler;
		/// <summary>
		/// Stays true when the dialog is built without settings, and Init and the double-click
		/// handler then return at once.
		/// </summary>
		private bool _unknownMode = true;
		private CurrentSettings _currentSettings;

		/// <summary>
		/// Paints the current row of non-group tables yellow; Init sets its filter expression, and
		/// OnUpdateData adds it to the grid again after every update.
		/// </summary>
		private GridConditionalFormatDescriptor _curRow = new GridConditionalFormatDescriptor();
		/// <summary>
		/// Same highlight for tables whose TagStruct marks them as groups; the board table also
		/// uses this one.
		/// </summary>
		private GridConditionalFormatDescriptor _curRowForGroup = new GridConditionalFormatDescriptor();

		public CurrentValuesDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_unknownMode = true;
		}

		/// <summary>
		/// With null settings the dialog only sets Cancel as its result and builds no controls;
		/// otherwise it titles itself by mode and loads its tables.
		/// </summary>
		public CurrentValuesDialog(ChooseCurrentDialogMode mode, CurrentSettings currentSettings)
		{
			if (currentSettings == null)
			{
				this.DialogResult = DialogResult.Cancel;
			}
			else
			{
				_currentSettings = currentSettings;
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				_unknownMode = false;

				_mode = mode;
				// Appends the mode's noun to the title base set by the designer; ParticipantsGroup
				// first replaces that base.
				string buf = "";
				switch (_mode)
				{
					case ChooseCurrentDialogMode.Security:
						buf = "инструмента";
						break;
					case ChooseCurrentDialogMode.Participant :
						buf = "участника";
						break;
					case ChooseCurrentDialogMode.Board :
						buf = "режима торгов";
						break;
					case ChooseCurrentDialogMode.ParticipantsGroup:
						Text = "Выбор текущей ";
						buf = "группы участников";
						break;
				}
				Text += buf;

				// Init raises the updates of on-demand lists at once, and they reach the grids
				// through BeginInvoke, which needs the dialog's handle.
				CreateHandle();
				Init();
			}
		}

		/// <summary>
		/// Builds one tab per state-tree node for the mode, sets the highlight expression from the
		/// current settings, then subscribes to each node and requests its data.
		/// </summary>
		private void Init()
		{
			if (_unknownMode) return;

			int i;

			_curRow.Appearance.AnyCell.BackColor = Color.Yellow;
			_curRowForGroup.Appearance.AnyCell.BackColor = Color.Yellow;

			switch (_mode)
			{
				case ChooseCurrentDialogMode.Security :
					// Tab 0 lists securities, with SecCode as both name and id; tab 1 lists
					// security groups, shown by Name and keyed by ID. Each TagStruct index matches
					// its _node slot.
					_node = new SystemStateNode[2];
					_node[0] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.InsrumentsGuid);
					AddTable("Инструменты", new TagStruct(false,0,"SecCode","SecCode"));
					
					_node[1] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.InsrumentsGroupsGuid);
					AddTable("Группы инструментов", new TagStruct(true,1,"Name","ID"));

					// Only one of the two highlight expressions gets a filter. A group id of 5
					// gives [ID]=5, and a security id of " ABC " is trimmed to [SecCode] like
					// 'ABC'.
					if (_currentSettings.CurrentSecurityIsGroup)
						_curRowForGroup.Expression = "[ID]=" + _currentSettings.CurrentSecurityId;
					else
						_curRow.Expression = "[SecCode] like '"+ _currentSettings.CurrentSecurityId.Trim() +"'";
				break;
					
				case ChooseCurrentDialogMode.Participant :

					// Firms, trading accounts and their two group tables; the tab index later
					// decides the participant type written on double-click.
					_node = new SystemStateNode[4];
					_node[0] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ParticipantsFirmGuid);
					AddTable("Фирмы", new TagStruct(false,0,"PartCode","PartCode"));
					
					_node[1] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ParticipantsTrdAcctGuid);
					AddTable("Торговые счета", new TagStruct(false,1,"PartCode","PartCode"));
					
					_node[2] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ParticipantsFirmGroupsGuid);
					AddTable("Группы фирм", new TagStruct(true,2,"Name","ID"));
					
					_node[3] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.ParticipantsTrdAcctGroupsGuid);
					AddTable("Группы торговых счетов", new TagStruct(true,3,"Name","ID"));

					if (_currentSettings.CurrentParticipantIsGroup)
						_curRowForGroup.Expression = "[ID]=" + _currentSettings.CurrentParticipantId;
					else
						_curRow.Expression = "[PartCode] like '"+ _currentSettings.CurrentParticipantId +"'";
				break;
					
				case ChooseCurrentDialogMode.Board :

					_node = new SystemStateNode[1];
					_node[0] = GlobalSettings.StateTree.FindByGuid(GlobalSettings.BoardGuid);
					// Marked as a group table so that the OR expression in _curRowForGroup
					// applies. Both the name and the id come from SecBoard.
					AddTable("Режимы торгов", new TagStruct(true,0,"SecBoard","SecBoard"));
					
					// Joins every current board into one OR filter. For example, boards "A " and
					// "B" give ([SecBoard] like 'A') or ([SecBoard] like 'B'). An empty list
					// leaves the expression empty.
					_curRowForGroup.Expression = "";
					for (i=0;i<_currentSettings.CurrentBoards.Length;i++)
					{
						if (!_curRowForGroup.Expression.Equals(""))
							_curRowForGroup.Expression += " or ";

						_curRowForGroup.Expression += "([SecBoard] like '"+ _currentSettings.CurrentBoards[i].Trim() +"')";
					}
					break;

				default:
					// Any other mode, ParticipantsGroup included, throws here.
					throw new InvalidEnumArgumentException("Неожиданный тип диалога. Обратитесь к разработчикам.");
			}

			// Each node gets its own ForUpdateData carrying its index, so the shared callback
			// knows which grid to refresh.
			_onUpdateHandler		= new BaseUpdatableData.OnUpdateHandler[_node.Length];	
			for (i=0; i<_node.Length;i++)
			{
				ForUpdateData f = new ForUpdateData();
				f.CurrentValuesDialog = this;
				f.Index			= i;
				_onUpdateHandler[i]		= new BaseUpdatableData.OnUpdateHandler(f.OnUpdate);
				((BaseUpdatableData)_node[i].Data).OnUpdate += _onUpdateHandler[i];
			
			}
			// Data is requested only after every handler is attached, so an update raised at once
			// by DataNeeded still finds its subscriber.
			for (i=0; i<_node.Length;i++)
				((BaseUpdatableData)_node[i].Data).DataNeeded();
		}

		/// <summary>
		/// Creates a read-only, single-selection grid on a new tab page, stores the TagStruct in
		/// its Tag and appends it to _gridGroupingControls. The order of calls therefore fixes each
		/// grid's index.
		/// </summary>
		private void AddTable(string tabPageString, TagStruct tag)
		{
			GridGroupingControl gridGroupingControl = new GridGroupingControl();

			((System.ComponentModel.ISupportInitialize)(gridGroupingControl)).BeginInit();
			_tabControl1.SuspendLayout();
            
			TabPage tabPageTable = new TabPage(tabPageString);
			tabPageTable.SuspendLayout();

			this.SuspendLayout();

			//
			// gridGroupingControl
			//
			gridGroupingControl.Dock = DockStyle.Fill;
			gridGroupingControl.Appearance.AnyRecordFieldCell.CellType = "Static";
			gridGroupingControl.Appearance.AnyRecordFieldCell.Enabled = true;
			gridGroupingControl.Appearance.AnyRecordFieldCell.ReadOnly = true;
			gridGroupingControl.BackColor = SystemColors.Window;
			gridGroupingControl.BorderStyle = BorderStyle.Fixed3D;
			gridGroupingControl.Location = new System.Drawing.Point(40, 24);
			gridGroupingControl.Name = "gridGroupingControl";
			gridGroupingControl.Size = new System.Drawing.Size(400, 400);
			gridGroupingControl.TabIndex = 0;
			gridGroupingControl.TableDescriptor.AllowEdit = false;
			gridGroupingControl.TableDescriptor.AllowNew = false;
			gridGroupingControl.TableDescriptor.AllowRemove = false;
			gridGroupingControl.TableOptions.AllowDragColumns = false;
			gridGroupingControl.TableOptions.AllowSortColumns = true;
			gridGroupingControl.TableOptions.ListBoxSelectionColorOptions = GridListBoxSelectionColorOptions.None;
			gridGroupingControl.TableOptions.ListBoxSelectionCurrentCellOptions = GridListBoxSelectionCurrentCellOptions.None;
			gridGroupingControl.TableOptions.ListBoxSelectionMode = System.Windows.Forms.SelectionMode.One;
			gridGroupingControl.Text = "gridGroupingControl1";
			gridGroupingControl.VersionInfo = "3.201.1.0";
			// Double-clicking a cell is the only way this dialog records a choice.
			gridGroupingControl.TableControlCellDoubleClick += new GridTableControlCellClickEventHandler(this.gridGroupingControl_TableControlCellDoubleClick);

			gridGroupingControl.Tag = tag;
			_gridGroupingControls.Add(gridGroupingControl);

			tabPageTable.Controls.Add(gridGroupingControl);

			_tabControl1.TabPages.Add(tabPageTable);


			((System.ComponentModel.ISupportInitialize)(gridGroupingControl)).EndInit();
			tabPageTable.ResumeLayout(true);
			_tabControl1.ResumeLayout(true);
			this.ResumeLayout(true);
		}

		/// <summary>
		/// Runs on the UI thread through BeginInvoke and rebinds the grid at dataIndex to the
		/// current table of the matching node.
		/// </summary>
		protected void OnUpdateData(int dataIndex)
		{
			GridGroupingControl gridGroupingControl = (GridGroupingControl)_gridGroupingControls[dataIndex];

			// Clearing the source and resetting the descriptor drops the old columns and
			// conditional formats. The edit restrictions and the highlight must therefore be
			// applied again after every update.
			gridGroupingControl.DataSource = null;
			gridGroupingControl.ResetTableDescriptor();
			gridGroupingControl.TableDescriptor.AllowEdit = false;
			gridGroupingControl.TableDescriptor.AllowNew = false;
			gridGroupingControl.TableDescriptor.AllowRemove = false;

			gridGroupingControl.DataSource = ((BaseTableData)(_node[dataIndex].Data)).Data;

			// Group tables get the group highlight and the others get the plain one.
			if (((TagStruct)(gridGroupingControl.Tag)).IsGroup)
				gridGroupingControl.TableDescriptor.ConditionalFormats.Add(_curRowForGroup);
			else
				gridGroupingControl.TableDescriptor.ConditionalFormats.Add(_curRow);

			// Only the columns added below stay visible, and none are added while the data source
			// is null.
			gridGroupingControl.TableDescriptor.VisibleColumns.Clear();
			switch (_mode)
			{
				case ChooseCurrentDialogMode.Security :
					if((dataIndex == 0)&&(gridGroupingControl.DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("SecCode");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("SECNAME");
					}

                    if ((dataIndex == 1) && (gridGroupingControl.DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("Name");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("cComment");
					}
				break;
					
				case ChooseCurrentDialogMode.Participant :
					if ((dataIndex == 0)&&(((GridGroupingControl)(_gridGroupingControls[0])).DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("PartCode");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("FirmName");
					}
					
					if ((dataIndex == 1)&&(((GridGroupingControl)(_gridGroupingControls[1])).DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("FIRMID");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("PartCode");
					}

					if ((dataIndex == 2)&&(((GridGroupingControl)(_gridGroupingControls[2])).DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("Name");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("cComment");
					}

					if((dataIndex == 3)&&(((GridGroupingControl)(_gridGroupingControls[3])).DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("Name");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("cComment");
					}
				break;
					
				case ChooseCurrentDialogMode.Board :
					if((dataIndex == 0)&&(((GridGroupingControl)(_gridGroupingControls[0])).DataSource != null))
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("SecBoard");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("BoardName");
					}
					break;

				case ChooseCurrentDialogMode.ParticipantsGroup:
					if(0==dataIndex && null != ((GridGroupingControl)(_gridGroupingControls[0])).DataSource)
					{
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("ClientIDs");
						gridGroupingControl.TableDescriptor.VisibleColumns.Add("DetailsIDs");
					}
					break;

				default:
					throw new InvalidEnumArgumentException("Необработанный тип диалога. Обратитесь к разработчикам.");
			}


		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (_components != null)
				{
					_components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.Container _components = null;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._tabControl1 = new System.Windows.Forms.TabControl();
			this.SuspendLayout();
			// 
			// _tabControl1
			// 
			this._tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tabControl1.Location = new System.Drawing.Point(0, 0);
			this._tabControl1.Name = "_tabControl1";
			this._tabControl1.SelectedIndex = 0;
			this._tabControl1.Size = new System.Drawing.Size(456, 478);
			this._tabControl1.TabIndex = 1;
			// 
			// CurrentValuesDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(456, 478);
			this.Controls.Add(this._tabControl1);
			this.Name = "CurrentValuesDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Выбор текущего ";
			this.Closed += new System.EventHandler(this.CurrentValuesDialog_Closed);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Maps the clicked display row back to its row in the bound DataTable, copies that row's
		/// name and id into the settings for the mode, and closes with OK.
		/// </summary>
		private void gridGroupingControl_TableControlCellDoubleClick(object sender, Syncfusion.Windows.Forms.Grid.Grouping.GridTableControlCellClickEventArgs e)
		{
			if (_unknownMode) return;

			// если есть какие-то комментарии, то они не ловятся e.TableControlCurrentCell.Renderer.ControlText
			// поэтому ловим позицию в таблице на не перерисованной таблице
			int curPos = e.TableControl.CurrentCell.RowIndex;
			Syncfusion.Grouping.Element newCurrentElement = e.TableControl.Table.DisplayElements[curPos];
			if (null == newCurrentElement) return; // клиентские записи

			// ParentRow - не подходит так как в результате отображается даже при нажатии на строку фильтра

			// и переходим к обычному представлению таблицы через свойство Table
			// у полученной таблицы нет свойства UnsortedRecords, т.к - это отдельное представление
			// поэтому переходим к третьей ипостаси
		
			int newPos = e.TableControl.Table.UnsortedRecords.IndexOf(newCurrentElement.ParentRecord);
			// A clicked element whose record is not in the unsorted list is ignored, and the
			// dialog stays open.
			if (newPos < 0) return;

			TagStruct t = (TagStruct)(e.TableControl.GroupingControl.Tag);

			// When the source is not a DataTable nothing is written, yet the dialog still closes
			// with OK.
			DataTable dataTable = e.TableControl.GroupingControl.DataSource as DataTable;

			if (null != dataTable)
			{
				// NameCol and IdCol come from the grid's TagStruct. Group tabs read Name and ID,
				// and the securities tab reads SecCode for both.
				string text = dataTable.Rows[newPos][t.NameCol].ToString(); 
				string text2 = dataTable.Rows[newPos][t.IdCol].ToString();

				switch (_mode)
				{
					case ChooseCurrentDialogMode.Security:
						_currentSettings.CurrentSecurityId = text2;
						_currentSettings.CurrentSecurityName = text;
						_currentSettings.CurrentSecurityIsGroup = t.IsGroup;
						_currentSettings.CurrentSecurityAll = false;
						break;

					case ChooseCurrentDialogMode.Participant :
						_currentSettings.CurrentParticipantId = text2;
						_currentSettings.CurrentParticipantName = text;
						_currentSettings.CurrentParticipantIsGroup = t.IsGroup;
						_currentSettings.CurrentParticipantAll = false;
						// The tab chosen sets the participant type: firms and firm groups give Firm,
						// trading accounts and their groups give TrAccount.
						switch(t.Index)
						{
							case 0:
							case 2:
								_currentSettings.CurrentParticipantType = (int)ParticipantType.Firm;
								break;
							case 1:
							case 3:
								_currentSettings.CurrentParticipantType = (int)ParticipantType.TrAccount;
								break;
						}
						break;

					case ChooseCurrentDialogMode.Board :
						// A board choice replaces the whole board list with the single row picked.
						_currentSettings.CurrentBoards = new string[1] { text } ;
						_currentSettings.CurrentBoardsAll = false;
						break;

					default:
						throw new InvalidEnumArgumentException("Необработанный тип диалога. Обратитесь к разработчикам.");

				}
			}

			this.DialogResult = DialogResult.OK;			
			this.Close();
		}

		/// <summary>
		/// Detaches each handler from its node, so later data updates no longer reach the grids of
		/// this closed dialog.
		/// </summary>
		private void CurrentValuesDialog_Closed(object sender, System.EventArgs e)
		{
			for (int i=0; i<_node.Length;i++)
			{
				((BaseUpdatableData)_node[i].Data).OnUpdate -= _onUpdateHandler[i];
			}
		}

		/// <summary>
		/// Per-grid data: whether the table holds groups, its tab index, and which columns supply
		/// the chosen name and id.
		/// </summary>
		struct TagStruct
		{
			public bool IsGroup;
			public int Index;
			public string NameCol;
			public string IdCol;

			public TagStruct(bool isGroup,int index, string nameCol, string idCol)
			{
				Index = index;
				IsGroup = isGroup;
				NameCol = nameCol;
				IdCol = idCol;
			}
		}

		/// <summary>
		/// Binds the update event of one node to one grid index. OnUpdate posts OnUpdateData with
		/// that index through the grid's BeginInvoke, so the rebind runs on the thread that owns
		/// the grid.
		/// </summary>
		class ForUpdateData
		{
			public CurrentValuesDialog CurrentValuesDialog;
			public int Index;

			public void OnUpdate()
			{
				((GridGroupingControl)CurrentValuesDialog._gridGroupingControls[this.Index]).BeginInvoke(new UpdTable(CurrentValuesDialog.OnUpdateData), new object [] {Index});
			}
			private delegate void UpdTable(int newDt);
		}
	}
}
