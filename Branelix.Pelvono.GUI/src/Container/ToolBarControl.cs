/*
 * Hosts a vertical tool bar of task-management buttons and routes every click through a single
 * handler that picks an action by the button's index. Most task actions read the selected task's
 * id from the current node of GlobalSettings.StateTree and pass it to TaskDialogFactory. Other
 * buttons open the login form, the metric and criterion dialogs, the "Create" drop-down menu and
 * the about box. Further buttons refresh the docked table views or close the application.
 * SetParentObjects must be called after construction to supply the image list, the create menu and
 * the main view, which the "Create" and "Exit" buttons depend on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Objects;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.DataFactory;


using log4net;
using ClientLogic;

namespace Branelix.Pelvono.GUI.Container {
    /// <summary>
    /// Vertical tool bar that dispatches button clicks by their position in the Buttons collection.
    /// </summary>
    public class ToolBarControl : UserControl {
        #region Fields
        private ToolBar _toolBar1;
        private ToolBarButton _tbLogin;
        private ToolBarButton _tbAddTask;
        private ToolBarButton _tbAddMetric;
        private ToolBarButton _tbModifyTask;
        private ToolBarButton _tbSeparator2;
        private ToolBarButton _tbAddCriterea;
        private ToolBarButton _tbSeparator1;
        private ToolBarButton _tbDeleteTask;
        private ToolBarButton _tbSeparator3;
        private ToolBarButton _tbCreate;
        private ToolBarButton _tbSeparator4;
        private ToolBarButton _tbAbout;
        private ToolBarButton _tbRefresh;
        private ToolBarButton _tbSepsrstor5;
        private ToolBarButton _tbExit;
        private ToolBarButton _tbCloneTast;
        /// <summary>
        /// Public and disabled at start, so other code can enable the stop button when a task is
        /// selected.
        /// </summary>
        public ToolBarButton TbStopTask;
        /// <summary>
        /// Public and disabled at start, like TbStopTask, so other code controls when it can be
        /// used.
        /// </summary>
        public ToolBarButton TbStartTask;
        /// <summary>
        /// Set by SetParentObjects and also attached as _tbCreate's drop-down menu.
        /// </summary>
        public ContextMenu CreateMenu;
        /// <summary>
        /// Closed by the "Exit" button.
        /// </summary>
        private IMainView _mainView;

        /// <summary>
        /// Created hidden and never made visible in this class.
        /// </summary>
        private PictureBox loginPicture;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Starts as an empty list created in InitializeComponent and is replaced by the list
        /// passed to SetParentObjects.
        /// </summary>
        public ImageList ImageListToolBar;
        #endregion

        #region Constructors

        public ToolBarControl() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the bar is used: CreateMenu and _mainView are read by the "Create"
        /// and "Exit" buttons and are null until set here.
        /// </summary>
        public void SetParentObjects(ContextMenu createMenu, IMainView mainView, ImageList imageList) {
            CreateMenu = createMenu;
            _mainView = mainView;
            ImageListToolBar = imageList;
            // Each button's ImageIndex points into this list; for example, the exit button uses
            // index 14, so the supplied list needs at least 15 images for every icon to show.
            _toolBar1.ImageList = ImageListToolBar;
            _tbCreate.DropDownMenu = CreateMenu;
           // Dereferences GlobalSettings.Market, so the market must already be set when this is
           // called.
           this.Text = GlobalSettings.ProductName + " " +
                    GlobalSettings.ProductDescription + "      " +
                    "Версия: " + GlobalSettings.ProductVersion + "      " +
                    "Пользователь: " + GlobalSettings.UserLogin + "      " +
                    "Рынок: " + GlobalSettings.Market.Name + "      " +
                    "Сервер: " + GlobalSettings.ServerHost;

            

        }
        #endregion

        #region Overrides

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ){
            if( disposing && components != null ){
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region Designer generated code
        /// <summary>
        /// The order of buttons in AddRange here sets the indexes that toolBar1_ButtonClick
        /// switches on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolBarControl));
            this.ImageListToolBar = new System.Windows.Forms.ImageList(this.components);
            this._toolBar1 = new System.Windows.Forms.ToolBar();
            this._tbLogin = new System.Windows.Forms.ToolBarButton();
            this._tbSeparator1 = new System.Windows.Forms.ToolBarButton();
            this._tbAddTask = new System.Windows.Forms.ToolBarButton();
            this._tbCloneTast = new System.Windows.Forms.ToolBarButton();
            this._tbModifyTask = new System.Windows.Forms.ToolBarButton();
            this._tbDeleteTask = new System.Windows.Forms.ToolBarButton();
            this.TbStopTask = new System.Windows.Forms.ToolBarButton();
            this.TbStartTask = new System.Windows.Forms.ToolBarButton();
            this._tbSeparator2 = new System.Windows.Forms.ToolBarButton();
            this._tbAddMetric = new System.Windows.Forms.ToolBarButton();
            this._tbAddCriterea = new System.Windows.Forms.ToolBarButton();
            this._tbSeparator3 = new System.Windows.Forms.ToolBarButton();
            this._tbCreate = new System.Windows.Forms.ToolBarButton();
            this._tbSeparator4 = new System.Windows.Forms.ToolBarButton();
            this._tbAbout = new System.Windows.Forms.ToolBarButton();
            this._tbRefresh = new System.Windows.Forms.ToolBarButton();
            this._tbSepsrstor5 = new System.Windows.Forms.ToolBarButton();
            this._tbExit = new System.Windows.Forms.ToolBarButton();
            this.loginPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.loginPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // ImageListToolBar
            // 
            this.ImageListToolBar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.ImageListToolBar.ImageSize = new System.Drawing.Size(16, 16);
            this.ImageListToolBar.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _toolBar1
            // 
            this._toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this._toolBar1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this._tbLogin,
            this._tbSeparator1,
            this._tbAddTask,
            this._tbCloneTast,
            this._tbModifyTask,
            this._tbDeleteTask,
            this.TbStopTask,
            this.TbStartTask,
            this._tbSeparator2,
            this._tbAddMetric,
            this._tbAddCriterea,
            this._tbSeparator3,
            this._tbCreate,
            this._tbSeparator4,
            this._tbAbout,
            this._tbRefresh,
            this._tbSepsrstor5,
            this._tbExit});
            this._toolBar1.ButtonSize = new System.Drawing.Size(32, 32);
            this._toolBar1.Cursor = System.Windows.Forms.Cursors.Hand;
            this._toolBar1.DropDownArrows = true;
            this._toolBar1.Location = new System.Drawing.Point(0, 0);
            this._toolBar1.Name = "_toolBar1";
            this._toolBar1.ShowToolTips = true;
            this._toolBar1.Size = new System.Drawing.Size(150, 671);
            this._toolBar1.TabIndex = 6;
            this._toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // _tbLogin
            // 
            this._tbLogin.Name = "_tbLogin";
            this._tbLogin.Text = "Вход";
            this._tbLogin.ToolTipText = "Вход";
            this._tbLogin.ImageIndex = 15;
            this._tbLogin.Visible = false;
            // 
            // _tbSeparator1
            // 
            this._tbSeparator1.Name = "_tbSeparator1";
            this._tbSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // _tbAddTask
            // 
            this._tbAddTask.ImageIndex = 2;
            this._tbAddTask.Name = "_tbAddTask";
            this._tbAddTask.ToolTipText = "Добавить новое задание";
            // 
            // _tbCloneTast
            // 
            this._tbCloneTast.ImageIndex = 4;
            this._tbCloneTast.Name = "_tbCloneTast";
            this._tbCloneTast.ToolTipText = "Копировать задание";
            // 
            // _tbModifyTask
            // 
            this._tbModifyTask.ImageIndex = 6;
            this._tbModifyTask.Name = "_tbModifyTask";
            this._tbModifyTask.ToolTipText = "Редактировать задание";
            // 
            // _tbDeleteTask
            // 
            this._tbDeleteTask.ImageIndex = 5;
            this._tbDeleteTask.Name = "_tbDeleteTask";
            this._tbDeleteTask.ToolTipText = "Удалить задание";
            // 
            // TbStopTask
            // 
            this.TbStopTask.Enabled = false;
            this.TbStopTask.ImageIndex = 10;
            this.TbStopTask.Name = "TbStopTask";
            this.TbStopTask.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.TbStopTask.ToolTipText = "Остановить задание";
            // 
            // TbStartTask
            // 
            this.TbStartTask.Enabled = false;
            this.TbStartTask.ImageIndex = 9;
            this.TbStartTask.Name = "TbStartTask";
            this.TbStartTask.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.TbStartTask.ToolTipText = "Запустить задание";
            // 
            // _tbSeparator2
            // 
            this._tbSeparator2.Name = "_tbSeparator2";
            this._tbSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // _tbAddMetric
            // 
            this._tbAddMetric.ImageIndex = 1;
            this._tbAddMetric.Name = "_tbAddMetric";
            this._tbAddMetric.ToolTipText = "Добавить новую метрику";
            // 
            // _tbAddCriterea
            // 
            this._tbAddCriterea.ImageIndex = 0;
            this._tbAddCriterea.Name = "_tbAddCriterea";
            this._tbAddCriterea.ToolTipText = "Добавить новый критерий";
            // 
            // _tbSeparator3
            // 
            this._tbSeparator3.Name = "_tbSeparator3";
            this._tbSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // _tbCreate
            // 
            this._tbCreate.ImageIndex = 11;
            this._tbCreate.Name = "_tbCreate";
            this._tbCreate.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this._tbCreate.ToolTipText = "Создать...";
            // 
            // _tbSeparator4
            // 
            this._tbSeparator4.Name = "_tbSeparator4";
            this._tbSeparator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // _tbAbout
            // 
            this._tbAbout.ImageIndex = 12;
            this._tbAbout.Name = "_tbAbout";
            this._tbAbout.ToolTipText = "О програме";
            // 
            // _tbRefresh
            // 
            this._tbRefresh.ImageIndex = 13;
            this._tbRefresh.Name = "_tbRefresh";
            this._tbRefresh.ToolTipText = "Обновить";
            // 
            // _tbSepsrstor5
            // 
            this._tbSepsrstor5.Name = "_tbSepsrstor5";
            this._tbSepsrstor5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // _tbExit
            // 
            this._tbExit.ImageIndex = 14;
            this._tbExit.Name = "_tbExit";
            this._tbExit.ToolTipText = "Выход";
            // 
            // loginPicture
            // 
            this.loginPicture.Image = ((System.Drawing.Image)(resources.GetObject("loginPicture.Image")));
            this.loginPicture.Location = new System.Drawing.Point(41, 97);
            this.loginPicture.Name = "loginPicture";
            this.loginPicture.Size = new System.Drawing.Size(76, 50);
            this.loginPicture.TabIndex = 7;
            this.loginPicture.TabStop = false;
            this.loginPicture.Visible = false;
            // 
            // ToolBarControl
            // 
            this.Controls.Add(this.loginPicture);
            this.Controls.Add(this._toolBar1);
            this.Name = "ToolBarControl";
            ((System.ComponentModel.ISupportInitialize)(this.loginPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {

            // Fetched once before the switch for every button, including those that do not use it.
            SystemStateNode currentNode = GlobalSettings.StateTree.GetCurrentTaskNode();
            // Stays 0 unless a case parses an id from the node.
            int taskId = 0;

            // The case numbers are indexes into the AddRange list in InitializeComponent,
            // separators included; reordering or inserting buttons there shifts every case below.
            switch (_toolBar1.Buttons.IndexOf(e.Button))
            {
                //по кнопке "Вход в систему"
                case 0:
                    // Opened non-modally; the login button itself is created with Visible set to
                    // false.
                    LoginForm loginForm = new LoginForm();
                    loginForm.Show();
                    break;



                #region case 2
                //по кнопке "Создать задачу просмотра"
                case 2:
                    // A null argument asks the factory for a dialog with no existing task.
                    TaskDialogFactory.RunTaskDialog(null);
                    break;
                #endregion

                #region case 3 "Копировать задание"
                case 3:
                    // The task id is read from the selected node's ScalarParams.Data, which must
                    // parse as an integer.
                    if (currentNode == null) return;
                    try
                    {
                        // The cast to ScalarParams can also throw; the catch below handles that
                        // the same way as a parse failure.
                        taskId = int.Parse(((ScalarParams)(currentNode.Params)).Data);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        SystemMessage.ShowError("Ошибка при получении ID задания.");
                    }

                    // If parsing failed, taskId stays 0 after the error message, so the dialog
                    // still opens, built from TaskData(0).
                    TaskData td = new TaskData(taskId);


                    // Resetting the id to 0 makes the dialog create a new task from the copied
                    // data instead of overwriting the source.
                    td.TaskId = 0;
                    TaskDialogFactory.RunTaskDialog(td);
                    break;
                #endregion
                #region case 4 "Редактировать задание"
                //по кнопке редактировать задачу
                case 4:
                    if (currentNode == null) return;
                    try
                    {
                        // Unlike the copy case, a failure here returns after the message, so no
                        // dialog opens.
                        taskId = int.Parse(((ScalarParams)(currentNode.Params)).Data);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        SystemMessage.ShowError("Ошибка при получении ID задания.");
                        return;
                    }
                    // Task id 1 is refused here and in the delete case; edit shows a message,
                    // delete returns silently.
                    if (taskId == 1)
                    {
                        SystemMessage.Post("Задание \"Оффициальный мониторинг\" редактировать нельзя");
                        return;
                    }

                    // Loads the task's data by id and opens it in the same dialog used for new
                    // tasks.
                    TaskDialogFactory.RunTaskDialog(new TaskData(taskId));
                    break;
                #endregion
                #region case 5 "Удалить задание"
                //по кнопке удалить задачу
                case 5:
                    if (currentNode == null) return;
                    try 
                    {
                        // Task id 1 is checked inside the try, so it exits the same way as a parse
                        // failure.
                        taskId = int.Parse(((ScalarParams)currentNode.Params).Data);
                        if (taskId == 1)
                            return;
                    }
                    catch (Exception) 
                    {
                        // Parse failures on delete are swallowed without logging or a message.
                        return;
                    }

                    // Receives the whole node rather than the parsed id.
                    TaskDialogFactory.RunDeleteTask(currentNode);
                    break;
                #endregion
                #region case 6 "Остановить задание"
                //по кнопке Остановить задачу
                case 6:
                    if (currentNode == null) 
                        return;

                    // Pushed reflects the toggle state after the click; the action runs only when
                    // the click left the button pressed.
                    if (e.Button.Pushed)
                    {
                        try
                        {
                            taskId = int.Parse(((ScalarParams)(currentNode.Params)).Data);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            SystemMessage.ShowError("Ошибка при получении ID задания.");
                            return;
                        }
                        // Runs only when the toggle is pressed after the click and the id parses;
                        // otherwise the click does nothing else.
                        TaskDialogFactory.RunStopTask(taskId);
                    }
                    // The button is forced back to pressed on every click, so a second click
                    // cannot release it here.
                    e.Button.Pushed = true;
                    // Leaves the case with the toggle button shown pressed.
                    break;
                #endregion
                #region case 7 "Запустить задание"

                //по кнопке запустить задачу
                case 7:
                    if (currentNode == null) return;
                    // Same flow as the stop case, ending with a call to RunStartTask.
                    if (e.Button.Pushed)
                    {
                        try
                        {
                            taskId =int.Parse(((ScalarParams)(currentNode.Params)).Data);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            SystemMessage.ShowError("Ошибка при получении ID задания.");
                            return;
                        }
                        TaskDialogFactory.RunStartTask(taskId);
                    }
                    e.Button.Pushed = true;
                    break;
                #endregion
                #region case 9 "Добавить новую метрику"
                //по кнопке добавить новую метрику
                case 9:
                    // The type argument chooses which editor the factory opens; case 10 passes
                    // CritereaData instead.
                    TaskDialogFactory.RunModifyDialog( typeof( MetricData ) );
                    break;
                #endregion
                #region case 10 "Добавить новый критерий"
                //по кнопке добавить новую критерий
                case 10:
                    TaskDialogFactory.RunModifyDialog( typeof( CritereaData ) );
                    break;
                #endregion
                #region case 12 "Создать"
                //по кнопке Создать
                case 12:
                    // Drops the menu just below the button's left edge, offset by 2 and 4 pixels.
                    Point p = new Point(_tbCreate.Rectangle.Left + 2, _tbCreate.Rectangle.Bottom + 4);
                    // The point is in this control's coordinates, matching the button's rectangle
                    // in the tool bar.
                    CreateMenu.Show(this, p);
                    break;
                #endregion
                #region case 14 "О програме"
                //по кнопке "О програме"
                case 14:
                    AboutBox aboutBox = new AboutBox();
                    // Modal, so the handler waits until the box is closed.
                    aboutBox.ShowDialog();
                    break;
                #endregion
                #region case 15 "Обновить данные"
                //по кнопке "обновить данные"
                case 15:
                    // Refresh errors are swallowed, so a failing table leaves the rest of the UI
                    // running with no message.
                    try
                    {
                        GotoRefresh();
                    }
                    catch (Exception)
                    {
                    }
                    break;
                #endregion
                #region case 17 "Выход"
                //по кнопке "выход"    
                case 17:
                    // Order matters: the main view is closed and this control disposed before the
                    // application is told to quit.
                    _mainView.CloseView();
                    this.Dispose(true);
                    EntryPoint.Quit();
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Asks every docked TableView to reload its data; other docked controls are skipped.
        /// </summary>
        protected void GotoRefresh() {

            // The builder is never read.
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // The docked controls come from the global main container, not from this control's
            // parent.
            MainContainer container = GlobalSettings.MUserInterface.MainContainer;
            System.Collections.ArrayList dock = container.DockedControls;
            // DockedControls is a non-generic ArrayList, so each element is type-tested before the
            // cast.
            foreach (object o in dock) {
                if (o is TableView)
                {
                    TableView tableView = (TableView)o;
                    // Each table view reloads through its own Data object; if one throws, the loop
                    // stops there and the tables after it are not refreshed.
                    tableView.Data.DataNeeded();
                }
                else
                    continue;
            }
        }

        #region Logging
        /// <summary>
        /// A single static logger named after ToolBarControl, found through reflection on the
        /// current method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
        #endregion
    }
}
