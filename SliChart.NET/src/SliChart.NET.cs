/*
 * Wraps the native ChartLib charting library in a Windows Forms user control. The control keeps a
 * current slide number and forwards data commands, zoom, selection, point navigation and mouse and
 * keyboard input to the library's exported functions, storing most results in last_error_code.
 * Drawing happens in stages. begin_draw or SlideRefresh choose a drawer bound either to the window
 * HDC or to an off-screen bitmap's HDC and start a pass, and OnPaint then advances it one step per
 * paint message through continue_draw until the library reports nothing left to draw. A native
 * callback sends library events back to the public events and can redraw a selected point into the
 * bitmap. Public members and overrides lock the control with Monitor, so paint, input, callback
 * and grid paths do not interleave, while metafile and file drawers provide clipboard copy,
 * printing and image export.
 */
namespace SliChart.NET
{
        using System;
        using System.Collections;
        using System.ComponentModel;
        using System.Drawing;
        using System.Drawing.Imaging;
        using System.Drawing.Printing;
        using System.Runtime.InteropServices;
        using System.Threading;
        using System.Windows.Forms;

        /// <summary>
        /// A charting/Library component for C#/.NET
        /// </summary>
        public class TSliChart : System.Windows.Forms.UserControl
        {
                // I/O data
                public struct TInputData
                {
                        public int unused;

                        /// <summary>
                        /// All three fields share offset 0, so the union holds one value at a time.
                        /// The type constants CL_DATA_* tell which field applies.
                        /// </summary>
                        [StructLayout(LayoutKind.Explicit, Pack = 1)]
                        public struct dType
                        {
                                [FieldOffset(0)] public byte dByte;
                                [FieldOffset(0)] public double dReal;
                                [FieldOffset(0)] public string dText;
                        }
                }

                // zoom info
                public struct TZoom
                {
                        /// <summary>
                        /// Two corners of a zoom box in chart coordinates, each with a Z part.
                        /// TChartBackInfo carries one box for the zoom before a change and one for
                        /// the zoom after it.
                        /// </summary>
                        public double x1, y1, z1, x2, y2, z2;
                }

                /// <summary>
                /// Different modes for process points which are inside the selected area
                /// </summary>
                public enum TSelectMode
                {
                        /// <summary>
                        /// SetSelectMode sends the integer value as "#SelectMode=n", and Ctrl+M
                        /// steps through the values with modulo 4. The first four members therefore
                        /// have to stay contiguous from zero for the cycle to reach each of them.
                        /// </summary>
                        smNone = 0,
                        smSelect = 1,
                        smUnselect = 2,
                        smInvert = 3,
                        // The names ChartView uses for the same modes
                        msToSelect = smSelect,
                        msFromSelect = smUnselect,
                        msInverse = smInvert
                }

                // backinfo structure
                public struct TChartBackInfo
                {
                        /// <summary>
                        /// The library fills this struct and passes it to call_back by ref. Its
                        /// field order and types make up the native layout, so reordering or
                        /// retyping a field changes what the library and the handlers see.
                        /// </summary>
                        public IntPtr   slide;
                        /// <summary>
                        /// Holds one of the CL_CBACK_* constants, which call_back uses to pick the
                        /// event to raise.
                        /// </summary>
                        public int      Event;
                        /// <summary>
                        /// In the structs built by this control, text points to an ANSI string.
                        /// DataFile puts the file name there, and GridDblClick copies the point
                        /// text that CL_ChartGetPointInfo returned.
                        /// </summary>
                        public IntPtr   text,
                                        area;
                        public int      series,
                                        point,
                                        selected;
                        public TZoom    prev,
                                        curr;
                        public int      prev_slide,
                                        curr_slide;
                }
                // drawer definition
                public struct TDrawerDef
                {
                        /// <summary>
                        /// A single instance of this struct, ddef, serves every drawer. The window
                        /// and buffer paths set drtype and hdc, and save_as sets drtype, filename,
                        /// the x1..y2 rectangle and quality. Fields that a path does not set keep
                        /// whatever an earlier call left in them.
                        /// </summary>
                        public int        drtype;
                        public IntPtr   filename;
                        public IntPtr   fout;
                        public int        fhandle,
                                        x1, y1, x2, y2;
                        public IntPtr   hdc;
                        public int      quality;
                }

                // point info
                public struct TPointInfo
                {
                        /// <summary>
                        /// Identifies a point by series and point index, together with its
                        /// coordinates, text and selection flags. CL_ChartGetActivePoint,
                        /// CL_ChartGetTableLine and CL_ChartGetPointInfo fill it, and ShowTable
                        /// reads text with Marshal.PtrToStringAnsi.
                        /// </summary>
                        public IntPtr   panel_name,     // string
                                        series_name;    // string
                        public int        series,
                                        point;
                        public double   X, Y, Z;
                        public IntPtr   text;
                        /// <summary>
                        /// GridDblClick copies selected into the event info it builds. The library
                        /// fills both flags.
                        /// </summary>
                        public int      selected,
                                        can_be_selected;
                }

                /// <summary>
                /// Different mouse buttons handled by TSliChart
                /// </summary>
                private enum TButtonsState
                {
                        /// <summary>
                        /// These are bit flags combined with |, since get_buttons and the
                        /// double-click path build the buttons value from them.
                        /// </summary>
                        CL_BUTT_NO = 0,
                        CL_BUTT_SHIFT = 1,
                        CL_BUTT_ALT = 2,
                        CL_BUTT_CTRL = 4,
                        CL_BUTT_LEFT = 8,
                        CL_BUTT_RIGHT = 16,
                        CL_BUTT_MIDDLE = 32,
                        /// <summary>
                        /// get_buttons does not set this flag. OnDoubleClick adds it to the held
                        /// buttons, so the library can tell a double click from a plain press that
                        /// reaches CL_OnMouseDown.
                        /// </summary>
                        CL_BUTT_DOUBLE = 64
                }
                /// <summary>
                /// get_key turns a Keys value into one of these codes for CL_OnKeyPress. Keys that
                /// have no entry are sent as CL_KEY_NO, and in that case only the modifier flags
                /// from get_buttons describe the press.
                /// </summary>
                private enum TKeyCode
                {
                        CL_KEY_NO = 0,
                        CL_KEY_LEFT = 1,
                        CL_KEY_RIGHT = 2,
                        CL_KEY_UP = 3,
                        CL_KEY_DOWN = 4,
                        CL_KEY_PAGEUP = 5,
                        CL_KEY_PAGEDOWN = 6,
                        CL_KEY_HOME = 7,
                        CL_KEY_END = 8,
                        CL_KEY_TAB = 9,
                        CL_KEY_ENTER = 10,
                        CL_KEY_INSERT = 11,
                        CL_KEY_DELETE = 12,
                        CL_KEY_BACKSP = 13,
                        CL_KEY_SPACE = 14,
                        CL_KEY_ESCAPE = 15
                }

                /// <summary>
                /// The signature the library calls when a slide event occurs. call_back returns 1
                /// when it raised a public event and 0 otherwise.
                /// </summary>
                public delegate int             FChartCallBack(ref TChartBackInfo info);
                /// <summary>
                /// The signature of the public chart events. Handlers receive the callback info by
                /// ref, together with a sender that depends on where the event came from.
                /// </summary>
                public delegate void             TChartEvent(object Sender, ref TChartBackInfo Info);
                public delegate void            TNotifyEvent(object sender);
                /// <summary>
                /// CL_DataMatrix calls this with the caller's data holder object, a row and a
                /// column. The implementation fills data by ref with the value for that cell and
                /// returns an int to the library.
                /// </summary>
                public delegate int             FMatrixInterface(object DataHolder, int row, int col, ref TInputData data);
                /// <summary>
                /// Assigned once in the constructor, by += on a null field. It then holds the
                /// single call_back delegate that each CL_SlideCallBack call passes.
                /// </summary>
                private FChartCallBack          CallBack;

                /// <summary>
                /// OnMouseUp shows this menu at the mouse position when the right button is
                /// released, the library returned 1 and the control has a parent. Leaving it null
                /// disables the menu.
                /// </summary>
                public        ContextMenu       PopUp = null;

                /// <summary>
                /// Dispose disposes this container only when disposing is true and the field is not
                /// null. InitializeComponent does not create it.
                /// </summary>
                private       System.ComponentModel.Container components = null;
                // Selection shapes
                public enum TSelectShape
                {
                        /// <summary>
                        /// SetSelectShape sends the integer value as "#SelectShape=n", and Ctrl+S
                        /// steps through the values with modulo 5. The first five members therefore
                        /// have to stay contiguous from zero.
                        /// </summary>
                        shNone = 0,
                        shRectangle = 1,
                        shEllipse = 2,
                        shHalf = 3,
                        shStrip = 4,
                        // The names ChartView uses for the same shapes
                        ssRect = shRectangle,
                        ssEllipsis = shEllipse,
                        ssHalfPlane = shHalf,
                        ssStripe = shStrip
                }

                /// <summary>
                /// Public component's properties and event handlers
                /// </summary>
                private int slide = 0;
                /// <summary>
                /// Mirrors the last "#SelectOutside=on" or "=off" line that SetSelectOutside sent.
                /// The getter reads it back without asking the library.
                /// </summary>
                private bool select_outside = false;
                private bool hastatus = false;
                /// <summary>
                /// Starts at smInvert, but the constructor sends no "#SelectMode" line. The field
                /// reaches the library through SetSelectMode, and CL_ChartSelectAll and
                /// CL_ChartSelectPoint receive it directly as an int.
                /// </summary>
                private TSelectMode select_mode = TSelectMode.smInvert;
                private TSelectShape select_shape = TSelectShape.shRectangle;
                /// <summary>
                /// Most wrappers store the library's return value here, and ChartLibError exposes
                /// it. CHD(string[]) and SlideReload treat negative values as errors, while
                /// ChartGetTableLine stores 1 for a returned line, so the value is not purely an
                /// error code.
                /// </summary>
                private int last_error_code = 0;
                private TInputData[] data;

                /// <summary>
                /// Public component's properties
                /// </summary>

                public int SlideNo
                {
                        get
                        {
                                return slide;
                        }
                        set
                        {
                                // Setting SlideNo changes only the number used by later calls. It
                                // does not redraw. The callback is registered for the new number
                                // the next time reset_draw_window or reset_draw_buffer runs.
                                slide = value;
                        }
                }

                public bool Busy
                {
                        get
                        {
                                // Goes through GetBusy, which takes the lock. The value is true
                                // while staged drawing is pending or a mouse button press has not
                                // been released.
                                return GetBusy();
                        }
                }

                public int ChartLibError
                {
                        get
                        {
                                return last_error_code;
                        }
                }

                public bool CreatingImage
                {
                        get
                        {
                                // True only while draw_metafile, save_as or AreaDraw is drawing
                                // off screen. During that time call_back suppresses most events.
                                return now_internal_draw;
                        }
                }

                public bool HasBuffer
                {
                        get
                        {
                                // Reads the flag directly. The setter goes through SetHasBuffer,
                                // which frees the bitmap when buffering is turned off and restarts
                                // a drawing pass that is in progress.
                                return buffered;
                        }
                        set
                        {
                                SetHasBuffer(value);
                        }
                }

                public bool HasStatus
                {
                        get
                        {
                                return hastatus;
                        }
                        set
                        {
                                // SetHasStatus sends the status bar line but, unlike the other
                                // property setters, does not raise OnPropertyChange.
                                SetHasStatus(value);
                        }
                }

                public bool SelectOutside
                {
                        get
                        {
                                return select_outside;
                        }
                        set
                        {
                                SetSelectOutside(value);
                        }
                }

                public TSelectMode SelectMode
                {
                        get
                        {
                                return select_mode;
                        }
                        set
                        {
                                SetSelectMode(value);
                        }
                }

                public TSelectShape SelectShape
                {
                        get { return select_shape; }
                        set { SetSelectShape(value); }
                }

                public IPointsGrid SelectedPointsGrid
                {
                        get { return grid; }
                        // Besides storing the grid, SetGrid attaches the grid's double-click and
                        // cell-selection handlers so that they drive the chart.
                        set { SetGrid(value); }
                }

                /// <summary>
                /// Public component's members and events
                /// </summary>
                public event TNotifyEvent       OnPaintStart;
                /// <summary>
                /// end_draw raises this only after a pass during which now_total_redraw was set,
                /// that is one started by begin_draw's full redraw or by SlideRefresh.
                /// </summary>
                public event TNotifyEvent       OnPaintFinish;
                /// <summary>
                /// This and the TChartEvent events below are raised from call_back with the
                /// library's info. OnPointExecute is also raised from GridDblClick.
                /// </summary>
                public event TChartEvent        OnDataChange;
                public event TChartEvent        OnSlideChange;
                public event TChartEvent        OnDataFile;
                public event TChartEvent        OnZoom;
                public event TChartEvent        OnPointActivate;
                public event TChartEvent        OnPointSelect;
                public event TChartEvent        OnPointExecute;
                public event TChartEvent        OnPointHighlight;
                public event TChartEvent        OnSceneChange;
                public event TChartEvent        OnStatusChange;
                /// <summary>
                /// SetHasBuffer, SetSelectOutside, SetSelectMode and SetSelectShape raise this even
                /// when the new value equals the old one.
                /// </summary>
                public event TNotifyEvent       OnPropertyChange;
                /// <summary>
                /// Raised at the end of ShowTable after the grid is filled and refreshed. It is not
                /// raised when no grid is set.
                /// </summary>
                public event TNotifyEvent       OnShowTable;

                public TSliChart()
                {
                        // InitializeComponent sets the default size and attaches the Resize
                        // handler before the window HDC below is taken.
                        InitializeComponent();
                        // The control keeps one window HDC for its whole lifetime. The native
                        // library draws through it, and it is released only in Dispose.
                        this.control_graphics = this.CreateGraphics();
                        this.control_HDC = this.control_graphics.GetHdc();
                        // Starts the library session that Dispose ends with CL_WorkFinish. The
                        // DataLine and callback calls below come after it.
                        CL_WorkStart();
                        // A drawer handle of -1 means that none has been created yet, so
                        // reset_draw_window and reset_draw_buffer create their drawers on first
                        // use.
                        this.win_drawer = -1;
                        this.slide = 0;
                        this.now_continue_draw = false;
                        this.now_demo_loaded = false;
                        this.now_mouse_down = false;
                        this.now_internal_draw = false;
                        this.now_total_redraw = false;
                        this.buffer_drawer = -1;
                        this.buffer_bitmap = null;
                        this.buffer_graphics = null;
                        this.buffer_mem_dc = (IntPtr) 0;
                        this.buffer_complete = false;
                        this.buffer_width = 0;
                        this.buffer_height = 0;
                        this.last_error_code = 0;
                        // DesignMode is always false inside a constructor, so this return never
                        // runs there. Design-time drawing goes through demo_draw from OnPaint
                        // instead.
                        if (this.DesignMode)
                                return;
                        // "#NewSlide" goes through DataLine, whose ref argument lets the library
                        // set this.slide before the callback is registered for that slide.
                        this.DataLine("#NewSlide");
                        // Combining with += on the null field yields the single delegate that
                        // every registration below and in the reset_draw methods passes to the
                        // library.
                        this.CallBack += new FChartCallBack(this.call_back);
                        // Registers the callback with the library for slide 0. Later slide changes
                        // register it again through reset_draw_window and reset_draw_buffer.
                        CL_SlideCallBack(this.slide, this.CallBack, (IntPtr) 0);
                }

                protected override void Dispose(bool disposing)
                {
                        // The library is told to delete its objects before its drawers are freed
                        // and CL_WorkFinish ends the session. Dispose may run more than once; only
                        // the first run does this.
                        if (this.IsDisposed)
                                return;
                        // These commands go to the library while its session and drawers still
                        // exist, before the drawers are deleted and CL_WorkFinish is called.
                        this.DataLine("#EchoFile");
                        this.DataLine("#DeleteFilm");
                        this.DataLine("#DeleteSlide");
                        CL_DrawerDelete(this.win_drawer);
                        // In buffered mode the buffer drawer is deleted before buffer_free
                        // releases the bitmap HDC that the drawer draws into.
                        if (this.buffered)
                        {
                                CL_DrawerDelete(this.buffer_drawer);
                                this.buffer_free();
                        }
                        // The session ends after both drawers are gone. After that the window HDC
                        // the library used is released.
                        CL_WorkFinish();
                        this.control_graphics.ReleaseHdc(this.control_HDC);
                        this.control_graphics.Dispose();
                        if (disposing && this.components != null)
                                this.components.Dispose();
                        base.Dispose(disposing);
                }

                /// <summary>
                /// An instance overload that takes a char array, turns it into a string and calls
                /// the static import with a zero error handler. SetLogName uses it.
                /// </summary>
                public int              CL_WorkDebug(char[] filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                return CL_WorkDebug(new string(filename), (IntPtr)0);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                /// <summary>
                /// Instance overload that starts a drawing pass from CL_STAGE_BEGIN. begin_draw,
                /// SlideRefresh and SlideDraw use it.
                /// </summary>
                public int              CL_SlideBeginDraw(int slide)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                return CL_SlideBeginDraw(slide, CL_STAGE_BEGIN);
                        }
                        finally
                        {
                                System.Threading.Monitor.Exit(this);
                        }
                }
                /// <summary>
                /// Instance overload that draws up to CL_STAGE_END. OnPaint and SlideDraw treat a
                /// result of 1 as more drawing left and any other result as finished.
                /// </summary>
                public int              CL_SlideContinueDraw(int slide)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                return CL_SlideContinueDraw(slide, CL_STAGE_END);
                        }
                        finally
                        {
                                System.Threading.Monitor.Exit(this);
                        }
                }

                private int             call_back(ref TChartBackInfo info)
                {
                        // The library can call back while another wrapper on the same thread
                        // already holds this lock. Monitor is reentrant for the owning thread, so
                        // that does not block.
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                TChartEvent E = null;
                                // TChartBackInfo is a struct, so Equals(null) is always false and
                                // this return never runs.
                                if (info.Equals(null))
                                        return 0;
                                // Event values that match no case leave E null, and the method
                                // returns 0 below.
                                switch (info.Event)
                                {
                                        case CL_CBACK_DATACHANGE    : E = OnDataChange; break;
                                        case CL_CBACK_SLIDECHANGE   : E = OnSlideChange; break;
                                        // A redraw request restarts drawing through SlideRefresh
                                        // and raises no event, so the method returns 0.
                                        case CL_CBACK_REDRAW        :
                                                SlideRefresh();
                                                break;
                                        // The zoom case redraws the whole slide first, then raises
                                        // OnZoom with the previous and current zoom boxes in info.
                                        case CL_CBACK_ZOOM          :
                                                SlideRefresh();
                                                E = OnZoom; break;
                                        // Activation and deactivation both raise OnPointActivate.
                                        // Handlers tell them apart by info.Event.
                                        case CL_CBACK_POINTACTIVATE :
                                        case CL_CBACK_POINTUNACTIVATE:
                                                E = OnPointActivate; break;
                                        case CL_CBACK_POINTSELECT   :
                                                // do not refresh here!
                                                if (buffered)
                                                {
                                                        // Point selection changes only one point, so in
                                                        // buffered mode that point is redrawn into the
                                                        // bitmap, stage by stage, instead of redrawing the
                                                        // whole slide. The refresh is skipped on purpose.
                                                        reset_draw_buffer();
                                                        // Only series and point are copied into the shared
                                                        // poinfo field. Its other fields keep the values
                                                        // from the last call that filled it.
                                                        poinfo.series = info.series;
                                                        poinfo.point = info.point;
                                                        // The point is drawn through the boxes, histograms,
                                                        // candles and points stages. The fills and lines
                                                        // stages are not redrawn for it.
                                                        CL_ChartDrawPoint(slide, ref poinfo, CL_STAGE_BOXES);
                                                        CL_ChartDrawPoint(slide, ref poinfo, CL_STAGE_HISTOGRAMS);
                                                        CL_ChartDrawPoint(slide, ref poinfo, CL_STAGE_CANDLES);
                                                        CL_ChartDrawPoint(slide, ref poinfo, CL_STAGE_POINTS);
                                                        // Switches back to the drawer that the current
                                                        // buffer state calls for. While the buffer is
                                                        // complete, that is the window drawer.
                                                        reset_draw();
                                                }
                                                E = OnPointSelect; break;
                                        case CL_CBACK_POINTHIGHLIGHT:
                                                E = OnPointHighlight; break;
                                        case CL_CBACK_POINTEXECUTE  :
                                                E = OnPointExecute; break;
                                        case CL_CBACK_SCENECHANGE   :
                                                E = OnSceneChange; break;
                                        case CL_CBACK_STATUSCHANGE   :
                                                E = OnStatusChange; break;
                                }
                                // With no subscriber, the library gets 0 and the drawer is not
                                // reset.
                                if (E == null)
                                        return 0;
                                // During an internal draw (metafile, file save or area draw),
                                // events other than status changes are suppressed so handlers do
                                // not react to off-screen rendering. reset_draw is skipped too,
                                // because it would move the drawer away from the target being
                                // drawn.
                                if ((!now_internal_draw) || (info.Event == CL_CBACK_STATUSCHANGE))
                                        E(info.slide, ref info);
                                // The handler may have switched drawers or triggered drawing, so
                                // the drawer for the current mode is restored.
                                if (!now_internal_draw)
                                        reset_draw();
                                // A raised event returns 1 to the library. Handlers receive
                                // info.slide, the library's pointer, as the sender, whereas
                                // GridDblClick passes the control itself.
                                return 1;
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                /// <summary>
                /// Draws a placeholder chart in the designer. The slide is named after the control,
                /// so each control on a form gets its own design-time slide.
                /// </summary>
                public void             demo_draw()
                {
                        System.Threading.Monitor.Enter(this);
                        try {
                                this.reset_draw_window();
                                // The first call builds the slide with a film, a title and styling
                                // commands and then sets now_demo_loaded. Later calls select the
                                // existing slide by name with "#Slide".
                                if (this.now_demo_loaded)
                                        this.DataLine(string.Format("#Slide design_time_{0}", (object) this.Name));
                                else
                                {
                                        this.DataLine(string.Format("#NewSlide design_time_{0}", (object) this.Name));
                                        this.DataLine("#SetFilm design_time_film");
                                        this.DataLine("#Title.Justify left");
                                        this.DataLine(string.Format("#Title {0}", (object) this.Name));
                                        this.DataLine("#Slide.Background 7");
                                        this.DataLine("#Slide.Border 1");
                                        this.DataLine("#Slide.BorderColor 0");
                                        this.DataLine("#ExtraY 0");
                                        this.now_demo_loaded = true;
                                }
                                // The design-time chart is fitted to its data and to the client
                                // rectangle, then drawn in one synchronous CL_SlideDraw instead of
                                // the staged path.
                                CL_SlideMaxZoom(this.slide);
                                this.SlideSetRect();
                                CL_SlideRefresh(this.slide);
                                CL_SlideDraw(this.slide);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                /// <summary>
                /// Private (internal) component's members
                /// </summary>
                private void		reset_draw_window ()
                {
                        // Binds the shared ddef to the long-lived control HDC. The window drawer
                        // is created once and reused after that.
                        this.ddef.drtype = CL_DRAWER_WIN;
                        this.ddef.hdc = this.control_HDC;
                        // If creation fails, win_drawer stays negative and creation is tried again
                        // on the next switch.
                        if (this.win_drawer < 0)
                                this.win_drawer = CL_DrawerCreate(ref this.ddef);
                        // The drawer is selected first and then given the current ddef through
                        // CL_DrawerUpdate. reset_draw_buffer follows the same order.
                        CL_DrawerUse(this.win_drawer);
                        CL_DrawerUpdate(ref this.ddef);
                        // The callback is registered again each time the drawer is switched, with
                        // the same delegate held in the CallBack field. Keeping that field alive
                        // keeps the delegate from being garbage collected while native code holds
                        // it.
                        CL_SlideCallBack(this.slide, this.CallBack, (IntPtr) 0);
                        // The slide rectangle is set from the current client size on each drawer
                        // switch, so a resize is picked up as soon as drawing begins again.
                        this.SlideSetRect();
                }
                private void            reset_draw_buffer ()
                {
                        // Uses the same drawer type as the window, but bound to the bitmap's
                        // memory DC. buffer_create makes a new DC for each new bitmap, and
                        // CL_DrawerUpdate passes that DC to the buffer drawer created earlier.
                        this.ddef.drtype = CL_DRAWER_WIN;
                        this.ddef.hdc = this.buffer_mem_dc;
                        if (this.buffer_drawer < 0)
                                this.buffer_drawer = CL_DrawerCreate(ref this.ddef);
                        CL_DrawerUse(this.buffer_drawer);
                        CL_DrawerUpdate(ref this.ddef);
                        CL_SlideCallBack(this.slide, this.CallBack, (IntPtr) 0);
                        this.SlideSetRect();
                }
                private void            reset_draw()
                {
                        // Off-screen drawing uses its own temporary drawer, so switching here
                        // would redirect it.
                        if (this.now_internal_draw)
                                return;
                        // Drawing goes into the buffer only while buffering is on, a memory DC
                        // exists and the buffered stages are not finished. Otherwise it goes to
                        // the window.
                        if (this.buffered && this.buffer_mem_dc != (IntPtr) 0 && !this.buffer_complete)
                                this.reset_draw_buffer();
                        else
                                this.reset_draw_window();
                }
                private void            buffer_create()
                {
                        // Any previous bitmap and its HDC are released before a new one is made,
                        // so a resize or refresh does not keep the old buffer.
                        this.buffer_free();
                        Graphics graphics = this.CreateGraphics();
                        // The bitmap matches the client size and is compatible with the screen
                        // Graphics. buffer_width and buffer_height record that size so begin_draw
                        // can detect a resize later.
                        this.buffer_bitmap = new Bitmap(this.ClientSize.Width, this.ClientSize.Height, graphics);
                        this.buffer_graphics = Graphics.FromImage((System.Drawing.Image) this.buffer_bitmap);
                        this.buffer_mem_dc = this.buffer_graphics.GetHdc();
                        // The temporary screen Graphics was needed only to make the bitmap
                        // compatible with the screen. The bitmap's own Graphics and HDC stay alive
                        // in the fields.
                        graphics.Dispose();
                        this.buffer_width = this.ClientSize.Width;
                        this.buffer_height = this.ClientSize.Height;
                        // A new bitmap is empty, so the next paint has to draw the buffered stages
                        // into it before it can be shown.
                        this.buffer_complete = false;
                }
                /// <summary>
                /// Can be called when nothing is allocated. Zeroing buffer_mem_dc makes reset_draw
                /// and buffer_show fall back to the window.
                /// </summary>
                private void            buffer_free()
                {
                        if (this.buffer_bitmap != null)
                        {
                                // The HDC taken in buffer_create must be released before the
                                // Graphics is disposed. buffer_bitmap not being null is the sign
                                // that both the Graphics and the HDC exist.
                                this.buffer_graphics.ReleaseHdc(this.buffer_mem_dc);
                                this.buffer_graphics.Dispose();
                                this.buffer_bitmap.Dispose();
                        }
                        this.buffer_mem_dc = (IntPtr) 0;
                        this.buffer_bitmap = null;
                        this.buffer_graphics = null;
                }
                /// <summary>
                /// Puts the finished bitmap on screen and then starts the later stages directly on
                /// the window.
                /// </summary>
                private void            buffer_show()
                {
                        if (!buffered || this.buffer_mem_dc == (IntPtr) 0)
                                return;
                        // Copies the whole buffer to the window; SRCCOPY makes the bitmap replace
                        // the window pixels. The active point is
                        // then drawn straight onto the window from CL_STAGE_ACTPOINT, so it stays
                        // off the buffered image.
                        TSliChart.BitBlt(this.control_HDC, 0, 0, this.ClientSize.Width, this.ClientSize.Height, this.buffer_mem_dc, 0, 0, SRCCOPY);
                        // Marking the buffer complete lets begin_draw show it again without
                        // redrawing as long as the client size stays the same.
                        this.buffer_complete = true;
                        this.reset_draw_window();
                        // Starts a pass at CL_STAGE_ACTPOINT on the window. OnPaint's next
                        // CL_SlideContinueDraw(slide) call carries it on to CL_STAGE_END.
                        CL_SlideBeginDraw(this.slide, CL_STAGE_ACTPOINT);
                }
                /// <summary>
                /// Called from OnPaintBackground and on resize. It either shows a complete buffer
                /// again or starts a full redraw, and in both cases it queues the rest of the
                /// drawing through continue_draw.
                /// </summary>
                public  void            begin_draw()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // A width or height under 2 is refused because SlideSetRect uses
                                // size minus 1 as the far edge. A width of 1, for example, would
                                // give a right edge of 0, equal to the left edge.
                                if (!this.Visible || this.DesignMode || this.ClientSize.Width < 2 || this.ClientSize.Height < 2)
                                        return;
                                // The buffer can be reused only if it is still complete, buffering
                                // is on, a DC exists and its size matches the client area. Any
                                // resize forces a full redraw into a new buffer.
                                this.buffer_complete = this.buffer_complete && this.buffered && this.buffer_mem_dc != (IntPtr) 0 && this.buffer_width == this.ClientSize.Width && this.buffer_height == this.ClientSize.Height;
                                if (this.buffer_complete)
                                        this.buffer_show();
                                else
                                {
                                        if (this.OnPaintStart != null)
                                                this.OnPaintStart(this);
                                        if (this.buffered)
                                        {
                                                this.buffer_create();
                                                this.reset_draw_buffer();
                                        }
                                        else
                                                this.reset_draw_window();
                                        // The slide is refreshed before the pass starts at stage 0
                                        // through the instance overload.
                                        CL_SlideRefresh(this.slide);
                                        this.CL_SlideBeginDraw(this.slide);
                                        // Draws every stage up to stage 1 in one go before control
                                        // returns. The remaining stages are drawn step by step
                                        // from OnPaint through continue_draw.
                                        while (CL_SlideContinueDraw(this.slide, CL_STAGE_BACKGROUND) == 1)
                                                ;
                                        // Copies the buffer, which now holds the background stage,
                                        // to the window, so the window shows it while the
                                        // remaining buffered stages are drawn.
                                        if (this.buffered && this.buffer_mem_dc != (IntPtr) 0)
                                                TSliChart.BitBlt(this.control_HDC, 0, 0, this.ClientSize.Width, this.ClientSize.Height, this.buffer_mem_dc, 0, 0, SRCCOPY);
                                        // Setting this makes end_draw raise OnPaintFinish when the
                                        // pass finishes.
                                        this.now_total_redraw = true;
                                }
                                // Both branches end here, which queues a paint so that OnPaint
                                // takes the next drawing step.
                                this.continue_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                private void            continue_draw()
                {
                        // A hidden control queues no paint, and now_continue_draw keeps its
                        // previous value.
                        if (!this.Visible)
                                return;
                        this.now_continue_draw = true;
                        // Invalidates the whole client area without erasing it (the flag skips
                        // OnPaintBackground, which would restart drawing). The next WM_PAINT reaches
                        // OnPaint with now_continue_draw set, which advances drawing by one step per
                        // paint message.
                        this.paint_without_background = true;
                        this.Invalidate();
                }
                /// <summary>
                /// Ends a staged pass and raises OnPaintFinish only for a pass that was flagged as
                /// a total redraw.
                /// </summary>
                private void            end_draw()
                {
                        this.now_continue_draw = false;
                        // The flag is read and cleared before the event is raised, so a handler
                        // that starts a new redraw sets it again for its own pass.
                        bool totalRedraw = this.now_total_redraw;
                        this.now_total_redraw = false;
                        if (!totalRedraw)
                                return;
                        if (this.OnPaintFinish != null)
                                this.OnPaintFinish(this);
                }

                protected override void OnPaint(PaintEventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // In the designer each paint draws the placeholder slide
                                // synchronously, and the staged path is not used.
                                if (this.DesignMode)
                                        this.demo_draw();
                                else if (this.now_continue_draw)
                                {
                                        if (!this.Visible)
                                                return;
                                        // Selects the buffer drawer while buffered stages remain
                                        // and the window drawer otherwise.
                                        this.reset_draw();
                                        if (this.buffered && !buffer_complete)
                                        {
                                                // Buffered drawing goes up to CL_STAGE_POINTS into
                                                // the bitmap. Once that returns something other than
                                                // 1, the buffer is shown, which switches the drawer
                                                // back to the window for the stages after it.
                                                this.now_continue_draw = CL_SlideContinueDraw(this.slide, CL_STAGE_POINTS) == 1;
                                                if (!this.now_continue_draw)
                                                        this.buffer_show();
                                        }
                                        // Draws the next step on whichever drawer is current. A
                                        // result of 1 means more remains, so another paint is
                                        // queued; any other result finishes the pass and may raise
                                        // OnPaintFinish.
                                        this.now_continue_draw = this.CL_SlideContinueDraw(this.slide) == 1;
                                        if (this.now_continue_draw)
                                                this.continue_draw();
                                        else
                                                this.end_draw();
                                }
                                else
                                        base.OnPaint(e);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                /// <summary>
                /// Fires when the component has resized (bound to TSlichart_Resize event)
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void TSliChart_Resize(object sender, System.EventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // begin_draw compares the buffer size with the new client size, so
                                // a resize discards the old bitmap and starts a full redraw.
                                begin_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                protected override void OnPaintBackground(PaintEventArgs pevent)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // continue_draw sets this flag before invalidating, so the paint
                                // it requests skips the restart below and only advances drawing in
                                // OnPaint.
                                if (this.paint_without_background)
                                {
                                        this.paint_without_background = false;
                                        return;
                                }
                                // A normal paint restarts drawing here. begin_draw sets
                                // now_continue_draw through continue_draw, so OnPaint for the same
                                // paint message already takes the next step.
                                this.begin_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                private int             get_buttons ()
                {
                        // Reads Control.ModifierKeys and Control.MouseButtons at the moment of the
                        // call, not from the event arguments. For example, Shift held with the
                        // left button gives 1 | 8 = 9, and in OnMouseUp the button being released
                        // may no longer show.
                        TButtonsState buttons = TButtonsState.CL_BUTT_NO;
                        if ((Control.ModifierKeys & Keys.Shift) != Keys.None)
                                buttons |= TButtonsState.CL_BUTT_SHIFT;
                        if ((Control.ModifierKeys & Keys.Alt) != Keys.None)
                                buttons |= TButtonsState.CL_BUTT_ALT;
                        if ((Control.ModifierKeys & Keys.Control) != Keys.None)
                                buttons |= TButtonsState.CL_BUTT_CTRL;
                        if ((Control.MouseButtons & MouseButtons.Left) != MouseButtons.None)
                                buttons |= TButtonsState.CL_BUTT_LEFT;
                        if ((Control.MouseButtons & MouseButtons.Right) != MouseButtons.None)
                                buttons |= TButtonsState.CL_BUTT_RIGHT;
                        if ((Control.MouseButtons & MouseButtons.Middle) != MouseButtons.None)
                                buttons |= TButtonsState.CL_BUTT_MIDDLE;
                        return (int) buttons;
                }

                private int             get_key(Keys key)
                {
                        // OnKeyDown passes e.KeyCode, so modifier bits are already stripped.
                        // Keys.Return has the same value as Keys.Enter and maps to CL_KEY_ENTER.
                        TKeyCode code = TKeyCode.CL_KEY_NO;

                        // The pressed key, without its modifiers, which get_buttons passes; any
                        // other key is CL_KEY_NO, or 0.
                        switch (key)
                        {
                                case Keys.None          : break;
                                case Keys.Left          : code = TKeyCode.CL_KEY_LEFT;  break;
                                case Keys.Right         : code = TKeyCode.CL_KEY_RIGHT; break;
                                case Keys.Up            : code = TKeyCode.CL_KEY_UP;    break;
                                case Keys.Down          : code = TKeyCode.CL_KEY_DOWN;  break;
                                case Keys.PageUp        : code = TKeyCode.CL_KEY_PAGEUP; break;
                                case Keys.PageDown      : code = TKeyCode.CL_KEY_PAGEDOWN; break;
                                case Keys.Home          : code = TKeyCode.CL_KEY_HOME;   break;
                                case Keys.End           : code = TKeyCode.CL_KEY_END;    break;
                                case Keys.Tab           : code = TKeyCode.CL_KEY_TAB; break;
                                case Keys.Enter         : code = TKeyCode.CL_KEY_ENTER; break;
                                case Keys.Insert        : code = TKeyCode.CL_KEY_INSERT; break;
                                case Keys.Delete        : code = TKeyCode.CL_KEY_DELETE; break;
                                case Keys.Back          : code = TKeyCode.CL_KEY_BACKSP; break;
                                case Keys.Space         : code = TKeyCode.CL_KEY_SPACE; break;
                                case Keys.Escape        : code = TKeyCode.CL_KEY_ESCAPE; break;
                        }
                        return (int) code;
                }

                protected override void OnMouseDown(MouseEventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                if (!this.Visible)
                                        return;
                                // Keeps Busy true until the next OnMouseUp, and while it is set
                                // SlideReload refuses to run.
                                this.now_mouse_down = true;
                                // Any drawing the library does while handling the press goes to
                                // the window rather than the buffer.
                                this.reset_draw_window();
                                CL_OnMouseDown(this.slide, e.X, e.Y, this.get_buttons());
                                // The base event runs after the library call, so MouseDown
                                // handlers see the chart state after the press.
                                base.OnMouseDown(e);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                protected override void OnDoubleClick(EventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                if (!this.Visible)
                                        return;
                                // As with a plain press, Busy stays true until the next mouse-up
                                // clears the flag.
                                this.now_mouse_down = true;
                                this.reset_draw_window();
                                // EventArgs carries no position, so the cursor's screen position
                                // is read and converted to client coordinates for the library.
                                System.Drawing.Point pos = this.PointToClient(System.Windows.Forms.Control.MousePosition);
                                // The double flag is added to whatever buttons are held. Those
                                // flags are distinct bits, so adding gives the same result as OR.
                                CL_OnMouseDown(this.slide, pos.X, pos.Y, this.get_buttons() + (int)TButtonsState.CL_BUTT_DOUBLE);
                                base.OnDoubleClick(e);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                protected override void OnMouseMove(MouseEventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Moves are ignored while an off-screen draw owns the drawer.
                                if (!this.Visible || this.now_internal_draw)
                                        return;
                                this.reset_draw_window();
                                CL_OnMouseMove(this.slide, e.X, e.Y, this.get_buttons());
                                base.OnMouseMove(e);
                                // Each move queues a paint. If the library has nothing left to
                                // draw, OnPaint's continue call returns something other than 1,
                                // and end_draw clears the flag.
                                this.continue_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                protected override void OnMouseUp(MouseEventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                
                                if (!this.Visible)
                                        return;
                                // Clears the press flag, so Busy turns false unless staged drawing
                                // is still pending.
                                this.now_mouse_down = false;
                                this.reset_draw_window();
                                int num;
                                // The library's result decides whether the popup menu may appear
                                // below. A result of 1 allows it.
                                num = CL_OnMouseUp(this.slide, e.X, e.Y, this.get_buttons());

                                // A local TPointInfo rather than the shared poinfo field, so this
                                // lookup leaves the field as it was.
                                TPointInfo poinfo = new TPointInfo();
                                // A return of 0 is taken to mean an active point exists. In that
                                // case the grid row for that point is selected.
                                if (CL_ChartGetActivePoint(this.slide, ref poinfo) == 0)
                                        this.grid_find_line(poinfo.series, poinfo.point);
    
                                // The menu needs a result of 1, a menu, a parent and a
                                // right-button release, and it opens at the release position in
                                // control coordinates.
                                if (num == 1 && this.PopUp != null && this.Parent != null && e.Button == MouseButtons.Right)
                                        this.PopUp.Show((Control) this, new System.Drawing.Point(e.X, e.Y));
                                // The base MouseUp event runs after the library call and the grid
                                // row update.
                                base.OnMouseUp(e);
                                // 9 is CL_BUTT_SHIFT | CL_BUTT_LEFT. If either is still held after
                                // the release, the whole slide is redrawn; otherwise only the
                                // pending incremental drawing continues.
                                if ((this.get_buttons() & 9) != 0)
                                        this.SlideRefresh();
                                else
                                        this.continue_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                protected override void OnKeyDown(KeyEventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The base KeyDown runs first, so user handlers see the key before
                                // the library. Setting e.Handled in a handler does not stop the
                                // processing below.
                                base.OnKeyDown(e);
                                if (!Visible || e.KeyData == Keys.None)
                                        return;
                                // The slide number is saved before keys are handled. The library
                                // or a "#Slide </>" command can change this.slide through its ref
                                // parameter, and a change forces a full refresh below.
                                int slide = this.slide;
                                this.reset_draw_window();
                                // The library gets the key first. A result of 1 queues drawing and
                                // skips the Ctrl shortcuts and the arrow handling.
                                if (CL_OnKeyPress(this.slide, get_key(e.KeyCode), get_buttons()) == 1)
                                        this.continue_draw();
                                else if (e.Control)
                                {
                                        // Ctrl shortcuts that the library did not take. Handled
                                        // cases set e.Handled so the key goes no further.
                                        switch (e.KeyCode)
                                        {
                                                case Keys.PageDown      :
                                                        // Moving to the next or previous slide goes through
                                                        // DataLine, whose ref argument changes this.slide.
                                                        // The comparison at the end then forces a refresh.
                                                        this.DataLine("#Slide >");
                                                        e.Handled = true;
                                                        break;
                                                case Keys.PageUp        :
                                                        this.DataLine("#Slide <");
                                                        e.Handled = true;
                                                        break;
                                                // These keys fall through with e.Handled left false
                                                // and no action.
                                                case Keys.B             :
                                                case Keys.N             :
                                                case Keys.O             :
                                                case Keys.Q             :
                                                        break;
                                                case Keys.T             :
                                                        e.Handled = true;
                                                        break;
                                                case Keys.R             :
                                                        this.SlideRefresh();
                                                        e.Handled = true;
                                                        break;
                                                case Keys.A             :
                                                        // Selects every point of the slide using the current
                                                        // selection mode as an int.
                                                        CL_ChartSelectAll(this.slide, (int) this.select_mode);
                                                        e.Handled = true;
                                                        break;
                                                case Keys.M             :
                                                        // Cycles through the four TSelectMode values 0..3;
                                                        // for example smInvert (3) wraps to smNone (0). The
                                                        // cast through TSelectShape has no effect on the
                                                        // value.
                                                        this.SelectMode = (TSelectMode)(TSelectShape)(((int) this.select_mode + 1) % 4);
                                                        e.Handled = true;
                                                        break;
                                                case Keys.S             :
                                                        // Cycles through the five TSelectShape values 0..4;
                                                        // for example shStrip (4) wraps to shNone (0).
                                                        this.SelectShape = (TSelectShape)(((int) this.select_shape + 1) % 5);
                                                        e.Handled = true;
                                                        break;
                                                case Keys.C             :
                                                case Keys.Insert        :
                                                        // Copies the chart to the clipboard as a metafile.
                                                        // Ctrl+Insert does the same as Ctrl+C.
                                                        this.CopyToClipboard();
                                                        e.Handled = true;
                                                        break;
                                                case Keys.P             :
                                                        // Prints synchronously while this key handler still
                                                        // holds the lock. pd_PrintPage takes the same lock
                                                        // again on the same thread.
                                                        this.Print();
                                                        e.Handled = true;
                                                        break;
                                        }
                                }
                                else if ((e.KeyData == e.KeyCode))
                                        if (e.KeyCode == Keys.Up ||e.KeyCode == Keys.Down ||e.KeyCode == Keys.Left ||e.KeyCode == Keys.Right )
                                        {
                                                // Reached only when KeyData equals KeyCode, that is
                                                // with no Shift, Ctrl or Alt bits, and when the
                                                // library returned something other than 1.
                                                arrow_key(e.KeyCode);
                                                e.Handled = true;
                                        }
                                // A slide change caused by the library or by a "#Slide" command
                                // leads to a full refresh of the new slide.
                                if (this.slide == slide)
                                        return;
                                this.SlideRefresh();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                private void    arrow_key(Keys Key)
                {
                        // Arrow navigation needs an existing active point, which
                        // CL_ChartGetActivePoint reporting 0 confirms. The direction codes are ±1
                        // horizontally and ±2 vertically.
                        if (CL_ChartGetActivePoint(slide, ref poinfo) != 0)  return;
                        // curdir stays 0 for keys other than the four arrows, but OnKeyDown calls
                        // this method only with arrows.
                        int curdir = 0;
                        switch (Key)
                        {
                                case Keys.Right : curdir = 1; break;
                                case Keys.Left: curdir = -1; break;
                                case Keys.Up:  curdir = 2; break;
                                case Keys.Down: curdir = -2; break;
                        }
                        // poinfo goes by ref, and the grid search below uses its series and point
                        // after the call, so the grid follows the point the library reports.
                        int cres = CL_ChartSetActivePoint(slide, ref poinfo, curdir);
                        // A nonzero result leaves the grid selection unchanged.
                        if (cres !=0 ) return;
                        this.grid_find_line(this.poinfo.series, this.poinfo.point);
                }

                protected override bool IsInputKey(Keys keyData)
                {
                        // Every key, including arrows and Tab, is treated as input, so the control
                        // gets OnKeyDown for them instead of the form using them for focus moves.
                        return true;
                }

                private void    draw_metafile (out Metafile SlideshotEMF)
                {
                        // A screen Graphics provides the reference DC that gives the new metafile
                        // its resolution and frame.
                        Graphics graphics = this.CreateGraphics();
                        IntPtr hdc = graphics.GetHdc();
                        // The metafile takes its reference frame from the screen DC. That
                        // temporary DC is released straight away, and drawing goes through a
                        // Graphics on the metafile.
                        SlideshotEMF = new Metafile(hdc, EmfType.EmfPlusDual);
                        graphics.ReleaseHdc(hdc);
                        graphics.Dispose();
                        // Drawing now records into the metafile through a Graphics made from it.
                        graphics = Graphics.FromImage((System.Drawing.Image) SlideshotEMF);
                        hdc = graphics.GetHdc();
                        // Overwrites the shared ddef, so until reset_draw runs, ddef.hdc holds the
                        // metafile DC.
                        this.ddef.drtype = CL_DRAWER_WIN;
                        this.ddef.hdc = hdc;
                        // A temporary window-type drawer is pointed at the metafile DC. If
                        // creation fails, the metafile is left empty and its Graphics and HDC are
                        // not released.
                        int drawer = CL_DrawerCreate(ref this.ddef);
                        if (drawer < 0)
                                return;
                        // now_internal_draw keeps callbacks from firing user events and keeps
                        // reset_draw from switching drawers while the slide is drawn off screen.
                        this.now_internal_draw = true;
                        // A full synchronous draw into the metafile drawer. Its result becomes the
                        // error code.
                        CL_SlideRefresh(this.slide);
                        this.last_error_code = CL_SlideDraw(this.slide);
                        this.now_internal_draw = false;
                        // Switches back to the window or buffer drawer before the temporary drawer
                        // is deleted.
                        this.reset_draw();
                        CL_DrawerDelete(drawer);
                        // Releasing the HDC and disposing the Graphics finishes the recording,
                        // after which the metafile can be placed on the clipboard or drawn onto a
                        // printer page.
                        graphics.ReleaseHdc(hdc);
                        graphics.Dispose();
                }
                public  void    CopyToClipboard()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                Metafile SlideshotEMF;
                                this.draw_metafile(out SlideshotEMF);
                                ClipboardMetafileHelper.PutEnhMetafileOnClipboard(this.Handle, SlideshotEMF);
                                SlideshotEMF.Dispose();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                private void    pd_PrintPage (object sender, PrintPageEventArgs ev)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The image is placed at the top-left corner of the printable
                                // margin area.
                                float x = (float) ev.MarginBounds.Left;
                                float y = (float) ev.MarginBounds.Top;
                                Metafile SlideshotEMF;
                                // A fresh metafile is drawn for the page, so the printout reflects
                                // the chart's state at print time.
                                this.draw_metafile(out SlideshotEMF);
                                double ratio_w = (double) ev.MarginBounds.Width / (double) SlideshotEMF.Width;
                                double ratio_h = (double) ev.MarginBounds.Height / (double) SlideshotEMF.Height;
                                // The smaller ratio is used so the chart fits the margins without
                                // distortion. For example, margins of 650x900 and an image of
                                // 1300x1000 give ratios 0.5 and 0.9, so eff = 0.5 and the image
                                // prints at 650x500.
                                double eff = ratio_w >= ratio_h ? ratio_h : ratio_w;
                                // Width and height are scaled by eff and truncated to whole units.
                                // The 650x500 of the worked example stays within the 650x900
                                // margins.
                                ev.Graphics.DrawImage((System.Drawing.Image) SlideshotEMF, new Rectangle((int) x, (int) y, (int)((double) SlideshotEMF.Width * eff), (int)((double) SlideshotEMF.Height * eff)));
                                // The document always has exactly one page.
                                ev.HasMorePages = false;
                                SlideshotEMF.Dispose();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void     Print()
                {
                        // Printing happens synchronously, and each print renders a fresh metafile
                        // on its one page.
                        PrintDocument printDocument = new PrintDocument();
                        // Each call creates its own PrintDocument, which prints to the default
                        // printer without a dialog.
                        printDocument.PrintPage += new PrintPageEventHandler(this.pd_PrintPage);
                        printDocument.Print();
                }
                private void save_as (string filename, int filetype)
                {
                        // The file drawer is described through the same shared ddef as the window
                        // drawers, so those fields are overwritten here.
                        this.ddef.drtype = filetype;
                        // The file name is marshalled to unmanaged ANSI memory, which stays valid
                        // through CL_DrawerSave and is freed at the end. On an early return, when
                        // the drawer cannot be created, it is not freed.
                        this.ddef.filename = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(filename);
                        // The output rectangle is the client size. Unlike SlideSetRect, the right
                        // and bottom values are the full width and height, 584 and 352 at the
                        // default size.
                        this.ddef.x1 = 0;
                        this.ddef.y1 = 0;
                        this.ddef.x2 = this.ClientSize.Width;
                        this.ddef.y2 = this.ClientSize.Height;
                        // The quality value goes to the drawer together with the file type; the
                        // JPG drawer, type 8, is one user.
                        this.ddef.quality = 90;
                        // A negative handle means the drawer could not be created, and nothing is
                        // drawn or saved.
                        int drawer = CL_DrawerCreate(ref this.ddef);
                        if (drawer < 0)
                                return;
                        // Suppresses public events and drawer switching while the slide is drawn
                        // into the file drawer.
                        this.now_internal_draw = true;
                        CL_SlideRefresh(this.slide);
                        this.last_error_code = CL_SlideDraw(this.slide);
                        this.now_internal_draw = false;
                        // The image is written only after the full draw into the file drawer. The
                        // drawer is then deleted and the slide refreshed for the screen.
                        CL_DrawerSave();
                        // Selects the window or buffer drawer again before the file drawer is
                        // deleted.
                        this.reset_draw();
                        CL_DrawerDelete(drawer);
                        // The slide is refreshed again after the file drawer is deleted, so the
                        // next draw on screen uses the window drawer.
                        CL_SlideRefresh(this.slide);
                        // The name is freed only after the drawer that was given it has been saved
                        // and deleted.
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(this.ddef.filename);
                }
                public void SaveAsJPG(string filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // File type codes match the CL_DRAWER_* constants: 8 is JPG, 7
                                // PNG, 3 GIF, 9 BMP and 6 EMF.
                                this.save_as(filename, CL_DRAWER_JPG);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void SaveAsPNG(string filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // PNG export uses the same file drawer path as JPG, and only the
                                // drawer type differs.
                                this.save_as(filename, CL_DRAWER_PNG);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void SaveAsGIF (string filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.save_as(filename, CL_DRAWER_GIF);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void SaveAsBMP (string filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.save_as(filename, CL_DRAWER_BMP);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void SaveAsEMF (string filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.save_as(filename, CL_DRAWER_EMF);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                /// <summary>
                /// Status table management
                /// </summary>
                private IPointsGrid     grid = null;
                /// <summary>
                /// Parallel lists indexed by grid row. They hold the series and point of the table
                /// line shown in that row, including the header row 0.
                /// </summary>
                private ArrayList       grid_series_no = new ArrayList();
                private ArrayList       grid_point_no = new ArrayList();

                public void             ShowTable()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // A fresh struct, so the iteration does not disturb the shared
                                // poinfo field.
                                TPointInfo info = new TPointInfo();
                                // Without a grid nothing is read and OnShowTable is not raised.
                                if (this.grid == null)
                                        return;
                                info.series = 0;
                                // The start values series 0 and point -2 begin table iteration.
                                // Each call fills info with the next line until the call returns
                                // something other than 1.
                                info.point = -2;
                                this.grid_clear();
                                // A line without text is skipped and takes no grid row, so rows
                                // and table lines can differ in count.
                                while (CL_ChartGetTableLine(this.slide, ref info) == 1)
                                        if (info.text != (IntPtr) 0)
                                                this.grid_add_line(Marshal.PtrToStringAnsi(info.text), info.series, info.point);
                                // The grid is refreshed once after all lines are in, not after
                                // each cell.
                                this.grid.Refresh();
                                if (this.OnShowTable == null)
                                        return;
                                this.OnShowTable((object) this);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                private void            grid_set_cell (int r, int c, ref string S)
                {
                        if (this.grid == null)
                                return;
                        // The grid grows to fit the cell. Counts exclude fixed rows and columns,
                        // so writing to column c needs ColCount = c + 1 - FixedCols.
                        if (this.grid.ColCount + this.grid.FixedCols <= c)
                                this.grid.ColCount = c + 1 - this.grid.FixedCols;
                        // For example, with one fixed row and RowCount 0, writing row 1 gives 0 +
                        // 1 <= 1, so RowCount becomes 1 + 1 - 1 = 1.
                        if (this.grid.RowCount + this.grid.FixedRows <= r)
                                this.grid.RowCount = r + 1 - this.grid.FixedRows;
                        // S is passed by ref but is not changed here. The grid receives its value.
                        this.grid.SetCell(r, c, S);
                }
                private void            grid_clear ()
                {
                        if (this.grid == null)
                                return;
                        // Every existing cell is blanked before the counts are reset. Row 0
                        // becomes a fixed header row.
                        for (int r = 0; r < this.grid.RowCount; ++r)
                                for (int c = 0; c < this.grid.ColCount; ++c)
                                        this.grid.SetCell(r, c, "");
                        // Counts and fixed settings are reset after the cells are blanked, so the
                        // next table starts from an empty grid with one header row.
                        this.grid.FixedCols = 0;
                        this.grid.ColCount = 0;
                        this.grid.RowCount = 0;
                        this.grid.FixedRows = 1;
                        // Resetting the line count makes the next added line land in row 0, the
                        // header.
                        this.grid_lines = 0;
                        this.grid_has_numbers = false;
                }
                /// <summary>
                /// Number of table lines added since grid_clear. It is also the row index of the
                /// next line and bounds the lookups in grid_find_line.
                /// </summary>
                private int             grid_lines = 0;
                /// <summary>
                /// Set from the first line: when the header starts with ';', later rows get a row
                /// number in column 0.
                /// </summary>
                private bool            grid_has_numbers = false;
                private void            grid_add_line (string line, int nseries, int npoint)
                {
                        if (this.grid == null)
                                return;
                        if (line == null)
                                return;
                        // Null and empty lines add no row and leave grid_lines unchanged.
                        if (line.Length == 0)
                                return;
                        int r = this.grid_lines, c = 0;
                        // For example, the header ";Name;Value" fills row 0 with "", "Name" and
                        // "Value". A later line "a;b" then becomes "1", "a" and "b" in row 1, with
                        // the number under the empty header cell.
                        if (this.grid_lines == 0)
                                this.grid_has_numbers = line[0] == ';';
                        if (this.grid_has_numbers && this.grid_lines > 0)
                        {
                                // The row number is the grid row itself, so the first data line is
                                // numbered 1.
                                string S = r.ToString();
                                this.grid_set_cell(r, c, ref S);
                                ++c;
                        }
                        string rest = line;
                        int separatorPos;
                        // Splits on ';' and writes each field to the next column. A trailing ';'
                        // produces a final empty cell; for example "a;b;" fills three cells: "a",
                        // "b" and "".
                        do
                        {
                                separatorPos = rest.IndexOf(';');
                                string S = separatorPos != -1 ? rest.Substring(0, separatorPos) : rest;
                                this.grid_set_cell(r, c, ref S);
                                ++c;
                                // When no ';' is left, separatorPos + 1 is 0, so rest stays
                                // unchanged, and the loop ends on the check below.
                                rest = rest.Substring(separatorPos + 1);
                        }
                        while (separatorPos != -1);
                        // After the header is written, its row is fixed and no column is fixed.
                        if (this.grid_lines == 0)
                        {
                                this.grid.FixedCols = 0;
                                this.grid.FixedRows = 1;
                        }
                        // Counting the line before the list update makes grid_lines - 1 the index
                        // of the row just written.
                        ++this.grid_lines;
                        // The series and point lists are indexed by grid row, including the
                        // header. They are reused between tables, so existing entries are
                        // overwritten, never cleared.
                        if (this.grid_lines > this.grid_series_no.Count)
                                this.grid_series_no.Add((object) nseries);
                        else
                                this.grid_series_no[this.grid_lines - 1] = (object) nseries;
                        if (this.grid_lines > this.grid_point_no.Count)
                                this.grid_point_no.Add((object) npoint);
                        else
                                this.grid_point_no[this.grid_lines - 1] = (object) npoint;
                }
                private void            grid_find_line (int nseries, int npoint)
                {
                        if (this.grid == null)
                                return;
                        // The search starts after the fixed header rows. It stops at the first row
                        // whose stored series and point match. RowCount leaves the fixed rows out.
                        for (int row = this.grid.FixedRows; row < this.grid_lines; ++row)
                                if (row < this.grid.RowCount + this.grid.FixedRows && (int) this.grid_series_no[row] == nseries && (int) this.grid_point_no[row] == npoint)
                                {
                                        // Selects the matching row and moves to the first column
                                        // that is not fixed.
                                        this.grid.Row = row;
                                        this.grid.Col = this.grid.FixedCols;
                                        break;
                                }
                }
                public  void	GridSelectCell(object sender, int ACol, int ARow, ref bool CanSelect)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                if (this.grid == null)
                                        return;
                                // Any drawing the library does when the active point changes goes
                                // to the drawer that fits the current buffer state.
                                this.reset_draw();
                                // Selecting a row moves the chart only when an active point
                                // already exists, shown by a result of 0.
                                if (CL_ChartGetActivePoint(this.slide, ref this.poinfo) != 0)
                                        return;
                                // ARow indexes the lists directly. It has to be below grid_lines,
                                // or the ArrayList lookup throws.
                                this.poinfo.series = (int) this.grid_series_no[ARow];
                                this.poinfo.point = (int) this.grid_point_no[ARow];
                                // Passes direction 0, unlike the ±1 and ±2 that arrow_key passes.
                                // CanSelect is not assigned, so the grid's own value stands.
                                CL_ChartSetActivePoint(this.slide, ref this.poinfo, 0);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                public void	GridDblClick(object sender, EventArgs e)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Fields of the event info that are not set below stay zero,
                                // including both zoom boxes.
                                TChartBackInfo backInfo = new TChartBackInfo();
                                if (this.grid == null || this.OnPointExecute == null)
                                        return;
                                this.reset_draw();
                                // The grid's current row indexes the row lists built by
                                // grid_add_line.
                                this.poinfo.series = (int) this.grid_series_no[this.grid.Row];
                                this.poinfo.point = (int) this.grid_point_no[this.grid.Row];
                                // The 9 passed here asks for the point's text, and a point without
                                // text gets no execute event. The event is raised with this
                                // control as the sender and slide set to 0.
                                CL_ChartGetPointInfo(this.slide, ref this.poinfo, 9);
                                if (this.poinfo.text == (IntPtr) 0)
                                        return;
                                backInfo.slide = (IntPtr) 0;
                                backInfo.Event = CL_CBACK_POINTEXECUTE;
                                backInfo.text = this.poinfo.text;
                                backInfo.series = this.poinfo.series;
                                backInfo.point = this.poinfo.point;
                                backInfo.selected = this.poinfo.selected;
                                // The event is raised directly, outside call_back, so it fires
                                // even while now_internal_draw is set.
                                this.OnPointExecute((object) this, ref backInfo);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                public void             SetGrid(IPointsGrid set_grid)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                grid = set_grid;
                                if (grid != null)
                                {
                                        // The grid's double-click and cell-selection events lead
                                        // back into the chart, which maps rows to points through
                                        // the row lists.
                                        grid.OnDblClick += new System.EventHandler(GridDblClick);
                                        grid.OnSelectCell += new CellSelectHandler(GridSelectCell);
                                }
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                public void             SetHasBuffer (bool set_buffered)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Only real changes in buffering do anything. Turning buffering
                                // off frees the bitmap, and any drawing in progress restarts in
                                // the new mode.
                                if (this.buffered && !set_buffered)
                                {
                                        // The bitmap and its HDC are released before the flag
                                        // changes. The buffer drawer handle is kept.
                                        this.buffer_free();
                                        this.buffered = false;
                                        if (this.now_continue_draw)
                                                this.SlideRefresh();
                                }
                                else if (!this.buffered && set_buffered)
                                {
                                        // No bitmap is made here. The next SlideRefresh or
                                        // begin_draw creates it.
                                        this.buffered = true;
                                        if (this.now_continue_draw)
                                                this.SlideRefresh();
                                }
                                // Raised whether or not the value changed.
                                if (this.OnPropertyChange == null)
                                        return;
                                this.OnPropertyChange((object) this);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SetHasStatus (bool set_hastatus)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.hastatus = set_hastatus;
                                // The library receives the status bar visibility as a data line.
                                // No property event follows.
                                if (this.hastatus)
                                        this.DataLine("#StatusBar.Visible=on");
                                else
                                        this.DataLine("#StatusBar.Visible=off");
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SetSelectOutside (bool set_select_outside)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.select_outside = set_select_outside;
                                if (this.select_outside)
                                        this.DataLine("#SelectOutside=on");
                                else
                                        this.DataLine("#SelectOutside=off");
                                // Raised whether or not the value changed.
                                if (this.OnPropertyChange == null)
                                        return;
                                this.OnPropertyChange(this);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SetSelectMode (TSelectMode set_select_mode)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.select_mode = set_select_mode;
                                // For example, smInvert is sent as "#SelectMode=3".
                                string S = string.Format("#SelectMode={0}", (object) (int) this.select_mode);
                                this.DataLine(S);
                                if (this.OnPropertyChange == null)
                                        return;
                                this.OnPropertyChange((object) this);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SetSelectShape (TSelectShape set_select_shape)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.select_shape = set_select_shape;
                                // For example, shEllipse is sent as "#SelectShape=2".
                                string S = string.Format("#SelectShape={0}", (object) (int) this.select_shape);
                                this.DataLine(S);
                                if (this.OnPropertyChange == null)
                                        return;
                                this.OnPropertyChange((object) this);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public bool             GetBusy()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Busy covers staged drawing that is still pending and a mouse
                                // press that has not been released.
                                return this.now_continue_draw || this.now_mouse_down;
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SetLogName (string filename)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // A null filename throws at ToCharArray before the library is
                                // called.
                                this.CL_WorkDebug(filename.ToCharArray());
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataFile(string FileName)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                TChartBackInfo BackInfo = new TChartBackInfo();
                                // The name is copied to unmanaged ANSI memory before the event,
                                // even when OnDataFile has no subscribers.
                                BackInfo.text = Marshal.StringToCoTaskMemAnsi(FileName);

                                if (this.OnDataFile != null)
                                        this.OnDataFile(((object) this), ref BackInfo);
                                // OnDataFile runs before loading, with text pointing to the name
                                // in unmanaged memory. That pointer is freed right after, so
                                // handlers must not keep it.
                                this.last_error_code = CL_DataFile(ref this.slide, FileName);
                                Marshal.FreeCoTaskMem(BackInfo.text);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataLine(string Line)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The library may change the current slide through the ref
                                // argument; for example "#Slide >" moves to the next slide.
                                last_error_code = CL_DataLine(ref slide, Line);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataLines(string Lines)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Several lines go to the library as one string. The library may
                                // change the slide through the ref argument, as with DataLine.
                                last_error_code = CL_DataLines(ref slide, Lines);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             CHD(string Line)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Does the same as DataLine: one line, with the slide passed by
                                // ref.
                                last_error_code = CL_DataLine(ref slide, Line);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             CHD(string[] Lines)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Starts from 0, so an empty array leaves no error code. A null
                                // array throws at Lines.Length.
                                last_error_code = 0;
                                for (int i = 0; i < Lines.Length; i++)
                                {
                                        // Every line is sent even after an error, and
                                        // last_error_code keeps the last negative code. A success
                                        // after an error does not clear it.
                                        int ecode = CL_DataLine(ref slide, Lines[i]);
                                        if (ecode < 0)
                                           last_error_code = ecode;
                                }
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataVector(ref TInputData[] Data)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Only the first element is passed by ref. The array must not be
                                // empty, or Data[0] throws.
                                this.last_error_code = CL_DataVector(this.slide, ref Data[0]);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataMatrix(int rows, string fields, FMatrixInterface func, object obj)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // func and obj go to the library for this call, and the library
                                // uses func to read cells from obj.
                                this.last_error_code = CL_DataMatrix(this.slide, rows, fields, func, obj);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataGet(int Row, string ColName, ref TInputData Data)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Reads the value of one column in one row into Data by ref.
                                this.last_error_code = CL_DataGetValue(this.slide, Row, ColName, ref Data);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             DataPut(int Row, string ColName, ref TInputData Data)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Writes Data into one column of one row.
                                this.last_error_code = CL_DataSetValue(this.slide, Row, ColName, ref Data);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                public void             SlideSetRect()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The rectangle coordinates are inclusive, so the right and bottom
                                // edges are size minus 1; for example a 584x352 client gives
                                // (0,0)-(583,351).
                                this.last_error_code = CL_SlideSetRect(this.slide, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SlideMaxZoom()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Only the zoom changes, and nothing is redrawn here.
                                this.last_error_code = CL_SlideMaxZoom(this.slide);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public int              SlideReload()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // A reload is refused while drawing or while a mouse button is
                                // held, and then returns 0 without changing last_error_code.
                                if (!this.Visible || this.Busy || this.ClientSize.Width < 2 || this.ClientSize.Height < 2)
                                        return 0;
                                // For example, a result of 5 leaves last_error_code at 0 and
                                // returns 5, while -2 is stored and returned.
                                int num = CL_SlideReload(this.slide);
                                this.last_error_code = 0;
                                if (num < 0)
                                        this.last_error_code = num;
                                return num;
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SlideRefresh()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Skipped while hidden, in the designer, or below 2 pixels in
                                // either direction, which is the same guard as begin_draw.
                                if (!this.Visible || this.DesignMode || this.ClientSize.Width < 2 || this.ClientSize.Height < 2)
                                        return;
                                if (this.OnPaintStart != null)
                                        this.OnPaintStart(this);
                                // Flagging the pass before it starts makes end_draw raise
                                // OnPaintFinish when it completes.
                                this.now_total_redraw = true;
                                if (this.buffered)
                                {
                                        // Each refresh makes a new bitmap at the current client
                                        // size, so earlier buffered content is discarded.
                                        this.buffer_create();
                                        this.reset_draw_buffer();
                                }
                                else
                                        this.reset_draw_window();
                                // Only the refresh result is kept as the error code. The pass
                                // itself starts at stage 0 and continues through OnPaint.
                                this.last_error_code = CL_SlideRefresh(this.slide);
                                this.CL_SlideBeginDraw(this.slide);
                                this.continue_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             SlideDraw()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                if (!this.Visible || this.DesignMode || this.ClientSize.Width < 2 || this.ClientSize.Height < 2)
                                        return;
                                if (this.OnPaintStart != null)
                                        this.OnPaintStart(this);
                                if (this.buffered)
                                {
                                        this.buffer_create();
                                        this.reset_draw_buffer();
                                }
                                else
                                        this.reset_draw_window();
                                // Busy reports true during the synchronous draw, and end_draw
                                // clears the flag.
                                this.now_continue_draw = true;
                                CL_SlideRefresh(this.slide);
                                this.CL_SlideBeginDraw(this.slide);
                                // The draw runs synchronously, first up to stage 7 on the current
                                // drawer. After that it runs to the end on the window, on the
                                // drawer set by reset_draw_window.
                                while (CL_SlideContinueDraw(this.slide, CL_STAGE_POINTS) == 1)
                                {
                                }
                                this.reset_draw_window();
                                do
                                {
                                }
                                while (this.CL_SlideContinueDraw(this.slide) == 1);
                                // now_total_redraw is not set by this method, so OnPaintFinish
                                // fires only if an earlier pass left the flag set.
                                this.end_draw();
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             AreaDraw(string area)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                int x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                                // A request made during another off-screen draw, or while hidden,
                                // is ignored.
                                if (!this.Visible || this.now_internal_draw)
                                        return;
                                if (this.buffered && this.buffer_mem_dc != (IntPtr) 0)
                                {
                                        this.reset_draw_buffer();
                                        // Suppresses events and drawer switching while the area is
                                        // drawn into the buffer.
                                        this.now_internal_draw = true;
                                        this.last_error_code = CL_AreaDraw(this.slide, area);
                                        CL_AreaGetSize(this.slide, area, ref x1, ref y1, ref x2, ref y2);
                                        // Only the area's rectangle is copied from the buffer to
                                        // the window. Math.Abs copes with corners given in either
                                        // order.
                                        TSliChart.BitBlt(this.control_HDC, x1, y1, Math.Abs(x2 - x1), Math.Abs(y2 - y1), this.buffer_mem_dc, x1, y1, SRCCOPY);
                                        this.now_internal_draw = false;
                                }
                                else
                                {
                                        // Without a buffer, the area is drawn straight to the
                                        // window and nothing is copied.
                                        this.reset_draw_window();
                                        this.now_internal_draw = true;
                                        this.last_error_code = CL_AreaDraw(this.slide, area);
                                        this.now_internal_draw = false;
                                }
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void     AreaGetSize (string area, ref int xleft, ref int ytop, ref int xright, ref int ybottom)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Returns the area's corners in client pixels through the ref
                                // arguments.
                                this.last_error_code = CL_AreaGetSize(this.slide, area, ref xleft, ref ytop, ref xright, ref ybottom);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                public void             ChartScreenToReal(int x, int y, ref double PX, ref double PY, ref double PZ)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Converts a client pixel position into chart coordinates,
                                // including Z.
                                this.last_error_code = CL_ChartScreenToReal(this.slide, x, y, ref PX, ref PY, ref PZ);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartRealToScreen(double xreal, double yreal, ref int x, ref int y)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Converts chart coordinates into a client pixel position.
                                this.last_error_code = CL_ChartRealToScreen(this.slide, xreal, yreal, ref x, ref y);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                // The X range comes first and the Y range second, in the order the views pass them.
                public void             ChartGetZoom(ref double x1, ref double x2, ref double y1, ref double y2)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The library takes x1, y1, x2, y2, so x2 and y1 swap places in
                                // the call. A caller passing (a, b, c, d) gets the X range in a
                                // and b and the Y range in c and d.
                                this.last_error_code = CL_ChartGetZoom(this.slide, ref x1, ref y1, ref x2, ref y2);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartGetMaxZoom(ref double x1, ref double x2, ref double y1, ref double y2)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Same argument reordering as ChartGetZoom, for the largest zoom.
                                this.last_error_code = CL_ChartGetMaxZoom(this.slide, ref x1, ref y1, ref x2, ref y2);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartSetZoom(double x1, double x2, double y1, double y2)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The same reordering is applied on the way in, so callers pass
                                // the X range first and then the Y range.
                                this.last_error_code = CL_ChartSetZoom(this.slide, x1, y1, x2, y2);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartDrawPoint(TPointInfo info, int stage)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // info is a copy passed by value into this method, so anything the
                                // library writes into it does not reach the caller. stage is one
                                // of the CL_STAGE_* values.
                                this.last_error_code = CL_ChartDrawPoint(this.slide, ref info, stage);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartSelectPoint(TPointInfo info)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The library may change the slide through this ref argument.
                                this.last_error_code = CL_ChartSelectPoint(ref this.slide, ref info, (int) this.select_mode);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartSelectAll()
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                this.last_error_code = CL_ChartSelectAll(this.slide, (int) this.select_mode);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartSetActivePoint(TPointInfo info, int dir)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // As in arrow_key, dir chooses the move. info is a copy, so the
                                // caller does not see the point the library sets.
                                this.last_error_code = CL_ChartSetActivePoint(this.slide, ref info, dir);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartGetActivePoint(ref TPointInfo info)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Callers elsewhere treat a result of 0 as meaning that an active
                                // point was found and written into info.
                                this.last_error_code = CL_ChartGetActivePoint(this.slide, ref info);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public void             ChartGetPointInfo(ref TPointInfo info)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // Passes 0 for the kind of information wanted, whereas
                                // GridDblClick passes 9.
                                this.last_error_code = CL_ChartGetPointInfo(this.slide, ref info, 0);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }
                public bool     ChartGetTableLine(ref TPointInfo info)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // To iterate, the caller starts with series 0 and point -2 as
                                // ShowTable does, and calls again while this returns true.
                                this.last_error_code = CL_ChartGetTableLine(this.slide, ref info);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                        // A result of 1 means a line was returned, the same as in ShowTable's
                        // loop.
                        return this.last_error_code == 1;
                }
                public void     ChartGetXYInfo(int x, int y, string series, string expr, ref char[] buffer)
                {
                        System.Threading.Monitor.Enter(this);
                        try
                        {
                                // The library writes its answer into buffer, which is passed by
                                // ref.
                                this.last_error_code = CL_ChartGetXYInfo(this.slide, x, y, series, expr, ref buffer);
                        }
                        finally		{
                                System.Threading.Monitor.Exit(this);
                        }
                }

                /// <summary>
                /// Sets the default 584x352 size and attaches TSliChart_Resize. The constructor
                /// calls it before the control HDC is taken.
                /// </summary>
                private void InitializeComponent()
                {
                        this.Name = "TSliChart";
                        this.Size = new System.Drawing.Size(584, 352);
                        this.Resize += new System.EventHandler(this.TSliChart_Resize);
                }

                /// <summary>
                /// Imports from ChartLib.DLL, cdecl calling convention. Text goes as a zero-ended ANSI
                /// string (the ANSI code page on Windows, UTF-8 under Mono).
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_UtilSetDatetime", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_UtilSetDatetime(int yyyymmdd, int hhmmss, ref int cl_datetime);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_UtilGetDatetime", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_UtilGetDatetime(int cl_datetime, ref int yyyymmdd, ref int hhmmss);
                /// <summary>
                /// Start and finish of the library session, called in the constructor and at the
                /// end of Dispose.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_WorkStart", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_WorkStart();
                [DllImport("ChartLib.DLL", EntryPoint = "CL_WorkFinish", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_WorkFinish();
                [DllImport("ChartLib.DLL", EntryPoint = "CL_WorkDebug", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_WorkDebug(string filename, IntPtr ErrorsHandler);
                /// <summary>
                /// The code treats a negative result as failure to create a drawer and a
                /// non-negative one as its handle.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DrawerCreate", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DrawerCreate(ref TDrawerDef data);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DrawerUpdate", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DrawerUpdate(ref TDrawerDef data);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DrawerUse", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DrawerUse(int drawer);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DrawerDelete", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DrawerDelete(int drawer);
                /// <summary>
                /// Takes no drawer argument. save_as calls it right after drawing into the file
                /// drawer and before selecting another one.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DrawerSave", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DrawerSave();
                /// <summary>
                /// The slide goes by ref because a line can move the current slide.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataLine", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataLine(ref int slide, string line);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataLines", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataLines(ref int slide, string lines);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataVector", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataVector(int slide, ref TInputData data);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataFile", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataFile(ref int slide, string filename);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataMatrix", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataMatrix(int slide, int rows, string fields, FMatrixInterface func, object obj);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataGetValue", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataGetValue(int slide, int row, string colname, ref TInputData data);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_DataSetValue", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_DataSetValue(int slide, int row, string colname, ref TInputData data);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideSetRect", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideSetRect(int slide, int xleft, int ytop, int xright, int ybottom);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideMaxZoom", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideMaxZoom(int slide);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideRefresh", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideRefresh(int slide);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideReload", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideReload(int slide);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideDraw", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideDraw(int slide);
                /// <summary>
                /// from_stage and to_stage are CL_STAGE_* values. The staged drawing loops call
                /// BeginDraw once and then ContinueDraw while it returns 1.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideBeginDraw", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideBeginDraw(int slide, int from_stage);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideContinueDraw", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideContinueDraw(int slide, int to_stage);
                /// <summary>
                /// Registers the callback for one slide, which is why each drawer switch registers
                /// it again with the current slide number.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_SlideCallBack", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_SlideCallBack(int slide, FChartCallBack callback, IntPtr recepient);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_AreaGetSize", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_AreaGetSize(int slide, string area, ref int xleft, ref int ytop, ref int xright, ref int ybottom);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_AreaDraw", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_AreaDraw(int slide, string area);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartScreenToReal", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartScreenToReal(int slide, int x, int y, ref double PX, ref double PY, ref double PZ);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartRealToScreen", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartRealToScreen(int slide, double xreal, double yreal, ref int x, ref int y);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartGetXYInfo", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartGetXYInfo(int slide, int x, int y, string series, string expr, ref char[] buffer);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartGetZoom", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartGetZoom(int slide, ref double x1, ref double y1, ref double x2, ref double y2);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartGetMaxZoom", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartGetMaxZoom(int slide, ref double x1, ref double y1, ref double x2, ref double y2);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartSetZoom", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartSetZoom(int slide, double x1, double y1, double x2, double y2);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartDrawPoint", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartDrawPoint(int slide, ref TPointInfo info, int stage);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartSelectAll", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartSelectAll(int slide, int selectmode);

                /// <summary>
                /// A class, so a null reference can be passed to InvalidateRect for the whole
                /// client area.
                /// </summary>
                [StructLayout(LayoutKind.Sequential)]
                private class RECT
                {
                        int left;
                        int top;
                        int right;
                        int bottom;
                }

                /// <summary>
                /// Copies the buffer bitmap to the window, either the whole client area or just one
                /// area's rectangle.
                /// </summary>
                [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
                private static extern bool BitBlt(
                    IntPtr hdcDest, // handle to destination device context
                    int nXDest, // x-coord of destination upper-left corner
                    int nYDest, // y-coord of destination upper-left corner
                    int nWidth, // width of destination rectangle
                    int nHeight, // height of destination rectangle
                    IntPtr hdcSrc, // handle to source device context
                    int nXSrc, // x-coordinate of source upper-left corner
                    int nYSrc, // y-coordinate of source upper-left corner
                    uint dwRop // raster operation code
                    );

                [DllImport("user32.dll", EntryPoint = "InvalidateRect")]
                private static extern bool InvalidateRect(
                    IntPtr hWnd, // handle to window
                    RECT lpRect, // rectangle coordinates
                    bool bErase // erase state
                    );

                const uint SRCCOPY = 0x00CC0020; // BitBlt dwRop parameter


                /// <summary>
                /// Taken in the constructor and released in Dispose. The window drawer draws
                /// through it for the whole life of the control.
                /// </summary>
                private IntPtr                  control_HDC;
                private System.Drawing.Graphics control_graphics;
                /// <summary>
                /// Handle of the window drawer, created on first use and reused afterwards.
                /// </summary>
                private int                     win_drawer = -1;

                /// <summary>
                /// True while a staged pass has steps left. OnPaint advances the pass one step
                /// while it is set.
                /// </summary>
                private bool                    now_continue_draw = false;
                /// <summary>
                /// Set by mouse-down and double-click and cleared by mouse-up. It feeds Busy.
                /// </summary>
                private bool		        now_mouse_down = false;
                /// <summary>
                /// Records that the design-time slide exists, so demo_draw selects it instead of
                /// building it again.
                /// </summary>
                private bool		        now_demo_loaded = false;
                /// <summary>
                /// Set around off-screen draws, during which callback events other than status
                /// changes are not raised and reset_draw does nothing.
                /// </summary>
                private bool                    now_internal_draw = false;
                /// <summary>
                /// Marks a pass started as a full redraw, so end_draw raises OnPaintFinish once it
                /// finishes.
                /// </summary>
                private bool                    now_total_redraw = false;
                /// <summary>
                /// A one-shot flag that the next OnPaintBackground clears instead of restarting
                /// drawing.
                /// </summary>
                private bool                    paint_without_background = false;
                /// <summary>
                /// Handle of the drawer bound to the bitmap's memory DC, created on first buffered
                /// draw.
                /// </summary>
                private int                     buffer_drawer = -1;
                private System.Drawing.Bitmap   buffer_bitmap = null;
                private System.Drawing.Graphics buffer_graphics = null;
                /// <summary>
                /// Zero when no bitmap exists. reset_draw, buffer_show and AreaDraw test it before
                /// using the buffer.
                /// </summary>
                private IntPtr                  buffer_mem_dc = (IntPtr) 0;
                /// <summary>
                /// True once the buffered stages are finished and shown. It lets begin_draw show
                /// the bitmap again without redrawing.
                /// </summary>
                private bool                    buffer_complete = false;
                /// <summary>
                /// Client size at the time the bitmap was made, compared with the current size to
                /// detect a resize.
                /// </summary>
                private int                     buffer_width = 0;
                private int                     buffer_height = 0;

                /// <summary>
                /// Buffering starts off. SetHasBuffer changes it.
                /// </summary>
                private bool                    buffered = false;

                /// <summary>
                /// The drawer description shared by the window, buffer, metafile and file drawers.
                /// </summary>
                private TDrawerDef              ddef;

                /// <summary>
                /// Data types
                /// </summary>
                private const int               CL_DATA_NODATA = 0;
                /// <summary>
                /// Type tags for the values carried in TInputData.
                /// </summary>
                private const int               CL_DATA_BYTE   = 1;
                private const int               CL_DATA_REAL   = 2;
                private const int               CL_DATA_TEXT   = 3;
                private const int               CL_EMPTY_BYTE  = -32768;
                /// <summary>
                /// A real value at this sentinel is read as empty.
                /// </summary>
                private const double            CL_EMPTY_REAL  = 1.6e+307;
                private const string            CL_EMPTY_TEXT  = "???";

                /// <summary>
                /// Drawer Management
                /// </summary>
                private const int               CL_DRAWER_GIF = 3;
                /// <summary>
                /// The window type serves the window, the buffer bitmap and the clipboard metafile
                /// alike. Only the HDC in ddef differs.
                /// </summary>
                private const int               CL_DRAWER_WIN = 4;
                private const int               CL_DRAWER_WMF = 5;
                private const int               CL_DRAWER_EMF = 6;
                private const int               CL_DRAWER_PNG = 7;
                private const int               CL_DRAWER_JPG = 8;
                private const int               CL_DRAWER_BMP = 9;

                /// <summary>
                /// Draw stages
                /// </summary>
                private const int               CL_STAGE_BEGIN       = 0;
                /// <summary>
                /// The staged loops use these as stop points: begin_draw runs to BACKGROUND,
                /// buffered painting runs to POINTS, buffer_show restarts at ACTPOINT, and the
                /// default continue call runs to END.
                /// </summary>
                private const int               CL_STAGE_BACKGROUND  = 1;
                private const int               CL_STAGE_FILLS       = 2;
                private const int               CL_STAGE_BOXES       = 3;
                private const int               CL_STAGE_HISTOGRAMS  = 4;
                private const int               CL_STAGE_CANDLES     = 5;
                private const int               CL_STAGE_LINES       = 6;
                private const int               CL_STAGE_POINTS      = 7;
                private const int               CL_STAGE_ACTPOINT    = 8;
                private const int               CL_STAGE_FINDPOINT   = 9;
                private const int               CL_STAGE_STATUS      = 10;
                private const int               CL_STAGE_DYNAMENTS   = 11;
                private const int               CL_STAGE_END         = 12;

                /// <summary>
                /// Text kinds
                /// </summary>
                private const int               CL_TEXT_DEFAULT = 0;
                private const int               CL_TEXT_TX = 1;
                private const int               CL_TEXT_TY = 2;
                private const int               CL_TEXT_TN = 3;
                private const int               CL_TEXT_TI = 4;
                private const int               CL_TEXT_TR = 5;
                private const int               CL_TEXT_TB = 6;
                private const int               CL_TEXT_TT = 7;
                private const int               CL_TEXT_TQ = 8;
                private const int               CL_TEXT_TE = 9;


                /// <summary>
                /// These values are matched against TChartBackInfo.Event in call_back.
                /// </summary>
                public const byte               CL_CBACK_DATACHANGE  = 1;
                /// <summary>
                /// The values are not in switch order. For example, deactivation is 9 and redraw is
                /// 11.
                /// </summary>
                public const byte               CL_CBACK_ZOOM        = 2;
                public const byte               CL_CBACK_POINTACTIVATE = 3;
                public const byte               CL_CBACK_POINTUNACTIVATE = 9;
                public const byte               CL_CBACK_POINTSELECT = 4;
                public const byte               CL_CBACK_POINTHIGHLIGHT = 5;
                public const byte               CL_CBACK_POINTEXECUTE = 10;
                public const byte               CL_CBACK_SLIDECHANGE = 8;
                public const byte               CL_CBACK_REDRAW = 11;
                public const byte               CL_CBACK_SCENECHANGE = 6;
                public const byte               CL_CBACK_STATUSCHANGE = 7;

                /// <summary>
                /// what selects the information wanted. The wrappers pass 0 and 9.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartGetPointInfo", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartGetPointInfo(int slide, ref TPointInfo info, int what);

                /// <summary>
                /// Returns the next line in the table to be shown
                /// </summary>
                /// <param name="slide"></param>
                /// <param name="info"></param>
                /// <returns></returns>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartGetTableLine", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartGetTableLine(int slide, ref TPointInfo info);

                /// <summary>
                /// The slide goes by ref, so a selection can change the current slide.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartSelectPoint", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartSelectPoint(ref int slide, ref TPointInfo info, int selectmode);

                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartSetActivePoint", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartSetActivePoint(int slide, ref TPointInfo info, int dir);

                [DllImport("ChartLib.DLL", EntryPoint = "CL_ChartGetActivePoint", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_ChartGetActivePoint(int slide, ref TPointInfo info);
                /// <summary>
                /// Scratch point info shared by call_back, arrow_key, GridSelectCell and
                /// GridDblClick. Each of them sets series and point before use.
                /// </summary>
                private TPointInfo poinfo = new TPointInfo();

                /// <summary>
                /// buttons is the bit set from get_buttons, and x and y are client coordinates.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_OnMouseDown", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_OnMouseDown(int slide, int x, int y, int buttons);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_OnMouseMove", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_OnMouseMove(int slide, int x, int y, int buttons);
                [DllImport("ChartLib.DLL", EntryPoint = "CL_OnMouseUp", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_OnMouseUp(int slide, int x, int y, int buttons);
                /// <summary>
                /// keys is a code from get_key, and buttons the modifier and mouse bits from
                /// get_buttons.
                /// </summary>
                [DllImport("ChartLib.DLL", EntryPoint = "CL_OnKeyPress", CallingConvention = CallingConvention.Cdecl)]
                public static extern int CL_OnKeyPress(int slide, int keys, int buttons);
        }
}
