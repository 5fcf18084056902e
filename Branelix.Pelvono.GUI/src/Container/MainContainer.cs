/*
 * Hosts analysis viewers, which are ABaseView subclasses, as docked tabs inside a DockPanel
 * handled by a DockManager. The _dockedControls list is the registry of hosted views and is passed
 * to the DockManager's constructor. Views are built by reflection from a SystemStateNode's
 * ViewerTypeFullName. Show replaces all views with one, while a tree node dropped on the control
 * adds another. Views leave through DelControl, reached from Clear, from a node id or from the
 * manager's visibility event. The docking layout can be written to and read from an XML string,
 * and GetViewerInfoArrayOfDockedViews collects node ids and parameters of the hosted views.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Branelix.Pelvono.GUI.Container.Viewers;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using static Branelix.Pelvono.GUI.Tools.GlobalSettings;
using Branelix.Pelvono.GUI.Tools.ViewManager;
using Drawing = System.Drawing;
using log4net;
using Syncfusion.Runtime.Serialization;
using DockManager = Branelix.Pelvono.GUI.Tools.ViewManager.DockManager;
using DockManControlEventArgs = Branelix.Pelvono.GUI.Tools.ViewManager.DockManControlEventArgs;
using DockManControlsEventArgs = Branelix.Pelvono.GUI.Tools.ViewManager.DockManControlsEventArgs;
using DockPanel = Branelix.Pelvono.GUI.Tools.ViewManager.DockPanel;

namespace Branelix.Pelvono.GUI.Container
{
	/// <summary>
	/// Главный контейнер, в котором отображаются результаты анализа.
	/// </summary>
	public class MainContainer : UserControl
	{
		#region Поля
		private readonly DockManager _dockingManager;
		private readonly DockPanel _panelContainer;
		private readonly IContainer components = null;
		/// <summary>
		/// Holds only objects added by AddView, so the casts to ABaseView when iterating it hold.
		/// </summary>
		private readonly ArrayList _dockedControls = new ArrayList();

		/// <summary>
		/// Обратный счетчик для выравнивания количества разрешений и запретов
		/// на обработку событий.
		/// </summary>
		private int _suspendEventsCounter = 0;
		/// <summary>
		/// Read by IsDockingManagerSuspended.
		/// </summary>
		private int _suspendCount = 0;
		#endregion

		#region Свойства
		/// <summary>
		/// Массив состояний управляемых элементов (используется при сериализации).
		/// </summary>
		public ArrayList DockedControls	{ get { return _dockedControls;	} }
		#endregion
        
		#region Конструктор класса MainContainer
		/// <summary>
		/// Конструктор класса. Создает новый экземпляр класса <see cref="MainContainer"/>.
		/// </summary>
		public MainContainer()
		{
			InitializeComponent();

			// =================== Добавление компонентов =====================
			SuspendLayout();
			// The panel fills the whole control; each dock side gets half of the space.
			_panelContainer = new DockPanel
			{
				AllowDrop = false,
				BorderStyle = BorderStyle.Fixed3D,
				Dock = DockStyle.Fill,
				DockBottomPortion = 0.5,
				DockLeftPortion = 0.5,
				DockRightPortion = 0.5,
				DockTopPortion = 0.5,
				Name = "panelContainer",
			};
			Controls.Add(_panelContainer);
			ResumeLayout(false);
			// ================================================================

			_dockingManager = new DockManager(_panelContainer, _dockedControls);
			_dockingManager.DockControlActivated += dockingManager_DockControlActivated;
			_dockingManager.DockStateChanged += dockingManager_DockStateChanged;
			_dockingManager.DockVisibilityChanged += dockingManager_DockVisibilityChanged;
		}
		#endregion

		#region Перекрытые методы
		/// <summary>
		/// Уничтожение класса <see cref="MainContainer"/>.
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
		#endregion

		#region Компонентный дизайнер (использовать так)
		/// <summary>
		/// Создает компоненты.
		/// </summary>
		private void InitializeComponent()
		{
            SuspendLayout();
			// 
			// MainContainer
			// 
			AllowDrop = true;
			Name = "MainContainer";
			DragDrop += Container_DragDrop;
			DragEnter += new DragEventHandler(Container_DragEnter);
			ResumeLayout(false);
		}
		#endregion

		#region Публичные методы
		public void Clear()
		{
			SuspendDockingManager();

			// Удаление всех загруженных элементов представления.
			while ( _dockedControls.Count > 0 )
			{
				// Always takes index 0. DelControl removes that entry from the list, so each pass
				// lowers Count by one and the loop ends.
				DelControl( ((ABaseView)(_dockedControls[ 0 ])) );
			}

			ResumeDockingManager();
		}

        /// <summary>
        /// Показывает просмотрщик анализа для выбранного узла контекстного меню.
        /// </summary>
        /// <param name="caption">Текст, выводимый на закладку.</param>
        /// <param name="node">Узел, описывающий вывод модуля.</param>
		public void Show(string caption, SystemStateNode node)
		{
			if ( node == null ) return;
			// A name without an assembly part is looked up only in the calling assembly and
			// mscorlib; an unresolved name returns null and the method does nothing.
			Type typeView = Type.GetType( node.ViewerTypeFullName );
			if ( typeView == null || !typeView.IsSubclassOf( typeof ( ABaseView ) ) ) return;

			// Runs only after the type checks pass, so an invalid node leaves the current views in
			// place.
			Clear();

			AddView(typeView, caption, node);
		}
		/// <summary>
		/// Добавляет новую панель в представление.
		/// </summary>
		public void AddView(Type typeView, string caption, SystemStateNode node)
		{
			AddView(typeView, caption, node, null);
		}
		public void AddView(Type typeView, string caption, SystemStateNode node, BaseParams Params)
		{
			if (typeView == null || !typeView.IsSubclassOf(typeof (ABaseView))) return;
			SuspendDockingManager();
			// The viewer type needs a public parameterless constructor; otherwise cInfo is null
			// and the next line throws.
			ConstructorInfo cInfo = typeView.GetConstructor(Type.EmptyTypes);

            ABaseView ctrl = (ABaseView)(cInfo.Invoke(null));

			// Registered first so GetDockLabel and SetDockLabel, which check membership in this
			// list, already accept the new view.
			_dockedControls.Add(ctrl);
			_dockingManager.SetEnableDocking(ctrl, true);
			_dockingManager.SetDockLabel(ctrl, caption);
			// A null Params selects the one-argument SetNode; otherwise the view gets the supplied
			// parameters as well.
			if (Params == null)
				ctrl.SetNode(node);
			else ctrl.SetNode(node, Params);
			ctrl.IsDisplayed = true;
			_dockingManager.ActivateControl(ctrl);

			ResumeDockingManager();
		}

		/// <summary>
		/// Обработчик события перетаскивания курсора.
		/// </summary>
        private void Container_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts any dragged data; Container_DragDrop filters out everything that is not a
            // suitable tree node.
            e.Effect = DragDropEffects.All;
        }

        /// <summary>
        /// Обработчик события.
        /// </summary>
        public void Container_DragDrop(object sender, DragEventArgs e)
        {
			// Drop coordinates arrive in screen space and are converted to this control's client
			// space.
			Drawing.Point p = PointToClient(new Drawing.Point(e.X, e.Y));
			// Rejects points outside 0..Width by 0..Height; a drop at client (300, -5) returns
			// because Y is negative.
			if (!((p.X >= 0) && (p.Y >= 0) && (p.X <= Width)) || p.Y > Height)
                return;

			// GetData returns null when the payload holds no TreeNode, which the next check
			// handles.
			TreeNode dropNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
			if (dropNode == null)
				return;
			SystemStateNode node = dropNode.Tag as SystemStateNode;
			if (node == null)
				return;
			// Only nodes that name a viewer type open a view; the node's Name becomes the tab
			// caption.
			if (node.ViewerTypeFullName != "")
            {
                try
                {
                    AddView(Type.GetType(node.ViewerTypeFullName), node.Name, node);
                }
                catch (Exception ex)
				{
					// Errors from type lookup, construction or SetNode are logged and do not leave
					// the drag-drop handler.
					Log.Error(ex);
                }
            }
        }

		/// <summary>
		/// Обработчик события - Изменена видимость управляемого элемента.
		/// </summary>
		private void dockingManager_DockVisibilityChanged(object sender, EventArgs arg)
		{
			// Removal is skipped while the counter is positive.
			if (_suspendEventsCounter > 0)
				return;

			// The control whose visibility changed is unregistered; a control that is not an
			// ABaseView turns into null and is ignored.
			DelControl(((DockManControlEventArgs)arg).Control as ABaseView);
		}
		/// <summary>
		/// Удаляет представление из хранилища и очищает его.
		/// </summary>
		/// <param name="ctrl"></param>
		private void DelControl(ABaseView ctrl)
		{
			if (ctrl == null)
				return;
			_dockingManager.SetEnableDocking(ctrl, false);
			// Only a registered view is marked as not displayed and removed; docking is disabled
			// and SetNodesFonts runs either way.
			int index = _dockedControls.IndexOf(ctrl);
			if (index >= 0)
			{
				ctrl.IsDisplayed = false;
				_dockedControls.RemoveAt(index);
			}
			_dockingManager.SetEnableDocking(ctrl, false);
			MUserInterface.SetNodesFonts( );
		}
		public void DelControl(Guid ctrlGuid)
		{
			// Matches are gathered first because DelControl removes items from _dockedControls,
			// and changing an ArrayList while foreach enumerates it throws. Every view bound to
			// the node is removed, not only the first.
			ArrayList v = new ArrayList();
			foreach (ABaseView o in _dockedControls)
			{
				if (o.GetNode().Id == ctrlGuid)
				{
					v.Add(o);
				}
			}
			foreach (ABaseView o in v)
			{
				DelControl(o);
			}
		}

		/// <summary>
		/// Обработчик события - Изменено состояние управляемых элементов.
		/// </summary>
		/// <param name="sender">Объект, создавший событие.</param>
		/// <param name="arg">Аргумент события.</param>
		private void dockingManager_DockStateChanged(object sender, EventArgs arg)
		{
			// Every ChartView among the affected controls redraws after a layout change.
			foreach (Control o in ((DockManControlsEventArgs)arg).Controls)
				if (o is ChartView)
					((ChartView)o).RefreshChart();
		}

		/// <summary>
		/// Сериализует текущее состояние представления (структура на <see cref="MainContainer.SetDockingState"/>).
		/// </summary>
		/// <returns>Возвращает строку состояния представления.</returns>
		/// <seealso cref="SetDockingState"/>
		public string GetDockingState()
		{
			MemoryStream ms = new MemoryStream();
			// Syncfusion's AppStateSerializer writes the persisted state as XML into the memory
			// stream when PersistNow is called.
			AppStateSerializer asSer = new AppStateSerializer(SerializeMode.XMLFmtStream, ms);
			asSer.PersistNow();
			byte[] encodedBytes = ms.ToArray();
			string xmlDockingState = new UTF8Encoding(true).GetString(encodedBytes);

			// Turns XML character references such as "&#10;" into "_#10;". SetDockingState
			// reverses this, and it also rewrites any "_#" that was already in the text.
			xmlDockingState = xmlDockingState.Replace("&#", "_#");
			
			return xmlDockingState;
		}

		/// <summary>
		/// Десериализует представление согласно строке состояний (структура в <see cref="MainContainer.GetDockingState"/>).
		/// </summary>
		/// <param name="xmlDockingState">Строка XML, описывающая состояние представления.</param>
		/// <seealso cref="GetDockingState"/>
		public void SetDockingState(string xmlDockingState)
		{
			xmlDockingState = xmlDockingState.Replace("_#", "&#");

			byte[] encodedBytes = new UTF8Encoding(true).GetBytes(xmlDockingState);
			MemoryStream ms = new MemoryStream();
			ms.Write(encodedBytes, 0, encodedBytes.Length);
			// Write leaves the stream at its end, so it is rewound for the serializer to read from
			// the start.
			ms.Position = 0;
			AppStateSerializer asSer = new AppStateSerializer(SerializeMode.XMLFmtStream, ms);
		}

		public ArrayList GetViewerInfoArrayOfDockedViews()
		{
			ArrayList arrViewerInfo = new ArrayList();
			// Получить состояние отображаемых модулей анализа ( ViewerInfo [] )
			foreach (ABaseView view in _dockedControls)
			{
				ViewerInfo viewerInfo = new ViewerInfo();
				// Called before Params is read so each entry carries the view's latest state.
				view.SaveParams();
				viewerInfo.NodeGuid = view.GetNode().Id;
				// SecTradesTable views are stored without parameters; every other view keeps its
				// Params. One entry is made per hosted view, in list order.
				viewerInfo.Params = (view is SecTradesTable) ? null : view.Params;
				arrViewerInfo.Add(viewerInfo);
			}
			return arrViewerInfo;
		}
		/// <summary>
		/// Обработчик события - Изменено активное представление.
		/// </summary>
		/// <param name="sender">Объект, создавший событие.</param>
		/// <param name="arg">Аргумент события.</param>
		private void dockingManager_DockControlActivated(object sender, EventArgs arg)
		{
			Control ctrl = ((DockManControlEventArgs)arg).Control;
			// Only views derived from UpdatableView react to activation.
			if (ctrl is UpdatableView)
				((UpdatableView)ctrl).ShowTime();
		}

		public void ResetDockedControlsLabels()
		{
			foreach (ABaseView view in _dockedControls)
			{
				// Replaces each tab caption, including any set through AddView or SetDockLabel,
				// with its node's current name.
				_dockingManager.SetDockLabel(view, view.GetNode().Name);
			}
		}

		public void SuspendDockingManager()
		{
		}
        
		public void ResumeDockingManager()
		{
		}

		public bool IsDockingManagerSuspended()
		{
			return _suspendCount > 0;
		}

		public string GetDockLabel(Control ctrl)
		{
			// Controls not hosted here get an empty label instead of a DockManager lookup;
			// SetDockLabel likewise ignores them.
			if (_dockedControls.Contains(ctrl))
				return _dockingManager.GetDockLabel(ctrl);
			return "";
		}

		public void SetDockLabel(Control ctrl, string strtext)
		{
			if (_dockedControls.Contains(ctrl))
				_dockingManager.SetDockLabel(ctrl, strtext);
		}

		/// <summary>
		/// Активный элемент управления.
		/// </summary>
		public Control ActiveDockedControl
		{
			get { return _dockingManager.ActiveControl; }
		}
		/// <summary>
		/// The logger is named after MainContainer, found through reflection on the executing
		/// member.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		#endregion
	}
}
