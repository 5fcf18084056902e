/*
 * Drives a SliChart control by sending it text command lines. PrepareChart declares the slide,
 * panels, chart data tables, filter variables and series from the node's ChartParams and
 * ChartData. RefreshAll and RefreshNew then stream table rows as tab-separated lines, and add a
 * SignalFact field to rows whose time matches a task signal time read from the database. SetNode
 * must run first, since it binds MData, the task id and the row counters before it builds the
 * slide. The toolbar and a properties dialog change the selection, label and auto-scale modes,
 * filters, colors and visibility, then resend the affected definitions with #Relet and
 * #SeriesModify. The color palette and the live-instance count are static and shared by every
 * ChartView, and PrepareChart, RefreshAll, RefreshNew and the toolbar handler each lock on the
 * view instance.
 */
using System;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using Branelix.Zalsazo.GUI.Data;
using Branelix.Pelvono.GUI.DataFactory;
using Branelix.Pelvono.GUI.Dialogs;
using Branelix.Pelvono.GUI.SystemStateTree;
using Branelix.Pelvono.GUI.SystemStateTree.Data;
using Branelix.Pelvono.GUI.SystemStateTree.Params;
using Branelix.Pelvono.GUI.Tools;
using Branelix.Tools.Components.TableControl;
using Syncfusion.Windows.Forms.Grid;
using SliChart.NET;
using Branelix.Zalsazo.LogicalRepresentation.Parameters;
using Syncfusion.Windows.Forms.Tools;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid.Grouping;

namespace Branelix.Pelvono.GUI.Container.Viewers
{
	/// <summary>
	/// Summary description for ChartView.
	/// </summary>
	public class ChartView :  UpdatableView
	{
		#region Variables declaration

		/// <summary>
		/// Class-wide logger; PrepareChart logs a failed instrument lookup through it, and SetNode
		/// logs missing chart data through it before throwing.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	
		#region Buttons descriptions

		/// <summary>
		/// Индекс изображения для режима выделения
		/// </summary>
		private const int ImageIndexInvertSelect = 3;
		/// <summary>
		/// Подпись кнопки выделения "Инвертировать выделение"
		/// </summary>
		private const string CaptionInvertSelection = "Инвертировать выделение";
		/// <summary>
		/// Индекс изображения для формы выделения
		///</summary>
		private const int ImageIndexSelectShapeRect = 6;
		/// <summary>
		/// Подпись для формы выделения
		///</summary>
		private const string CaptionSelectShapeRect = "Прямоугольник";

		/// <summary>
		/// Индекс изображения для режима надписи точек Nothing
		/// </summary>
		private const int ImageIndexLabelNo = 11;
		/// <summary>
		/// Подписывать выделенные
		/// </summary>
		private const int ImageIndexLabelSelect = 12;
		/// <summary>
		/// Подписывать все
		/// </summary>
		private const int ImageIndexLabelAll = 13;
		/// <summary>
		/// Подпись для режима надписи точек Nothing
		/// </summary>
		private const string CaptionLabelNo = "Отключить надписи точек";
		/// <summary>
		/// Подпись для режима надписи точек Selection
		/// </summary>
		private const string CaptionLabelSelect = "Надписать выделенные точки";

		/// <summary>
		///Картинка для автомасштабирования в off
		///</summary>
		private const int ImageIndexAutoscaleOff = 15;
		/// <summary>
		///Подпись для автомасштабирования в off
		///</summary>
		private const string CaptionAutoscaleOff = "Отключить автомасштабирование";
		/// <summary>
		///Картинка для автомасштабирования в max
		///</summary>
		private const int ImageIndexAutoscaleMax = 16;
		/// <summary>
		///Картинка для автомасштабирования в robust
		///</summary>
		private const int ImageIndexAutoscaleRobust = 17;
		/// <summary>
		///Картинка для автомасштабирования в var
		///</summary>
		private const int ImageIndexAutoscaleVar = 18;

		/// <summary>
		/// Image for the table button and for the dock icon of the selected-points grid, so both
		/// show the same picture.
		/// </summary>
		private const int ImageIndexTable = 14;
		#endregion

		#region Variables
		/// <summary>
		/// Дополнительные цвета
		/// </summary>
        private static ArrayList _chartColors = new ArrayList();
        /// <summary>
        /// object for lock within _chartViewCount
        /// </summary>
        private static object _objectForLockChartViewCount = new object();
        /// <summary>
        /// Количество используемых объектов класса ChartView
        /// </summary>
        private static int _chartViewCount;
        /// <summary>
        /// Список панелей, которые могут различаться по типу оси времени
        /// </summary>
        private ArrayList _dateTimeRanges = new ArrayList();
		/// <summary>
		/// Идентификатор графика, по которому выводится график
		/// </summary>
		private int _graphId = 0;
		/// <summary>
		/// Номер панели легенды
		/// </summary>
		private const int LegendPanel = -1;
		/// <summary>
		/// Имя метрики, по которой строится график
		/// </summary>
		private string _metricName = "";
		/// <summary>
		/// Инструмент, по которому строится график
		/// </summary>
		private string _instrumentName = "";
		/// <summary>
		/// Параметры "графиков"
		/// </summary>
		private const string GraphPrefix = "graph_";

        /// <summary>
        /// Элемент разделения в контекстном меню
        /// </summary>
        protected MenuItem MenuItemDelimiter1 = new MenuItem();

		#region ChartViewControls Property

		/// <summary>
		/// Whether RefreshAll loads table 0. Together with the next three flags it covers tables 0
		/// to 3, and only a SpreadView's first RefreshAll can change them, through the
		/// SelectSpreadTables dialog.
		/// </summary>
		private bool _isLoadTrades = true;
		private bool _isLoadSpread = true;
		private bool _isLoadOrders = true;
		private bool _isLoadWithdrow = true;
		/// <summary>
		/// True until the first RefreshAll or RefreshNew completes; that first load zooms the slide
		/// out to all data, and this flag also gates the spread-table dialog.
		/// </summary>
		private bool _firstAppearence = true;
		/// <summary>
		/// Index of the data table the chart's #Data context points at, or -1 for none; CheckTable
		/// compares against it so it does not resend #Data for the same table.
		/// </summary>
		private int _curTable = -1;
		/// <summary>
		/// Panel index last selected by CheckPanel or PrepareChart; LegendPanel (-1) stands for the
		/// legend.
		/// </summary>
		private int _curPanel = -1;
		/// <summary>
		/// Every slide, panel, table, variable and series on this control is defined by text lines
		/// passed to its DataLine method.
		/// </summary>
		protected SliChart.NET.TSliChart Chart;
		private System.Windows.Forms.ImageList _iconList;
		/// <summary>
		/// Created in InitializeComponent and docked left by InitializeDockingWindows; its
		/// ButtonClick goes to toolBar_ButtonClick, which tells the buttons apart by reference.
		/// </summary>
		protected System.Windows.Forms.ToolBar ToolBar;
		/// <summary>
		/// Its filter lists EMF, BMP, PNG, JPEG and GIF, and toolBar_ButtonClick picks the save
		/// method from the extension of the chosen file.
		/// </summary>
		private System.Windows.Forms.SaveFileDialog _saveFileDlg;
		private System.Windows.Forms.ToolBarButton _btSave;
		private System.Windows.Forms.ToolBarButton _btMaxZoom;
		private System.Windows.Forms.ToolBarButton _btPrint;
		private System.Windows.Forms.ToolBarButton _btSelectMode;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolBarButton _btSelectShape;
		private System.Windows.Forms.ToolBarButton _btLabel;
		private System.Windows.Forms.ToolBarButton _btTable;
		/// <summary>
		/// Hidden at the start of PrepareChart and shown only if some panel has bit 0 of AutoScale
		/// set; its picture and tooltip follow the mode of the last auto-scaled panel that
		/// SetAutoScale handled.
		/// </summary>
		private System.Windows.Forms.ToolBarButton _btAutoScale;
		private System.Windows.Forms.ToolBarButton _btProperties;
		private System.Windows.Forms.ToolBarButton _btSelectAll;
		/// <summary>
		/// Grid docked below the chart in auto-hide mode; the constructor hands it to the chart as
		/// the grid for selected points.
		/// </summary>
		private PointsDataGrid _pointsDataGrid;
		#endregion

		#endregion
		/// <summary>
		/// Lays out the chart and the points grid inside this control; it is created with the
		/// components container that Dispose releases.
		/// </summary>
		protected Syncfusion.Windows.Forms.Tools.DockingManager DockingManager;
		/// <summary>
		/// Данные для отображения на графике
		/// </summary>
		protected Branelix.Pelvono.GUI.SystemStateTree.Data.ChartData MData;
		/// <summary>
		/// Номер серии, соответствующий точкам выделенным в базе сигнальными
		/// </summary>
		private const int SignalNo = 500;

		/// <summary>
		/// Номер последней добавленной строки в каждой из таблиц
		/// </summary>
        private int[] _lastAddedRow;
        /// <summary>
        /// Raised by Chart_OnZoom for each zoom that the chart reports; the constructor subscribes
        /// OnOnChangeZoomEvent to it.
        /// </summary>
        public event ChangeZoomEvent OnChangeZoomEvent;
		/// <summary>
		/// Код задачи, данные для которой выводятся на график
		/// </summary>
		private int _taskId;
		#endregion
		#region Constructors
        /// <summary>
        /// Constructor for the ChartView control
        /// </summary>
        public ChartView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must follow InitializeComponent, because the docking setup uses the components
			// container, _iconList and ToolBar that are created there.
			InitializeDockingWindows();
			// Используемые переменные
			Chart.SetLogName("debug.log");
			// The count is read and changed under the shared lock so that constructing one view
			// and disposing another do not race on it.
			lock (_objectForLockChartViewCount)
			{
				if (_chartViewCount == 0)
				{
					// DefColors clears and refills the shared palette, and sends a #DefColor line
					// for each entry to this view's chart.
					DefColors();
					Chart.DataLine("#Locale rus");
					// The tab, dot, colon and slash named here are the characters that the rows
					// built in RefreshAll and RefreshNew use between fields and inside date-time
					// values.
					Chart.DataLine("#Syntax F{\\t} N{.} T{:} D{/}");
				}
				_chartViewCount++;
			}

			OnChangeZoomEvent += OnOnChangeZoomEvent;
			// The grid exists only after InitializeDockingWindows, so the chart is linked to it
			// here; the chart's initializer sets this link to null.
			Chart.SelectedPointsGrid = _pointsDataGrid;
			
			// The button pictures and tooltips set below match the modes given to the chart,
			// because toolBar_ButtonClick cycles the select mode and shape from the chart's
			// current values.
			_btSelectMode.ImageIndex = ImageIndexInvertSelect;
			_btSelectMode.ToolTipText = CaptionInvertSelection;
			Chart.SelectMode = TSliChart.TSelectMode.msInverse;
			_btSelectShape.ImageIndex = ImageIndexSelectShapeRect;
			_btSelectShape.ToolTipText = CaptionSelectShapeRect;
			Chart.SelectShape = TSliChart.TSelectShape.ssRect;

			// The label button keeps its state only in its ImageIndex, which toolBar_ButtonClick
			// reads to pick the next #ShowTN value.
			_btLabel.ImageIndex = ImageIndexLabelSelect;
			_btLabel.ToolTipText = CaptionLabelSelect;
			Chart.DataLine("#ShowTN=never");
			Chart.Refresh();

			// Starts with the off picture; SetAutoScale replaces it once a panel with auto-scaling
			// is prepared.
			_btAutoScale.ImageIndex = ImageIndexAutoscaleOff;
			_btAutoScale.ToolTipText = CaptionAutoscaleOff;
		}

		/// <summary>
		/// Handler for the view's own zoom event; it reads the chart's current zoom and then its
		/// maximum zoom into the same four locals.
		/// </summary>
		private void OnOnChangeZoomEvent(object sender)
		{
			double MinX = 0.0;
			double MaxX = 0.0;
			double MinY = 0.0;
			double MaxY = 0.0;
			Chart.ChartGetZoom(ref MinX, ref MaxX, ref MinY, ref MaxY);
			Chart.ChartGetMaxZoom(ref MinX, ref MaxX, ref MinY, ref MaxY);
		}

		#endregion
		#region Methods
		/// <summary>
		/// Инициализация графической части
		/// </summary>
		private void InitializeDockingWindows()
		{
            // Builds the chart in code with buffered drawing on, the status bar off, and inverse
            // selection with a rectangle, matching the toolbar defaults that the constructor sets.
            Chart = new TSliChart
            {
                HasBuffer = true,
                HasStatus = false,
                Location = new System.Drawing.Point(40, 24),
                Name = "chart",
                SelectedPointsGrid = null,
                SelectMode = TSliChart.TSelectMode.msInverse,
                SelectOutside = false,
                SelectShape = TSliChart.TSelectShape.ssRect,
                Size = new System.Drawing.Size(584, 352),
                SlideNo = 1,
                TabIndex = 0
            };
            // Every chart zoom reaches OnChangeZoomEvent through Chart_OnZoom.
            Chart.OnZoom += Chart_OnZoom;
            Chart.PopUp = new System.Windows.Forms.ContextMenu();
			// The chart gets its own popup menu. Its first entry is taken from contextMenu and is
			// followed by a separator, which contextMenu_Popup hides and which derived views can
			// show by overriding that handler.
			Chart.PopUp.MenuItems.Add(0, contextMenu.MenuItems[0]);
			MenuItemDelimiter1.Text = "-";
			Chart.PopUp.MenuItems.Add(1, MenuItemDelimiter1);
			Chart.PopUp.Popup += new EventHandler(contextMenu_Popup);

			// The selected-points grid gets one fixed row and one fixed column for headers, and no
			// group drop area.
			_pointsDataGrid = new PointsDataGrid();
			((System.ComponentModel.ISupportInitialize) (_pointsDataGrid)).BeginInit();
			_pointsDataGrid.FixedCols = 1;
			_pointsDataGrid.FixedRows = 1;
			_pointsDataGrid.Location = new System.Drawing.Point(0, 0);
			_pointsDataGrid.Name = "pointsDataGrid";
			_pointsDataGrid.ShowGroupDropArea = false;
			((System.ComponentModel.ISupportInitialize) (_pointsDataGrid)).EndInit();

			// The docking setup sits between BeginInit and EndInit, so the layout is applied once
			// at the end.
			DockingManager = new DockingManager(components);
			DockingManager.BeginInit();
			// Установить окно в режим просмотра
            DockingManager.HostControl = this;
			// Заполнить всю область закреплённым окном
			DockingManager.DockToFill = true;
			// Установить начальную позицию для закреплённого окна "Просмотр"
			DockingManager.DockControl(Chart, this, DockingStyle.Top, 100);
            // Dock icons, such as ImageIndexTable for the grid, are looked up in the same image
            // list as the toolbar pictures.
            DockingManager.ImageList = _iconList;
			ToolBar.Dock = DockStyle.Top;

			// The grid sits below the chart, 150 pixels high and auto-hidden, with no close
			// button.
			DockingManager.DockControl(_pointsDataGrid, this, DockingStyle.Bottom, 150);
			DockingManager.SetAutoHideMode(_pointsDataGrid, true);
			DockingManager.SetCloseButtonVisibility(_pointsDataGrid, false);
			DockingManager.SetDockLabel(_pointsDataGrid, "Таблица выделенных точек");
			DockingManager.SetDockIcon(_pointsDataGrid, ImageIndexTable);
			DockingManager.ShowToolTips = true;

			DockingManager.EndInit();

			// After docking, the toolbar goes back to the left edge and the chart fills the
			// remaining space.
			ToolBar.Dock = DockStyle.Left;
			Chart.Dock = DockStyle.Fill;
		}

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The live-view count drops on each Dispose call, even when disposing is false; once
			// it reaches zero, the next constructor sends the palette and syntax lines again.
			lock (_objectForLockChartViewCount)
			{
				_chartViewCount--;
			}
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
        #region Generate slide functions
        private string GetSeriesName(int num)
		{
			// Series names are Series plus the index in MData.SeriesArr. AddSignalSeries uses
			// index 500 (SignalNo), so its name stays distinct while there are at most 500 regular
			// series.
			return "Series" + num;
		}

		private string GetTableName(int num)
		{
			// Table names are datatable plus the index into MData.Tables. PrepareChart declares
			// the same names with #NewData, and ApplyFilters uses them as the prefix of its filter
			// variables.
			return "datatable" + num;
		}

		public void AddColor(int index, byte r, byte g, byte b, string name)
		{
			// The entry goes into the static palette shared by all views, so it appears in the
			// color grids of every view's properties dialog.
			ChartColor chcolor = new ChartColor(index, r, g, b, name);
			_chartColors.Add(chcolor);

			// The chart receives the color as hex digits in blue, green, red order, two each; for
			// example r=255, g=176, b=0 gives 0x00B0FF.
			string buf = "#DefColor " + index + "=0x" + b.ToString("X").PadLeft(2, '0') +
			             g.ToString("X").PadLeft(2, '0') + r.ToString("X").PadLeft(2, '0');
			Chart.DataLine(buf);
		}

        /// <summary>
        /// Добавить по заданным параметрам серию на слайд графика
        /// </summary>
        /// <param name="change">Изменить уже добавленную серию</param>
        /// <param name="ser">Cерия с заданными параметрами</param>
        /// <param name="tablename">Имя таблицы</param>
        /// <param name="name">Имя серии</param>
        /// <param name="other">Параметры</param>
		public void AddSeries(bool change, Series ser, string tablename, string name, string other)
		{
			// Defines the series in steps: filtered X and Y variables, a per-point color variable,
			// the #Series line, then on/off state and legend entries. With change set, it
			// redefines these with #Relet and #SeriesModify, which needs an earlier call with
			// change false for the same name.
			string empty = "empty";
			string let;
			if (change)
				let = "#Relet";
			else
				let = "#Let";
			string whereClause;
			// A series' own Where condition is ANDed with the table filter; for Where = A>0 on
			// datatable0, the X variable becomes if(datatable0_Filter and (A>0),X,empty).
			if (!ser.Where.Equals(""))
			{
				whereClause = " and (" + ser.Where + ")";
			}
			else
			{
				whereClause = "";
			}

			string strToChart;

			// Points that fail the filter get empty instead of a value; this is how removed points
			// drop out when ApplyFilters puts the condition into _Filter.
			strToChart = let + " real Filtered_" + name + "_XName=if(" + tablename + "_Filter" + whereClause + "," + 
				ser.XName + "," + empty + ")";
			Chart.DataLine(strToChart);
			strToChart = let + " real Filtered_" + name + "_YName=if(" + tablename + "_Filter" + whereClause + "," + 
				ser.YName + "," + empty + ")";
			Chart.DataLine(strToChart);

			// Each point takes ColorC where the table's colorFilter is nonzero and ColorF
			// elsewhere; in remove mode ApplyFilters sets colorFilter to 1, so every point takes
			// ColorC.
			strToChart = let + " byte " + name + "_color=if(" + tablename + "_colorFilter," + ser.ColorC +
			             "," + ser.ColorF + ")";
			Chart.DataLine(strToChart);

			string series;

			if (change)
				series = "#SeriesModify " + name + ":";
			else
				series = "#Series " + name + ":";

			// Plain point and line series, with no histogram and no candle, get the full style
			// settings; candle series skip them and get their own marker settings further down.
			if (ser.Gist == Series.GistNo)
			{
				if (ser.Candle == Series.CandleNo)
				{
					series = series + " X=Filtered_" + name + "_XName Y=Filtered_" + name + "_YName LC=" + ser.ColorLc +
					         " W=" + ser.WidthW +
					         " LW=" + ser.WidthLw +
					         " FC=" + ser.ColorFc +
					         " S=" + ser.S +
					         " FD=" + ser.Fd +
					         " LP=" + ser.Lp + " FP=" + ser.Lp + " O=" + ser.ColorBc;
				}
				// Every non-histogram series, candle series included, takes its color from the
				// per-point color variable.
				series = series + " C=" + name + "_color ";

				// Text variables are declared only on the first definition; with change set, the
				// series line references the existing TT_ or TR_ variable again.
				if (!ser.Tt.Equals(""))
				{
					if (!change)
						Chart.DataLine("#Let text TT_" + name + "=" + ser.Tt);
					series = series + " TT=TT_" + name;
				}
			}
			// For a horizontal histogram, HW takes the X expression and Y the Y expression, and HS
			// gets a per-table variable equal to 1 minus colorFilter, defined again for each
			// histogram series on that table.
			if (ser.Gist == Series.GistHoriz)
			{
				Chart.DataLine("#HorizHist = detailed");
				Chart.DataLine(let + " byte " + tablename + "_InvColorFilter=1-" + tablename + "_colorFilter");
				series = series + " C=" + name + "_color HW=" + ser.XName + " Y=" + ser.YName + " HS=" + tablename + "_InvColorFilter";
			}
			// A vertical histogram swaps the roles: X takes the X expression and HW the Y
			// expression.
			if (ser.Gist == Series.GistVert)
			{
				Chart.DataLine("#VertHist = detailed");
				Chart.DataLine(let + " byte " + tablename + "_InvColorFilter=1-" + tablename + "_colorFilter");
				series = series + " C=" + name + "_color X=" + ser.XName + " HW=" + ser.YName + " HS=" + tablename + "_InvColorFilter";
			}

			// A simple candle series adds fixed MS=3 and ML=0 settings and passes the Y expression
			// as MC together with the raw X expression.
			if (ser.Candle == Series.CandleSimple)
			{
				series = series + " MS=3 ML=0 MC=" + ser.YName + " X=" + ser.XName;
			}

			// An explicit Tr text is used when present. Otherwise a default text is built by kind:
			// points show X and Y formatted with %g on two lines, and histograms show the bar
			// value after a caption.
			if (!ser.Tr.Equals(""))
			{
				if (!change)
					Chart.DataLine("#Let text TR_" + name + "=" + ser.Tr);
				series = series + " TR=TR_" + name;
			}
			else
			{
				if (ser.Gist == Series.GistNo && ser.Candle == Series.CandleNo)
				{
					if (!change)
						Chart.DataLine("#Let text TR_" + name + "=Format(\"X=%g\"," + ser.XName + ")&\"\\n\"&Format(\"Y=%g\","
						               + ser.YName + ")");
					series = series + " TR=TR_" + name;
				}
				if (ser.Gist == Series.GistVert)
				{
					if (!change)
						Chart.DataLine("#Let text TR_" + name + "=\"Значение: \"&" + ser.XName);
					series = series + " TR=TR_" + name;
				}
				if (ser.Gist == Series.GistHoriz)
				{
					if (!change)
						Chart.DataLine("#Let text TR_" + name + "=\"Значение: \"&" + ser.YName);
					series = series + " TR=TR_" + name;
				}
			}
			// Extra options from the caller go last; PrepareChart, AddSignalSeries and the
			// properties dialog all pass an empty string.
			series = series + " " + other;
			Chart.DataLine(series);

			// Visibility is sent on every call, so a change made in the properties dialog takes
			// effect.
			if (ser.Visible)
				Chart.DataLine("#SeriesOn =" + name);
			else
				Chart.DataLine("#SeriesOff =" + name);
			
			// Two legend entries are added: one in ColorC for points that pass the color filter
			// and one in ColorF for the rest. AddLegend drops either entry when its text is empty.
			AddLegend(ser.ColorC, ser.Legend, ser);
			AddLegend(ser.ColorF, ser.LegendForRemovedByFilter, ser);
		}

        /// <summary>
        /// Добавить описание для данной серии ser в легенду, используя в качесте цвета точек удовлетворяющих 
        /// условию фильтра legendColor, добавив текст legendText. Работает при условии, что на графике есть 
        /// хотя бы одна серия данных.
        /// </summary>
        /// <param name="legendColor">Цвет точек удовлетворяющих условию фильтра</param>
        /// <param name="legendText">Текст надписи</param>
        /// <param name="ser">Серия данных</param>
		protected void AddLegend(int legendColor, string legendText, Series ser)
		{
			// The panel list is read from the node on each call. A series on a hidden panel adds
			// no legend line, and the series' Panel must be a valid index into that list.
			var buf = ((Branelix.Pelvono.GUI.SystemStateTree.Params.ChartParams) GetNode().Params).Panels;

			if (!buf[ser.Panel].Visible)
				return;

			if (!legendText.Equals(""))
			{
				string add;
				if (ser.Gist == Series.GistNo)
				{
					if (ser.Candle == Series.CandleNo)
					{
						// Point series with a positive Fd show the fill color and fill settings in
						// their legend sample; otherwise only the line and symbol settings are
						// shown.
						if (ser.Fd > 0)
							add = "#Legend  C=" + legendColor +
							      " LC=" + ser.ColorLc +
							      " W=" + ser.WidthW +
							      " LW=" + ser.WidthLw +
							      " FC=" + ser.ColorFc +
							      " S=" + ser.S +
							      " FD=" + ser.Fd;
						else
							add = "#Legend  C=" + legendColor +
							      " LC=" + ser.ColorLc +
							      " W=" + ser.WidthW +
							      " LW=" + ser.WidthLw +
							      " S=" + ser.S;
					}
					else
					{
						// Candle and histogram series show only a filled swatch of the legend
						// color.
						add = "#Legend  FC=" + legendColor;
					}
				}
				else
				{
					add = "#Legend FC=" + legendColor;
				}
				// The legend text follows a dash after the style settings.
				add = add + " - " + legendText;
			    
				Chart.DataLine(add);
			}
		}

        /// <summary>
        /// Отобразить или отключить отображение панелей в соответствии с их свойствами
        /// </summary>
        private void ApplyPanelsVisible()
		{
			// Writes a Visible on or off line for the title panel, for each data panel by name and
			// for the legend, taken straight from ChartParams. PrepareChart and the properties
			// dialog call it after those flags are set.
			ChartParams param = (ChartParams) GetNode().Params;
			if (param.ShowTitle)
				Chart.DataLine("#TitlePanel.Visible on");
			else
				Chart.DataLine("#TitlePanel.Visible off");

			for (int i = 0; i < param.Panels.Length; ++i)
			{
				if (param.Panels[i].Visible)
					Chart.DataLine("#" + param.Panels[i].Name + ".Visible on");
				else
					Chart.DataLine("#" + param.Panels[i].Name + ".Visible off");
			}

			if (param.ShowLegend)
				Chart.DataLine("#Legend.Visible on");
			else
				Chart.DataLine("#Legend.Visible off");
		}

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        ///  содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ResourceManager resources = new ResourceManager(typeof (ChartView));
            _iconList = new System.Windows.Forms.ImageList(components);
			ToolBar = new System.Windows.Forms.ToolBar();
			_btSave = new System.Windows.Forms.ToolBarButton();
			_btMaxZoom = new System.Windows.Forms.ToolBarButton();
			_btAutoScale = new ToolBarButton();
			_btPrint = new System.Windows.Forms.ToolBarButton();
			_btSelectMode = new System.Windows.Forms.ToolBarButton();
			_btSelectShape = new ToolBarButton();
			_btSelectAll = new ToolBarButton();
			_btLabel = new ToolBarButton();
			_btTable = new ToolBarButton();
			_btProperties = new ToolBarButton();
			_saveFileDlg = new System.Windows.Forms.SaveFileDialog();
			SuspendLayout();
			// 
			// iconList
			// 
			_iconList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			_iconList.ImageSize = new System.Drawing.Size(20, 20);
			_iconList.ImageStream =
				((System.Windows.Forms.ImageListStreamer) (resources.GetObject("iconList.ImageStream")));
			_iconList.TransparentColor = Color.Transparent;
			// 
			// ToolBar
			// 
			ToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[]
			                         	{
			                         		_btSave,
			                         		_btMaxZoom,
			                         		_btAutoScale,
			                         		_btPrint,
			                         		_btSelectMode,
			                         		_btSelectShape,
			                         		_btSelectAll,
			                         		_btLabel,
			                         		_btTable,
			                         		_btProperties
			                         	});
			ToolBar.ButtonSize = new System.Drawing.Size(27, 26);
			ToolBar.Dock = DockStyle.Left;
			ToolBar.DropDownArrows = true;
			ToolBar.ImageList = _iconList;
			ToolBar.Location = new System.Drawing.Point(0, 0);
			ToolBar.Name = "ToolBar";
			ToolBar.ShowToolTips = true;
			ToolBar.Size = new System.Drawing.Size(27, 504);
			ToolBar.TabIndex = 2;
            ToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(toolBar_ButtonClick);
			// 
			// btSave
			// 
			_btSave.ImageIndex = 0;
			_btSave.ToolTipText = "Сохранить";
			// 
			// btMaxZoom
			// 
			_btMaxZoom.ImageIndex = 1;
			_btMaxZoom.ToolTipText = "Максимальный просмотр";
			// 
			// btPrint
			// 

			_btPrint.ImageIndex = 2;
			_btPrint.ToolTipText = "Печать";
			_btSelectAll.ImageIndex = 10;
			_btSelectAll.ToolTipText = "Выделить всё";
			// 
			// btTable
			// 
			_btTable.ImageIndex = ImageIndexTable;
			_btTable.ToolTipText = "Таблица";
			_btProperties.ImageIndex = 19;
			_btProperties.ToolTipText = "Свойства";
			// 
			// saveFileDlg
			// 
			_saveFileDlg.DefaultExt = "emf";
			_saveFileDlg.Filter =
				"EMF - Windows Enhanced MetaFile|*.emf|BMP - Windows Bitmap|*.bmp|PNG - Portable Network Graphics|*.png|JPEG - Joint Photographic Experts Group|*.jpg|GIF - CompuServe Graphics Interchange Format|*.gif";
			_saveFileDlg.Title = "Сохранить слайд как графический файл";
            
            Controls.Add(ToolBar);
			Name = "ChartView";
			Size = new System.Drawing.Size(736, 504);
			ResumeLayout(false);
		}

		/// <summary>
		/// Сделать текущей таблицу с заданным номером
		/// </summary>
		/// <param name="i">Номер таблицы</param>
		private void CheckTable(int i)
		{
			// Switches the chart's current data table only when it differs from the cached one;
			// rows and table variables sent afterwards belong to table i.
			if (_curTable != i)
			{
				_curTable = i;
				Chart.DataLine("#Data " + GetTableName(i));
			}
		}

		/// <summary>
		/// Сделать текущей панель с заданным номером
		/// </summary>
		/// <param name="i">Номер панели</param>
		protected void CheckPanel(int i)
		{
			// Unlike CheckTable, this always resends #Panel; -1 selects the legend, and any other
			// value indexes ChartParams.Panels and uses that panel's name.
			_curPanel = i;
			if (i == LegendPanel)
				Chart.DataLine("#Panel Legend");
			else
				Chart.DataLine("#Panel " + ((ChartParams) GetNode().Params).Panels[_curPanel].Name);
		}

		/// <summary>
		/// Задать режим автомасштабирования панели
		/// </summary>
		/// <param name="panelNumber">Номер панели</param>
		/// <param name="first">Первоначальная установка режима</param>
		private void SetAutoScale(int panelNumber, bool first)
		{
			// AutoScale packs two things: bit 0 says the panel takes part in toolbar auto-scaling,
			// and the even remainder picks the mode, with 2 off, 4 max, 6 robust and 8 var.
			PanelDesc[] panels = ((ChartParams) GetNode().Params).Panels;
			bool isAuto = (panels[panelNumber].AutoScale & 1) != 0;
			if (isAuto)
			{
				// On first setup the button is only shown, since PrepareChart has just made this
				// panel current; on a click the panel is selected explicitly.
				if (first)
					_btAutoScale.Visible = true;
				else
					CheckPanel(panelNumber);
			}
			// A click leaves panels without bit 0 untouched.
			if (!first && !isAuto)
				return;

			int mode = panels[panelNumber].AutoScale - (panels[panelNumber].AutoScale & 1);
			// A click advances the mode: 2 becomes 9, 8 becomes 7, 6 becomes 5 and 4 becomes 3.
			// After bit 0 is dropped, the order is off, var, robust, max, then off again.
			if (!first && isAuto)
			{
				switch (mode)
				{
					case 2:
						panels[panelNumber].AutoScale = 9;
						break;
					case 4:
						panels[panelNumber].AutoScale = 3;
						break;
					case 6:
						panels[panelNumber].AutoScale = 5;
						break;
					case 8:
						panels[panelNumber].AutoScale = 7;
						break;
				}
			}

			// The mode is recomputed from the possibly advanced value; for example AutoScale 3
			// clicked becomes 9, giving mode 8, and #AutoScaleY=var is sent. A mode outside 2, 4,
			// 6 and 8 sends no line.
			mode = panels[panelNumber].AutoScale - (panels[panelNumber].AutoScale & 1);
			if (mode == 4)
			{
				if (isAuto)
				{
					_btAutoScale.ImageIndex = ImageIndexAutoscaleMax;
					_btAutoScale.ToolTipText = "Показывать все точки";
					// For auto panels AutoScale is rewritten as mode plus 1, which keeps bit 0
					// set; the other branches do the same.
					panels[panelNumber].AutoScale = 5;
				}
				Chart.DataLine("#AutoScaleY=max");
			}
			if (mode == 6)
			{
				if (isAuto)
				{
					_btAutoScale.ImageIndex = ImageIndexAutoscaleRobust;
					_btAutoScale.ToolTipText = "Отбрасывать выбросы";
					panels[panelNumber].AutoScale = 7;
				}
				Chart.DataLine("#AutoScaleY=robust");
			}
			if (mode == 8)
			{
				if (isAuto)
				{
					_btAutoScale.ImageIndex = ImageIndexAutoscaleVar;
					_btAutoScale.ToolTipText = "Масштабировать по среднему отклонению";
					panels[panelNumber].AutoScale = 9;
				}
				Chart.DataLine("#AutoScaleY=var");
			}
			if (mode == 2)
			{
				if (isAuto)
				{
					_btAutoScale.ImageIndex = ImageIndexAutoscaleOff;
					_btAutoScale.ToolTipText = CaptionAutoscaleOff;
					panels[panelNumber].AutoScale = 3;
				}
				Chart.DataLine("#AutoScaleY=off");
			}
			// After a click the Y zoom is reset with #ZoomY=max.
			if (!first)
				Chart.DataLine("#ZoomY=max");
		}
        
        /// <summary>
        ///  сгенерировать слайд согласно параметрам
        /// </summary>
        protected void PrepareChart(bool first)
        {
            // Rebuilds the whole slide under the view's lock in this order: local tables and chart
            // data are cleared, the legend and title panels are created, each data panel is
            // configured, the chart tables are declared, then filters, series, the signal series
            // and the layout are defined. The series reference filter variables and table names
            // that must already be declared.
            lock (this)
            {
                // The local DataTables in MData.Data are emptied as well as the chart's data.
                for (int t = 0; t < MData.Tables.Length; t++)
                {
                    ((DataTable[])MData.Data)[t].Clear();
                }

                ChartParams chartParams = (ChartParams)GetNode().Params;
                PanelDesc[] panels = chartParams.Panels;

                Chart.DataLine("#ClearData");
                Chart.DataLine("#NewSlide");
                SetBackGround("#Slide", chartParams.BackGround);
                Chart.DataLine("#NewPanel Legend: legend");
                // The legend panel is now current; each #NewPanel below moves _curPanel to the
                // panel it creates.
                _curPanel = LegendPanel;
                Chart.DataLine("#NewPanel TitlePanel: text");
                Chart.DataLine("#TitlePanel.Text=" + chartParams.Title);
                Chart.DataLine("#TitlePanel.Justify=left");
                SetBackGround("#TitlePanel", chartParams.TitleBackGround);
                Chart.DataLine("#TitlePanel.FontStyle=title");

                Chart.DataLine("#AutoScaleX=max");
                // The button stays hidden until SetAutoScale finds a panel with bit 0 set.
                _btAutoScale.Visible = false;

                for (int i = 0; i < panels.Length; ++i)
                {
                    Chart.DataLine("#NewPanel " + panels[i].Name);
                    _curPanel = i;

                    // A SpreadView titles each panel with its plain title; other views append the
                    // instrument and metric names.
                    if (this is SpreadView)
                    {
                        Chart.DataLine("#Title " + panels[i].Title);
                    }
                    else
                    {
                        // TrimStart removes any leading characters from the set g, r, a, p, h and
                        // _, so a panel named graph_12 yields 12; the rest must parse as an
                        // integer, or int.Parse throws.
                        _graphId = int.Parse(chartParams.Panels[i].Name.ToLower().TrimStart(GraphPrefix.ToLower().ToCharArray()));

                        string query = string.Format("select SECNAME from DD_SECURITY, FRC_TASKS_CHARTINFO where DD_SECURITY.SECCODE=FRC_TASKS_CHARTINFO.SECCODE and FRC_TASKS_CHARTINFO.TASKS_CHARTINFO_ID = {0}", _graphId);
                        try
                        {
                            IDbConnector connector = ZalsazoDbConnector.GetInstance();
                            SqlBranch branch = new SqlBranch(query, new string[] { "SECNAME" }, new System.Type[] { typeof(string) });
                            // SECNAME is read from the response's hash table. On any exception an
                            // error box is shown, the error is logged, and _instrumentName keeps
                            // its previous value.
                            DbResponse response = connector.SendRequest(new XmlRequest(branch, GlobalSettings.UniversalFormId));
                            _instrumentName = (string)response.HashTable["SECNAME"];
                        }
                        catch (Exception ex)
                        {
                            SystemMessage.ShowError("Exception в ChartView's constructor. " + query + " Вернулось пустое множество по запросу.");
                            log.Error(ex);
                        }

                        _graphId = int.Parse(chartParams.Panels[i].Name.ToLower().TrimStart(GraphPrefix.ToLower().ToCharArray()));
                        _metricName = "";
                        // The metric names are the titles of table 0's columns from index 1 on,
                        // joined by commas; column 0 is skipped.
                        for (int c = 1; c < chartParams.Tables[0].Columns.GetLength(0); c++)
                        {
                            if (c > 1)
                                _metricName += ",";
                            _metricName += chartParams.Tables[0].ColumnTitles[c];
                        }

                        Chart.DataLine("#Title " + panels[i].Title + " Инструмент:" + _instrumentName + " Метрики:" + _metricName);
                    }

                    // Axes flagged as date-time get the time type; RefreshAxisType later sets the
                    // range, for the X axis only.
                    if (panels[i].XAxis.IsDateTime)
                        Chart.DataLine("#XAxis.Type = time");
                    if (panels[i].YAxis.IsDateTime)
                        Chart.DataLine("#YAxis.Type = time");
                    if (panels[i].ZAxis.IsDateTime)
                        Chart.DataLine("#ZAxis.Type = time");

                    if (!panels[i].XAxis.Title.Equals(""))
                        Chart.DataLine("#XName=" + panels[i].XAxis.Title);
                    if (!panels[i].YAxis.Title.Equals(""))
                        Chart.DataLine("#YName=" + panels[i].YAxis.Title);
                    if (!panels[i].ZAxis.Title.Equals(""))
                        Chart.DataLine("#ZName=" + panels[i].ZAxis.Title);

                    if (!panels[i].XAxis.Visible) Chart.DataLine("#XAxis.Visible off");
                    if (!panels[i].YAxis.Visible) Chart.DataLine("#YAxis.Visible off");
                    if (!panels[i].ZAxis.Visible) Chart.DataLine("#ZAxis.Visible off");

                    // The robust parameters and the initial auto-scale mode apply to the panel
                    // just created, which is still current.
                    SetAutoScaleProperty();
                    SetAutoScale(i, true);
                    if (!panels[i].TableTitle.Equals(""))
                        Chart.DataLine("#TableTitle = " + panels[i].TableTitle);
                    Chart.DataLine("#VGrid=" + panels[i].VGrid);
                    Chart.DataLine("#HGrid=" + panels[i].HGrid);
                    Chart.DataLine("#GridColor=" + panels[i].GridColor);
                    Chart.DataLine("#TextRight.Border " + panels[i].TrBorder);
                    Chart.DataLine("#TextRight.BorderColor " + panels[i].TrBorderColor);
                    // An empty prefix makes SetBackGround address the current panel's background.
                    SetBackGround("", panels[i].BackGround);
                    SetBackGround("#Title", panels[i].TitleBackGround);
                    Chart.DataLine("#Title.Justify= left");
                }
                // Visibility is applied after all panels exist, because it refers to each panel by
                // name.
                ApplyPanelsVisible();
                
                for (int t = 0; t < MData.Tables.Length; t++)
                {
                    // Each MData table becomes datatable<t> with one field per column. String
                    // columns other than DATETIME, and char columns, are declared as text, and a
                    // trailing SignalFact field is added for the refresh methods to fill.
                    string tableCreate = "#NewData datatable" + t + " = ";
                    for (int i = 0; i < MData.Tables[t].Columns.Length; i++)
                    {
                        if (MData.Tables[t].Columns[i].Type.Equals("System.String") && !IsDateTime(MData.Tables[t].Columns[i].SysName) || MData.Tables[t].Columns[i].Type.Equals("System.Char"))
                            tableCreate += " text";

                        tableCreate += " " + MData.Tables[t].Columns[i].SysName;
                        if (i < MData.Tables[t].Columns.Length - 1)
                            tableCreate += ",";
                    }
                    tableCreate += ", SignalFact";
                    Chart.DataLine(tableCreate);
                    // The table just declared is current, so the cache is updated and CheckTable
                    // will not send a redundant #Data.
                    _curTable = t;
                }
                // The filter variables must exist before AddSeries refers to them; first chooses
                // between #Let and #Relet.
                ApplyFilters(first);

                for (int i = 0; i < MData.SeriesArr.Length; ++i)
                {
                    // Показать заголовок секции
                    CheckTable(MData.SeriesArr[i].Table);
                    // Each series is defined while its own table and panel are current.
                    CheckPanel(MData.SeriesArr[i].Panel);
                    string other = "";
                    AddSeries(false, MData.SeriesArr[i],
                              GetTableName(MData.SeriesArr[i].Table),
                              GetSeriesName(i), other);
                }

                // The signal series is defined after the regular series.
                AddSignalSeries();

                // Grouping needs every panel declared; any extra commands from
                // ChartParams.Commands are then sent unchanged, last.
                GroupAll();
                string[] additional = ((ChartParams)GetNode().Params).Commands;
                if (additional != null)
                    for (int i = 0; i < additional.Length; ++i)
                        Chart.DataLine(additional[i]);
            }
		}

        /// <summary>
        /// Добавить серию для отображения точек, выделенных сигнальными
        /// </summary>
        private void AddSignalSeries()
        {
            // Plots SignalFact against DATETIME from table 0, with every color part set to palette
            // entry 23 (dark blue), symbol width 5 and line width 0. SignalFact holds the row's
            // second column only on rows that match a signal time, and ??? on all other rows.
            var ser = new Series("DATETIME", "SignalFact", 0, true)
            {
                ColorC = 23,
                ColorF = 23,
                ColorFc = 23,
                ColorLc = 23,
                ColorBc = 23,
                WidthLw = 0,
                WidthW = 5,
                S = 2,
                Table = 0
            };
            AddSeries(false, ser, GetTableName(ser.Table), GetSeriesName(SignalNo), "");
        }

        /// <summary>
        /// Задать свойства фона  backGround ,применимые к объекту objectPrefix (для общего фона objectPrefix принимает
        /// значение "")
        /// </summary>
        /// <param name="objectPrefix">Объект, которому применить параметры фона</param>
        /// <param name="backGround">Свойства фона</param>
		private void SetBackGround(string objectPrefix, BackGroundStyle backGround)
		{
			// A null style leaves the background unchanged.
			if (backGround == null)
				return;
			string add;
			if (objectPrefix.Equals(""))
				add = "#Background = ";
			else
				add = objectPrefix + ".Background = ";
			// Four equal corner colors without bidir collapse to one color; otherwise all four are
			// sent in Lt, Tr, Rb, Bl order, with bidir appended when it is set.
			if (!backGround.Bidir && backGround.Bl == backGround.Lt && backGround.Lt == backGround.Rb &&
			    backGround.Rb == backGround.Tr)
				add = add + backGround.Bl;
			else
			{
				add = add + backGround.Lt + " " + backGround.Tr + " " + backGround.Rb + " " + backGround.Bl;
				if (backGround.Bidir)
					add = add + " bidir";
			}
			Chart.DataLine(add);
		}

		/// <summary>
		/// Объединить все графики в одну группу
		/// </summary>
		private void GroupAll()
		{
			// Builds the #Group line that lays the panels out in a grid. PanelsWidth has one entry
			// per column and PanelsHeight one per row, and panel i sits at column i mod column
			// count and at row i div column count.
			ChartParams param = (ChartParams) GetNode().Params;
			PanelDesc[] panels = param.Panels;

			string pans = "";
			string ints = "";

			if (param.PanelsHeight != null && param.PanelsWidth != null)
			{
				bool[] vh = new bool[param.PanelsHeight.Length];
				bool[] vw = new bool[param.PanelsWidth.Length];

				for (int i = 0; i < vh.Length; ++i)
					vh[i] = false;
				for (int i = 0; i < vw.Length; ++i)
					vw[i] = false;
				// A column or row with no visible panel gets size 0. Example: widths [1,2],
				// heights [1,1], panels p0 to p3 with only p0 and p2 visible, gives columns 1,0
				// and rows 1,1.
				for (int i = 0; i < panels.Length; ++i)
				{
					if (panels[i].Visible)
					{
						vw[i%param.PanelsWidth.Length] = true;
						vh[i/param.PanelsWidth.Length] = true;
					}
				}

				for (int i = 0; i < panels.Length; ++i)
				{
					if (pans.Equals(""))
						pans = panels[i].Name;
					else
						pans = pans + ", " + panels[i].Name;
				}
				int k;
				for (int i = 0; i < param.PanelsWidth.Length; ++i)
				{
					if (vw[i])
						k = param.PanelsWidth[i];
					else
						k = 0;
					if (ints.Equals(""))
						ints = k.ToString();
					else
						ints = ints + "," + k;
				}
				// Column sizes come first here and row sizes are prefixed below, so the line reads
				// (rows)(columns)  ChartsGroup = names; the example above gives (1,1)(1,0)
				// ChartsGroup = p0, p1, p2, p3, hidden panels included.
				pans = "(" + ints + ")" + "  ChartsGroup = " + pans;

				ints = "";
				for (int i = 0; i < param.PanelsHeight.Length; ++i)
				{
					if (vh[i])
						k = param.PanelsHeight[i];
					else
						k = 0;
					if (ints.Equals(""))
						ints = k.ToString();
					else
						ints = ints + "," + k;
				}
				pans = "(" + ints + ")" + pans;
			}

			// With several panels, ChartsGroup is placed between the title and the legend in group
			// All; a single panel goes there directly, and the size lists are not sent.
			if (panels.Length > 1)
			{
				Chart.DataLine("#Group " + pans);
				Chart.DataLine("#Group (0,1,0)(1) All=TitlePanel, ChartsGroup, Legend");
			}
			else
			{
				Chart.DataLine("#Group (0,1,0)(1) All=TitlePanel, " + panels[0].Name + ", Legend");
			}
		}

		/// <summary>
		/// Проверить, является ли имя колонки именем поля таблицы DATETIME
		/// </summary>
		/// <param name="columnName">Имя колонки</param>
		/// <returns></returns>
		private bool IsDateTime(string columnName)
		{
			// Only the exact, case-sensitive name DATETIME counts.
			return columnName.Equals("DATETIME");
		}

		#endregion
		/// <summary>
		/// обновить тип осей, поскольку он может иметь тип "дата/время", а может и не иметь.
		/// В первом случае обновляем, во втором - нет 
		/// </summary>
		private void RefreshAxisType()
		{
			// For each panel with a date-time X axis, scans every series on that panel and every
			// table that has the series' X column. Each value is read as yyyymmddhhmmss, giving an
			// integer date and an integer time of day.
			PanelDesc[] panels = ((ChartParams) (GetNode().Params)).Panels;
			for (int i = 0; i < panels.Length; ++i)
			{
				if (panels[i].XAxis.IsDateTime)
				{
					int minDate = 0, maxDate = -1, // минимальная и максимальная даты
						minTime = 0, maxTime = -1; // минимальное и максимальное время
					for (int s = 0; s < MData.SeriesArr.Length; s++)
					{
						if (MData.SeriesArr[s].Panel != i)
							continue;
						for (int t = 0; t < ((DataTable[]) MData.Data).Length; t++)
						{
							DataTable data = ((DataTable[]) MData.Data)[t];
							int column = data.Columns.IndexOf(MData.SeriesArr[s].XName);
							if (column < 0)
								continue;
							for (int r = 0; r < data.Rows.Count; r++)
							{
								string value = data.Rows[r][column].ToString();
								int date = Convert.ToInt32(value.Substring(0, 8));
								int time = Convert.ToInt32(value.Substring(8, 6));
								// maxDate below minDate means no value has been seen yet, so the
								// first value sets all four bounds.
								if (minDate > maxDate)
								{
									minDate = date;
									maxDate = date;
									minTime = time;
									maxTime = time;
								}
								else
								{
									if (minDate > date) minDate = date;
									if (maxDate < date) maxDate = date;
									// Times are tracked separately from dates, so minTime and
									// maxTime are the earliest and latest time of day over all
									// dates.
									if (minTime > time) minTime = time;
									if (maxTime < time) maxTime = time;
								}
							}
						}
					}
					// A panel with no values in its X columns keeps the range it had.
					if (minDate > maxDate)
						continue;

					bool updated = true;
					DateTimeRange newDtRange;
					newDtRange.MaxDate = maxDate;
					newDtRange.MinDate = minDate;
					newDtRange.MaxTime = maxTime + 1000;
					newDtRange.MinTime = minTime;
					// The stored ranges are indexed by panel position; the first range found for a
					// panel is appended.
					if (_dateTimeRanges.Count > i)
					{
						var exists = (DateTimeRange)_dateTimeRanges[i];
						if (exists.MaxDate == maxDate && exists.MinDate == minDate && exists.MaxTime == maxTime && exists.MinTime == minTime)
							updated = false;
						else
							_dateTimeRanges[i] = newDtRange;
					}
					else
					{
						_dateTimeRanges.Add(newDtRange);
					}

					if (updated)
					{
						// The current zoom is saved and restored around the range change, so the
						// user's view is kept.
						double minX = 0.0, maxX = 0.0, minY = 0.0, maxY = 0.0;
						CheckPanel(i);
						Chart.ChartGetZoom(ref minX, ref maxX, ref minY, ref maxY);
						string additional = "#XAxis.DateTimeRange = ";
						// Each date is split from yyyymmdd as year d/10000, month (d/100)%100 and
						// day d%100. The time span sent is fixed at 09:00:00 to 23:00:00 and does
						// not come from the data.
						additional = additional + minDate/10000 + "/" + (minDate/100)%100 + "/" + (minDate)%100;
						additional += ", ";
						additional = additional + maxDate/10000 + "/" + (maxDate/100)%100 + "/" + (maxDate)%100;
						additional += ", ";
						additional += " 09:00:00, 23:00:00";
						Chart.DataLine(additional);
						Chart.ChartSetZoom(minX, maxX, minY, maxY);
					}
				}
			}
		}

		/// <summary>
		/// Выбрать моменты времени сигнальных событий
		/// </summary>
		/// <param name="filterEvTime">Время начала выборки</param>
		/// <returns></returns>
		private IList<string> GetSignalData(int filterEvTime)
		{
			// Quotes in the security code are doubled before it goes into the SQL literal; the
			// task id and filterEvTime are integers.
			string secCode = (MData.SecCode ?? "").Replace("'", "''");
			string toExecute = "select distinct evtime from frc_customsignals where taskid = " + _taskId +
			                   "  and SECCODE = '" + secCode + "' and evtime >= " + filterEvTime +
			                   " order by evtime";
			var table = ZalsazoDbConnector.GetInstance().ExecuteSelectSql(toExecute, new string[] { "evtime" },
				new System.Type[] { typeof(string) }).Table;
			var result = new List<string>();
			for (int j = 0; j < table.Rows.Count; j++)
				result.Add(table.Rows[j][0].ToString().PadLeft(6, '0'));
			return result;
		}

		/// <summary>
		/// Загрузить на график все данные
		/// </summary>
		public override void RefreshAll()
		{
			DataTable[] tables = (DataTable[]) MData.Data;
			// On a SpreadView's first load, when SpreadRecNum is positive and below the total rows
			// of tables 0 to 3, the user picks which of the four tables to load; cancelling keeps
			// the current flags. MData.Data must hold at least four tables here.
			if (this is SpreadView && _firstAppearence && GlobalSettings.SpreadRecNum > 0 &&
			    GlobalSettings.SpreadRecNum < tables[0].Rows.Count + tables[1].Rows.Count + tables[2].Rows.Count + tables[3].Rows.Count)
			{
				SelectSpreadTables selectSpreadTables = new SelectSpreadTables(tables[0].Rows.Count,
					tables[1].Rows.Count,
					tables[2].Rows.Count,
					tables[3].Rows.Count);
				if (selectSpreadTables.ShowDialog() == DialogResult.OK)
				{
					_isLoadTrades = selectSpreadTables.chkTrades.Checked;
					_isLoadSpread = selectSpreadTables.chkSpread.Checked;
					_isLoadOrders = selectSpreadTables.chkOrders.Checked;
					_isLoadWithdrow = selectSpreadTables.chkWithdrow.Checked;
				}
			}

			// The cursor change goes through Invoke, which needs a window handle to exist,
			// because RefreshAll may run off the UI thread. It waits for the UI thread, so it is
			// made before the lock that the toolbar's handlers on that thread also take.
			this.Invoke(new MethodInvoker(() => Chart.Cursor = Cursors.AppStarting));
			lock (this)
			{
				// For non-spread views pointLimit is a budget shared across tables; for example,
				// with a limit of 1000 and 600 rows in table 0, table 1 can add at most 400 rows
				// before loading stops.
				long pointLimit = GlobalSettings.DefaultGraphMaxPoints;
				// Signal times for the whole task are fetched once, starting from time 0.
				IList<string> signalData = GetSignalData(0);

				for (int i = 0; i < MData.Tables.Length; i++)
				{
					CheckTable(i);
					// Each table's chart data is cleared before its load flag is checked, so a
					// table that is switched off ends up empty.
					Chart.DataLine("#ClearData");

					if (i == 0 && !_isLoadTrades)
						continue;
					if (i == 1 && !_isLoadSpread)
						continue;
					if (i == 2 && !_isLoadOrders)
						continue;
					if (i == 3 && !_isLoadWithdrow)
						continue;

					DataTable data = ((DataTable[]) MData.Data)[i];
					Column[] columns = MData.Tables[i].Columns;
					int numOut = 0;
					string[] strOut;
					// The output array holds every row for a SpreadView, and otherwise no more
					// than the remaining budget.
					if (this is SpreadView || pointLimit > data.Rows.Count)
						strOut = new string[data.Rows.Count];
					else
						strOut = new string[pointLimit];

					// signalIndex walks the sorted signal times alongside the rows and advances
					// only when a row's hhmmss matches exactly.
					int signalIndex = 0;
					foreach (DataRow row in data.Rows)
					{
						string str = "";
						for (int k = 0; k < columns.Length; k++)
						{
							// The cell's runtime type, not the column's declared type, decides the
							// format: strings and chars are quoted, and other values are written
							// as ToString gives them.
							string cellType = row[k].GetType().FullName;
							string cell = row[k].ToString();

							if (cellType.Equals("System.String") || cellType.Equals("System.Char"))
							{
								// DATETIME strings in yyyymmddhhmmss form are rewritten as
								// yyyy/mm/dd hh:mm:ss inside quotes.
								if (columns[k].SysName.Equals("DATETIME"))
									str = str + "\"" + cell.Substring(0, 4) + "/" + cell.Substring(4, 2) + "/" +
									      cell.Substring(6, 2) + " " + cell.Substring(8, 2) + ":" + cell.Substring(10, 2) +
									      ":" + cell.Substring(12, 2) + "\"";
								else
									str = str + "\"" + cell + "\"";
							}
							else
							{
								// A null value in a double column is written as ???, the same
								// marker used for rows without a signal.
								if (columns[k].Type.Equals("System.Double") && cellType.Equals("System.DBNull"))
									str += "???";
								else
									str += cell;
							}

							if (k < columns.Length - 1)
								str += "\t";
							else
							{
								// After the last column comes the SignalFact field. It holds the
								// row's second column when the row's time equals the next signal
								// time, or equals the signal just matched, so several rows at one
								// time all get it; otherwise it is ???.
								string evTime = row["DATETIME"].ToString().Substring(8, 6);
								if (signalIndex < signalData.Count && signalData[signalIndex] == evTime)
								{
									str = str + "\t " + row[1];
									signalIndex++;
								}
								else if (signalIndex < signalData.Count && signalIndex > 0 && signalData[signalIndex - 1] == evTime)
								{
									str = str + "\t " + row[1];
								}
								else
									str += "\t???";
							}
						}
						strOut[numOut++] = str;

						if (!(this is SpreadView) && numOut >= pointLimit)
							break;
					}
					// All lines of the table are sent to the chart in one CHD call.
					Chart.CHD(strOut);

					if (!(this is SpreadView))
					{
						// When the budget runs out, MData is paused, the user is told, and the
						// remaining tables are not loaded.
						pointLimit -= numOut;
						if (pointLimit <= 0)
						{
							MData.Paused = true;
							MessageBox.Show("Количество точек на графике достигло " + GlobalSettings.DefaultGraphMaxPoints + ".\n" +
							                "Рекомендуется добавить фильтры в используемые метрики или уменьшить их количество.\n" +
							                "Изменить предельное количество точек, отображаемых на графике, можно путём назначения нужного количества точек параметру \"GraphMaxPoints\" этого приложения.",
								"Количество точек на графике слишком велико",
								MessageBoxButtons.OK,
								MessageBoxIcon.Hand);
							break;
						}
					}
				}

				// After the data is loaded, the X date range is refreshed, the first load zooms
				// out to all data, and the slide is redrawn.
				RefreshAxisType();
				if (_firstAppearence)
				{
					Chart.SlideMaxZoom();
					_firstAppearence = false;
				}

				Chart.SlideRefresh();
				Chart.Cursor = Cursors.Default;

				// If the visible X range lies wholly to the left of the data, the view zooms out
				// to show everything.
				if (CheckMaxZoom())
					Chart.SlideMaxZoom();
			}
		}

		/// <summary>
		/// Проверка того, что видимая область графика лежит левее всех данных
		/// </summary>
		/// <returns>true, если максимум видимой области по X меньше минимума данных</returns>
		private bool CheckMaxZoom()
		{
			// Starts at int.MaxValue, so when no table has a value in its second column the test
			// is true unless the zoom's maxX reaches that number.
			double minValue = int.MaxValue;
			for (int i = 0; i < MData.Tables.Length; ++i)
			{
				DataTable data = ((DataTable[])MData.Data)[i];
				for (int j = 0; j < data.Rows.Count; j++)
				{
					// The second column of each table is taken as the X value and is converted
					// to double, whatever its numeric type.
					if (data.Rows[j][1] != DBNull.Value && Convert.ToDouble(data.Rows[j][1]) < minValue)
						minValue = Convert.ToDouble(data.Rows[j][1]);
				}
			}

			double minX = 0.0, maxX = 0.0, minY = 0.0, maxY = 0.0;
			// Compares the zoom's right edge with the smallest X; for example, data starting at 50
			// and a zoom ending at 40 gives true.
			Chart.ChartGetZoom(ref minX, ref maxX, ref minY, ref maxY);
			return maxX < minValue;
		}
		
        /// <summary>
		/// Дополнить график новыми строками данных
		/// </summary>
		public override void RefreshNew()
		{
			lock (this)
			{
				// Takes the first row of table 0 not yet sent as the start of the new data; table
				// 0 must hold a row at _lastAddedRow[0], or the indexer throws.
				object firstNew = ((DataTable[]) MData.Data)[0].Rows[_lastAddedRow[0]]["DATETIME"];
				// The hhmmss part of that row's DATETIME, for example 093000 parsed to 93000,
				// limits the signal query to times at or after it.
				int filterEvTime = int.Parse(firstNew.ToString().Substring(8, 6));
				IList<string> signalData = GetSignalData(filterEvTime);

				Chart.Cursor = Cursors.AppStarting;
				for (int i = 0; i < MData.Tables.Length; i++)
				{
					CheckTable(i);
					// For each table the signal walk starts again at the first signal time
					// returned.
					int signalIndex = 0;
					DataTable data = ((DataTable[]) MData.Data)[i];
					// Only rows from _lastAddedRow[i] on are sent, one DataLine each, appended to
					// the chart's current table without clearing it.
					for (int r = _lastAddedRow[i]; r < data.Rows.Count; r++)
					{
						string str = "";
						for (int s = 0; s < MData.Tables[i].Columns.Length; s++)
						{
							object value = data.Rows[r][s];
							string valueType = value.GetType().FullName;
							if (valueType.Equals("System.String") || valueType.Equals("System.Char"))
							{
								// Quoting and DATETIME reformatting follow the same rules as
								// RefreshAll.
								if (IsDateTime(MData.Tables[i].Columns[s].SysName))
								{
									string cell = value.ToString();
									cell = cell.Substring(0, 4) + "/" + cell.Substring(4, 2) + "/" + cell.Substring(6, 2) + " " +
									       cell.Substring(8, 2) + ":" + cell.Substring(10, 2) + ":" + cell.Substring(12, 2);
									str = str + "\"" + cell + "\"";
								}
								else
									str = str + "\"" + value + "\"";
							}
							else
							{
								// A missing double is marked by DBNull, as in RefreshAll, or by
								// the value 4294967295.0.
								if (MData.Tables[i].Columns[s].Type.Equals("System.Double") && (value is DBNull || (double) value == 4294967295.0))
									str += "???";
								else
									str += value.ToString();
							}

							if (s < MData.Tables[i].Columns.Length - 1)
								str += "\t";
							else
							{
								// SignalFact is derived the same way as in RefreshAll.
								string evTime = data.Rows[r]["DATETIME"].ToString().Substring(8, 6);
								if (signalIndex < signalData.Count && signalData[signalIndex] == evTime)
								{
									str = str + "\t " + data.Rows[r][1];
									signalIndex++;
								}
								else if (signalIndex < signalData.Count && signalIndex > 0 && signalData[signalIndex - 1] == evTime)
								{
									str = str + "\t " + data.Rows[r][1];
								}
								else
									str += "\t???";
							}
						}
						Chart.DataLine(str);
					}
					// The counter moves to the current row count, so the next call starts after
					// these rows.
					_lastAddedRow[i] = data.Rows.Count;
				}

				// The remaining steps match the end of RefreshAll.
				RefreshAxisType();
				if (_firstAppearence)
				{
					Chart.SlideMaxZoom();
					_firstAppearence = false;
				}
				Chart.Cursor = Cursors.Default;
				Chart.SlideRefresh();
				if (CheckMaxZoom())
					Chart.SlideMaxZoom();
			}
		}

		/// <inheritdoc />
		public override void SetNode(SystemStateNode node, BaseParams @params)
		{
			// The base call runs first so that TreeNode and GetNode refer to the new node before
			// its data and parameters are read.
			base.SetNode(node, @params);
			var mdt = TreeNode.Data;
			// A node without data returns here, and no chart is prepared.
			if (mdt == null) return;
			if (mdt is ChartData data)
			{
				this.MData = data;
			}
			// A spread view's node lies under no task: its chart has no task signals.
			var taskNode = GlobalSettings.StateTree.GetCurrentTaskNode(TreeNode);
			if (taskNode != null)
				this._taskId = int.Parse(((ScalarParams)taskNode.Params).Data);

			if (MData == null)
			{
				var e = new ArgumentException(
					"Данные пусты (null), или не возможно их приведение к типу BaseArrayListData");
				log.Error(e);
				throw e;
			}

			// The row counters start at zero, so the first RefreshNew sends every row of each
			// table.
			_lastAddedRow = new int[MData.Tables.Length];
			for (int i = 0; i < _lastAddedRow.Length; ++i)
				_lastAddedRow[i] = 0;

			// изображаем график
			PrepareChart(true);
		}
		/// <summary>
		/// Обновить график по данным из таблицы
		/// </summary>
		public void RefreshChart()
		{
			// Only redraws the slide; no data or definitions are resent.
			Chart.SlideRefresh();
		}

	
		/// <summary>
		/// Действия для панели инструментов
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// Works like lock (this), written out so that the redraw after the finally block runs
			// outside it.
			Monitor.Enter(this);
			try
			{
				if (e.Button == _btSave)
				{
					if (_saveFileDlg.ShowDialog() == DialogResult.OK)
					{
						// The extension check ignores case; a name with none of the listed
						// extensions saves nothing.
						string fileName = _saveFileDlg.FileName.ToLowerInvariant();
						if (fileName.EndsWith(".emf")) Chart.SaveAsEMF(fileName);
						if (fileName.EndsWith(".bmp")) Chart.SaveAsBMP(fileName);
						if (fileName.EndsWith(".png")) Chart.SaveAsPNG(fileName);
						if (fileName.EndsWith(".jpg")) Chart.SaveAsJPG(fileName);
						if (fileName.EndsWith(".gif")) Chart.SaveAsGIF(fileName);
					}
				}
				if (e.Button == _btMaxZoom)
				{
					Chart.SlideMaxZoom();
				}
				if (e.Button == _btPrint)
				{
					Chart.Print();
				}
				if (e.Button == _btSelectMode)
				{
					// The select mode cycles from inverse to to-select to from-select and back to
					// inverse, and the picture and tooltip follow it.
					switch (Chart.SelectMode)
					{
						case TSliChart.TSelectMode.msToSelect:
							Chart.SelectMode = TSliChart.TSelectMode.msFromSelect;
							_btSelectMode.ImageIndex = 5;
							_btSelectMode.ToolTipText = "Снимать выделение";
							break;
						case TSliChart.TSelectMode.msFromSelect:
							Chart.SelectMode = TSliChart.TSelectMode.msInverse;
							_btSelectMode.ImageIndex = 3;
							_btSelectMode.ToolTipText = CaptionInvertSelection;
							break;
						case TSliChart.TSelectMode.msInverse:
							Chart.SelectMode = TSliChart.TSelectMode.msToSelect;
							_btSelectMode.ImageIndex = 4;
							_btSelectMode.ToolTipText = "Выделять точки";
							break;
					}
				}
				if (e.Button == _btSelectShape)
				{
					// The selection shape cycles from rectangle to ellipse to half-plane to stripe
					// and back to rectangle.
					switch (Chart.SelectShape)
					{
						case TSliChart.TSelectShape.ssRect:
							Chart.SelectShape = TSliChart.TSelectShape.ssEllipsis;
							_btSelectShape.ImageIndex = 7;
							_btSelectShape.ToolTipText = "Элипс";
							break;
						case TSliChart.TSelectShape.ssEllipsis:
							Chart.SelectShape = TSliChart.TSelectShape.ssHalfPlane;
							_btSelectShape.ImageIndex = 8;
							_btSelectShape.ToolTipText = "Полуплоскость";
							break;
						case TSliChart.TSelectShape.ssHalfPlane:
							Chart.SelectShape = TSliChart.TSelectShape.ssStripe;
							_btSelectShape.ImageIndex = 9;
							_btSelectShape.ToolTipText = "Полоса";
							break;
						case TSliChart.TSelectShape.ssStripe:
							Chart.SelectShape = TSliChart.TSelectShape.ssRect;
							_btSelectShape.ImageIndex = 6;
							_btSelectShape.ToolTipText = CaptionSelectShapeRect;
							break;
					}
				}
				if (e.Button == _btSelectAll)
				{
					Chart.ChartSelectAll();
				}
				if (e.Button == _btLabel)
				{
					// The cycle is driven by the button's image index: no labels, then selected
					// points, then all points, then no labels.
					switch (_btLabel.ImageIndex)
					{
						case ImageIndexLabelNo:
							Chart.DataLine("#ShowTN=select");
							_btLabel.ImageIndex = ImageIndexLabelSelect;
							_btLabel.ToolTipText = CaptionLabelSelect;
							break;
						case ImageIndexLabelSelect:
							Chart.DataLine("#ShowTN=always");
							_btLabel.ImageIndex = ImageIndexLabelAll;
							_btLabel.ToolTipText = "Надписать вce точки";
							break;
						case ImageIndexLabelAll:
							Chart.DataLine("#ShowTN=never");
							_btLabel.ImageIndex = ImageIndexLabelNo;
							_btLabel.ToolTipText = CaptionLabelNo;
							break;
					}
				}
				if (e.Button == _btTable)
				{
					Chart.ShowTable();
				}
				if (e.Button == _btAutoScale)
				{
					// Each click passes every panel to SetAutoScale, which advances only the
					// auto-scaled ones.
					PanelDesc[] panels = ((ChartParams)GetNode().Params).Panels;
					for (int i = 0; i < panels.Length; i++)
					{
						SetAutoScale(i, false);
					}
				}
				if (e.Button == _btProperties)
				{
					// Fills the properties dialog from ChartParams and MData, and on OK writes the
					// edits back and resends the affected definitions.
					ChartParams param = (ChartParams)GetNode().Params;
					ChartViewProperties cvp = new ChartViewProperties();
					
					// параметры робастного автомасштабирования
					cvp.RobustPoints.IntegerValue = param.MRobustPoints;
					cvp.RobustLimit.DoubleValue = param.MRobustLimit;
					cvp.RobustFactor.DoubleValue = param.MRobustFactor;

					ArrayList filters, filtersTypes;
					// Filters are handed over as one collection per table, together with each
					// table's remove-or-color flag.
					GetFiltersArrayFromParams(out filters, out filtersTypes);

					cvp.SetChartData(MData, filters, filtersTypes);

					// Panel table rows: row 1 is the title, rows 2 to panel count + 1 are the
					// panels, and the last row is the legend.
					cvp.PanelsTable.RowCount = param.Panels.Length + 2;

					// Series rows start at 1; the columns are 1 visible, 2 name, 3 ColorC, 4
					// ColorF, 5 ColorLc, 6 WidthW and 7 WidthLw.
					cvp.SeriesTable.RowCount = MData.SeriesArr.Length;

					for (int i = 0; i < MData.SeriesArr.Length; i++)
					{
						if (MData.SeriesArr[i].Visible)
							cvp.SeriesTable[i + 1, 1].CellValue = 1;
						else
							cvp.SeriesTable[i + 1, 1].CellValue = 0;

						if (MData.SeriesArr[i].Legend.Equals(""))
							cvp.SeriesTable[i + 1, 2].Text = GetSeriesName(i);
						else
							cvp.SeriesTable[i + 1, 2].Text = MData.SeriesArr[i].Legend;

						// Each color cell gets its own drop-down model, registered under a name
						// built from a column tag and the series index, holding a palette grid
						// that knows its dialog, row and column.
						ColorGridControl color = NewColorGrid();
						color.Cvp = cvp;
						color.Row = i + 1;
						color.Colom = 3;
						// The palette is indexed here by list position, which equals the color
						// index because DefColors adds the colors in index order.
						cvp.SeriesTable[i + 1, 3].BackColor = ((ChartColor)_chartColors[MData.SeriesArr[i].ColorC]).MColor;
						DropDownGridCellModel cmColorC = new DropDownGridCellModel(cvp.SeriesTable.Model);
						cmColorC.EmbeddedGrid = color;
						cvp.SeriesTable.CellModels.Add("GridADropCell_C" + i, cmColorC);
						cvp.SeriesTable[i + 1, 3].CellType = "GridADropCell_C" + i;

						color = NewColorGrid();
						color.Cvp = cvp;
						color.Row = i + 1;
						color.Colom = 4;
						cvp.SeriesTable[i + 1, 4].BackColor = ((ChartColor)_chartColors[MData.SeriesArr[i].ColorF]).MColor;
						DropDownGridCellModel cmColorF = new DropDownGridCellModel(cvp.SeriesTable.Model);
						cmColorF.EmbeddedGrid = color;
						cvp.SeriesTable.CellModels.Add("GridADropCell_G" + i, cmColorF);
						cvp.SeriesTable[i + 1, 4].CellType = "GridADropCell_G" + i;

						color = NewColorGrid();
						color.Cvp = cvp;
						color.Row = i + 1;
						color.Colom = 5;
						cvp.SeriesTable[i + 1, 5].BackColor = ((ChartColor)_chartColors[MData.SeriesArr[i].ColorLc]).MColor;
						DropDownGridCellModel cmColorLc = new DropDownGridCellModel(cvp.SeriesTable.Model);
						cmColorLc.EmbeddedGrid = color;
						cvp.SeriesTable.CellModels.Add("GridADropCell_LC" + i, cmColorLc);
						cvp.SeriesTable[i + 1, 5].CellType = "GridADropCell_LC" + i;

						cvp.SeriesTable[i + 1, 6].CellValue = MData.SeriesArr[i].WidthW;
						cvp.SeriesTable[i + 1, 7].CellValue = MData.SeriesArr[i].WidthLw;
					}
					if (param.ShowTitle)
						cvp.PanelsTable[1, 1].CellValue = 1;
					else
						cvp.PanelsTable[1, 1].CellValue = 0;
					cvp.PanelsTable[1, 2].CellValue = "Заголовок";

					for (int i = 0; i < param.Panels.Length; i++)
					{
						if (param.Panels[i].Visible)
							cvp.PanelsTable[i + 2, 1].CellValue = 1;
						else
							cvp.PanelsTable[i + 2, 1].CellValue = 0;
						string name;
						// The panel's row label falls back from FullName to Title and then to
						// Name.
						if (!param.Panels[i].FullName.Equals(""))
							name = param.Panels[i].FullName;
						else
						{
							if (!param.Panels[i].Title.Equals(""))
								name = param.Panels[i].Title;
							else
								name = param.Panels[i].Name;
						}
						cvp.PanelsTable[i + 2, 2].CellValue = name;
					}
					if (param.ShowLegend)
						cvp.PanelsTable[param.Panels.Length + 2, 1].CellValue = 1;
					else
						cvp.PanelsTable[param.Panels.Length + 2, 1].CellValue = 0;
					cvp.PanelsTable[param.Panels.Length + 2, 2].CellValue = "Легенда";

					if (cvp.ShowDialog() == DialogResult.OK)
					{
						// параметры робастного автомасштабирования после редактирования
						param.MRobustPoints = cvp.RobustPoints.IntegerValue;
						param.MRobustLimit = cvp.RobustLimit.DoubleValue;
						param.MRobustFactor = cvp.RobustFactor.DoubleValue;

						int i;
						// auto scale
						for (i = 0; i < param.Panels.Length; ++i)
						{
							// The robust parameters are resent with each panel made current in
							// turn.
							CheckPanel(i);
							SetAutoScaleProperty();
						}
						// The legend is cleared because AddSeries below adds each series' entries
						// again.
						Chart.DataLine("#Legend.Clear");

						// фильтр и его тип
						SetFiltersArrayToParams(cvp.MFilters, cvp.MFiltersTypes);
						// Filters are redefined with #Relet, which relies on the #Let that
						// PrepareChart sent earlier.
						ApplyFilters(false);

						// заголовок и видимость панелей
						param.ShowTitle = (int)cvp.PanelsTable[1, 1].CellValue == 1;
						for (i = 0; i < param.Panels.Length; ++i)
						{
							param.Panels[i].Visible = (int)cvp.PanelsTable[i + 2, 1].CellValue == 1;
						}
						param.ShowLegend = (int)cvp.PanelsTable[param.Panels.Length + 2, 1].CellValue == 1;
						ApplyPanelsVisible();
						GroupAll();

						// серии (легенда и видимость)
						for (i = 0; i < MData.SeriesArr.Length; ++i)
						{
							CheckTable(MData.SeriesArr[i].Table);
							MData.SeriesArr[i].Visible = (int) cvp.SeriesTable[i + 1, 1].CellValue == 1;
							// Cell colors are mapped back to palette indexes; a color not found in
							// the palette becomes 0.
							MData.SeriesArr[i].ColorC = GetColorIndex(cvp.SeriesTable[i + 1, 3].BackColor);
							MData.SeriesArr[i].ColorF = GetColorIndex(cvp.SeriesTable[i + 1, 4].BackColor);
							MData.SeriesArr[i].ColorLc = GetColorIndex(cvp.SeriesTable[i + 1, 5].BackColor);
							MData.SeriesArr[i].WidthW = (int) cvp.SeriesTable[i + 1, 6].CellValue;
							MData.SeriesArr[i].WidthLw = (int) cvp.SeriesTable[i + 1, 7].CellValue;

							CheckPanel(MData.SeriesArr[i].Panel);
							// Each series is redefined in place with change set, while its table
							// and panel are current.
							AddSeries(true, MData.SeriesArr[i], GetTableName(MData.SeriesArr[i].Table), GetSeriesName(i), "");
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
			// Redraws after any button, outside the lock.
			Chart.SlideRefresh();
		}

		/// <summary>
		/// Создать новую цветовую колонку
		/// </summary>
		/// <returns>Новая сетка выбора цвета</returns>
		private ColorGridControl NewColorGrid()
		{
			// One row per palette entry, with the swatch in column 1 and the name in column 2; the
			// grid is read-only with single selection.
			ColorGridControl grid = new ColorGridControl();
			grid.RowCount = _chartColors.Count;
			grid.ColCount = 2;
			for (int i = 0; i < _chartColors.Count; i++)
			{
				grid[i + 1, 1].BackColor = ((ChartColor)_chartColors[i]).MColor;
				grid[i + 1, 2].CellValue = ((ChartColor)_chartColors[i]).MName;
			}
			grid.ListBoxSelectionMode = SelectionMode.One;
			grid.ColStyles[1].CellType = GridCellTypeName.Static;
			grid.ColStyles[2].CellType = GridCellTypeName.Static;
			grid.ColWidths[2] = 120;
			grid.Properties.ColHeaders = false;
			grid.Properties.RowHeaders = false;

			grid.ReadOnly = true;

			return grid;
		}

		/// <summary>
		/// Sends the three robust auto-scale parameters from ChartParams; callers make a panel
		/// current first.
		/// </summary>
		private void SetAutoScaleProperty()
		{
			ChartParams param = (ChartParams) GetNode().Params;
			Chart.DataLine("#RobustPoints=" + param.MRobustPoints);
			Chart.DataLine("#RobustLimit=" + param.MRobustLimit);
			Chart.DataLine("#RobustFactor="+ param.MRobustFactor);
		}

		/// <summary>
		/// Turns each table's record filters into one chart expression and assigns it to either
		/// datatable&lt;t&gt;_Filter or datatable&lt;t&gt;_colorFilter, setting the other to 1.
		/// </summary>
		public void ApplyFilters(bool first)
		{
			ChartParams param = GetNode().Params as ChartParams;

			// строки фильтров
			string filterString;
			int i;
			for (int t = 0; t < MData.Tables.Length; t++)
			{
				CheckTable(t) ;

				// для обеих условий присваиваем строчку, содержащую в себе все фильтры
				filterString = "";
				RecordFilterDescriptor[] recordFilters = param.Tables[t].TableDescription.RecordFilters;
				string letByte;
				if (recordFilters != null)
				{
					for (i = 0; i < recordFilters.Length; ++i)
					{
						string filter = "";
						if (recordFilters[i].Conditions != null)
						{
							for (int j = 0; j < recordFilters[i].Conditions.Count; ++j)
							{
								string cond = "";

								// типы полей фильтров
								string valueStr;
								bool isString = false;
								// A condition value is quoted only when the filter's field is a
								// System.String column of this table.
								for (int k = 0; k < MData.Tables[t].Columns.Length; k++)
									if (MData.Tables[t].Columns[k].SysName == recordFilters[i].Name)
										if (MData.Tables[t].Columns[k].Type == "System.String")
										{
											isString = true;
										}

								// значение "(null)" соответствует пустому значению
								if (recordFilters[i].Conditions[j].CompareText == "(null)")
									valueStr = "empty";
								else
								{
									if (isString)
										valueStr = "\"" + recordFilters[i].Conditions[j].CompareText + "\"";
									else
										valueStr = recordFilters[i].Conditions[j].CompareText;
								}

								// The operators map to =, >, >=, <, <= and <>. Like becomes an
								// equality with the text quoted, and any other operator gives no
								// condition and is skipped.
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.Equals)
								{
									cond = recordFilters[i].Name + "=" + valueStr;
								}
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.GreaterThan)
								{
									cond = recordFilters[i].Name + ">" + valueStr;
								}
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.GreaterThanOrEqualTo)
								{
									cond = recordFilters[i].Name + ">=" + valueStr;
								}
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.LessThan)
								{
									cond = recordFilters[i].Name + "<" + valueStr;
								}
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.LessThanOrEqualTo)
								{
									cond = recordFilters[i].Name + "<=" + valueStr;
								}
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.NotEquals)
								{
									cond = recordFilters[i].Name + "<>" + valueStr;
								}
								if (recordFilters[i].Conditions[j].CompareOperator ==
									FilterCompareOperator.Like)
								{
									cond = recordFilters[i].Name + "=\""
										 + recordFilters[i].Conditions[j].CompareText + "\"";
								}

								// Conditions of one filter are joined by its LogicalOperator, and
								// separate filters by and; for example, conditions A>1 and A<5
								// under And give ((A>1) and (A<5)).
								if (!cond.Equals(""))
								{
									if (!filter.Equals(""))
									{
										if (recordFilters[i].LogicalOperator == FilterLogicalOperator.And)
											filter += " and ";
										else
											filter += " or ";
									}
									filter = filter + "(" + cond + ")";
								}
							}
						}
						if (!filter.Equals(""))
						{
							if (!filterString.Equals(""))
							{
								filterString += " and ";
							}
							filterString = filterString + "(" + filter + ")";
						}
					}
				}
				// With no filter the expression is 1, so every point passes.
				if (filterString.Equals(""))
					filterString = "1";
				// first declares the variables with #Let; later calls redefine them with #Relet.
				if (first)
					letByte = "#Let byte ";
				else
					letByte = "#Relet byte ";

				// удаленные фильтры
				if (param.Tables[t].FilterType)
				{
					// FilterType true removes failing points through _Filter; false keeps them and
					// colors them through _colorFilter.
					Chart.DataLine(letByte + GetTableName(t) + "_colorFilter=1");
					Chart.DataLine(letByte + GetTableName(t) + "_Filter=" + filterString);
				}
				// выделенные цветом фильтры
				else
				{
					Chart.DataLine(letByte + GetTableName(t) + "_Filter=1");
					Chart.DataLine(letByte + GetTableName(t) + "_colorFilter=" + filterString);
				}
			}
		}

		/// <summary>
		/// Получить фильтры и их типы из параметров графика
		/// </summary>
		/// <param name="filters">Коллекции фильтров для каждой таблицы</param>
		/// <param name="filtersTypes">Типы фильтров для каждой таблицы</param>
		protected void GetFiltersArrayFromParams(out ArrayList filters, out ArrayList filtersTypes)
		{
			// A null RecordFilters array is replaced in the parameters by an empty one, so every
			// table yields a collection.
			ChartParams param = GetNode().Params as ChartParams;
			filters = new ArrayList();
			filtersTypes = new ArrayList();
			for (int t = 0; t < param.Tables.Length; t++)
			{
				filtersTypes.Add(param.Tables[t].FilterType);
				RecordFilterDescriptorCollection collection = new RecordFilterDescriptorCollection();
				if (param.Tables[t].TableDescription.RecordFilters == null)
				{
					param.Tables[t].TableDescription.RecordFilters = new RecordFilterDescriptor[0];
				}
				for (int i = 0; i < param.Tables[t].TableDescription.RecordFilters.Length; i++)
				{
					collection.Add(param.Tables[t].TableDescription.RecordFilters[i]);
				}
				filters.Add(collection);
			}
		}

		/// <summary>
		/// Записать фильтры и их типы в параметры графика
		/// </summary>
		/// <param name="filters">Коллекции фильтров для каждой таблицы</param>
		/// <param name="filtersTypes">Типы фильтров для каждой таблицы</param>
		protected void SetFiltersArrayToParams(ArrayList filters, ArrayList filtersTypes)
		{
			ChartParams param = GetNode().Params as ChartParams;
			for (int t = 0; t < param.Tables.Length; t++)
			{
				// Both lists need an entry per table, each filters entry being a
				// RecordFilterDescriptorCollection; the parameters' arrays are replaced by arrays
				// holding the collections' elements.
				param.Tables[t].FilterType = (bool) filtersTypes[t];
				RecordFilterDescriptorCollection collection = filters[t] as RecordFilterDescriptorCollection;
				param.Tables[t].TableDescription.RecordFilters = new RecordFilterDescriptor[collection.Count];
				for (int i = 0; i < collection.Count; i++)
				{
					param.Tables[t].TableDescription.RecordFilters[i] = collection[i];
				}
			}
		}

		public void DefColors()
		{
			// Rebuilds the shared palette with indexes 0 to 29 in list order and sends #DefColor
			// for each, so each entry's list position equals its index.
			_chartColors.Clear();
			var num = 0;
			// базовые цвета
			byte hex0 = 0, hex128 = 0x80, hex176 = 0xB0, hex255 = 0xFF;
			AddColor(num++, hex0, hex0, hex0, "чёрный");
			AddColor(num++, hex255, hex0, hex0, "красный");
			AddColor(num++, hex0, hex255, hex0, "зелёный");
			AddColor(num++, hex0, hex0, hex255, "синий");
			AddColor(num++, hex255, hex255, hex0, "жёлтый");
			AddColor(num++, hex255, hex0, hex255, "магента");
			AddColor(num++, hex0, hex255, hex255, "голубой (циан)");
			AddColor(num++, hex255, hex255, hex255, "белый");
			AddColor(num++, hex255, hex176, hex0, "оранжевый (охра)");
			AddColor(num++, hex255, hex0, hex176, "малиновый");
			AddColor(num++, hex255, hex176, hex176, "розовый");
			AddColor(num++, hex176, hex255, hex0, "салатный");
			AddColor(num++, hex0, hex255, hex176, "бирюзовый");
			AddColor(num++, hex176, hex255, hex176, "бледно-зелёный");
			AddColor(num++, hex176, hex0, hex255, "фиолетовый");
			AddColor(num++, hex0, hex176, hex255, "светло-синий");
			AddColor(num++, hex176, hex176, hex255, "сиреневый");
			AddColor(num++, hex255, hex255, hex176, "светло-жёлтый");
			AddColor(num++, hex255, hex176, hex255, "светло-фиолетовый");
			AddColor(num++, hex176, hex255, hex255, "светло-голубой");
			AddColor(num++, hex128, hex128, hex128, "серый");
			AddColor(num++, hex128, hex0, hex0, "коричневый");
			AddColor(num++, hex0, hex128, hex0, "тёмно-зелёный");
			AddColor(num++, hex0, hex0, hex128, "тёмно-синий");
			AddColor(num++, hex128, hex128, hex0, "тёмно-жёлтый");
			AddColor(num++, hex128, hex0, hex128, "тёмно-фиолетовый");
			AddColor(num++, hex0, hex128, hex128, "тёмно-голубой");
			// дополнительные цвета
			AddColor(num++, 150, 200, 150, "зелёный");
			AddColor(num++, 250, 200, 100, "золотистый");
			AddColor(num++, 170, 220, 170, "светло-зелёный");
		}

		/// <summary>
		/// Searches by MIndex; an unknown index falls back to the first entry, which is black after
		/// DefColors.
		/// </summary>
		public ChartColor GetColor(int index)
		{
			foreach (ChartColor color in _chartColors)
				if (color.MIndex == index) return color;
			return (ChartColor) (_chartColors[0]);
		}
		/// <summary>
		/// Returns the index of the first exactly matching color, or 0 when no color matches.
		/// </summary>
		public int GetColorIndex(Color color)
		{
			foreach (ChartColor c in _chartColors)
				if (c.MColor == color) return c.MIndex;
			return 0;
		}
		#region Events Handlers

		private void Chart_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Adapts the chart's zoom callback to OnChangeZoomEvent and does not pass the info
		/// argument on.
		/// </summary>
		private void Chart_OnZoom(object sender, ref TSliChart.TChartBackInfo info)
		{
			if (OnChangeZoomEvent != null) OnChangeZoomEvent(sender);
		}
		/// <summary>
		/// Hides the separator each time the chart's popup opens; overrides can show it.
		/// </summary>
		protected virtual void contextMenu_Popup(object sender, EventArgs e)
		{
			MenuItemDelimiter1.Visible = false;
		}
		/// <summary>
		/// Signature of the zoom event; only the sender is passed.
		/// </summary>
		public delegate void ChangeZoomEvent(object sender);
		#endregion
		#endregion

		/// <summary>
		/// Диапазон дат и времени панели
		/// </summary>
		private struct DateTimeRange
		{
			/// <summary>
			/// Dates are yyyymmdd integers.
			/// </summary>
			public int MaxDate;
			public int MinDate;
			/// <summary>
			/// Times are hhmmss integers; RefreshAxisType stores the largest time found plus 1000
			/// here.
			/// </summary>
			public int MaxTime;
			public int MinTime;
		}
	}
}
