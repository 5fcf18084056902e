/*
 * Runs the main window: it binds the shared state tree in GlobalSettings.StateTree to a TreeView,
 * hosts opened viewers in MainContainer, and shows the update time and load progress of the active
 * view. A workspace is a tree node whose WorkspaceParams hold a list of ViewerInfo entries.
 * Switching workspaces first saves the docked views into the node that LastWorkspaceGuid names,
 * then rebuilds the container from the new node's list. Opening a single branch works the same way
 * through a hidden virtual workspace. The tree's context menu is rebuilt on each popup for the
 * node under the cursor, and that node is kept for the click handlers that create, copy, edit,
 * delete, start or stop items. Closing the form saves the current workspace and persists the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Branelix.Auxiliary;
using Branelix.Zalsazo.LogicalRepresentation;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Pelvono.GUI.ClientPresenters;
using log4net;
using ClientLogic;

namespace Branelix.Pelvono.GUI.Container
{
    /// <summary>
    /// Implements IMainView so that updatable views can report their last update time and load
    /// progress back to this form; GetObject hands out the form itself.
    /// </summary>
    public class UserInterfaceMainView : Form, IMainView
    {

        /// <summary>
        /// Per-class log4net logger. Errors in tree handling, view creation and task commands are
        /// written here, often together with a SystemMessage dialog for the user.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private System.Windows.Forms.Splitter _splitter;

        /// <summary>
        /// Docking host for every opened viewer. ShowWorkspace and the double-click handler clear
        /// and refill it, and SaveCurrentWorkspaceToTree reads its docked views back as ViewerInfo
        /// entries.
        /// </summary>
        public MainContainer MainContainer;

        /// <summary>
        /// Image list shared with the toolbar through SetParentObjects in the constructor and with
        /// the pause button, whose ImageIndex SetTimeView switches between 8 and 7.
        /// </summary>
        public ImageList ImageListToolBar;
        private Panel _panelContainer;
        private ContextMenu _treeContextMenu;
        private ImageList _imageListTree;
        private ToolBarControl _toolBarControl;
        private Label _timeLabel;
        private Button _offButton;
        private CurrentVarsPanel _currentVarsPanel;
        private Panel _panelTreeAndCurrent;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Assigned as the form's Menu in InitializeComponent.
        /// </summary>
        private MainMenu _mainMenu1;
        private MenuItem _menuItem1;
        private MenuItem _menuItemSaveConfiguration;
        private MenuItem _menuItem3;
        private MenuItem _menuItemExit;
        private MenuItem _menuItem2;
        private MenuItem _menuItem4;
        private MenuItem _menuItem5;
        private MenuItem _menuItem6;
        private MenuItem _menuItem7;
        private MenuItem _menuItem8;
        private MenuItem _menuItem10;
        private MenuItem _menuItem11;
        private MenuItem _menuItem9;
        private MenuItem _menuItem12;
        private MenuItem _menuItem13;
        private MenuItem _menuItem14;
        private MenuItem _menuItem15;
        private MenuItem _menuItem16;
        private MainMenu _appMenu;
        /// <summary>
        /// Table-creation popup handed to the toolbar. Each item calls a TableCommands factory for
        /// the orders table, the trades table or one of five rests table kinds.
        /// </summary>
        private ContextMenu _createMenu;
        private MenuItem _ordersMenuItem;
        private MenuItem _tradesMenuItem;
        private MenuItem _restsIntermediateDayMenuItem;
        private MenuItem _restsIntermediateHourMenuItem;
        private MenuItem _restsDayMenuItem;
        private MenuItem _restsHourMenuItem;
        private MenuItem _restsMinuteMenuItem;
        private MenuItem _signalsMenuItem;
        /// <summary>
        /// Load progress bar with Maximum 10000. It stays hidden until SetDataLoading finds a
        /// record counter on the active view.
        /// </summary>
        private ProgressBar _dataBar;
        private Label _datalabel;
        private System.Windows.Forms.TreeView _treeViewAdv;
        /// <summary>
        /// Ids of the folder nodes that hold table nodes. The popup enables Add on these folders,
        /// and the Add handler creates a table for the folder that was clicked.
        /// </summary>
        private readonly List<Guid> _ordersTradesRests = new List<Guid> { GlobalSettings.InsrumentsSpreadGuid, GlobalSettings.InsrumentsTradesGuid, GlobalSettings.TradesTablesGuid, GlobalSettings.OrdersTablesGuid, GlobalSettings.SignalsTablesGuid, GlobalSettings.RestsIntermediateDayTablesGuid, GlobalSettings.RestsIntermediateHourTablesGuid, GlobalSettings.RestsDayTablesGuid, GlobalSettings.RestsHourTablesGuid, GlobalSettings.RestsMinuteTablesGuid };
        /// <summary>
        /// Tree node under the cursor when the context menu last opened. TreeContextMenu_Popup sets
        /// it and the context-menu click handlers read it; most of them return early while it is
        /// null.
        /// </summary>
        private TreeNode _clickedRMouseDownNode = null;

        /// <summary>
        /// Look of the time indicator chosen by SetTimeView. Started shows green text with button
        /// image 8, Stopped shows red text with image 7, and Inactive shows gray text and keeps the
        /// button image it already had.
        /// </summary>
        private enum TimeViewType
        {
            Started = 0,
            Stopped = 1,
            Inactive = 2,
        }

        /// <summary>
        /// Initializes the form.
        /// </summary>
        public UserInterfaceMainView()
        {
            // Must run first, because every control used below, including the tree view, toolbar
            // and variables panel, is created here.
            InitializeComponent();
            // initializing toolbar buttons
            _toolBarControl.SetParentObjects(_createMenu, this, ImageListToolBar);
            // deleting the WorkspacesSignals - no need for it - work with SPEED
            SystemStateNode node = GlobalSettings.StateTree.FindByGuid(GlobalSettings.SignalsTablesGuid);
            // The signals node is removed before LinkToTreeViewAdv, so it is already gone when the
            // tree is bound to the view.
            if (node != null) GlobalSettings.StateTree.DeleteNode(node);
            // binding the state tree to the tree view control
            GlobalSettings.StateTree.LinkToTreeViewAdv(_treeViewAdv);

            // если в GlobalSettings.StateTree не найден узел Workspaces.VirtualWorkspace - значит импортнул фалй старой версии, а такой узел нужно создать
            SystemStateNode virtWorkspace = GlobalSettings.StateTree.FindByGuid(GlobalSettings.VirtualWorkspaceGuid);
            // A tree without the virtual workspace gets one added under Workspaces, hidden and
            // carrying the fixed VirtualWorkspaceGuid. The double-click, save-as and delete
            // handlers look it up by that guid.
            if (virtWorkspace == null)
            {
                SystemStateNode workspaces = GlobalSettings.StateTree.FindByGuid(GlobalSettings.WorkspacesGuid);
                if (workspaces == null)
                {
                    Log.Error("В xml-файле не найден раздел рабочих областей.");
                    SystemMessage.ShowError("В xml-файле не найден раздел рабочих областей.");
                }
                else
                {
                    workspaces.AddNode(new SystemStateNode("Виртуальная рабочая область") { EtalonParams = new WorkspaceParams(), Visible = false, Id = GlobalSettings.VirtualWorkspaceGuid });
                }
            }

            // showing the last opened workspace
            if (GlobalSettings.StateTree.LastWorkspaceGuid != Guid.Empty)
            {
                SystemStateNode workspaceNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.StateTree.LastWorkspaceGuid);
                // The saved workspace is restored only if its node still exists and holds
                // WorkspaceParams, compared by full type name. Otherwise, as when no guid was
                // saved, a fresh empty workspace is created and shown.
                if (workspaceNode != null && workspaceNode.Params.GetType().FullName == typeof(WorkspaceParams).FullName)
                    ShowWorkspace(workspaceNode.Id);
                else
                    CreateNewWorkspace();
            }
            else
                CreateNewWorkspace();

            // if launching for surpervise - deleting client
            if (GlobalSettings.Product == ProductType.Supervise)
            {
                // In Supervise mode the variables panel is taken out of its parent, and the tree
                // view is docked to fill the whole left panel.
                _currentVarsPanel.Parent.Controls.Remove(_currentVarsPanel);
                _treeViewAdv.Dock = DockStyle.Fill;
            }

            // showing variables from GlobalSettings.CurrentSettings
            _currentVarsPanel.CurrentSettings = GlobalSettings.CurrentSettings;
            // Same pair of steps as the public RefreshPanel method: assign the settings, then
            // redraw.
            _currentVarsPanel.RefreshPanel();

            // setting time and performance indicators
            SetTimeView((GlobalSettings.StateTree.IsOffLine ? TimeViewType.Stopped : TimeViewType.Started));

            // setting form title
            this.Text = GlobalSettings.AppName + "      Версия: " + GlobalSettings.ProductVersion +
                        "      Пользователь: " + GlobalSettings.UserLogin +
                        "      Рынок: " + GlobalSettings.Market.Name +
                        "      Сервер: " + GlobalSettings.ServerHost;

        }
       
        /// <summary>
        /// Disposes the designer container, which owns the image lists and main menus created with
        /// it, then lets Form dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();                 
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserInterfaceMainView));
            this._treeContextMenu = new System.Windows.Forms.ContextMenu();
            this._imageListTree = new System.Windows.Forms.ImageList(this.components);
            this._splitter = new System.Windows.Forms.Splitter();
            this.MainContainer = new MainContainer();
            this._panelContainer = new System.Windows.Forms.Panel();
            this._createMenu = new System.Windows.Forms.ContextMenu();
            this._ordersMenuItem = new System.Windows.Forms.MenuItem();
            this._tradesMenuItem = new System.Windows.Forms.MenuItem();
            this._restsIntermediateDayMenuItem = new System.Windows.Forms.MenuItem();
            this._restsIntermediateHourMenuItem = new System.Windows.Forms.MenuItem();
            this._restsDayMenuItem = new System.Windows.Forms.MenuItem();
            this._restsHourMenuItem = new System.Windows.Forms.MenuItem();
            this._restsMinuteMenuItem = new System.Windows.Forms.MenuItem();
            this.ImageListToolBar = new System.Windows.Forms.ImageList(this.components);
            this._signalsMenuItem = new System.Windows.Forms.MenuItem();
            this._timeLabel = new System.Windows.Forms.Label();
            this._offButton = new System.Windows.Forms.Button();
            this._panelTreeAndCurrent = new System.Windows.Forms.Panel();
            this._treeViewAdv = new System.Windows.Forms.TreeView();
            this._currentVarsPanel = new CurrentVarsPanel();
            this._mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this._appMenu = new System.Windows.Forms.MainMenu(this.components);
            this._menuItem1 = new System.Windows.Forms.MenuItem();
            this._menuItemSaveConfiguration = new System.Windows.Forms.MenuItem();
            this._menuItem3 = new System.Windows.Forms.MenuItem();
            this._menuItemExit = new System.Windows.Forms.MenuItem();
            this._menuItem2 = new System.Windows.Forms.MenuItem();
            this._menuItem4 = new System.Windows.Forms.MenuItem();
            this._menuItem7 = new System.Windows.Forms.MenuItem();
            this._menuItem5 = new System.Windows.Forms.MenuItem();
            this._menuItem8 = new System.Windows.Forms.MenuItem();
            this._menuItem10 = new System.Windows.Forms.MenuItem();
            this._menuItem11 = new System.Windows.Forms.MenuItem();
            this._menuItem6 = new System.Windows.Forms.MenuItem();
            this._menuItem9 = new System.Windows.Forms.MenuItem();
            this._menuItem12 = new System.Windows.Forms.MenuItem();
            this._menuItem13 = new System.Windows.Forms.MenuItem();
            this._menuItem14 = new System.Windows.Forms.MenuItem();
            this._menuItem15 = new System.Windows.Forms.MenuItem();
            this._menuItem16 = new System.Windows.Forms.MenuItem();
            this._dataBar = new System.Windows.Forms.ProgressBar();
            this._datalabel = new System.Windows.Forms.Label();
            this._toolBarControl = new ToolBarControl();
            this._panelContainer.SuspendLayout();
            this._panelTreeAndCurrent.SuspendLayout();
            this.SuspendLayout();
            // 
            // _treeContextMenu
            // 
            this._treeContextMenu.Popup += new System.EventHandler(this.TreeContextMenu_Popup);
            // 
            // _imageListTree
            // 
            this._imageListTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageListTree.ImageStream")));
            this._imageListTree.TransparentColor = System.Drawing.Color.White;
            try
            {
                this._imageListTree.Images.SetKeyName(0, "");
                this._imageListTree.Images.SetKeyName(1, "");
                this._imageListTree.Images.SetKeyName(2, "");
                this._imageListTree.Images.SetKeyName(3, "");
                this._imageListTree.Images.SetKeyName(4, "");
                this._imageListTree.Images.SetKeyName(5, "");
                this._imageListTree.Images.SetKeyName(6, "");
                this._imageListTree.Images.SetKeyName(7, "");
                this._imageListTree.Images.SetKeyName(8, "");
                this._imageListTree.Images.SetKeyName(9, "");
                this._imageListTree.Images.SetKeyName(10, "");
                this._imageListTree.Images.SetKeyName(11, "");
                this._imageListTree.Images.SetKeyName(12, "");
                this._imageListTree.Images.SetKeyName(13, "");
                this._imageListTree.Images.SetKeyName(14, "");
                this._imageListTree.Images.SetKeyName(15, "");
                this._imageListTree.Images.SetKeyName(16, "");
                this._imageListTree.Images.SetKeyName(17, "");
                this._imageListTree.Images.SetKeyName(18, "");
                this._imageListTree.Images.SetKeyName(19, "");
                this._imageListTree.Images.SetKeyName(20, "");
                this._imageListTree.Images.SetKeyName(21, "");
                this._imageListTree.Images.SetKeyName(22, "");
            }
            catch (Exception)
            {
            }
            // 
            // _splitter
            // 
            this._splitter.Location = new System.Drawing.Point(868, 0);
            this._splitter.Name = "_splitter";
            this._splitter.Size = new System.Drawing.Size(3, 477);
            this._splitter.TabIndex = 1;
            this._splitter.TabStop = false;
            // 
            // MainContainer
            // 
            this.MainContainer.AllowDrop = true;
            this.MainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainContainer.Location = new System.Drawing.Point(0, 0);
            this.MainContainer.Name = "MainContainer";
            this.MainContainer.Size = new System.Drawing.Size(0, 477);
            this.MainContainer.TabIndex = 4;
            // 
            // _panelContainer
            // 
            this._panelContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelContainer.Controls.Add(this.MainContainer);
            this._panelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._panelContainer.Location = new System.Drawing.Point(871, 0);
            this._panelContainer.Name = "_panelContainer";
            this._panelContainer.Size = new System.Drawing.Size(0, 477);
            this._panelContainer.TabIndex = 5;
            // 
            // _createMenu
            // 
            this._createMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._ordersMenuItem,
            this._tradesMenuItem,
            this._restsIntermediateDayMenuItem,
            this._restsIntermediateHourMenuItem,
            this._restsDayMenuItem,
            this._restsHourMenuItem,
            this._restsMinuteMenuItem});
            // 
            // _ordersMenuItem
            // 
            this._ordersMenuItem.Index = 0;
            this._ordersMenuItem.Text = "Таблица заявок";
            this._ordersMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateOrdersTable(); };
            // 
            // _tradesMenuItem
            // 
            this._tradesMenuItem.Index = 1;
            this._tradesMenuItem.Text = "Таблица сделок";
            this._tradesMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateTradesTable(); };
            // 
            // _restsIntermediateDayMenuItem
            // 
            this._restsIntermediateDayMenuItem.Index = 2;
            this._restsIntermediateDayMenuItem.Text = "Таблица промежуточных портфелей (день)";
            this._restsIntermediateDayMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateRestsTable(false, RestsType.IntermDay); };
            // 
            // _restsIntermediateHourMenuItem
            // 
            this._restsIntermediateHourMenuItem.Index = 3;
            this._restsIntermediateHourMenuItem.Text = "Таблица промежуточных портфелей (час)";
            this._restsIntermediateHourMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateRestsTable(false, RestsType.IntermHour); };
            // 
            // _restsDayMenuItem
            // 
            this._restsDayMenuItem.Index = 4;
            this._restsDayMenuItem.Text = "Таблица портфелей (день)";
            this._restsDayMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateRestsTable(true, RestsType.FinalDay); };
            // 
            // _restsHourMenuItem
            // 
            this._restsHourMenuItem.Index = 5;
            this._restsHourMenuItem.Text = "Таблица портфелей (час)";
            this._restsHourMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateRestsTable(true, RestsType.FinalHour); };
            // 
            // _restsMinuteMenuItem
            // 
            this._restsMinuteMenuItem.Index = 6;
            this._restsMinuteMenuItem.Text = "Таблица портфелей (минута)";
            this._restsMinuteMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateRestsTable(true, RestsType.FinalMinute); };
            // 
            // ImageListToolBar
            // 
            this.ImageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageListToolBar.ImageStream")));
            this.ImageListToolBar.TransparentColor = System.Drawing.Color.White;
            this.ImageListToolBar.Images.Add(((System.Drawing.Image)(resources.GetObject("loginImage"))));
            this.ImageListToolBar.TransparentColor = System.Drawing.Color.White;
            try
            {
                this.ImageListToolBar.Images.SetKeyName(0, "");
                this.ImageListToolBar.Images.SetKeyName(1, "");
                this.ImageListToolBar.Images.SetKeyName(2, "");
                this.ImageListToolBar.Images.SetKeyName(3, "");
                this.ImageListToolBar.Images.SetKeyName(4, "");
                this.ImageListToolBar.Images.SetKeyName(5, "");
                this.ImageListToolBar.Images.SetKeyName(6, "");
                this.ImageListToolBar.Images.SetKeyName(7, "");
                this.ImageListToolBar.Images.SetKeyName(8, "");
                this.ImageListToolBar.Images.SetKeyName(9, "");
                this.ImageListToolBar.Images.SetKeyName(10, "");
                this.ImageListToolBar.Images.SetKeyName(11, "");
                this.ImageListToolBar.Images.SetKeyName(12, "about.bmp");
                this.ImageListToolBar.Images.SetKeyName(13, "refresh.bmp");
                this.ImageListToolBar.Images.SetKeyName(14, "exit.bmp");
                this.ImageListToolBar.Images.SetKeyName(15, "login.bmp");
            }
            catch (Exception)
            {
            }
            // 
            // _signalsMenuItem
            // 
            this._signalsMenuItem.Index = -1;
            this._signalsMenuItem.Text = "Таблица сигналов";
            this._signalsMenuItem.Click += delegate(object snd, EventArgs ev) { TableCommands.CreateSignalsTable(); };
            // 
            // _timeLabel
            // 
            this._timeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._timeLabel.BackColor = System.Drawing.Color.Black;
            this._timeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._timeLabel.ForeColor = System.Drawing.Color.Red;
            this._timeLabel.Location = new System.Drawing.Point(572, 10);
            this._timeLabel.Name = "_timeLabel";
            this._timeLabel.Size = new System.Drawing.Size(76, 25);
            this._timeLabel.TabIndex = 7;
            this._timeLabel.Text = "00:00:00";
            this._timeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _offButton
            // 
            this._offButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._offButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._offButton.ForeColor = System.Drawing.SystemColors.Control;
            this._offButton.ImageIndex = 8;
            this._offButton.ImageList = this.ImageListToolBar;
            this._offButton.Location = new System.Drawing.Point(647, 4);
            this._offButton.Name = "_offButton";
            this._offButton.Size = new System.Drawing.Size(40, 36);
            this._offButton.TabIndex = 8;
            this._offButton.Click += new System.EventHandler(this.OffBtn_Click);
            // 
            // _panelTreeAndCurrent
            // 
            this._panelTreeAndCurrent.Controls.Add(this._treeViewAdv);
            this._panelTreeAndCurrent.Controls.Add(this._currentVarsPanel);
            this._panelTreeAndCurrent.Dock = System.Windows.Forms.DockStyle.Left;
            this._panelTreeAndCurrent.Location = new System.Drawing.Point(688, 0);
            this._panelTreeAndCurrent.Name = "_panelTreeAndCurrent";
            this._panelTreeAndCurrent.Size = new System.Drawing.Size(180, 477);
            this._panelTreeAndCurrent.TabIndex = 7;
            // 
            // _treeViewAdv
            // 
            this._treeViewAdv.AllowDrop = true;
            this._treeViewAdv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._treeViewAdv.ContextMenu = this._treeContextMenu;
            this._treeViewAdv.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._treeViewAdv.ForeColor = System.Drawing.SystemColors.ControlText;
            this._treeViewAdv.ImageIndex = 0;
            this._treeViewAdv.ImageList = this._imageListTree;
            this._treeViewAdv.Location = new System.Drawing.Point(0, 0);
            this._treeViewAdv.Name = "_treeViewAdv";
            this._treeViewAdv.SelectedImageIndex = 1;
            this._treeViewAdv.ShowNodeToolTips = true;
            this._treeViewAdv.Size = new System.Drawing.Size(180, 283);
            this._treeViewAdv.TabIndex = 0;
            this._treeViewAdv.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeViewAdv_ItemDrag);
            this._treeViewAdv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewAdv_AfterSelect);
            this._treeViewAdv.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.treeViewAdv_QueryContinueDrag);
            this._treeViewAdv.DoubleClick += new System.EventHandler(this.treeViewAdv_DoubleClick);
            this._treeViewAdv.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewAdv_MouseUp);
            // 
            // _currentVarsPanel
            // 
            this._currentVarsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._currentVarsPanel.Location = new System.Drawing.Point(3, 289);
            this._currentVarsPanel.Name = "_currentVarsPanel";
            this._currentVarsPanel.Size = new System.Drawing.Size(180, 185);
            this._currentVarsPanel.TabIndex = 1;
            // 
            // _appMenu
            // 
            this._appMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem1,
            this._menuItem2,
            this._menuItem9});
            // 
            // _menuItem1
            // 
            this._menuItem1.Index = 0;
            this._menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItemSaveConfiguration,
            this._menuItem3,
            this._menuItemExit});
            this._menuItem1.Text = "Система";
            // 
            // _menuItemSaveConfiguration
            // 
            this._menuItemSaveConfiguration.Index = 0;
            this._menuItemSaveConfiguration.Text = "Сохранить настройки";
            // 
            // _menuItem3
            // 
            this._menuItem3.Index = 1;
            this._menuItem3.Text = "-";
            // 
            // _menuItemExit
            // 
            this._menuItemExit.Index = 2;
            this._menuItemExit.Text = "Выйти";
            // 
            // _menuItem2
            // 
            this._menuItem2.Index = 1;
            this._menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem4,
            this._menuItem7,
            this._menuItem5,
            this._menuItem8,
            this._menuItem6});
            this._menuItem2.Text = "Задания";
            // 
            // _menuItem4
            // 
            this._menuItem4.Index = 0;
            this._menuItem4.Text = "Создать";
            // 
            // _menuItem7
            // 
            this._menuItem7.Index = 1;
            this._menuItem7.Text = "Копировать";
            // 
            // _menuItem5
            // 
            this._menuItem5.Index = 2;
            this._menuItem5.Text = "Редактировать";
            // 
            // _menuItem8
            // 
            this._menuItem8.Index = 3;
            this._menuItem8.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem10,
            this._menuItem11});
            this._menuItem8.Text = "Статус";
            // 
            // _menuItem10
            // 
            this._menuItem10.Index = 0;
            this._menuItem10.Text = "Остановить";
            // 
            // _menuItem11
            // 
            this._menuItem11.Index = 1;
            this._menuItem11.Text = "Запустить";
            // 
            // _menuItem6
            // 
            this._menuItem6.Index = 4;
            this._menuItem6.Text = "Удалить";
            // 
            // _menuItem9
            // 
            this._menuItem9.Index = 2;
            this._menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItem12,
            this._menuItem13,
            this._menuItem14,
            this._menuItem15,
            this._menuItem16});
            this._menuItem9.Text = "Создать...";
            // 
            // _menuItem12
            // 
            this._menuItem12.Index = 0;
            this._menuItem12.Text = "Критерий";
            // 
            // _menuItem13
            // 
            this._menuItem13.Index = 1;
            this._menuItem13.Text = "Метрику";
            // 
            // _menuItem14
            // 
            this._menuItem14.Index = 2;
            this._menuItem14.Text = "Группу критериев";
            // 
            // _menuItem15
            // 
            this._menuItem15.Index = 3;
            this._menuItem15.Text = "Группу инструментов";
            // 
            // _menuItem16
            // 
            this._menuItem16.Index = 4;
            this._menuItem16.Text = "Группу участников";
            // 
            // _dataBar
            // 
            this._dataBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._dataBar.BackColor = System.Drawing.Color.White;
            this._dataBar.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this._dataBar.Location = new System.Drawing.Point(466, 25);
            this._dataBar.Maximum = 10000;
            this._dataBar.Name = "_dataBar";
            this._dataBar.Size = new System.Drawing.Size(100, 10);
            this._dataBar.TabIndex = 9;
            this._dataBar.Visible = false;
            // 
            // _datalabel
            // 
            this._datalabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._datalabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._datalabel.Location = new System.Drawing.Point(388, 10);
            this._datalabel.Name = "_datalabel";
            this._datalabel.Size = new System.Drawing.Size(180, 14);
            this._datalabel.TabIndex = 10;
            this._datalabel.Text = "Подождите . . .";
            this._datalabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this._datalabel.Visible = false;
            // 
            // _toolBarControl
            // 
            this._toolBarControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._toolBarControl.Cursor = System.Windows.Forms.Cursors.Hand;
            this._toolBarControl.Dock = System.Windows.Forms.DockStyle.Top;
            this._toolBarControl.Location = new System.Drawing.Point(0, 0);
            this._toolBarControl.Name = "_toolBarControl";
            this._toolBarControl.Size = new System.Drawing.Size(688, 46);
            this._toolBarControl.TabIndex = 6;
            // 
            // UserInterfaceMainView
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(688, 477);
            this.Controls.Add(this._datalabel);
            this.Controls.Add(this._dataBar);
            this.Controls.Add(this._offButton);
            this.Controls.Add(this._timeLabel);
            this.Controls.Add(this._panelContainer);
            this.Controls.Add(this._splitter);
            this.Controls.Add(this._panelTreeAndCurrent);
            this.Controls.Add(this._toolBarControl);
            this.Icon = Branelix.Auxiliary.FormUtils.DefaultFormIcon;
            this.Menu = this._mainMenu1;
            this.Name = "UserInterfaceMainView";
            this.Text = "САФРАН-МОНИТОРИНГ 3.0";

            this.Closing += delegate(object s, CancelEventArgs e) { CloseView(); };
            this._panelContainer.ResumeLayout(false);
            this._panelTreeAndCurrent.ResumeLayout(false);

            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Returns the left-docked panel that holds the tree view and, unless it was removed in
        /// Supervise mode, the variables panel.
        /// </summary>
        public Panel GetPanelControl()
        {
            return _panelTreeAndCurrent;
        }

        /// <summary>
        /// setting the current selected node before popping up the context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeViewAdv_MouseUp(object sender, MouseEventArgs e)
        {
            // A right click selects the node under the pointer, so AfterSelect updates the
            // toolbar's task buttons for it. A click on empty space leaves the selection
            // unchanged.
            if (e.Button == MouseButtons.Right)
            {
                TreeNode targetNode = _treeViewAdv.GetNodeAt(e.Location);
                if (targetNode != null)
                    _treeViewAdv.SelectedNode = targetNode;
            }
        }

        // double click on the tree view node
        private void treeViewAdv_DoubleClick(object sender, EventArgs e)
        {
            // Works on SelectedNode rather than the click point, so the node acted on is whatever
            // the tree last selected.
            if (_treeViewAdv.SelectedNode != null)
            {
                SystemStateNode node = (SystemStateNode)((System.Windows.Forms.TreeView)sender).SelectedNode.Tag;
                if (node != null)
                {
                    if (node.Params != null)
                    {
                        string paramsTypeName = node.Params.GetType().FullName;
                        // Workspace nodes switch the whole container. Other nodes with a viewer
                        // type open only that view in the virtual workspace. Nodes with an empty
                        // ViewerTypeFullName do nothing.
                        if (paramsTypeName == typeof(WorkspaceParams).FullName) // double click on workspace
                        {
                            // Double-clicking the current workspace is skipped, so its windows are
                            // not torn down and rebuilt.
                            if (node.Id == GlobalSettings.StateTree.LastWorkspaceGuid) return;

                            // if current opened Virt Workspace - cleaning all opened windows
                            if (GlobalSettings.StateTree.LastWorkspaceGuid == GlobalSettings.VirtualWorkspaceGuid)
                                MainContainer.Clear();

                            // When leaving the virtual workspace, the container was just cleared,
                            // so this save writes an empty viewer list into it. For a real
                            // workspace it stores the open windows before ShowWorkspace replaces
                            // them.
                            SaveCurrentWorkspaceToTree();
                            ShowWorkspace(node.Id);
                        }
                        else                                                    // double click on brainch
                        {
                            if (node.ViewerTypeFullName != "")
                            {
                                // set Virt to LastWorkspace
                                SaveCurrentWorkspaceToTree();
                                // The windows of the workspace being left were saved just above.
                                // Clearing now leaves only the new view, and pointing
                                // LastWorkspaceGuid at the virtual workspace makes the next save
                                // or switch record this view there, not in the workspace just
                                // left.
                                MainContainer.Clear();

                                // creating new view in virtual view
                                Type viewType = Type.GetType(node.ViewerTypeFullName);
                                MainContainer.AddView(viewType, node.Name, node);
                                GlobalSettings.StateTree.LastWorkspaceGuid = GlobalSettings.VirtualWorkspaceGuid;
                                // Refreshes the bold marks. The current workspace is now the
                                // hidden virtual one, and the opened branch node is found through
                                // the docked views.
                                SetNodesFonts();
                            }
                        }
                    }
                }
            }
        }

        #region WORK WITH WORKSPACES

        /// <summary>
        /// creating new empty workspace
        /// </summary>
        private void CreateNewWorkspace()
        {
            // Without the Workspaces folder, the error is logged and shown, and nothing is created
            // or shown.
            SystemStateNode workspaces = GlobalSettings.StateTree.FindByGuid(GlobalSettings.WorkspacesGuid);
            if (workspaces == null)
            {
                Log.Error("В xml-файле не найден раздел рабочих областей.");
                SystemMessage.ShowError("В xml-файле не найден раздел рабочих областей.");
            }
            else
            {
                SystemStateNode wsNode = new SystemStateNode("Новая рабочая область");
                wsNode.ImageIndex = 16;
                wsNode.EtalonParams = new WorkspaceParams();
                workspaces.AddNode(wsNode);
                // ShowWorkspace opens the new node by its Id and records it as LastWorkspaceGuid,
                // so the new workspace becomes current.
                ShowWorkspace(wsNode.Id);
            }
        }

        /// <summary>
        /// Returns the Id of the new node, or Guid.Empty when the Workspaces folder or the source
        /// node is missing. Only the save-as handler uses the result. The copy is added to the tree
        /// but not shown, so the current workspace stays as it was.
        /// </summary>
        private Guid CopyWorkspace(Guid wsId)
        {
            SystemStateNode workspaces = GlobalSettings.StateTree.FindByGuid(GlobalSettings.WorkspacesGuid);
            if (workspaces == null)
            {
                Log.Error("В xml-файле не найден раздел рабочих областей.");
                SystemMessage.ShowError("В xml-файле не найден раздел рабочих областей.");
            }
            else
            {
                SystemStateNode wsNode = GlobalSettings.StateTree.FindByGuid(wsId);
                if (wsNode == null) return Guid.Empty;
                // The copy is named after the source's visible text with the prefix "Копия "
                // (copy). A source without a visual node gets the default new-workspace name
                // instead.
                SystemStateNode wsCopyNode = wsNode.VisualNode != null ? new SystemStateNode("Копия " + wsNode.VisualNode.Text) : new SystemStateNode("Новая рабочая область");
                wsCopyNode.ImageIndex = 16;
                wsCopyNode.EtalonParams = new WorkspaceParams();
                // The source's Params are copied into a fresh WorkspaceParams. Callers run
                // SaveCurrentWorkspaceToTree first, so the source's viewer list matches the
                // windows that are open.
                wsNode.Params.CopyTo(wsCopyNode.EtalonParams);
                workspaces.AddNode(wsCopyNode);

                return wsCopyNode.Id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// showing the workspace
        /// </summary>
        /// <param name="id"></param>
        private void ShowWorkspace(Guid id)
        {
            SystemStateNode workspaceNode = GlobalSettings.StateTree.FindByGuid(id);

            // An unknown id, a node without params or a non-workspace node leaves both the
            // container and LastWorkspaceGuid unchanged.
            if (workspaceNode == null) return;
            if (workspaceNode.Params == null) return;
            if (!(workspaceNode.Params is WorkspaceParams)) return;

            // Set before the rebuild, so this workspace counts as current even if some of its
            // views fail to open.
            GlobalSettings.StateTree.LastWorkspaceGuid = id;

            WorkspaceParams parameters = workspaceNode.Params as WorkspaceParams;

            // Docking layout is suspended while every view is removed and re-added. It is resumed
            // only after the labels have been reset.
            MainContainer.SuspendDockingManager();
            MainContainer.Clear();
            foreach (ViewerInfo info in parameters.Viewers)
            {
                // A ViewerInfo whose node has since been deleted is logged and skipped. The stale
                // entry stays in the params until the next save replaces the whole list with the
                // docked views.
                SystemStateNode nd = GlobalSettings.StateTree.FindByGuid(info.NodeGuid);
                if (nd == null)
                {
                    Log.Error("Node с GUID=" + info.NodeGuid + " не найден.");
                    continue;
                }

                if (nd.ViewerTypeFullName != "")
                {
                    // Each view is created inside its own try, so one failing viewer shows an
                    // error and the rest still open. info.Params passes the per-view params stored
                    // with the entry to AddView.
                    try
                    {
                        MainContainer.AddView((Type.GetType(nd.ViewerTypeFullName)), nd.Name, nd, info.Params);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                        SystemMessage.ShowError(String.Format("Ошибка при создании визуального отображения элемента дерева. {0}", e.Message));
                    }
                }
            }
            MainContainer.ResetDockedControlsLabels();
            MainContainer.ResumeDockingManager();

            // Font marks are refreshed last, once the container holds the new set of views.
            SetNodesFonts();
        }

        /// <summary>
        /// refresh of the node label settings
        /// </summary>
        public void SetNodesFonts()
        {
            // Order matters here. Every node is first reset to regular weight, then the current
            // workspace and each node with a docked view are made bold. Without the reset, a node
            // would stay bold after its view closed.
            foreach (TreeNode node in this._treeViewAdv.Nodes)
                ClearSubTreeFontStyle(node);

            SetWorkspacesNodesFonts();
            SetOtherNodesFonts();            
        }

        /// <summary>
        /// установка стилей шрифтов для рабочих областей
        /// </summary>
        private void SetWorkspacesNodesFonts()
        {
            SystemStateNode workSpaceNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.StateTree.LastWorkspaceGuid);
            if (workSpaceNode != null)
            {
                TreeNode node = workSpaceNode.VisualNode;
                if (node != null)
                {
                    // Bold is built from the node's own font or, if it has none, from the
                    // Workspaces folder node's font. Each call replaces the node font with a new
                    // Font object.
                    node.NodeFont = new Font(node.NodeFont == null ? GlobalSettings.StateTree.FindByGuid(GlobalSettings.WorkspacesGuid).VisualNode.NodeFont : node.NodeFont, FontStyle.Bold);
                }
            }
        }

        /// <summary>
        /// задание стилей шрифта для остальных (не рабочих областей)
        /// </summary>
        private void SetOtherNodesFonts()
        {
            // Each docked view's ViewerInfo carries the guid of the tree node it was opened from;
            // those nodes are the ones made bold.
            ArrayList viewers = MainContainer.GetViewerInfoArrayOfDockedViews();

            foreach (ViewerInfo info in viewers)
            {
                SystemStateNode node = GlobalSettings.StateTree.FindByGuid(info.NodeGuid);
                if (node != null)
                {
                    TreeNode treeNode = node.VisualNode;
                    if (treeNode != null)
                    {
                        // When called through SetNodesFonts, ClearSubTreeFontStyle has already
                        // given every node a NodeFont, so the base font here is set.
                        treeNode.NodeFont = new Font(treeNode.NodeFont, FontStyle.Bold);
                        // Reassigning the same Text makes the TreeView measure the label again, so
                        // the wider bold text is not cut off.
                        treeNode.Text = treeNode.Text;
                    }
                }
            }
        }

        /// <summary>
        /// снятие стилей текста со всей ветви (кроме узлов рабочих областей)
        /// предварительная установка для всех элементов ветви шрифта tv
        /// </summary>
        /// <param name="node"></param>
        private void ClearSubTreeFontStyle(TreeNode node)
        {
            // Builds a regular-weight copy of the node's own font, or of the TreeView's font for
            // nodes without one, then recurses through all children. A null node, as from a lookup
            // that finds no visual node, does nothing.
            if (node != null)
                node.NodeFont = new Font(node.NodeFont == null ? node.TreeView.Font : node.NodeFont, FontStyle.Regular);

            if (node == null) return;
            foreach (TreeNode nd in node.Nodes)
            {
                ClearSubTreeFontStyle(nd);
            }
        }

        /// <summary>
        /// сохраняет открытые вкладки в рабочей области в дерево
        /// </summary>
        private void SaveCurrentWorkspaceToTree()
        {
            // Writes the container's docked views into the Viewers list of the node that
            // LastWorkspaceGuid names, replacing the old list. The cast expects WorkspaceParams
            // there, which ShowWorkspace checks before setting the guid. It runs before every
            // switch, copy, new workspace and close, so open windows are kept.
            SystemStateNode workSpaceNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.StateTree.LastWorkspaceGuid);
            if (workSpaceNode != null)
            {
                ((WorkspaceParams)workSpaceNode.Params).Viewers = MainContainer.GetViewerInfoArrayOfDockedViews();
            }
        }

        #endregion

        #region TreeView context menu
        
        private void TreeContextMenu_Popup(object sender, EventArgs e)
        {
            // The menu is rebuilt from scratch each time it opens, so its items reflect the node
            // under the cursor and the task's current state.
            _treeContextMenu.MenuItems.Clear();
            // Reset first, so a popup over empty space leaves no stale node for the click
            // handlers.
            _clickedRMouseDownNode = null;
            // get the node
            TreeNode node = _treeViewAdv.GetNodeAt(_treeViewAdv.PointToClient(new System.Drawing.Point(Control.MousePosition.X, Control.MousePosition.Y)));
            // node is the one under the pointer, with the screen cursor mapped to tree
            // coordinates, not SelectedNode. Over empty space the menu stays empty.
            if (node == null) return;

            // Node tags are cast to SystemStateNode. The parent's tag is read only when
            // node.Parent exists, so top-level nodes get a null parentNode.
            SystemStateNode curNode = (SystemStateNode)node.Tag;
            SystemStateNode parentNode = node.Parent == null ? null : (SystemStateNode)node.Parent.Tag;

            _clickedRMouseDownNode = node;

            // EMBEDDED TASKS
            SystemStateNode curTaskNode = GlobalSettings.StateTree.GetCurrentTaskNode(curNode);
            // Task items appear whenever GetCurrentTaskNode finds a task node for the clicked
            // node.
            if (curTaskNode != null)
            {
                MenuItem itemTaskModify = new MenuItem("Редактировать задание");
                itemTaskModify.Click += TreeContextMenu_TaskModify_Click;
                MenuItem itemTaskCopy = new MenuItem("Копировать задание");
                itemTaskCopy.Click += TreeContextMenu_TaskCopy_Click;
                MenuItem itemTaskStop = new MenuItem("Остановить задание");
                itemTaskStop.Click += TreeContextMenu_Stop_Click;
                MenuItem itemTaskStart = new MenuItem("Запустить задание");
                itemTaskStart.Click += TreeContextMenu_Start_Click;

                SystemStateNode tasks = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid);
                // The task node's ScalarParams.Data holds the task id as text. It is matched
                // against the ID column of each row in the Tasks folder's table data, and the
                // first match supplies the state and the owner.
                String curTaskId = ((ScalarParams)curTaskNode.Params).Data;
                String curTaskState = "";
                int userId = -1;
                
                DataTable stateTree = (DataTable)((TableData)tasks.Data).Data;
                for (int i = 0; i < stateTree.Rows.Count; i++)
                {
                    if (stateTree.Rows[i]["ID"].ToString().Equals(curTaskId))
                    {
                        curTaskState = (String)stateTree.Rows[i]["StateName"];
                        userId = (int)stateTree.Rows[i]["UserID"];
                        break;
                    }
                }
                // Start is enabled only when the state is neither "Запускается" (starting) nor
                // "Запущено" (started), and Stop only when it is one of them. If no row matched,
                // the state stays empty, so Start is enabled and Stop is disabled before the owner
                // check below.
                if (curTaskState.Equals("Запускается") || curTaskState.Equals("Запущено"))
                {
                    itemTaskStart.Enabled = false;
                    itemTaskStop.Enabled = true;
                }
                else
                {
                    itemTaskStart.Enabled = true;
                    itemTaskStop.Enabled = false;
                }
                // For a task owned by another user, Start and Stop are both disabled; Edit and
                // Copy stay enabled. When no row matched, userId keeps its initial -1 for this
                // comparison.
                if (userId != GlobalSettings.UserId)
                {
                    itemTaskStart.Enabled = false;
                    itemTaskStop.Enabled = false;
                }

                _treeContextMenu.MenuItems.Add(itemTaskModify);
                _treeContextMenu.MenuItems.Add(itemTaskCopy);
                _treeContextMenu.MenuItems.Add(itemTaskStop);
                _treeContextMenu.MenuItems.Add(itemTaskStart);
            }

            // menu addition for workspaces
            if (curNode.Id == GlobalSettings.WorkspacesGuid)
            {
                // On the Workspaces folder the action offered depends on whether the hidden
                // virtual workspace is current: its windows can be saved as a new workspace,
                // otherwise the current workspace can be copied.
                if (GlobalSettings.StateTree.LastWorkspaceGuid == GlobalSettings.VirtualWorkspaceGuid)
                {
                    MenuItem itemSaveVirtualAsWs = new MenuItem("Сохранить окна как рабочую область");
                    itemSaveVirtualAsWs.Click += TreeContextMenu_SaveVirtualWorkspace_Click;
                    _treeContextMenu.MenuItems.Add(itemSaveVirtualAsWs);
                }
                else
                {
                    MenuItem itemCopyCurrentWs = new MenuItem("Создать копию текущей рабочей области");
                    itemCopyCurrentWs.Click += TreeContextMenu_CopyCurrentWorkspace_Click;
                    _treeContextMenu.MenuItems.Add(itemCopyCurrentWs);
                }
            }
            else
            {
                // On a direct child of the Workspaces folder, the menu offers to copy that
                // particular workspace.
                if (node.Parent != null)
                    if (parentNode != null)
                        if (parentNode.Id == GlobalSettings.WorkspacesGuid)
                        {
                            MenuItem itemCopyWs = new MenuItem("Создать копию рабочей области");
                            itemCopyWs.Click += TreeContextMenu_CopyWorkspace_Click;
                            _treeContextMenu.MenuItems.Add(itemCopyWs);
                        }
            }

            // metric & criteria 
            if (curNode.Id == GlobalSettings.MetricsGuid)
            {
                // The Metrics and Criteria folders get export and import items that call the
                // matching ImportExportProvider methods.
                MenuItem itemExport = new MenuItem("Экспортировать в файл...");
                itemExport.Click += delegate(object snd, EventArgs ev) { ImportExportProvider.ExportMetrics(); };
                MenuItem itemImport = new MenuItem("Импортировать из файла...");
                itemImport.Click += delegate(object snd, EventArgs ev) { ImportExportProvider.ImportMetrics(); };

                _treeContextMenu.MenuItems.Add(itemExport);
                _treeContextMenu.MenuItems.Add(itemImport);
            }

            if (curNode.Id == GlobalSettings.CritereaGuid)
            {
                MenuItem itemExport = new MenuItem("Экспортировать в файл...");
                itemExport.Click += delegate(object snd, EventArgs ev) { ImportExportProvider.ExportCriteria(); };
                MenuItem itemImport = new MenuItem("Импортировать из файла...");
                itemImport.Click += delegate(object snd, EventArgs ev) { ImportExportProvider.ImportCriteria(); };

                _treeContextMenu.MenuItems.Add(itemExport);
                _treeContextMenu.MenuItems.Add(itemImport);
            }


            // ADD
            // menu add
            MenuItem itemAdd = new MenuItem("Добавить");
            // Add is always shown but enabled only on the listed folders, on the table folders in
            // _ordersTradesRests, and on direct children of the instrument, participant and
            // criteria group folders.
            itemAdd.Click += TreeContextMenu_Add_Click;
            itemAdd.Enabled = false;
            if (curNode.Id == GlobalSettings.WorkspacesGuid ||
                curNode.Id == GlobalSettings.TasksGuid ||
                curNode.Id == GlobalSettings.CritereaGuid ||
                curNode.Id == GlobalSettings.MetricsGuid ||
                curNode.Id == GlobalSettings.InsrumentsGroupsGuid ||
                curNode.Id == GlobalSettings.ParticipantsGroupsGuid ||
                curNode.Id == GlobalSettings.CritereaGroupsGuid ||
                curNode.Id == GlobalSettings.ClientGroupsGuid || curNode.Id == GlobalSettings.ClientGroupsTaskGuid
                || curNode.Id == GlobalSettings.TradesTablesGuid
                || curNode.Id == GlobalSettings.OrdersTablesGuid
                || _ordersTradesRests.Contains(curNode.Id))
            {
                itemAdd.Enabled = true;
            }
            else
            {
                if (parentNode != null)
                {
                    if ((parentNode.Id == GlobalSettings.InsrumentsGroupsGuid ||
                         parentNode.Id == GlobalSettings.ParticipantsGroupsGuid ||
                         parentNode.Id == GlobalSettings.CritereaGroupsGuid))
                    {
                        itemAdd.Enabled = true;
                    }
                }
            }
            _treeContextMenu.MenuItems.Add(itemAdd);

            // change
            MenuItem itemChange = new MenuItem("Редактировать");
            // Edit is added only for children of the instrument and criteria group folders and of
            // the firm and trading-account participant group folders.
            itemChange.Click += TreeContextMenu_Change_Click;
            if (parentNode != null)
            {
                if (parentNode.Id == GlobalSettings.InsrumentsGroupsGuid || parentNode.Id == GlobalSettings.CritereaGroupsGuid ||
                    parentNode.Id == GlobalSettings.ParticipantsFirmGroupsGuid || parentNode.Id == GlobalSettings.ParticipantsTrdAcctGroupsGuid)
                {
                    _treeContextMenu.MenuItems.Add(itemChange);
                }
            }

            // del
            MenuItem itemDel = new MenuItem("Удалить");
            itemDel.Click += TreeContextMenu_Del_Click;
            itemDel.Enabled = true;

            // Stays 0 unless the node is a ScalarParams child of the Tasks folder. A parse failure
            // is logged and reported and leaves 0, so the task-1 rule below does not apply.
            int curTaskNodeId = 0;
            try
            {
                // ParentNode is compared by reference with the Tasks folder node found from the
                // tree root.
                if (curNode.Params is ScalarParams && curNode.ParentNode
                    == GlobalSettings.StateTree.TreeRoot.FindByGuid(GlobalSettings.TasksGuid))
                {
                    curTaskNodeId = Int32.Parse(((ScalarParams)curNode.Params).Data);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                SystemMessage.ShowError("Ошибка при получении ID задания.");
            }

            // Delete is disabled for task 1, top-level nodes, the listed fixed folders' children,
            // and the last remaining workspace so at least one workspace always exists. Because &&
            // binds tighter than ||, the workspace count applies only to the workspace branch. The
            // shown workspaces are counted: the hidden virtual one has no node in the view.
            if ((parentNode != null) &&
                (((curTaskNodeId == 1) || (GlobalSettings.StateTree.TreeRoot.Nodes.Contains(curNode))
                    || (parentNode.Id == GlobalSettings.MetricsGuid)
                    || (parentNode.Id == GlobalSettings.ParticipantsGroupsGuid)
                    || (parentNode.Id == GlobalSettings.InsrumentsGuid)
                    || (parentNode.Id == GlobalSettings.ParticipantsGuid)
                    || (parentNode.Id == GlobalSettings.TablesGuid)) ||
                 (parentNode.Id == GlobalSettings.WorkspacesGuid) &&
                 (node.Parent.Nodes.Count <= 1)))
            {
                itemDel.Enabled = false;
            }
            _treeContextMenu.MenuItems.Add(itemDel);

            if (parentNode != null && parentNode.Id == GlobalSettings.ClientGroupsTaskGuid)
            {
                MenuItem itemStart = new MenuItem("Запустить задание");
                // curNode is captured by the lambdas, so Start and Stop act on the task node the
                // menu opened for.
                itemStart.Click += delegate(object snd, EventArgs ev) { new ClientGroupTaskCommands.StartTaskCommand(curNode).Execute(); }; 
                _treeContextMenu.MenuItems.Add(itemStart);

                MenuItem itemStop = new MenuItem("Остановить задание");
                itemStop.Click += delegate(object snd, EventArgs ev) { new ClientGroupTaskCommands.StopTaskCommand(curNode).Execute(); }; 
                _treeContextMenu.MenuItems.Add(itemStop);
            }

            if (curNode.Id == GlobalSettings.ClientGroupsTaskGuid)
            {
                MenuItem itemUpdateClientGroupTasks = new MenuItem("Обновить список");
                // Reloads the client group tasks into the shared state tree.
                itemUpdateClientGroupTasks.Click += delegate(object snd, EventArgs ev) { ClientGroupsLoaderAuxiliary.ReloadClientGroupsTaskToTree(GlobalSettings.StateTree); };
                _treeContextMenu.MenuItems.Add(itemUpdateClientGroupTasks);
            }
            
            // The ClientGroups folder gets XML export and import of groups plus a reload of the
            // group list.
            if (curNode.Id == GlobalSettings.ClientGroupsGuid)
            {
                MenuItem itemExport = new MenuItem("Экспортировать группы в xml-файл...");
                itemExport.Click += delegate(object snd, EventArgs ev) { new ClientGroupCommands.ExportCommand().Execute(); };
                MenuItem itemImport = new MenuItem("Импортировать группы из xml-файла");
                itemImport.Click += delegate(object snd, EventArgs ev) { new ClientGroupCommands.ImportCommand().Execute(); };

                _treeContextMenu.MenuItems.Add(itemExport);
                _treeContextMenu.MenuItems.Add(itemImport);

                MenuItem itemUpdateClientGroups = new MenuItem("Обновить список групп");
                itemUpdateClientGroups.Click += delegate(object snd, EventArgs ev) { ClientGroupsLoaderAuxiliary.ReloadClientGroupsToTree(GlobalSettings.StateTree); };
                _treeContextMenu.MenuItems.Add(itemUpdateClientGroups);
            }

            if (parentNode != null && parentNode.Id == GlobalSettings.ClientGroupsGuid)
            {
                MenuItem itemAddSet = new MenuItem("Добавить в группу набор клиентов");
                // Adds a set of clients to the group whose id is the node's Params.Tag.
                itemAddSet.Click += delegate(object snd, EventArgs ev) { new ClientGroupCommands.AddClientCommand(curNode.Params.Tag).Execute(); };
                _treeContextMenu.MenuItems.Add(itemAddSet);
            }
        }

        /// <summary>
        /// обработчик выбора пункта дерева "Сохранить окна как рабочую область" (редактируемой)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeContextMenu_SaveVirtualWorkspace_Click(object sender, System.EventArgs e)
        {
            // Requires the CreateWorkspace permission; without it nothing changes.
            if (!GlobalSettings.Security.CheckAction(Actions.CreateWorkspace, null)) return;

            // The first save puts the open windows into the virtual workspace, so CopyWorkspace
            // copies them into the new node.
            SaveCurrentWorkspaceToTree();
            Guid id = CopyWorkspace(GlobalSettings.VirtualWorkspaceGuid);
            (GlobalSettings.StateTree.FindByGuid(GlobalSettings.VirtualWorkspaceGuid).Params as WorkspaceParams)?.Clear();
            // LastWorkspaceGuid still names the virtual workspace here, so the docked views are
            // written back into its just-cleared params. Only then is the copy made current, with
            // the same windows still open under it.
            SaveCurrentWorkspaceToTree();
            GlobalSettings.StateTree.LastWorkspaceGuid = id;
            // Only the workspace marks are refreshed, which makes the new workspace node bold.
            SetWorkspacesNodesFonts();
        }

        /// <summary>
        /// обработчик выбора пункта дерева "Создать копию текущей рабочей области"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeContextMenu_CopyCurrentWorkspace_Click(object sender, System.EventArgs e)
        {
            if (!GlobalSettings.Security.CheckAction(Actions.CreateWorkspace, null)) return;

            // Saves the current workspace's open windows, then adds a copy of it. The copy is not
            // opened.
            SaveCurrentWorkspaceToTree();
            CopyWorkspace(GlobalSettings.StateTree.LastWorkspaceGuid);
        }

        /// <summary>
        /// обработчик выбора пункта дерева "Создать копию рабочей области"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeContextMenu_CopyWorkspace_Click(object sender, System.EventArgs e)
        {
            if (!GlobalSettings.Security.CheckAction(Actions.CreateWorkspace, null)) return;

            SaveCurrentWorkspaceToTree();
            // Copies the workspace that was under the cursor when the menu opened. The current
            // workspace is saved first in case it is that source.
            CopyWorkspace(((SystemStateNode)_clickedRMouseDownNode.Tag).Id);
        }

        private void TreeContextMenu_Start_Click(object sender, System.EventArgs e)
        {
            // The four task handlers share one flow. Each resolves the task node for the clicked
            // node, parses the task id from ScalarParams.Data and passes it to TaskDialogFactory.
            // Any failure, including a missing task node, is only logged.
            if (_clickedRMouseDownNode == null) return;

            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode curNode = (SystemStateNode)node.Tag;

            try
            {
                SystemStateNode curTaskNode = GlobalSettings.StateTree.GetCurrentTaskNode(curNode);
                if (curTaskNode != null)
                {
                    int taskId = Int32.Parse(((ScalarParams) curTaskNode.Params).Data);
                    TaskDialogFactory.RunStartTask(taskId);
                }
                else
                {
                    // Thrown only to reach the logging catch below.
                    throw new CError("Логическая ошибка: CurTaskNode=null");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void TreeContextMenu_Stop_Click(object sender, System.EventArgs e)
        {
            if (_clickedRMouseDownNode == null) return;

            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode curNode = (SystemStateNode)node.Tag;

            try
            {
                // Same flow as Start, but ends in RunStopTask.
                SystemStateNode curTaskNode = GlobalSettings.StateTree.GetCurrentTaskNode(curNode);
                if (curTaskNode != null)
                {
                    int taskId = Int32.Parse(((ScalarParams) curTaskNode.Params).Data);
                    TaskDialogFactory.RunStopTask(taskId);
                }
                else
                    throw new CError("Логическая ошибка: CurTaskNode=null");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void TreeContextMenu_TaskModify_Click(object sender, System.EventArgs e)
        {
            if (_clickedRMouseDownNode == null) return;

            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode curNode = (SystemStateNode)node.Tag;
            
            try
            {
                SystemStateNode curTaskNode = GlobalSettings.StateTree.GetCurrentTaskNode(curNode);
                if (curTaskNode != null)
                {
                    int id = Int32.Parse(((ScalarParams) curTaskNode.Params).Data);
                    // Task 1, "Официальный мониторинг" (official monitoring), cannot be edited:
                    // the user gets a message and no dialog opens.
                    if (id == 1)
                    {
                        SystemMessage.Post("Задание \"Официальный мониторинг\" редактировать нельзя");
                        return;

                    }
                    TaskDialogFactory.RunTaskDialog(new TaskData(id));
                }
                else
                {
                    throw new CError("Логическая ошибка: CurTaskNode=null");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void TreeContextMenu_TaskCopy_Click(object sender, System.EventArgs e)
        {
            if (_clickedRMouseDownNode == null) return;

            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode curNode = (SystemStateNode)node.Tag;
            try
            {
                SystemStateNode curTaskNode = GlobalSettings.StateTree.GetCurrentTaskNode(curNode);
                if (curTaskNode != null)
                {
                    // If the id cannot be parsed, the error is shown and the dialog still opens,
                    // for a TaskData built from 0.
                    int id = 0;
                    try
                    {
                        id = Int32.Parse(((ScalarParams) curTaskNode.Params).Data);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        SystemMessage.ShowError("Ошибка при получении ID задания.");
                    }
                    // TaskData is built from the source id and its TaskId is then set to 0, so the
                    // dialog receives the source task's data without its id.
                    TaskData task = new TaskData(id) { TaskId = 0 };
                    TaskDialogFactory.RunTaskDialog(task);
                }
                else
                    throw new CError("Логическая ошибка: CurTaskNode=null");

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

        }

        /// <summary>
        /// обработчик выбора пункта дерева "Удалить"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeContextMenu_Del_Click(object sender, System.EventArgs e)
        {
            if (_clickedRMouseDownNode == null) return;
            // Asks for confirmation, then dispatches on the parent folder. A node under any other
            // parent is not deleted.
            if (SystemMessage.Question("Вы уверены?") == DialogResult.No) return;
            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode nd = (SystemStateNode)node.Tag;
            SystemStateNode parentNode = node.Parent == null ? null : (SystemStateNode)node.Parent.Tag;

            // если родитель - Workspaces
            if (parentNode != null && parentNode.Id == GlobalSettings.WorkspacesGuid)
            {
                // Checks the DeleteWorkspace permission for this workspace's name.
                if (!GlobalSettings.Security.CheckAction(Actions.DeleteWorkspace, nd.Name)) return;
                
                // Deleting the open workspace hands its windows to the virtual workspace. The
                // deleted node's params are copied into the virtual node's params,
                // LastWorkspaceGuid moves to the virtual workspace, and the save replaces its
                // viewer list with the docked views, so the windows stay open.
                if (nd.Id == GlobalSettings.StateTree.LastWorkspaceGuid)
                {
                    SystemStateNode virtNode = GlobalSettings.StateTree.FindByGuid(GlobalSettings.VirtualWorkspaceGuid);
                    if (virtNode != null)
                    {
                        // If the virtual node holds WorkspaceParams, they are emptied before
                        // receiving the copy.
                        WorkspaceParams prms = virtNode.Params as WorkspaceParams;
                        if (prms != null) prms.Clear();
                        else prms = new WorkspaceParams();
                        nd.Params.CopyTo(prms);
                        GlobalSettings.StateTree.LastWorkspaceGuid = GlobalSettings.VirtualWorkspaceGuid;
                        SaveCurrentWorkspaceToTree();

                        // Workspace nodes lose their bold mark, because no visible workspace is
                        // current any more.
                        ClearSubTreeFontStyle(GlobalSettings.StateTree.FindByGuid(GlobalSettings.WorkspacesGuid).VisualNode);

                    }
                }                
                GlobalSettings.StateTree.DeleteNode(nd);
            }

            // if - CritereaGroups
            else if (parentNode != null && parentNode.Id == GlobalSettings.CritereaGroupsGuid)
            {
                if (!GlobalSettings.Security.CheckAction(Actions.DeleteCriteriaGroup, nd.Name)) return;

                // Membership rows that reference the group are deleted before the group row
                // itself, and the tree node is removed last.
                TableView.Delete("FRC_CRITERIA_CRITERIAGROUP", "CRITERIAGROUPID", nd.Params.Tag);
                TableView.Delete("FRC_CRITERIAGROUPS", "CRITERIAGROUPS_ID", nd.Params.Tag);
                GlobalSettings.StateTree.DeleteNode(nd);
            }

            // if - InsrumentsGroups
            else if (parentNode != null && parentNode.Id == GlobalSettings.InsrumentsGroupsGuid)
            {
                // Same order for instrument groups: membership rows, then the group row, then the
                // tree node.
                TableView.Delete("FRC_SEC_SECGROUP", "SECGROUPID", nd.Params.Tag);
                TableView.Delete("FRC_SECURITYGROUPS", "SECGROUPS_ID", nd.Params.Tag);
                GlobalSettings.StateTree.DeleteNode(nd);
            }

            // if - Participants(firm, trding)Groups
            else if (parentNode != null && (parentNode.Id == GlobalSettings.ParticipantsFirmGroupsGuid || parentNode.Id == GlobalSettings.ParticipantsTrdAcctGroupsGuid))
            {
                if (!GlobalSettings.Security.CheckAction(Actions.DeleteParticipantsFirmGroup, nd.Name)) return;

                // Same order for participant groups, after the DeleteParticipantsFirmGroup
                // permission check.
                TableView.Delete("FRC_PART_PARTGROUP", "PARTGROUPID", nd.Params.Tag);
                TableView.Delete("FRC_PARTGROUPS", "PARTGROUPS_ID", nd.Params.Tag);
                GlobalSettings.StateTree.DeleteNode(nd);
            }

            else if (parentNode != null && 
                (parentNode.Id == GlobalSettings.InsrumentsSpreadGuid || 
                parentNode.Id == GlobalSettings.InsrumentsTradesGuid || 
                parentNode.Id == GlobalSettings.TradesTablesGuid || 
                parentNode.Id == GlobalSettings.OrdersTablesGuid||
                parentNode.Id == GlobalSettings.SignalsTablesGuid||
                parentNode.Id == GlobalSettings.RestsIntermediateDayTablesGuid ||
                parentNode.Id == GlobalSettings.RestsIntermediateHourTablesGuid||
                parentNode.Id == GlobalSettings.RestsDayTablesGuid || 
                parentNode.Id == GlobalSettings.RestsHourTablesGuid ||
                parentNode.Id == GlobalSettings.RestsMinuteTablesGuid
                )
                )
            {
                // Table nodes are only removed from the tree; no database rows are deleted here.
                GlobalSettings.StateTree.DeleteNode(nd);
            }

            // если родитель - Tasks
            else if (parentNode != null && parentNode.Id == GlobalSettings.TasksGuid)
            {
                // deleting the task
                TaskDialogFactory.RunDeleteTask(nd);
            }

            // if - ClientGroups
            else if (parentNode != null && parentNode.Id == GlobalSettings.ClientGroupsGuid)
            {
                // For client groups and client group tasks, the tree node is removed first, then
                // the data factory deletes the item by its Params.Tag.
                GlobalSettings.StateTree.DeleteNode(nd);
                ClientViews.DataManager.DataFactory.DeleteClientGroup(nd.Params.Tag);
            }
            // if - ClientGroupTasks
            else if (parentNode != null && parentNode.Id == GlobalSettings.ClientGroupsTaskGuid)
            {
                GlobalSettings.StateTree.DeleteNode(nd);
                ClientViews.DataManager.DataFactory.DeleteClientGroupTask(nd.Params.Tag);
            }
        }
        
        /// <summary>
        /// обработчик выбора пункта дерева "Добавить"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeContextMenu_Add_Click(object sender, System.EventArgs e)
        {
            if (_clickedRMouseDownNode == null) return;
            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode nd = (SystemStateNode)node.Tag;
            SystemStateNode parentNode = (SystemStateNode)node.Parent?.Tag;

            // On the Tasks folder the task dialog opens with null instead of existing TaskData.
            if(nd.Id == GlobalSettings.TasksGuid)
            {
                TaskDialogFactory.RunTaskDialog(null);
                return;
            }

            // On a table folder, the matching TableCommands factory runs, as from the toolbar's
            // create menu. Execution then continues into the checks below.
            if (_ordersTradesRests.Contains(nd.Id))
            {
                if (nd.Id == GlobalSettings.OrdersTablesGuid) TableCommands.CreateOrdersTable();
                if (nd.Id == GlobalSettings.TradesTablesGuid) TableCommands.CreateTradesTable();
                if (nd.Id == GlobalSettings.RestsIntermediateDayTablesGuid) TableCommands.CreateRestsTable(false, RestsType.IntermDay);
                if (nd.Id == GlobalSettings.RestsIntermediateHourTablesGuid) TableCommands.CreateRestsTable(false, RestsType.IntermHour);
                if (nd.Id == GlobalSettings.RestsDayTablesGuid) TableCommands.CreateRestsTable(true, RestsType.FinalDay);
                if (nd.Id == GlobalSettings.RestsHourTablesGuid) TableCommands.CreateRestsTable(true, RestsType.FinalHour);
                if (nd.Id == GlobalSettings.RestsMinuteTablesGuid) TableCommands.CreateRestsTable(true, RestsType.FinalMinute);
            }

            // New workspace: permission check, save the open windows, then create and show an
            // empty workspace.
            if (nd.Id == GlobalSettings.WorkspacesGuid)
            {
                if (!GlobalSettings.Security.CheckAction(Actions.CreateWorkspace, null)) return;
                SaveCurrentWorkspaceToTree();
                CreateNewWorkspace();
            }

            else
            {
                // add new element to folders
                Hashtable types = new Hashtable();
                // Maps folder ids to data types. Add passes a Type for the clicked folder, whereas
                // the Change handler passes an instance built from an existing group id.
                types.Add(GlobalSettings.CritereaGuid, typeof (CritereaData));
                types.Add(GlobalSettings.MetricsGuid, typeof (MetricData));
                types.Add(GlobalSettings.InsrumentsGroupsGuid, typeof (SecurityGroups));
                types.Add(GlobalSettings.CritereaGroupsGuid, typeof (CriteriaGroups));
                types.Add(GlobalSettings.ParticipantsGroupsGuid, typeof (PartGroups));

                if (types.ContainsKey(nd.Id)) 
                    TaskDialogFactory.RunModifyDialog((Type) (types[nd.Id]));

                if (nd.Id == GlobalSettings.ClientGroupsGuid)
                {
                    AddClientGroup();
                }
                if (nd.Id == GlobalSettings.ClientGroupsTaskGuid)
                {
                    AddClientGroupTask();
                }

                // Top-level nodes stop here. Children of the three group folders open the same
                // dialog as their folder does.
                if (parentNode == null) return;

                Hashtable subtypes = new Hashtable();
                subtypes.Add(GlobalSettings.InsrumentsGroupsGuid, typeof (SecurityGroups));
                subtypes.Add(GlobalSettings.CritereaGroupsGuid, typeof (CriteriaGroups));
                subtypes.Add(GlobalSettings.ParticipantsGroupsGuid, typeof (PartGroups));
                if (subtypes.ContainsKey(parentNode.Id)) 
                    TaskDialogFactory.RunModifyDialog((Type) subtypes[parentNode.Id]);
            }
        }

        /// <summary>
        /// Shows the client group dialog. A null result adds nothing.
        /// </summary>
        private static void AddClientGroup()
        {
            ClientGroupPresenter clientGroupPresenter = new ClientGroupPresenter();
            ClientGroup newClientGroup = clientGroupPresenter.ShowDialog();
            if (newClientGroup != null)
                ClientGroupsLoaderAuxiliary.AddNewClientGroup(newClientGroup);
        }

        /// <summary>
        /// The presenter's dialog does the work; its result is not read here.
        /// </summary>
        private void AddClientGroupTask()
        {
            CreateClientGroupTaskPresenter presenter = new CreateClientGroupTaskPresenter();
            presenter.ShowDialog();
        }

        /// <summary>
        /// редактирование элементов папок
        /// </summary>
        private void TreeContextMenu_Change_Click(object sender, System.EventArgs e)
        {
            if (_clickedRMouseDownNode == null) return;
            TreeNode node = _clickedRMouseDownNode;
            SystemStateNode nd = (SystemStateNode)node.Tag;

            SystemStateNode parentNode = node.Parent == null ? null : (SystemStateNode)node.Parent.Tag;

            // Only nodes with a parent can be edited, because the parent folder selects the dialog
            // type.
            if (parentNode == null) return;

            if (parentNode.Id == GlobalSettings.InsrumentsGroupsGuid)
            {

                // Params.Tag holds the group id, which Convert.ToInt32 turns into the key for the
                // group's constructor.
                TaskDialogFactory.RunModifyDialog(new SecurityGroups(Convert.ToInt32(nd.Params.Tag)));
            }
            else if (parentNode.Id == GlobalSettings.CritereaGroupsGuid)
            {
              
                TaskDialogFactory.RunModifyDialog(new CriteriaGroups(Convert.ToInt32(nd.Params.Tag)));
            }
            else if (parentNode.Id == GlobalSettings.ParticipantsGroupsGuid ||
                parentNode.Id == GlobalSettings.ParticipantsFirmGroupsGuid || parentNode.Id == GlobalSettings.ParticipantsTrdAcctGroupsGuid)
            {

                TaskDialogFactory.RunModifyDialog(new PartGroups(Convert.ToInt32(nd.Params.Tag)));
            }        
        }

        #endregion
        
        #region Implementation IMainView

        public void SetTime(UpdatableView view, DateTime lastUpdateTime, bool refreshed, bool paused, bool lastDataUpdateSuccess)
        {
            // Only the active docked view may update the clock; reports from other views are
            // ignored.
            if (MainContainer.ActiveDockedControl == null) return;
            if (!MainContainer.ActiveDockedControl.Equals(view)) return;

            // Invoke runs the update on the label's thread and waits for it, so this method can be
            // called from other threads.
            _timeLabel.Invoke(new MethodInvoker(() => { _timeLabel.Text = lastUpdateTime.ToString("T"); }));

            // Skipped once CloseView has set the state tree to null.
            if (GlobalSettings.StateTree != null)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    // When refreshed, a paused view or a failed update shows Stopped, otherwise
                    // Started, and the pause button is shown. When not refreshed, a successful
                    // last update shows Inactive, a failed one Stopped, and the button is hidden.
                    // Example: refreshed=false with success=true gives gray text and no button.
                    if (refreshed)
                    {
                        SetTimeView(paused ? TimeViewType.Stopped : (lastDataUpdateSuccess ? TimeViewType.Started : TimeViewType.Stopped));
                        _offButton.Visible = true;
                    }
                    else
                    {
                        SetTimeView(lastDataUpdateSuccess ? TimeViewType.Inactive : TimeViewType.Stopped);
                        _offButton.Visible = false;
                    };
                }));
            }
        }

        /// <summary>
        /// Only Started and Stopped change the pause button image; Inactive changes the text color
        /// alone.
        /// </summary>
        private void SetTimeView(TimeViewType type)
        {
            switch (type)
            {
                case TimeViewType.Started:
                    _timeLabel.ForeColor = Color.Green;
                    _offButton.ImageIndex = 8;
                    break;
                case TimeViewType.Stopped:
                    _timeLabel.ForeColor = Color.Red;
                    _offButton.ImageIndex = 7;
                    break;
                case TimeViewType.Inactive:
                    _timeLabel.ForeColor = Color.LightGray;
                    break;
            }
        }

        /// <summary>
        /// Like SetTime, this reacts only to the active view and does nothing once the state tree
        /// is cleared. Every exception, outside or inside the delegate, is swallowed, so a failure
        /// leaves the indicators as they were.
        /// </summary>
        public void SetDataLoading(UpdatableView view)
        {
            try
            {

                if (MainContainer.ActiveDockedControl != null)
                    if (MainContainer.ActiveDockedControl.Equals(view))
                        if (GlobalSettings.StateTree != null)
                        {
                            this.Invoke(new MethodInvoker(() =>
                            {
                                
                                try
                                {
                                    if(!view.Disposing)
                                    {
                                        bool temp = false;

                                        // No data, or a RecLoaded of -1, hides both the bar and
                                        // the label.
                                        if(view.Data != null && view.Data.RecLoaded != -1)
                                        {
                                            // A non-negative count is shown as a number, and the
                                            // bar wraps every 10000 records: 23456 records give a
                                            // bar value of 3456. Any other negative value means
                                            // loading has finished, so the bar is filled to 10000
                                            // and ClearRecCounter is called on the data.
                                            if (view.Data.RecLoaded >= 0)
                                            {
                                                _datalabel.Text = "Считано записей: " + view.Data.RecLoaded;
                                                _dataBar.Value = (int)(view.Data.RecLoaded % 10000);
                                            }
                                            else
                                            {
                                                _datalabel.Text = "Загрузка завершена.";
                                                _dataBar.Value = 10000;
                                                view.Data.ClearRecCounter();
                                            }
                                            temp = true;
                                        }
                                        _dataBar.Visible = temp;
                                        _datalabel.Visible = temp;
                                    }
                                }
                                catch (Exception)
                                {
                
                                }

                            }));
                        }
            }
            catch (Exception)
            {
            }

        }

        private void OffBtn_Click(object sender, EventArgs e)
        {
            // Toggles pause only when the active docked control is an UpdatableView; any other
            // active control is ignored.
            if (MainContainer.ActiveDockedControl is UpdatableView)
            {
                UpdatableView obj = (UpdatableView)MainContainer.ActiveDockedControl;
                if (obj != null) obj.ChangePaused();
                else _offButton.Visible = false;
            }
        }

        /// <summary>
        /// Reloads GlobalSettings.CurrentSettings into the variables panel and redraws it, as the
        /// constructor does.
        /// </summary>
        public void RefreshPanel()
        {
            _currentVarsPanel.CurrentSettings = GlobalSettings.CurrentSettings;
            _currentVarsPanel.RefreshPanel();
        }

        private void treeViewAdv_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            TreeNode node = e.Item as TreeNode;
            if (node != null)
            {
                // DoDragDrop returns only after the drag has ended, so the fonts are refreshed
                // after any drop has been handled.
                DoDragDrop(node, System.Windows.Forms.DragDropEffects.All);
                SetNodesFonts();
            }
        }

        private void treeViewAdv_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Pressing Escape cancels the drag.
            if (e.EscapePressed)
                e.Action = DragAction.Cancel;
        }

        /// <summary>
        /// задание свойств кнопок запуска остановки заданий
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeViewAdv_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Each selection change recomputes the toolbar's task buttons for the newly selected
            // node.
            UpdateTasksButton();
        }

        /// <summary>
        /// Both task buttons start out disabled and are re-enabled only when the selected node
        /// belongs to a task owned by the current user. Pushed shows the state: Start is pushed
        /// while the task is starting or started, and Stop otherwise.
        /// </summary>
        public void UpdateTasksButton()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                _toolBarControl.TbStopTask.Enabled = false;
                _toolBarControl.TbStartTask.Enabled = false;
            }));

            SystemStateNode curNode = null;
            // When called from another thread, SelectedNode is read on the tree's thread. Invoke
            // waits, so curNode is set before it is used below.
            if (_treeViewAdv.InvokeRequired)
            {
                _treeViewAdv.Invoke(new MethodInvoker(() =>
                {
                    if (_treeViewAdv.SelectedNode != null)
                    {
                        curNode = (SystemStateNode)_treeViewAdv.SelectedNode.Tag;
                    }
                }));
            }
            else
            {
                if (_treeViewAdv.SelectedNode != null)
                {
                    curNode = (SystemStateNode)_treeViewAdv.SelectedNode.Tag;
                }
            }

            if (curNode != null)
            {
                SystemStateNode curTaskNode = GlobalSettings.StateTree.GetCurrentTaskNode(curNode);
                if (curTaskNode != null)
                {
                    SystemStateNode tasks = GlobalSettings.StateTree.FindByGuid(GlobalSettings.TasksGuid);
                    String curTaskId = ((ScalarParams)curTaskNode.Params).Data;
                    String state = "";
                    int userId = -1;

                    DataTable taskTable = (DataTable)((TableData)tasks.Data).Data;

                    // Same ID, StateName and UserID lookup as in the context menu. No match leaves
                    // the state empty, so Stop is pushed, and userId stays -1.
                    for (int i = 0; i < taskTable.Rows.Count; i++)
                    {
                        if (taskTable.Rows[i]["ID"].ToString().Equals(curTaskId))
                        {
                            state = (String)taskTable.Rows[i]["StateName"];
                            userId = (int)taskTable.Rows[i]["UserID"];
                            break;
                        }
                    }                    

                    this.Invoke(new MethodInvoker(() =>
                    {
                        if (state.Equals("Запускается") || state.Equals("Запущено"))
                        {
                            _toolBarControl.TbStopTask.Pushed = false;
                            _toolBarControl.TbStartTask.Pushed = true;
                        }
                        else
                        {
                            _toolBarControl.TbStopTask.Pushed = true;
                            _toolBarControl.TbStartTask.Pushed = false;
                        }
                        if (userId == GlobalSettings.UserId)
                        {
                            _toolBarControl.TbStopTask.Enabled = true;
                            _toolBarControl.TbStartTask.Enabled = true;
                        }
                        return;
                    }));
                }
            }
        }
        
        /// <summary>
        /// Returns the form itself.
        /// </summary>
        public object GetObject()
        {
            return this; 
        }

        #endregion

        /// <summary>
        /// Wired to the form's Closing event in InitializeComponent. Saves the open windows into
        /// the current workspace and persists the tree.
        /// </summary>
        public void CloseView()
        {
            SaveCurrentWorkspaceToTree();
            GlobalSettings.StateTree.Save();
            // Clearing the shared tree makes SetTime and SetDataLoading skip their tree-dependent
            // work from now on.
            GlobalSettings.StateTree = null;
            // Forces a full collection right after the tree reference is dropped.
            GC.Collect();
        }
    }
}
