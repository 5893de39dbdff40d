/*
 * Builds and runs the main window of a Windows Forms tool that lists database partition tables,
 * functions and schemes in a tree, tab strips, grids and a diagram. Main installs the exception
 * reporting, switches the UI thread to the invariant culture, reads the size arguments and may
 * show a TrialForm before it runs the form. The constructor builds the controls, applies the saved
 * layout, creates the SpmEnvironment and WinHandlers, and then routes every control event to
 * WinHandlers in LinkHandlers. RegistryOptions carries the window state: LoadGuiOptions reads it,
 * WndProc updates it, and MainForm_Closed writes it back. ShowTabPanel, ShowList and SwitchTab
 * choose which of the overlapping grids is visible and focused.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.Security.Principal;
using ErrorReporting;
using SpmEngine;
using TeldeRix;

namespace SpmGuiExe
{
    /// <summary>
    /// Most controls are internal so that WinHandlers and the other engine classes can reach them
    /// through the form reference they are given.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// This holds the window size, the maximized flag, the tree width and the top panel height.
        /// It is filled by LoadGuiOptions, updated by WndProc and saved in MainForm_Closed.
        /// </summary>
        private RegistryOptions regOptions;
        /// <summary>
        /// The constructor creates this and passes it to the message filter, to handlers and to
        /// boxSelectedObj. Its options are loaded during startup and saved when the form closes.
        /// </summary>
        private readonly SpmEnvironment Env;
        /// <summary>
        /// Every event subscription in LinkHandlers points at a member of this object, so it holds
        /// nearly all of the form's behaviour.
        /// </summary>
        internal readonly WinHandlers handlers;
        /// <summary>
        /// This is not created here. The constructor takes the instance that diagramPanel already
        /// owns.
        /// </summary>
        internal readonly Diagrammatizer Diagrammatizer;
        /// <summary>
        /// This measures and draws the owner-drawn menu items using the images in menuImages.
        /// </summary>
        private MenuDrawing menuDrawing;

        private MainMenu mainMenu;
        private MenuItem menuFile;
        private MenuItem menuHelp;
        private MenuItem menuHelpAbout;
        private MenuItem menuHelpContent;
        private MenuItem menuHelpSep01;
        internal MenuItem menuFileConnect;
        private MenuItem menuFileExit;
        private MenuItem menuFileSep01;
        private MenuItem menuActions;
        internal MenuItem menuActionsAddFunction;
        internal ContextMenu popupTree;
        internal MenuItem menuActionsAddScheme;
        internal MenuItem menuTreeDelete;
        internal MenuItem menuTreeSwitchOff;
        internal MenuItem menuActionsPartitionTable;
        internal MenuItem menuTreeSwitchIn;
        internal MenuItem menuActionsRefresh;
        private MenuItem menuActionsSep01;
        private MenuItem menuTools;
        private MenuItem menuToolsOptions;
        internal ObjectHeader textSummary;
        private StatusBar statusBar;
        private StatusBarPanel sbClear;
        internal StatusBarPanel sbServer;
        internal StatusBarPanel sbUser;
        internal StatusBarPanel sbDatabase;
        internal DiagramPanel diagramPanel;
        private MenuItem menuHelpVisitSite;
        private MenuItem menuHelpAsk;
        private Panel panelBottom;
        internal WindowHeader headerDiagram;
        private FrameControl panelRight;
        private Panel panelTop;
        internal Splitter splitterObjects;
        internal ObjectsBox boxObjects;
        internal MenuItem menuFileDisconnect;
        internal Panel panelTabs;
        internal TabControl tabsTable;
        internal TabControl tabsScheme;
        internal TabControl tabsFunction;
        internal Panel panelGridBody;
        internal SelectedObjectControl boxSelectedObj;
        internal Splitter splitterPartitions;
        internal TabPage tabTablePartitions;
        internal TabPage tabTableBounds;
        internal TabPage tabTableColumns;
        internal TabPage tabTableIndexes;
        internal TabPage tabSchemeRanges;
        internal TabPage tabSchemeBounds;
        internal TabPage tabFunctionRanges;
        internal TabPage tabFunctionBounds;
        internal yoGrid listTableColumns;
        internal yoGrid listTableIndexes;
        internal yoGrid listPartitions;
        private Panel panelListBody;
        internal yoGrid listBounds;
        private ImageList tabImages;
        private Panel panelBody;
        internal Splitter splitterDiagram;
        private ToolStrip toolStrip1;
        private ToolStripSeparator toolbarSep01;
        internal ToolStripButton buttonConnect;
        internal ToolStripButton buttonRefresh;
        private ToolStripSeparator toolbarSep02;
        internal ToolStripButton buttonPartitionTable;
        internal ToolStripButton buttonAddFunction;
        internal ToolStripButton buttonAddScheme;
        private ImageList menuImages;
        internal yoGrid listFuncRanges;
        private ToolStripSeparator toolbarSep03;
        private ToolStripSeparator toolbarSep04;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// A width or height from the command line overrides the saved window size only when it is
        /// greater than zero. Any exception during setup goes to the error report dialog and is not
        /// rethrown.
        /// </summary>
        public MainForm(int w, int h)
        {
            // Everything up to the final state change sits in one try block. A failure partway
            // through leaves a partly built form, and Main still passes that form to
            // Application.Run.
            try
            {
                // This must run first, because every later step reads controls, image lists or
                // AutoScaleDimensions that it creates.
                InitializeComponent();
                // For example, a width of 120 gives a factor of 1.25, and 96 gives 1.0.
                Painting.ScaleFactor = (decimal)(AutoScaleDimensions.Width / 96f);

                // The window caption comes from ApplicationInfo rather than from the designer
                // settings.
                Text = ApplicationInfo.ProductName;
                // menuImages exists only after InitializeComponent, so MenuDrawing has to be built
                // after that call.
                menuDrawing = new MenuDrawing(menuImages, this);
                // These three controls share one location in panelRight. ShowTabPanel keeps at
                // most one of them visible, so the order of this array has no effect on layout.
                TabPanels = new Control[] { listTableColumns, listTableIndexes, panelGridBody };
                // The grids get their columns here, before any handler can fill them.
                // CreateGridColumns also needs tabImages, which InitializeComponent has already
                // loaded.
                CreateGridPartitions();
                CreateGridFuncRanges();
                CreateGridBounds();
                CreateGridColumns();
                CreateGridIndexes();

                // Diagrammatizer is readonly, so it can only be assigned in the constructor. It
                // must be set before LinkHandlers subscribes to its MouseUp and Changed events.
                Diagrammatizer = diagramPanel.diagrammatizer;

                // Saved options are applied before w and h, so a command-line size wins over the
                // stored size.
                LoadGuiOptions();

                if (w > 0) { Width = w; }
                if (h > 0) { Height = h; }

                // Env is built after the form has its final size and receives the form itself.
                Env = new SpmEnvironment(this);
           
                // The environment options are loaded before the message filter and handlers that
                // receive Env are created.
                Env.LoadOptions();

                // The filter is added to the whole application's message loop, so it sees messages
                // for every window, not only this form.
                Application.AddMessageFilter(new MessageFilter(Env, this));

                // handlers must exist before LinkHandlers, because every subscription there reads a
                // member of it.
                handlers = new WinHandlers(this, Env);
                // boxSelectedObj needs Env, so this call has to come after Env is created.
                boxSelectedObj.Initialize(Env);

                // The tree control receives popupTree. Its Popup and item Click events are wired
                // later in LinkHandlers.
                boxObjects.SetContextMenu(popupTree);

                LinkHandlers();

                // The disconnected state is set last, after every handler is attached.
                Env.StateChanger.State = UiState.DisConnected;
            }
            catch (Exception ex)
            {
                // needExit is false, so the user sees the report dialog and the constructor
                // returns without rethrowing.
                ExceptionKill(ex, false);
            }
        }

        /// <summary>
        /// components owns the main menu and both image lists, so those are disposed here. Child
        /// controls are released by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This builds the full control tree and sets sizes, docking and menu shortcuts. Layout is
        /// suspended on each container while it is filled and resumed at the end, so the docking
        /// order is worked out once. Controls added later to the same parent are docked first,
        /// which is why boxObjects docks left before splitterObjects and panelRight fill the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu = new MainMenu(this.components);
            this.menuFile = new MenuItem();
            this.menuFileConnect = new MenuItem();
            this.menuFileDisconnect = new MenuItem();
            this.menuFileSep01 = new MenuItem();
            this.menuFileExit = new MenuItem();
            this.menuActions = new MenuItem();
            this.menuActionsPartitionTable = new MenuItem();
            this.menuActionsAddFunction = new MenuItem();
            this.menuActionsAddScheme = new MenuItem();
            this.menuActionsSep01 = new MenuItem();
            this.menuActionsRefresh = new MenuItem();
            this.menuTools = new MenuItem();
            this.menuToolsOptions = new MenuItem();
            this.menuHelp = new MenuItem();
            this.menuHelpContent = new MenuItem();
            this.menuHelpVisitSite = new MenuItem();
            this.menuHelpAsk = new MenuItem();
            this.menuHelpSep01 = new MenuItem();
            this.menuHelpAbout = new MenuItem();
            this.popupTree = new ContextMenu();
            this.menuTreeDelete = new MenuItem();
            this.menuTreeSwitchOff = new MenuItem();
            this.menuTreeSwitchIn = new MenuItem();
            this.statusBar = new StatusBar();
            this.sbClear = new StatusBarPanel();
            this.sbServer = new StatusBarPanel();
            this.sbUser = new StatusBarPanel();
            this.sbDatabase = new StatusBarPanel();
            this.panelBottom = new Panel();
            this.diagramPanel = new DiagramPanel();
            this.headerDiagram = new WindowHeader();
            this.panelTop = new Panel();
            this.panelRight = new FrameControl();
            this.panelGridBody = new Panel();
            this.panelListBody = new Panel();
            this.listFuncRanges = new yoGrid();
            this.listPartitions = new yoGrid();
            this.listBounds = new yoGrid();
            this.splitterPartitions = new Splitter();
            this.boxSelectedObj = new SelectedObjectControl();
            this.textSummary = new ObjectHeader();
            this.panelTabs = new Panel();
            this.tabsTable = new TabControl();
            this.tabTablePartitions = new TabPage();
            this.tabTableBounds = new TabPage();
            this.tabTableColumns = new TabPage();
            this.tabTableIndexes = new TabPage();
            this.tabImages = new ImageList(this.components);
            this.tabsFunction = new TabControl();
            this.tabFunctionBounds = new TabPage();
            this.tabFunctionRanges = new TabPage();
            this.tabsScheme = new TabControl();
            this.tabSchemeRanges = new TabPage();
            this.tabSchemeBounds = new TabPage();
            this.listTableIndexes = new yoGrid();
            this.listTableColumns = new yoGrid();
            this.splitterObjects = new Splitter();
            this.boxObjects = new ObjectsBox();
            this.panelBody = new Panel();
            this.splitterDiagram = new Splitter();
            this.toolStrip1 = new ToolStrip();
            this.buttonConnect = new ToolStripButton();
            this.toolbarSep01 = new ToolStripSeparator();
            this.buttonRefresh = new ToolStripButton();
            this.toolbarSep02 = new ToolStripSeparator();
            this.buttonPartitionTable = new ToolStripButton();
            this.toolbarSep03 = new ToolStripSeparator();
            this.buttonAddFunction = new ToolStripButton();
            this.toolbarSep04 = new ToolStripSeparator();
            this.buttonAddScheme = new ToolStripButton();
            this.menuImages = new ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sbClear)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbUser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbDatabase)).BeginInit();
            this.panelBottom.SuspendLayout();
            this.panelTop.SuspendLayout();
            this.panelRight.SuspendLayout();
            this.panelGridBody.SuspendLayout();
            this.panelListBody.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listFuncRanges)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listPartitions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBounds)).BeginInit();
            this.panelTabs.SuspendLayout();
            this.tabsTable.SuspendLayout();
            this.tabsFunction.SuspendLayout();
            this.tabsScheme.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listTableIndexes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listTableColumns)).BeginInit();
            this.panelBody.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new MenuItem[] {
            this.menuFile,
            this.menuActions,
            this.menuTools,
            this.menuHelp});
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new MenuItem[] {
            this.menuFileConnect,
            this.menuFileDisconnect,
            this.menuFileSep01,
            this.menuFileExit});
            this.menuFile.Text = "&File";
            // 
            // menuFileConnect
            // 
            this.menuFileConnect.Index = 0;
            this.menuFileConnect.Shortcut = Shortcut.CtrlO;
            this.menuFileConnect.Text = "&Connect...";
            // 
            // menuFileDisconnect
            // 
            this.menuFileDisconnect.Enabled = false;
            this.menuFileDisconnect.Index = 1;
            this.menuFileDisconnect.Text = "&Disconnect";
            // 
            // menuFileSep01
            // 
            this.menuFileSep01.Index = 2;
            this.menuFileSep01.Text = "-";
            // 
            // menuFileExit
            // 
            this.menuFileExit.Index = 3;
            this.menuFileExit.Shortcut = Shortcut.AltF4;
            this.menuFileExit.Text = "E&xit";
            // 
            // menuActions
            // 
            this.menuActions.Index = 1;
            this.menuActions.MenuItems.AddRange(new MenuItem[] {
            this.menuActionsPartitionTable,
            this.menuActionsAddFunction,
            this.menuActionsAddScheme,
            this.menuActionsSep01,
            this.menuActionsRefresh});
            this.menuActions.Text = "&Actions";
            // 
            // menuActionsPartitionTable
            // 
            this.menuActionsPartitionTable.Enabled = false;
            this.menuActionsPartitionTable.Index = 0;
            this.menuActionsPartitionTable.OwnerDraw = true;
            this.menuActionsPartitionTable.Shortcut = Shortcut.CtrlT;
            this.menuActionsPartitionTable.Text = "Partition Table...";
            // 
            // menuActionsAddFunction
            // 
            this.menuActionsAddFunction.Enabled = false;
            this.menuActionsAddFunction.Index = 1;
            this.menuActionsAddFunction.OwnerDraw = true;
            this.menuActionsAddFunction.Shortcut = Shortcut.CtrlF;
            this.menuActionsAddFunction.Text = "New Partition &Function...";
            // 
            // menuActionsAddScheme
            // 
            this.menuActionsAddScheme.Enabled = false;
            this.menuActionsAddScheme.Index = 2;
            this.menuActionsAddScheme.OwnerDraw = true;
            this.menuActionsAddScheme.Shortcut = Shortcut.CtrlS;
            this.menuActionsAddScheme.Text = "New Partition &Scheme...";
            // 
            // menuActionsSep01
            // 
            this.menuActionsSep01.Index = 3;
            this.menuActionsSep01.Text = "-";
            // 
            // menuActionsRefresh
            // 
            this.menuActionsRefresh.Enabled = false;
            this.menuActionsRefresh.Index = 4;
            this.menuActionsRefresh.OwnerDraw = true;
            this.menuActionsRefresh.Shortcut = Shortcut.F5;
            this.menuActionsRefresh.Text = "Refresh";
            // 
            // menuTools
            // 
            this.menuTools.Index = 2;
            this.menuTools.MenuItems.AddRange(new MenuItem[] {
            this.menuToolsOptions});
            this.menuTools.Text = "&Tools";
            this.menuTools.Visible = false;
            // 
            // menuToolsOptions
            // 
            this.menuToolsOptions.Index = 0;
            this.menuToolsOptions.Shortcut = Shortcut.CtrlShiftO;
            this.menuToolsOptions.Text = "&Options...";
            // 
            // menuHelp
            // 
            this.menuHelp.Index = 3;
            this.menuHelp.MenuItems.AddRange(new MenuItem[] {
            this.menuHelpContent,
            this.menuHelpVisitSite,
            this.menuHelpAsk,
            this.menuHelpSep01,
            this.menuHelpAbout});
            this.menuHelp.Text = "&Help";
            // 
            // menuHelpContent
            // 
            this.menuHelpContent.Index = 0;
            this.menuHelpContent.Shortcut = Shortcut.F1;
            this.menuHelpContent.Text = "&Contents and Index";
            // 
            // menuHelpVisitSite
            // 
            this.menuHelpVisitSite.Index = 1;
            this.menuHelpVisitSite.Text = "&Visit Web Site";
            // 
            // menuHelpAsk
            // 
            this.menuHelpAsk.Index = 2;
            this.menuHelpAsk.Text = "Ask &Question";
            // 
            // menuHelpSep01
            // 
            this.menuHelpSep01.Index = 3;
            this.menuHelpSep01.Text = "-";
            // 
            // menuHelpAbout
            // 
            this.menuHelpAbout.Index = 4;
            this.menuHelpAbout.Text = "&About...";
            // 
            // popupTree
            // 
            this.popupTree.MenuItems.AddRange(new MenuItem[] {
            this.menuTreeDelete,
            this.menuTreeSwitchOff,
            this.menuTreeSwitchIn});
            // 
            // menuTreeDelete
            // 
            this.menuTreeDelete.Index = 0;
            this.menuTreeDelete.Text = "&Delete...";
            // 
            // menuTreeSwitchOff
            // 
            this.menuTreeSwitchOff.Index = 1;
            this.menuTreeSwitchOff.Text = "Switch Data off...";
            // 
            // menuTreeSwitchIn
            // 
            this.menuTreeSwitchIn.Index = 2;
            this.menuTreeSwitchIn.Text = "Switch Data in...";
            // 
            // statusBar
            // 
            this.statusBar.Location = new Point(0, 512);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new StatusBarPanel[] {
            this.sbClear,
            this.sbServer,
            this.sbUser,
            this.sbDatabase});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new Size(772, 22);
            this.statusBar.TabIndex = 9;
            // 
            // sbClear
            // 
            this.sbClear.AutoSize = StatusBarPanelAutoSize.Spring;
            this.sbClear.Name = "sbClear";
            this.sbClear.Width = 606;
            // 
            // sbServer
            // 
            this.sbServer.AutoSize = StatusBarPanelAutoSize.Contents;
            this.sbServer.Name = "sbServer";
            this.sbServer.Text = "Server";
            this.sbServer.Width = 48;
            // 
            // sbUser
            // 
            this.sbUser.AutoSize = StatusBarPanelAutoSize.Contents;
            this.sbUser.Name = "sbUser";
            this.sbUser.Text = "User";
            this.sbUser.Width = 38;
            // 
            // sbDatabase
            // 
            this.sbDatabase.AutoSize = StatusBarPanelAutoSize.Contents;
            this.sbDatabase.Name = "sbDatabase";
            this.sbDatabase.Text = "Database";
            this.sbDatabase.Width = 63;
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.diagramPanel);
            this.panelBottom.Controls.Add(this.headerDiagram);
            this.panelBottom.Dock = DockStyle.Fill;
            this.panelBottom.Location = new Point(0, 295);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new Size(768, 182);
            this.panelBottom.TabIndex = 2;
            // 
            // diagramPanel
            // 
            this.diagramPanel.BackColor = Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
            this.diagramPanel.Dock = DockStyle.Fill;
            this.diagramPanel.Location = new Point(0, 19);
            this.diagramPanel.Name = "diagramPanel";
            this.diagramPanel.Size = new Size(768, 163);
            this.diagramPanel.TabIndex = 13;
            this.diagramPanel.TabStop = false;
            // 
            // headerDiagram
            // 
            this.headerDiagram.BackgroundImage = ((Image)(resources.GetObject("headerDiagram.BackgroundImage")));
            this.headerDiagram.Caption = "Diagram";
            this.headerDiagram.Dock = DockStyle.Top;
            this.headerDiagram.DrawBottom = false;
            this.headerDiagram.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.headerDiagram.Location = new Point(0, 0);
            this.headerDiagram.Name = "headerDiagram";
            this.headerDiagram.Size = new Size(768, 19);
            this.headerDiagram.TabIndex = 0;
            this.headerDiagram.TabStop = false;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.panelRight);
            this.panelTop.Controls.Add(this.splitterObjects);
            this.panelTop.Controls.Add(this.boxObjects);
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Location = new Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new Size(768, 290);
            this.panelTop.TabIndex = 0;
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.panelGridBody);
            this.panelRight.Controls.Add(this.textSummary);
            this.panelRight.Controls.Add(this.panelTabs);
            this.panelRight.Controls.Add(this.listTableIndexes);
            this.panelRight.Controls.Add(this.listTableColumns);
            this.panelRight.Dock = DockStyle.Fill;
            this.panelRight.Location = new Point(201, 0);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new Size(567, 290);
            this.panelRight.TabIndex = 2;
            // 
            // panelGridBody
            // 
            this.panelGridBody.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panelGridBody.Controls.Add(this.panelListBody);
            this.panelGridBody.Controls.Add(this.splitterPartitions);
            this.panelGridBody.Controls.Add(this.boxSelectedObj);
            this.panelGridBody.Location = new Point(0, 71);
            this.panelGridBody.Name = "panelGridBody";
            this.panelGridBody.Size = new Size(567, 219);
            this.panelGridBody.TabIndex = 14;
            this.panelGridBody.Visible = false;
            // 
            // panelListBody
            // 
            this.panelListBody.Controls.Add(this.listFuncRanges);
            this.panelListBody.Controls.Add(this.listPartitions);
            this.panelListBody.Controls.Add(this.listBounds);
            this.panelListBody.Dock = DockStyle.Fill;
            this.panelListBody.Location = new Point(0, 0);
            this.panelListBody.Name = "panelListBody";
            this.panelListBody.Size = new Size(372, 219);
            this.panelListBody.TabIndex = 6;
            // 
            // listFuncRanges
            // 
            this.listFuncRanges.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.listFuncRanges.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.listFuncRanges.Location = new Point(0, 0);
            this.listFuncRanges.Name = "listFuncRanges";
            this.listFuncRanges.Size = new Size(372, 219);
            this.listFuncRanges.TabIndex = 7;
            // 
            // listPartitions
            // 
            this.listPartitions.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.listPartitions.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.listPartitions.Location = new Point(0, 0);
            this.listPartitions.Name = "listPartitions";
            this.listPartitions.Size = new Size(372, 219);
            this.listPartitions.TabIndex = 5;
            // 
            // listBounds
            // 
            this.listBounds.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.listBounds.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.listBounds.Location = new Point(0, 0);
            this.listBounds.Name = "listBounds";
            this.listBounds.Size = new Size(372, 219);
            this.listBounds.TabIndex = 6;
            // 
            // splitterPartitions
            // 
            this.splitterPartitions.Dock = DockStyle.Right;
            this.splitterPartitions.Location = new Point(372, 0);
            this.splitterPartitions.MinSize = 160;
            this.splitterPartitions.Name = "splitterPartitions";
            this.splitterPartitions.Size = new Size(5, 219);
            this.splitterPartitions.TabIndex = 4;
            this.splitterPartitions.TabStop = false;
            // 
            // boxSelectedObj
            // 
            this.boxSelectedObj.BackColor = SystemColors.Window;
            this.boxSelectedObj.Dock = DockStyle.Right;
            this.boxSelectedObj.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.boxSelectedObj.Location = new Point(377, 0);
            this.boxSelectedObj.Name = "boxSelectedObj";
            this.boxSelectedObj.Size = new Size(190, 219);
            this.boxSelectedObj.TabIndex = 3;
            // 
            // textSummary
            // 
            this.textSummary.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.textSummary.BackColor = SystemColors.Control;
            this.textSummary.BackgroundImage = ((Image)(resources.GetObject("textSummary.BackgroundImage")));
            this.textSummary.Location = new Point(0, 0);
            this.textSummary.Name = "textSummary";
            this.textSummary.Size = new Size(567, 51);
            this.textSummary.TabIndex = 11;
            this.textSummary.TabStop = false;
            // 
            // panelTabs
            // 
            this.panelTabs.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panelTabs.Controls.Add(this.tabsTable);
            this.panelTabs.Controls.Add(this.tabsFunction);
            this.panelTabs.Controls.Add(this.tabsScheme);
            this.panelTabs.Location = new Point(0, 51);
            this.panelTabs.Name = "panelTabs";
            this.panelTabs.Size = new Size(566, 22);
            this.panelTabs.TabIndex = 13;
            this.panelTabs.Visible = false;
            // 
            // tabsTable
            // 
            this.tabsTable.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.tabsTable.Controls.Add(this.tabTablePartitions);
            this.tabsTable.Controls.Add(this.tabTableBounds);
            this.tabsTable.Controls.Add(this.tabTableColumns);
            this.tabsTable.Controls.Add(this.tabTableIndexes);
            this.tabsTable.ImageList = this.tabImages;
            this.tabsTable.Location = new Point(0, 0);
            this.tabsTable.Name = "tabsTable";
            this.tabsTable.SelectedIndex = 0;
            this.tabsTable.Size = new Size(566, 22);
            this.tabsTable.TabIndex = 11;
            this.tabsTable.TabStop = false;
            this.tabsTable.Visible = false;
            // 
            // tabTablePartitions
            // 
            this.tabTablePartitions.ImageIndex = 0;
            this.tabTablePartitions.Location = new Point(4, 23);
            this.tabTablePartitions.Name = "tabTablePartitions";
            this.tabTablePartitions.Size = new Size(558, 0);
            this.tabTablePartitions.TabIndex = 1;
            this.tabTablePartitions.Text = "Partitions";
            this.tabTablePartitions.UseVisualStyleBackColor = true;
            // 
            // tabTableBounds
            // 
            this.tabTableBounds.ImageIndex = 1;
            this.tabTableBounds.Location = new Point(4, 23);
            this.tabTableBounds.Name = "tabTableBounds";
            this.tabTableBounds.Size = new Size(558, -5);
            this.tabTableBounds.TabIndex = 5;
            this.tabTableBounds.Text = "Boundaries";
            this.tabTableBounds.UseVisualStyleBackColor = true;
            this.tabTableBounds.Visible = false;
            // 
            // tabTableColumns
            // 
            this.tabTableColumns.ImageIndex = 2;
            this.tabTableColumns.Location = new Point(4, 23);
            this.tabTableColumns.Name = "tabTableColumns";
            this.tabTableColumns.Size = new Size(558, -5);
            this.tabTableColumns.TabIndex = 2;
            this.tabTableColumns.Text = "Columns";
            this.tabTableColumns.UseVisualStyleBackColor = true;
            this.tabTableColumns.Visible = false;
            // 
            // tabTableIndexes
            // 
            this.tabTableIndexes.ImageIndex = 3;
            this.tabTableIndexes.Location = new Point(4, 23);
            this.tabTableIndexes.Name = "tabTableIndexes";
            this.tabTableIndexes.Size = new Size(558, -5);
            this.tabTableIndexes.TabIndex = 3;
            this.tabTableIndexes.Text = "Indexes";
            this.tabTableIndexes.UseVisualStyleBackColor = true;
            this.tabTableIndexes.Visible = false;
            // 
            // tabImages
            // 
            this.tabImages.ImageStream = ((ImageListStreamer)(resources.GetObject("tabImages.ImageStream")));
            this.tabImages.TransparentColor = Color.Transparent;
            this.tabImages.Images.SetKeyName(0, "диаграмма.png");
            this.tabImages.Images.SetKeyName(1, "граница.png");
            this.tabImages.Images.SetKeyName(2, "колонка.png");
            this.tabImages.Images.SetKeyName(3, "index.png");
            this.tabImages.Images.SetKeyName(4, "колонка.png");
            this.tabImages.Images.SetKeyName(5, "ключ.png");
            // 
            // tabsFunction
            // 
            this.tabsFunction.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.tabsFunction.Controls.Add(this.tabFunctionBounds);
            this.tabsFunction.Controls.Add(this.tabFunctionRanges);
            this.tabsFunction.ImageList = this.tabImages;
            this.tabsFunction.Location = new Point(0, 0);
            this.tabsFunction.Name = "tabsFunction";
            this.tabsFunction.SelectedIndex = 0;
            this.tabsFunction.Size = new Size(566, 22);
            this.tabsFunction.TabIndex = 13;
            this.tabsFunction.TabStop = false;
            this.tabsFunction.Visible = false;
            // 
            // tabFunctionBounds
            // 
            this.tabFunctionBounds.ImageIndex = 1;
            this.tabFunctionBounds.Location = new Point(4, 23);
            this.tabFunctionBounds.Name = "tabFunctionBounds";
            this.tabFunctionBounds.Size = new Size(558, 0);
            this.tabFunctionBounds.TabIndex = 5;
            this.tabFunctionBounds.Text = "Boundaries";
            this.tabFunctionBounds.UseVisualStyleBackColor = true;
            this.tabFunctionBounds.Visible = false;
            // 
            // tabFunctionRanges
            // 
            this.tabFunctionRanges.ImageIndex = 0;
            this.tabFunctionRanges.Location = new Point(4, 23);
            this.tabFunctionRanges.Name = "tabFunctionRanges";
            this.tabFunctionRanges.Size = new Size(558, -5);
            this.tabFunctionRanges.TabIndex = 1;
            this.tabFunctionRanges.Text = "Ranges";
            this.tabFunctionRanges.UseVisualStyleBackColor = true;
            // 
            // tabsScheme
            // 
            this.tabsScheme.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.tabsScheme.Controls.Add(this.tabSchemeRanges);
            this.tabsScheme.Controls.Add(this.tabSchemeBounds);
            this.tabsScheme.ImageList = this.tabImages;
            this.tabsScheme.Location = new Point(0, 0);
            this.tabsScheme.Name = "tabsScheme";
            this.tabsScheme.SelectedIndex = 0;
            this.tabsScheme.Size = new Size(566, 22);
            this.tabsScheme.TabIndex = 12;
            this.tabsScheme.TabStop = false;
            this.tabsScheme.Visible = false;
            // 
            // tabSchemeRanges
            // 
            this.tabSchemeRanges.ImageIndex = 0;
            this.tabSchemeRanges.Location = new Point(4, 23);
            this.tabSchemeRanges.Name = "tabSchemeRanges";
            this.tabSchemeRanges.Size = new Size(558, 0);
            this.tabSchemeRanges.TabIndex = 1;
            this.tabSchemeRanges.Text = "Ranges";
            this.tabSchemeRanges.UseVisualStyleBackColor = true;
            // 
            // tabSchemeBounds
            // 
            this.tabSchemeBounds.ImageIndex = 1;
            this.tabSchemeBounds.Location = new Point(4, 23);
            this.tabSchemeBounds.Name = "tabSchemeBounds";
            this.tabSchemeBounds.Size = new Size(558, -5);
            this.tabSchemeBounds.TabIndex = 5;
            this.tabSchemeBounds.Text = "Boundaries";
            this.tabSchemeBounds.UseVisualStyleBackColor = true;
            this.tabSchemeBounds.Visible = false;
            // 
            // listTableIndexes
            // 
            this.listTableIndexes.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.listTableIndexes.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.listTableIndexes.Location = new Point(0, 71);
            this.listTableIndexes.Name = "listTableIndexes";
            this.listTableIndexes.Size = new Size(567, 219);
            this.listTableIndexes.TabIndex = 16;
            this.listTableIndexes.Visible = false;
            // 
            // listTableColumns
            // 
            this.listTableColumns.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.listTableColumns.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.listTableColumns.Location = new Point(0, 71);
            this.listTableColumns.Name = "listTableColumns";
            this.listTableColumns.Size = new Size(567, 219);
            this.listTableColumns.TabIndex = 15;
            this.listTableColumns.Visible = false;
            // 
            // splitterObjects
            // 
            this.splitterObjects.Location = new Point(196, 0);
            this.splitterObjects.Name = "splitterObjects";
            this.splitterObjects.Size = new Size(5, 290);
            this.splitterObjects.TabIndex = 14;
            this.splitterObjects.TabStop = false;
            // 
            // boxObjects
            // 
            this.boxObjects.Dock = DockStyle.Left;
            this.boxObjects.Location = new Point(0, 0);
            this.boxObjects.Name = "boxObjects";
            this.boxObjects.SelectedObject = null;
            this.boxObjects.Size = new Size(196, 290);
            this.boxObjects.TabIndex = 0;
            // 
            // panelBody
            // 
            this.panelBody.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panelBody.Controls.Add(this.panelBottom);
            this.panelBody.Controls.Add(this.splitterDiagram);
            this.panelBody.Controls.Add(this.panelTop);
            this.panelBody.Location = new Point(2, 34);
            this.panelBody.Name = "panelBody";
            this.panelBody.Size = new Size(768, 477);
            this.panelBody.TabIndex = 16;
            // 
            // splitterDiagram
            // 
            this.splitterDiagram.Dock = DockStyle.Top;
            this.splitterDiagram.Location = new Point(0, 290);
            this.splitterDiagram.MinExtra = 100;
            this.splitterDiagram.MinSize = 90;
            this.splitterDiagram.Name = "splitterDiagram";
            this.splitterDiagram.Size = new Size(768, 5);
            this.splitterDiagram.TabIndex = 3;
            this.splitterDiagram.TabStop = false;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new Size(24, 24);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.buttonConnect,
            this.toolbarSep01,
            this.buttonRefresh,
            this.toolbarSep02,
            this.buttonPartitionTable,
            this.toolbarSep03,
            this.buttonAddFunction,
            this.toolbarSep04,
            this.buttonAddScheme});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.RenderMode = ToolStripRenderMode.System;
            this.toolStrip1.Size = new Size(772, 31);
            this.toolStrip1.TabIndex = 17;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // buttonConnect
            // 
            this.buttonConnect.Image = ((Image)(resources.GetObject("buttonConnect.Image")));
            this.buttonConnect.ImageTransparentColor = Color.Magenta;
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new Size(87, 28);
            this.buttonConnect.Text = "Connect...";
            this.buttonConnect.ToolTipText = "Connect to database";
            // 
            // toolbarSep01
            // 
            this.toolbarSep01.Name = "toolbarSep01";
            this.toolbarSep01.Size = new Size(6, 31);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = ((Image)(resources.GetObject("buttonRefresh.Image")));
            this.buttonRefresh.ImageTransparentColor = Color.Magenta;
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new Size(73, 28);
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.ToolTipText = "Refresh database information";
            // 
            // toolbarSep02
            // 
            this.toolbarSep02.Name = "toolbarSep02";
            this.toolbarSep02.Size = new Size(6, 31);
            // 
            // buttonPartitionTable
            // 
            this.buttonPartitionTable.Image = ((Image)(resources.GetObject("buttonPartitionTable.Image")));
            this.buttonPartitionTable.ImageTransparentColor = Color.Magenta;
            this.buttonPartitionTable.Name = "buttonPartitionTable";
            this.buttonPartitionTable.Size = new Size(116, 28);
            this.buttonPartitionTable.Text = "Partition Table...";
            this.buttonPartitionTable.ToolTipText = "Convert a nonpartitioned table to a partitioned table";
            // 
            // toolbarSep03
            // 
            this.toolbarSep03.Name = "toolbarSep03";
            this.toolbarSep03.Size = new Size(6, 31);
            // 
            // buttonAddFunction
            // 
            this.buttonAddFunction.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonAddFunction.Image = ((Image)(resources.GetObject("buttonAddFunction.Image")));
            this.buttonAddFunction.ImageTransparentColor = Color.Magenta;
            this.buttonAddFunction.Name = "buttonAddFunction";
            this.buttonAddFunction.Size = new Size(28, 28);
            this.buttonAddFunction.Text = "New Partition Function...";
            this.buttonAddFunction.ToolTipText = "Add new partition function";
            // 
            // toolbarSep04
            // 
            this.toolbarSep04.Name = "toolbarSep04";
            this.toolbarSep04.Size = new Size(6, 31);
            // 
            // buttonAddScheme
            // 
            this.buttonAddScheme.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.buttonAddScheme.Image = ((Image)(resources.GetObject("buttonAddScheme.Image")));
            this.buttonAddScheme.ImageTransparentColor = Color.Magenta;
            this.buttonAddScheme.Name = "buttonAddScheme";
            this.buttonAddScheme.Size = new Size(28, 28);
            this.buttonAddScheme.Text = "New Partition Scheme...";
            this.buttonAddScheme.ToolTipText = "Add new partition scheme";
            // 
            // menuImages
            // 
            this.menuImages.ImageStream = ((ImageListStreamer)(resources.GetObject("menuImages.ImageStream")));
            this.menuImages.TransparentColor = Color.Transparent;
            this.menuImages.Images.SetKeyName(0, "подключиться к базе 16.png");
            this.menuImages.Images.SetKeyName(1, "отключиться от базы16.png");
            this.menuImages.Images.SetKeyName(2, "секционир табл 16.png");
            this.menuImages.Images.SetKeyName(3, "добавить функц16.png");
            this.menuImages.Images.SetKeyName(4, "добавить схему16.png");
            this.menuImages.Images.SetKeyName(5, "обновить 16.png");
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(772, 534);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.panelBody);
            this.Controls.Add(this.toolStrip1);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.MinimumSize = new Size(550, 568);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.sbClear)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbUser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbDatabase)).EndInit();
            this.panelBottom.ResumeLayout(false);
            this.panelTop.ResumeLayout(false);
            this.panelRight.ResumeLayout(false);
            this.panelGridBody.ResumeLayout(false);
            this.panelListBody.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listFuncRanges)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listPartitions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBounds)).EndInit();
            this.panelTabs.ResumeLayout(false);
            this.tabsTable.ResumeLayout(false);
            this.tabsFunction.ResumeLayout(false);
            this.tabsScheme.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listTableIndexes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listTableColumns)).EndInit();
            this.panelBody.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Call this only once. A second call would subscribe every handler again, and each event
        /// would then run its handler twice.
        /// </summary>
        private void LinkHandlers()
        {
            // Load and Closed go to methods on the form itself. Every other event goes to
            // handlers.
            Load += this.MainForm_Load;
            Closed += this.MainForm_Closed;
            // Dragging the diagram splitter goes to handlers, and the new panelTop height is saved
            // on close.
            splitterDiagram.SplitterMoved += handlers.horSplitter_SplitterMoved;
            SizeChanged += handlers.MainForm_SizeChanged;

            // Each menu item and its matching toolbar button below share one handler, so a change
            // to that handler affects both.
            menuFileExit.Click += handlers.menuFileExit_Click;
            menuFileConnect.Click += handlers.menuFileConnect_Click;
            menuFileDisconnect.Click += handlers.menuFileDisconnect_Click;
            menuActionsAddFunction.Click += handlers.menuActionsAddFunction_Click;
            menuActionsAddScheme.Click += handlers.menuActionsAddScheme_Click;
            menuActionsPartitionTable.Click += handlers.menuActionsPartitionTable_Click;
      
            menuActionsRefresh.Click += handlers.menuActionsRefresh_Click;

            menuHelpContent.Click += handlers.menuHelpContent_Click;
            menuHelpAbout.Click += handlers.menuHelpAbout_Click;
            menuHelpAsk.Click += handlers.menuHelpAsk_Click;

            menuHelpVisitSite.Click += handlers.menuHelpVisitSite_Click;

            menuToolsOptions.Click += handlers.menuToolsOptions_Click;

            // The toolbar buttons reuse the menu Click handlers.
            buttonAddFunction.Click += handlers.menuActionsAddFunction_Click;
            buttonAddScheme.Click += handlers.menuActionsAddScheme_Click;
            buttonPartitionTable.Click += handlers.menuActionsPartitionTable_Click;
            buttonConnect.Click += handlers.menuFileConnect_Click;
            buttonRefresh.Click += handlers.menuActionsRefresh_Click;

            // All five grids share one key handler, so it has to work out from sender which grid
            // sent the key.
            listPartitions.KeyDown += handlers.list_KeyDown;
            listBounds.KeyDown += handlers.list_KeyDown;
            listFuncRanges.KeyDown += handlers.list_KeyDown;
            listTableColumns.KeyDown += handlers.list_KeyDown;
            listTableIndexes.KeyDown += handlers.list_KeyDown;

            // This subscription is the reason Diagrammatizer must be assigned before this method
            // runs.
            Diagrammatizer.MouseUp += handlers.diagrammatizer_MouseUp;
   
            // Only the three grids inside panelGridBody get this mouse handler. The columns and
            // indexes grids do not.
            listPartitions.MouseUp += handlers.listSubObject_MouseUp;
            listBounds.MouseUp += handlers.listSubObject_MouseUp;
            listFuncRanges.MouseUp += handlers.listSubObject_MouseUp;

            // The tree's context menu is built by InitializeComponent but needs its events wired
            // here.
            popupTree.Popup += handlers.popupTree_Popup;
            menuTreeDelete.Click += handlers.menuTreeDelete_Click;
            menuTreeSwitchOff.Click += handlers.menuTreeSwitchOff_Click;
            menuTreeSwitchIn.Click += handlers.menuTreeSwitchIn_Click;

            // listPartitions and listFuncRanges share the range handler, while listBounds has its
            // own.
            listPartitions.CurCellChanged += handlers.listRanges_CurCellChanged;
            listFuncRanges.CurCellChanged += handlers.listRanges_CurCellChanged;
            listBounds.CurCellChanged += handlers.listBounds_CurCellChanged;

            // Link clicks in the header and in the selected-object box go to two separate
            // handlers.
            textSummary.LinkClicked += handlers.boxHeader_LinkClicked;
            boxSelectedObj.LinkClicked += handlers.boxSelectedObj_LinkClicked;
            Diagrammatizer.Changed += handlers.Diagrammatizer_Changed;
            boxObjects.AfterSelect += handlers.treeObjects_AfterSelect;

            // Each of the three tab strips has its own selection handler. SwitchTab raises these
            // handlers when it changes SelectedIndex.
            tabsTable.SelectedIndexChanged += handlers.tabsTable_SelectedIndexChanged;
            tabsFunction.SelectedIndexChanged += handlers.tabsFunction_SelectedIndexChanged;
            tabsScheme.SelectedIndexChanged += handlers.tabsScheme_SelectedIndexChanged;

            // The diagram panel reports when it gains and loses focus.
            diagramPanel.Enter += handlers.diagramPanel_Enter;
            diagramPanel.Leave += handlers.diagramPanel_Leave;

            // Mouse presses on the diagram header go to handlers.
            headerDiagram.MouseDown += handlers.headerDiagram_MouseDown;

            // One delegate instance of each kind is shared by all owner-drawn items.
            var drawh = new MeasureItemEventHandler(menuDrawing.MeasureItem);
            var drawe = new DrawItemEventHandler(menuDrawing.DrawItem);
            foreach (MenuItem mm in mainMenu.MenuItems)
            {
                foreach (MenuItem mi in mm.MenuItems)
                {
                    // Separators keep default drawing. Only the second level of the main menu is
                    // owner-drawn, so items in popupTree keep default drawing.
                    if (mi.Text == "-") { continue; }
                    mi.OwnerDraw = true;
                    mi.MeasureItem += drawh;
                    mi.DrawItem += drawe;
                }
            }
        }


        /// <summary>
        /// Windows Forms dialogs and the clipboard need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The exception handlers are hooked up before argument parsing and the trial check, so
            // a failure in either still reaches the error report dialog.
            var eh = new CustomExceptionHandler();
            // This covers exceptions raised on the UI thread while the message loop is running.
            Application.ThreadException += new ThreadExceptionEventHandler(eh.OnThreadException);
            // This covers exceptions from any other thread. ErrFunction is static because it is
            // registered before any form exists.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ErrFunction);
            // GenOptions keeps the user's culture so the engine can still use it after the UI
            // switches to the invariant culture.
            SpmEngine.GenOptions.Inst.NationalCulture = Application.CurrentCulture;
            // Application.CurrentCulture is replaced with the invariant culture for the whole UI
            // thread, so numbers and dates are formatted the same on every machine. The user's
            // culture must be saved on the line before this one, or it is lost.
            Application.CurrentCulture = CultureInfo.InvariantCulture;
            // Mono's Application.CurrentCulture leaves the thread's culture as it is, so it is set too.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            
            // -1 marks a size that is not set. The constructor ignores any value of zero or less.
            int curStr = 0;
            int nomHeight = -1;
            int nomWidth = -1;
            // Arguments are compared in lower case, so "/W:1024" sets the width to 1024. The "==
            // -1" test keeps the first value that parses, and an unparsable value leaves -1, so a
            // later valid one still counts. A bare "/h:" is skipped by the length check.
            while (curStr < args.Length)
            {
                // ToLower runs after the culture switch, so it uses invariant casing rules.
                string a = args[curStr].ToLower();
                // For example, "/h:abc" throws inside int.Parse, the exception is swallowed, and
                // nomHeight stays -1. By contrast "/h:-5" parses to -5, so later /h: values are
                // skipped and the constructor ignores the negative height.
                if (a.StartsWith("/h:") && nomHeight == -1 && a.Length > 3)
                {
                    try
                    { nomHeight = int.Parse(a.Substring(3)); }
                    catch { }
                }
                else if (a.StartsWith("/w:") && nomWidth == -1 && a.Length > 3)
                {
                    try
                    { nomWidth = int.Parse(a.Substring(3)); }
                    catch { }
                }
                else if (string.Compare(a, "/throwexception", true) == 0)
                {
                    // This shows the error report dialog for a test exception. needExit is false,
                    // so startup continues after the dialog closes.
                    ExceptionKill(new ArgumentException("Throw Test Exception"), false);
                }
                // An argument that matches no option is skipped without an error.
                curStr++;
            }

            // Visual styles must be enabled before the first window is created, which here is the
            // trial form.
            Application.EnableVisualStyles();
            // Pending window messages are processed before the activation check starts.
            Application.DoEvents();
            // Desnecil is read only after this call.
            ApplicationInfo.СheckActivation();
            // When Desnecil is 0, the trial form must return OK. Any other result ends Main before
            // the main form is built.
            if (ApplicationInfo.Desnecil == 0)
            {
                using (var tf = new TrialForm(false))
                {
                    // TrialForm(false) here can end startup. MainForm_Load opens TrialForm(true)
                    // and ignores its result.
                    if (tf.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }
            }
            // A size of -1, or any value of zero or less, means no override. The constructor only
            // applies values greater than zero.
            Application.Run(new MainForm(nomWidth, nomHeight));
        }

        /// <summary>
        /// The form saves its maximized state and size from raw window messages before passing each
        /// message on unchanged.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // base.WndProc runs after this switch, so BeforeWindowStateChange is called while
                // the window still has its old state.
                case CommonUI.WinAPI.WM_SYSCOMMAND:
                    // The command ID is compared as a whole integer, so only the values listed
                    // here match.
                    switch (m.WParam.ToInt32())
                    {
                        case CommonUI.WinAPI.SC_MAXIMIZE:
                        // The system may set the low four bits of the command, for example when
                        // the caption is double-clicked. The code compares whole values, so each
                        // variant is listed.
                        case 0xF032: //0xF032 = SC_MAXIMIZE variant
                            {
                                // Width and Height are left unchanged here. LoadGuiOptions ignores
                                // them when Maximized is set.
                                regOptions.MainFormState.Maximized = true;
                                // Handlers are told about the change before the window actually
                                // maximizes.
                                handlers.BeforeWindowStateChange();
                                break;
                            }
                        case CommonUI.WinAPI.SC_RESTORE:
                        case 0xF122: //0xF122 = SC_RESTORE variant
                            // A restore clears the flag so the next start uses the saved width and
                            // height.
                            regOptions.MainFormState.Maximized = false;
                            handlers.BeforeWindowStateChange();
                            break;

                    }
                    // Any other system command falls through to base.WndProc without being
                    // recorded.
                    break;

                // This arrives once when a drag or resize ends, not on every size step. The size
                // is saved and the layout recalculated once per user resize.
                case CommonUI.WinAPI.WM_EXITSIZEMOVE:
                    {
                        // Moving the window without resizing it also ends here and saves the same
                        // size again.
                        regOptions.MainFormState.Width = Width;
                        regOptions.MainFormState.Height = Height;
                        // The form's handlers recalculate layout before the diagram does.
                        handlers.AfterResize();
                        Diagrammatizer.AfterResize();
                        break;
                    }
            }
            // Every message, handled or not, still reaches the default window procedure.
            base.WndProc(ref m);
        }

        /// <summary>
        /// This is called from the constructor after InitializeComponent and before the
        /// command-line size and Env are applied.
        /// </summary>
        private void LoadGuiOptions()
        {
            // A new RegistryOptions is created on each call, replacing any earlier one.
            regOptions = new RegistryOptions();
            regOptions.LoadData();
            // An empty saved state keeps the size from the designer. Saved tree widths and top
            // heights of zero or less are ignored.
            if (!regOptions.MainFormState.IsEmpty)
            {
                if (regOptions.MainFormState.Maximized)
                {
                    // The saved width and height are not applied here, so restoring from maximized
                    // uses the form's current size.
                    WindowState = FormWindowState.Maximized;
                }
                else
                {
                    Width = regOptions.MainFormState.Width;
                    Height = regOptions.MainFormState.Height;
                }
            }
            if (regOptions.ObjectTreeWidth > 0)
            {
                // boxObjects is docked left next to splitterObjects, so its width sets the
                // splitter position.
                boxObjects.Width = regOptions.ObjectTreeWidth;
            }
            if (regOptions.TopHeight > 0)
            {
                // panelTop is docked top above splitterDiagram, so its height sets where the
                // diagram area begins.
                panelTop.Height = regOptions.TopHeight;
            }
        }

        /// <summary>
        /// The form shows itself first, and then this may open a TrialForm over it.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The trial form opened here has its result ignored. Once today's date reaches the
            // fixed cutoff, the main form stays open after it closes.
            if (ApplicationInfo.Desnecil == 0)
            {
                var day = 20;
                var year = 2008;
                var month = 07;
                // DateTime.Today has no time part, so the comparison is by whole day.
                var expDate = new DateTime(year, month, day);
                if (DateTime.Today >= expDate)
                {
                    using (var tf = new TrialForm(true))
                    {
                        tf.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// The splitter positions are read from the controls at close time rather than tracked
        /// while the user drags.
        /// </summary>
        private void MainForm_Closed(object sender, EventArgs e)
        {
            // regOptions is still null if the constructor failed before LoadGuiOptions. In that
            // case nothing is saved.
            if (regOptions == null) { return; }
            // The window size and maximized flag are already stored in regOptions by WndProc, so
            // only the splitter values are copied here.
            regOptions.TopHeight = panelTop.Height;
            regOptions.ObjectTreeWidth = boxObjects.Width;
            // The form's layout is written before the environment options.
            regOptions.SaveData();
            Env.SaveOptions();
        }

        /// <summary>
        /// This receives exceptions that escape on any thread. The runtime may be terminating when
        /// it is called.
        /// </summary>
        private static void ErrFunction(object o, UnhandledExceptionEventArgs e)
        {
            // These two exception types are dropped without a report.
            if (e.ExceptionObject is System.Reflection.TargetInvocationException) { return; }
            if (e.ExceptionObject is ThreadAbortException) { return; }
            // ExceptionObject is typed as object and is cast to Exception before the report is
            // built.
            ExceptionKill((Exception)e.ExceptionObject, false);
        }

        /// <summary>
        /// If the preparation dialog is not confirmed, the method returns early. Nothing is sent,
        /// and Application.Exit is not called even when needExit is true.
        /// </summary>
        public static void ExceptionKill(Exception ex, bool needExit)
        {
            // The report is built from the exception before the user is asked anything.
            var errorMes = new ErrorMessage(ex);
            // The using block disposes the preparation dialog once its fields have been read.
            using (var pf = new PrepareForm(errorMes))
            {
                if (pf.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                errorMes.UserComment = pf.UserComment;
                errorMes.UserName = pf.UserName;
                errorMes.UserEmail = pf.UserMail;
            }
            // The user's comment, name and e-mail are copied into errorMes before sending, so the
            // report carries them.
            var errSend = new ErrorSender();
            // SendingForm runs the send through errSend while the dialog is open.
            using (var ss = new SendingForm(errSend, errorMes))
            {
                ss.ShowDialog();
            }
            // Only a sent report can end the application, and every caller in this class passes
            // false.
            if (needExit) { Application.Exit(); }
        }

        /// <summary>
        /// Three columns, N, Range and Filegroup, start at 30, 150 and 100 pixels wide.
        /// </summary>
        private void CreateGridPartitions()
        {
            // The columns are cleared first so that a repeated call does not add them twice.
            // EndInit comes after all the settings.
            listPartitions.Columns.Clear();
            // Widths are in pixels before DockFill stretches column 1.
            listPartitions.Columns.Add(new yoColumn("N", 30));
            listPartitions.Columns.Add(new yoColumn("Range", 150));
            listPartitions.Columns.Add(new yoColumn("Filegroup", 100));
            // The Range column takes whatever width the other columns leave.
            listPartitions.Columns[1].DockFill = true;
            // The row and header heights here match those of the other four grids.
            listPartitions.RowHeight = 15;
            listPartitions.HeaderHeight = 20;
            listPartitions.WholeRow = true;
            listPartitions.ShowHorLines = false;
            listPartitions.SelectedBackColor = Painting.Colors.TableBarActive;
            listPartitions.SelectedForeColor = SystemColors.WindowText;
            listPartitions.InactiveSelectedBackColor = Painting.Colors.SelectionInactive;
            // The grid applies the column and colour settings when EndInit is called.
            listPartitions.EndInit();
        }

        /// <summary>
        /// This follows the same pattern as CreateGridPartitions but has no Filegroup column.
        /// </summary>
        private void CreateGridFuncRanges()
        {
            listFuncRanges.Columns.Clear();
            listFuncRanges.Columns.Add(new yoColumn("N", 30));
            listFuncRanges.Columns.Add(new yoColumn("Range", 150));
            listFuncRanges.Columns[1].DockFill = true;
            listFuncRanges.RowHeight = 15;
            listFuncRanges.HeaderHeight = 20;
            listFuncRanges.WholeRow = true;
            listFuncRanges.ShowHorLines = false;
            listFuncRanges.SelectedBackColor = Painting.Colors.TableBarActive;
            listFuncRanges.SelectedForeColor = SystemColors.WindowText;
            listFuncRanges.InactiveSelectedBackColor = Painting.Colors.SelectionInactive;
            listFuncRanges.EndInit();
        }


        /// <summary>
        /// This uses two columns, N and Boundary, and Boundary fills the remaining width.
        /// </summary>
        private void CreateGridBounds()
        {
            listBounds.Columns.Clear();
            listBounds.Columns.Add(new yoColumn("N", 30));
            listBounds.Columns.Add(new yoColumn("Boundary", 100));
            listBounds.Columns[1].DockFill = true;
            listBounds.RowHeight = 15;
            listBounds.HeaderHeight = 20;
            listBounds.WholeRow = true;
            listBounds.ShowHorLines = false;
            listBounds.SelectedBackColor = Painting.Colors.TableBarActive;
            listBounds.SelectedForeColor = SystemColors.WindowText;
            listBounds.InactiveSelectedBackColor = Painting.Colors.SelectionInactive;
            listBounds.EndInit();
        }

        /// <summary>
        /// The first column has an empty header and a width of 20, which leaves room for an image
        /// in each row.
        /// </summary>
        private void CreateGridColumns()
        {
            listTableColumns.Columns.Clear();
            // The header text is empty because this column shows only an image.
            listTableColumns.Columns.Add(new yoColumn("", 20));
            listTableColumns.Columns.Add(new yoColumn("Column Name", 168));
            listTableColumns.Columns.Add(new yoColumn("Data Type", 109));
            listTableColumns.Columns.Add(new yoColumn("Allow Nulls", 71));
            listTableColumns.Columns.Add(new yoColumn("Default", 114));
            // Column 3 takes the leftover width.
            listTableColumns.Columns[3].DockFill = true;
            listTableColumns.RowHeight = 15;
            listTableColumns.HeaderHeight = 20;
            listTableColumns.WholeRow = true;
            listTableColumns.ShowHorLines = false;
            listTableColumns.SelectedBackColor = Painting.Colors.TableBarActive;
            listTableColumns.SelectedForeColor = SystemColors.WindowText;
            listTableColumns.InactiveSelectedBackColor = Painting.Colors.SelectionInactive;
            // Images must be set for the image column set below to have pictures to show.
            listTableColumns.Images = tabImages;
            // Column 0 shows images taken from tabImages.
            listTableColumns.Columns[0].ContainImage = true;
            listTableColumns.EndInit();
        }

        /// <summary>
        /// This grid has four columns and no image column. Data Space, column 3, fills the
        /// remaining width.
        /// </summary>
        private void CreateGridIndexes()
        {
            listTableIndexes.Columns.Clear();
            listTableIndexes.Columns.Add(new yoColumn("Index Name", 146));
            listTableIndexes.Columns.Add(new yoColumn("Columns", 214));
            listTableIndexes.Columns.Add(new yoColumn("Details", 138));
            listTableIndexes.Columns.Add(new yoColumn("Data Space", 120));
            listTableIndexes.Columns[3].DockFill = true;
            listTableIndexes.RowHeight = 15;
            listTableIndexes.HeaderHeight = 20;
            listTableIndexes.WholeRow = true;
            listTableIndexes.ShowHorLines = false;
            listTableIndexes.SelectedBackColor = Painting.Colors.TableBarActive;
            listTableIndexes.SelectedForeColor = SystemColors.WindowText;
            listTableIndexes.InactiveSelectedBackColor = Painting.Colors.SelectionInactive;
            listTableIndexes.EndInit();
        }

        /// <summary>
        /// The constructor assigns this once. SwitchTab walks it in order, looking for the grid to
        /// focus.
        /// </summary>
        internal readonly Control[] TabPanels;

        /// <summary>
        /// At most one element of TabPanels is visible after this call. BringToFront puts that one
        /// on top of the others that share its position.
        /// </summary>
        internal void ShowTabPanel(Control control)
        {
            // Passing null hides the tab strip and every panel in TabPanels.
            panelTabs.Visible = control != null;
            // A control that is not in TabPanels hides every panel, while panelTabs stays visible
            // because the argument is not null.
            foreach (var p in TabPanels)
            {
                if (p == control)
                {
                    p.Visible = true;
                    p.BringToFront();
                }
                else
                {
                    p.Visible = false;
                }
            }

        }

        /// <summary>
        /// Only the grid passed in stays visible among panelListBody's children. Passing null hides
        /// them all.
        /// </summary>
        internal void ShowList(yoGrid grid)
        {
            // panelListBody holds listFuncRanges, listPartitions and listBounds, all at the same
            // location.
            foreach (Control p in panelListBody.Controls)
            {
                if (p == grid)
                {
                    p.Visible = true;
                    p.BringToFront();
                }
                else
                {
                    p.Visible = false;
                }
            }
        }

        /// <summary>
        /// Callers such as SwitchTab use this to find which object type's tabs are showing.
        /// </summary>
        public TabControl CurrentTabs
        {
            get
            {
                // This returns the first visible TabControl in panelTabs' control order, or null
                // when none is visible.
                foreach (Control p in panelTabs.Controls)
                {
                    TabControl tc = p as TabControl;
                    if (tc != null && tc.Visible)
                    {
                        return tc;
                    }
                }
                return null;
            }
        }


        /// <summary>
        /// Changing SelectedIndex raises the tab control's SelectedIndexChanged handler before the
        /// focus search below runs, so the search sees whatever panel visibility that handler
        /// leaves.
        /// </summary>
        public void SwitchTab()
        {
            TabControl tabs = CurrentTabs;
            if (tabs == null) { return; }

            // The selection wraps around. With four tabs, index 3 goes back to 0, and any other
            // index moves forward by one.
            if (tabs.SelectedIndex >= tabs.TabCount - 1)
            {
                tabs.SelectedIndex = 0;
            }
            else
            {
                tabs.SelectedIndex++;
            }
                        
            // Focus goes to the first visible grid, whether it sits directly in TabPanels or
            // inside panelGridBody.
            foreach (Control p in TabPanels)
            {
                if (p is yoGrid && p.Visible)
                {
                    p .Focus();
                    return;
                }
                else if (p == panelGridBody)
                {
                    // Control.Visible is false for children of a hidden panel, so a hidden
                    // panelGridBody yields no match here.
                    foreach (Control c in panelListBody.Controls)
                    {
                        if (c is yoGrid && c.Visible)
                        {
                            c .Focus();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions on the UI thread are reported and the application keeps running, because
        /// needExit is false.
        /// </summary>
        internal class CustomExceptionHandler
        {
            /// <summary>
            /// Application.ThreadException calls this on the UI thread, so the report dialogs open
            /// there.
            /// </summary>
            public void OnThreadException(object sender, ThreadExceptionEventArgs t)
            {
                ExceptionKill(t.Exception, false);
            }
        }

    }
}
