/*
 * Shows two stacked lists in one control: partition functions in a bottom panel below a splitter,
 * and all other objects in the main area above it, each list under a clickable header. AddObject
 * sends each object to a list by whether it is a PartitionFunction, and Reset and ApplyChanges
 * refresh both lists. IsFuncsFocused records which list is active and drives SelectedObject, tab
 * stops, selection hiding and header highlighting. Mouse clicks, selection changes and keyboard
 * moves between the lists are all reported through the one AfterSelect event. Initialize must run
 * before Delete or Alt+arrow keys are handled, because those keys call the environment it stores.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe
{
	/// <summary>
	/// Summary description for ObjectsBox.
	/// </summary>
	internal class ObjectsBox : UserControl
	{
		private SpmEnvironment Env;
		
		/// <summary>
		/// True when the functions list is the active one; set by box_Enter, box_MouseDown and the
		/// SelectedObject setter, and read by the SelectedObject getter.
		/// </summary>
		private bool IsFuncsFocused;

		private ContextMenu popupMenu;

		internal EntitiesContainer boxFunctions;
		private WindowHeader headerFunctions;
		internal EntitiesContainer boxTables;
		private WindowHeader headerTables;
		private System.Windows.Forms.ImageList objImages;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = new Container();

		internal System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Panel panelFunctions;

		public event EventHandler AfterSelect;


		public ObjectsBox()
		{
			InitializeComponent();

			boxFunctions.EmptyText = "There are no partition functions in the database";
			boxTables.EmptyText = "There are no partitioned tables in the database";

			// Both lists share the same handlers, and each handler tells them apart by comparing
			// sender with the fields.
			boxTables.KeyUp += new KeyEventHandler(box_KeyUp);
			boxTables.AfterSelect += new EventHandler(box_AfterSelect);
			boxFunctions.KeyUp += new KeyEventHandler(box_KeyUp);
			boxFunctions.AfterSelect += new EventHandler(box_AfterSelect);

			boxTables.Enter += new EventHandler(box_Enter);
			boxFunctions.Enter += new EventHandler(box_Enter);
			boxTables.Leave += new EventHandler(box_Leave);
			boxFunctions.Leave += new EventHandler(box_Leave);
			boxTables.NeedNeighbor += new NeighborEventHandler(box_NeedNeighbor);
			boxFunctions.NeedNeighbor += new NeighborEventHandler(box_NeedNeighbor);
			boxTables.MouseDown += new MouseEventHandler(box_MouseDown);
			boxFunctions.MouseDown += new MouseEventHandler(box_MouseDown);
			boxTables.MouseUp += new MouseEventHandler(box_MouseUp);
			boxFunctions.MouseUp += new MouseEventHandler(box_MouseUp);

			headerTables.MouseDown += new MouseEventHandler(header_MouseDown);
			headerFunctions.MouseDown += new MouseEventHandler(header_MouseDown);
		}

		/// <summary>
		/// Opens the context menu only for a right button release over an object; a release over
		/// empty space, or before SetContextMenu is called, does nothing.
		/// </summary>
		private void box_MouseUp(object sender, MouseEventArgs e)
		{
			if (popupMenu == null)
				return;
			EntitiesContainer box = (EntitiesContainer) sender;
			TopDbObject obj = box.GetObjectAtXY(e.X, e.Y);
			if (obj == null)
				return;

			if (e.Button == MouseButtons.Right)
				popupMenu.Show(box, new Point(e.X, e.Y));
		}
		/// <summary>
		/// Clicking a header focuses its list, which raises Enter and so highlights that header
		/// through box_Enter.
		/// </summary>
		private void header_MouseDown(object sender, MouseEventArgs e)
		{
			EntitiesContainer box;
			if (sender == headerFunctions)
				box = boxFunctions;
			else
				box = boxTables;
			box.Focus();
		}

		/// <summary>
		/// Turns off the header highlight for the list that lost focus; box_Enter turns it back on.
		/// </summary>
		private void box_Leave(object sender, EventArgs e)
		{
			if (sender == boxFunctions)
				headerFunctions.SetActivity(false);
			else
				headerTables.SetActivity(false);
		}

		/// <summary>
		/// Makes only the clicked list a tab stop, so Tab reaches only the active list, and raises
		/// AfterSelect even when the selection did not change.
		/// </summary>
		private void box_MouseDown(object sender, MouseEventArgs e)
		{
			IsFuncsFocused = sender == boxFunctions;
			boxFunctions.TabStop = IsFuncsFocused;
			boxTables.TabStop = IsFuncsFocused == false;

			if (AfterSelect != null)
				AfterSelect(sender, e);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ObjectsBox));
			this.objImages = new System.Windows.Forms.ImageList(this.components);
			this.splitter = new System.Windows.Forms.Splitter();
			this.panelFunctions = new System.Windows.Forms.Panel();
			this.boxFunctions = new SpmGuiExe.EntitiesContainer();
			this.headerFunctions = new SpmGuiExe.WindowHeader();
			this.boxTables = new SpmGuiExe.EntitiesContainer();
			this.headerTables = new SpmGuiExe.WindowHeader();
			this.panelFunctions.SuspendLayout();
			this.SuspendLayout();
			// 
			// objImages
			// 
			this.objImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("objImages.ImageStream")));
			this.objImages.TransparentColor = System.Drawing.Color.Transparent;
			this.objImages.Images.SetKeyName(0, "схема16.png");
			this.objImages.Images.SetKeyName(1, "таблица 16.png");
			this.objImages.Images.SetKeyName(2, "функция16.png");
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter.Location = new System.Drawing.Point(0, 343);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(196, 5);
			this.splitter.TabIndex = 20;
			this.splitter.TabStop = false;
			// 
			// panelFunctions
			// 
			this.panelFunctions.Controls.Add(this.boxFunctions);
			this.panelFunctions.Controls.Add(this.headerFunctions);
			this.panelFunctions.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelFunctions.Location = new System.Drawing.Point(0, 348);
			this.panelFunctions.Name = "panelFunctions";
			this.panelFunctions.Size = new System.Drawing.Size(196, 95);
			this.panelFunctions.TabIndex = 21;
			// 
			// boxFunctions
			// 
			this.boxFunctions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.boxFunctions.Images = this.objImages;
			this.boxFunctions.Location = new System.Drawing.Point(0, 17);
			this.boxFunctions.Name = "boxFunctions";
			this.boxFunctions.SelectedObject = null;
			this.boxFunctions.Size = new System.Drawing.Size(196, 78);
			this.boxFunctions.TabIndex = 17;
			this.boxFunctions.TabStop = false;
			// 
			// headerFunctions
			// 
			this.headerFunctions.Caption = "Partition Functions";
			this.headerFunctions.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerFunctions.DrawBottom = false;
			this.headerFunctions.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.headerFunctions.Location = new System.Drawing.Point(0, 0);
			this.headerFunctions.Name = "headerFunctions";
			this.headerFunctions.Size = new System.Drawing.Size(196, 17);
			this.headerFunctions.TabIndex = 19;
			this.headerFunctions.TabStop = false;
			// 
			// boxTables
			// 
			this.boxTables.Dock = System.Windows.Forms.DockStyle.Fill;
			this.boxTables.Images = this.objImages;
			this.boxTables.Location = new System.Drawing.Point(0, 18);
			this.boxTables.Name = "boxTables";
			this.boxTables.SelectedObject = null;
			this.boxTables.Size = new System.Drawing.Size(196, 325);
			this.boxTables.TabIndex = 16;
			// 
			// headerTables
			// 
			this.headerTables.Caption = "Partition Tables";
			this.headerTables.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerTables.DrawBottom = false;
			this.headerTables.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.headerTables.Location = new System.Drawing.Point(0, 0);
			this.headerTables.Name = "headerTables";
			this.headerTables.Size = new System.Drawing.Size(196, 18);
			this.headerTables.TabIndex = 18;
			this.headerTables.TabStop = false;
			// 
			// ObjectsBox
			// 
			this.Controls.Add(this.boxTables);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.panelFunctions);
			this.Controls.Add(this.headerTables);
			this.Name = "ObjectsBox";
			this.Size = new System.Drawing.Size(196, 443);
			this.panelFunctions.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Common methods

		/// <summary>
		/// Stores the environment that the Delete and Alt+arrow key handlers call, then empties
		/// both lists.
		/// </summary>
		public void Initialize(SpmEnvironment environment)
		{
			this.Env = environment;
			Reset();
		}

		/// <summary>
		/// initialize the databse boxes
		/// </summary>
		public void Reset()
		{
			// Invalidate(false) repaints each list without invalidating its child controls.
			boxFunctions.Clear();
			boxTables.Clear();
			boxTables.Invalidate(false);
			boxFunctions.Invalidate(false);
		}

		/// <summary>
		/// append an object to a parent object
		/// </summary>
		/// <param name="parent">an parent table object; if null - the collection root collection object</param>
		/// <param name="dbObject">a new collection object  to add</param>
		/// <param name="bold">if true - the object is rendered in bold</param>
		/// <param name="imageIndex">image index in objImages imagelist</param>
		public void AddObject(TopDbObject parent, TopDbObject dbObject, bool bold, int imageIndex)
		{
			// Example: a PartitionFunction goes to the functions list, while a DbTable with a null
			// parent goes to the root of the tables list.
			if (dbObject is PartitionFunction)
				boxFunctions.AddObject(parent, dbObject, bold, imageIndex);
			else
				boxTables.AddObject(parent, dbObject, bold, imageIndex);
		}
			
		#region Render methods

		public void ApplyChanges()
		{
			boxTables.ApplyChanges();
			boxFunctions.ApplyChanges();
			// Runs after ApplyChanges so that GetRecommendedHeight is computed from the updated
			// contents.
			boxTables.Height = boxTables.GetRecommendedHeight();
			boxTables.Invalidate(false);
			boxFunctions.Invalidate(false);
		}
		#endregion

		/// <summary>
		/// Forwards a selection change only from the list that has focus, and only while
		/// RaiseAfterSelect is set, so a selection made in code in an unfocused list raises
		/// nothing.
		/// </summary>
		internal void box_AfterSelect(object sender, EventArgs e)
		{
			if (RaiseAfterSelect == false)
				return;
            EntitiesContainer box = (EntitiesContainer)sender;
			if (box.Focused == false)
				return;

			if (AfterSelect != null)
				AfterSelect(sender, e);
		}

		/// <summary>
		/// Cleared while box_NeedNeighbor moves into the other list, so the selection change this
		/// causes is not forwarded; the handler then raises AfterSelect once itself.
		/// </summary>
		bool RaiseAfterSelect = true;
		/// <summary>
		/// Handles arrow moves past the edge of a list: moving down out of the tables list selects
		/// the first function, and moving up out of the functions list selects the last table. Any
		/// other edge is ignored and raises nothing.
		/// </summary>
		private void box_NeedNeighbor(object sender, NeighborEventArgs e)
		{
			if (sender == boxTables && e.Neighbor == Neighbor.Lower)
			{
				RaiseAfterSelect = false;
				boxFunctions.MoveHome();
				boxFunctions.Focus();
				RaiseAfterSelect = true;
			}
			else if (sender == boxFunctions && e.Neighbor == Neighbor.Upper)
			{
				RaiseAfterSelect = false;
				boxTables.MoveEnd();
				boxTables.Focus();
				RaiseAfterSelect = true;
			}
			else
				return;
			
			if (AfterSelect != null)
				AfterSelect(sender, e);
		}


		private void box_KeyUp(object sender, KeyEventArgs e)
		{
			// The Apps key opens the menu at the point the list chooses for keyboard use.
			if (e.KeyCode == Keys.Apps) // context menu key
			{
				EntitiesContainer box = (EntitiesContainer) sender;
				Point pt = box.GetContextMenuPoint();
				popupMenu.Show(box, pt);
			}
			// Delete counts only with no modifiers, and Left or Right only with Alt alone, so
			// Ctrl+Alt+Left is ignored.
			if (e.KeyCode == Keys.Delete && e.Modifiers == Keys.None)
			{
				Env.DeleteObject();
				return;
			}
			if (e.KeyCode == Keys.Left && e.Modifiers == Keys.Alt)
			{
				Env.ViewPrevious();
				return;
			}
			if (e.KeyCode == Keys.Right && e.Modifiers == Keys.Alt)
			{
				Env.ViewNext();
				return;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public TopDbObject SelectedObject
		{
			get
			{
				// Returns the selection of the active list even when the other list also holds a
				// selection.
				if (IsFuncsFocused)
					return boxFunctions.SelectedObject;
				else
					return boxTables.SelectedObject;
			}
			set
			{
				// Null clears the selection in both lists.
				if (value == null)
				{
					boxFunctions.SelectedObject = value;
					boxTables.SelectedObject = value;
					return;
				}

				bool funcs;
				if (value is PartitionFunction)
				{
					boxFunctions.SelectedObject = value;
					funcs = true;
				}
				else
				{
					boxTables.SelectedObject = value;
					funcs = false;
				}

				// Switching the active list hides the selection in the inactive list and repaints
				// both; it does not move keyboard focus or change TabStop.
				if (funcs != IsFuncsFocused)
				{
					IsFuncsFocused = funcs;
					boxTables.HideSelection = IsFuncsFocused;
					boxFunctions.HideSelection = IsFuncsFocused == false;
				
					boxTables.Invalidate();
					boxFunctions.Invalidate();
				}
			}
		}

		/// <summary>
		/// Entering a list makes it the active one: it becomes the only tab stop, only its
		/// selection stays visible, and its header is highlighted.
		/// </summary>
		private void box_Enter(object sender, System.EventArgs e)
		{
			IsFuncsFocused = sender == boxFunctions;
			boxFunctions.TabStop = IsFuncsFocused;
			boxTables.TabStop = IsFuncsFocused == false;
			boxTables.HideSelection = IsFuncsFocused;
			boxFunctions.HideSelection = IsFuncsFocused == false;
		
			boxTables.Invalidate();
			boxFunctions.Invalidate();

			if (IsFuncsFocused)
				headerFunctions.SetActivity(true);
			else
				headerTables.SetActivity(true);
		}

		#endregion

		#region Commands API
		/// <summary>
		/// The menu is shown on a right-click over an object and on the Apps key.
		/// </summary>
		internal void SetContextMenu(ContextMenu menu)
		{
			this.popupMenu = menu;
		}

		#endregion
	}
}
