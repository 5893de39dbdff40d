/*
 * Shows command links and the details of the selected partition or boundary. SetObject is the
 * entry point and needs Initialize to have supplied the environment first. It works out the
 * partition function from the selected object, rebuilds a column of LinkLabels from the
 * environment's enabled commands, and moves the two detail panels below the last link. It then
 * fills one of the panels through SetDetails. OnPaint draws a separator and one arrow per link
 * using the same DY and STEP spacing. A click copies the command type from the link's Tag into
 * ExecutedCommandType and raises LinkClicked. The Function field is shared: SetObject writes it,
 * and the detail methods read it to format bound values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe
{
	/// <summary>
	/// Shows the selected object's command links, drawn as a column under the header, and below
	/// them the details of the selected partition or boundary in one of two panels that share the
	/// same place.
	/// </summary>
	internal class SelectedObjectControl : FrameControl
	{
		
		#region Control creation & initialization

		/// <summary>
		/// Gap in pixels that SetPanelsTop leaves both above the panels and below them at the
		/// bottom edge.
		/// </summary>
		private const int INDENT_AFTER_LINKS = 5;
		private Label labelHeader;
		private Panel panelRange;
		private Label labelDataPages;
		private Label labelRecords;
		private Label label10;
		private Label label12;
		private TextBox textUpper;
		private TextBox textLower;
		private TextBox textDataPages;
		private TextBox textRecords;
		private Label labelFilegroup;
		private TextBox textFilegroup;
		private Panel panelBound;
		private Label label9;
		private TextBox textBoundary;

		private System.ComponentModel.Container components = null;

		public SelectedObjectControl()
		{
			#region required by windows forms

			InitializeComponent();

			#endregion

			labelHeader.ForeColor = Painting.Colors.Fonts;
		}

		#region Component Designer generated code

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

		private void InitializeComponent()
		{
			this.labelHeader = new System.Windows.Forms.Label();
			this.panelRange = new System.Windows.Forms.Panel();
			this.textFilegroup = new System.Windows.Forms.TextBox();
			this.labelFilegroup = new System.Windows.Forms.Label();
			this.textUpper = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.textLower = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.textDataPages = new System.Windows.Forms.TextBox();
			this.textRecords = new System.Windows.Forms.TextBox();
			this.labelRecords = new System.Windows.Forms.Label();
			this.labelDataPages = new System.Windows.Forms.Label();
			this.panelBound = new System.Windows.Forms.Panel();
			this.textBoundary = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.panelRange.SuspendLayout();
			this.panelBound.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelHeader
			// 
			this.labelHeader.AutoSize = true;
			this.labelHeader.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.labelHeader.Location = new System.Drawing.Point(20, 5);
			this.labelHeader.Name = "labelHeader";
			this.labelHeader.Size = new System.Drawing.Size(95, 13);
			this.labelHeader.TabIndex = 0;
			this.labelHeader.Text = "Selected object";
			// 
			// panelRange
			// 
			this.panelRange.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.panelRange.Controls.Add(this.textFilegroup);
			this.panelRange.Controls.Add(this.labelFilegroup);
			this.panelRange.Controls.Add(this.textUpper);
			this.panelRange.Controls.Add(this.label12);
			this.panelRange.Controls.Add(this.textLower);
			this.panelRange.Controls.Add(this.label10);
			this.panelRange.Controls.Add(this.textDataPages);
			this.panelRange.Controls.Add(this.textRecords);
			this.panelRange.Controls.Add(this.labelRecords);
			this.panelRange.Controls.Add(this.labelDataPages);
			this.panelRange.Location = new System.Drawing.Point(20, 95);
			this.panelRange.Name = "panelRange";
			this.panelRange.Size = new System.Drawing.Size(210, 135);
			this.panelRange.TabIndex = 1;
			this.panelRange.Visible = false;
			// 
			// textFilegroup
			// 
			this.textFilegroup.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textFilegroup.BackColor = System.Drawing.SystemColors.Window;
			this.textFilegroup.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textFilegroup.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textFilegroup.Location = new System.Drawing.Point(55, 35);
			this.textFilegroup.Name = "textFilegroup";
			this.textFilegroup.ReadOnly = true;
			this.textFilegroup.Size = new System.Drawing.Size(152, 14);
			this.textFilegroup.TabIndex = 13;
			this.textFilegroup.TabStop = false;
			this.textFilegroup.Text = "[fg]";
			// 
			// labelFilegroup
			// 
			this.labelFilegroup.AutoSize = true;
			this.labelFilegroup.Location = new System.Drawing.Point(0, 35);
			this.labelFilegroup.Name = "labelFilegroup";
			this.labelFilegroup.Size = new System.Drawing.Size(55, 13);
			this.labelFilegroup.TabIndex = 12;
			this.labelFilegroup.Text = "Filegroup:";
			// 
			// textUpper
			// 
			this.textUpper.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textUpper.BackColor = System.Drawing.SystemColors.Window;
			this.textUpper.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textUpper.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textUpper.Location = new System.Drawing.Point(40, 20);
			this.textUpper.Name = "textUpper";
			this.textUpper.ReadOnly = true;
			this.textUpper.Size = new System.Drawing.Size(167, 14);
			this.textUpper.TabIndex = 11;
			this.textUpper.TabStop = false;
			this.textUpper.Text = "250 000";
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(0, 20);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(40, 13);
			this.label12.TabIndex = 10;
			this.label12.Text = "Upper:";
			// 
			// textLower
			// 
			this.textLower.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textLower.BackColor = System.Drawing.SystemColors.Window;
			this.textLower.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textLower.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textLower.Location = new System.Drawing.Point(40, 5);
			this.textLower.Name = "textLower";
			this.textLower.ReadOnly = true;
			this.textLower.Size = new System.Drawing.Size(167, 14);
			this.textLower.TabIndex = 9;
			this.textLower.TabStop = false;
			this.textLower.Text = "250 000";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(0, 5);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(40, 13);
			this.label10.TabIndex = 8;
			this.label10.Text = "Lower:";
			// 
			// textDataPages
			// 
			this.textDataPages.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textDataPages.BackColor = System.Drawing.SystemColors.Window;
			this.textDataPages.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textDataPages.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textDataPages.Location = new System.Drawing.Point(66, 75);
			this.textDataPages.Name = "textDataPages";
			this.textDataPages.ReadOnly = true;
			this.textDataPages.Size = new System.Drawing.Size(141, 14);
			this.textDataPages.TabIndex = 5;
			this.textDataPages.TabStop = false;
			this.textDataPages.Text = "67";
			// 
			// textRecords
			// 
			this.textRecords.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textRecords.BackColor = System.Drawing.SystemColors.Window;
			this.textRecords.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textRecords.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textRecords.Location = new System.Drawing.Point(50, 60);
			this.textRecords.Name = "textRecords";
			this.textRecords.ReadOnly = true;
			this.textRecords.Size = new System.Drawing.Size(157, 14);
			this.textRecords.TabIndex = 4;
			this.textRecords.TabStop = false;
			this.textRecords.Text = "250 000";
			// 
			// labelRecords
			// 
			this.labelRecords.AutoSize = true;
			this.labelRecords.Location = new System.Drawing.Point(0, 60);
			this.labelRecords.Name = "labelRecords";
			this.labelRecords.Size = new System.Drawing.Size(50, 13);
			this.labelRecords.TabIndex = 3;
			this.labelRecords.Text = "Records:";
			// 
			// labelDataPages
			// 
			this.labelDataPages.AutoSize = true;
			this.labelDataPages.Location = new System.Drawing.Point(0, 75);
			this.labelDataPages.Name = "labelDataPages";
			this.labelDataPages.Size = new System.Drawing.Size(66, 13);
			this.labelDataPages.TabIndex = 2;
			this.labelDataPages.Text = "Data pages:";
			// 
			// panelBound
			// 
			this.panelBound.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.panelBound.Controls.Add(this.textBoundary);
			this.panelBound.Controls.Add(this.label9);
			this.panelBound.Location = new System.Drawing.Point(20, 95);
			this.panelBound.Name = "panelBound";
			this.panelBound.Size = new System.Drawing.Size(210, 135);
			this.panelBound.TabIndex = 2;
			this.panelBound.Visible = false;
			// 
			// textBoundary
			// 
			this.textBoundary.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBoundary.BackColor = System.Drawing.SystemColors.Window;
			this.textBoundary.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoundary.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.textBoundary.Location = new System.Drawing.Point(60, 5);
			this.textBoundary.Name = "textBoundary";
			this.textBoundary.ReadOnly = true;
			this.textBoundary.Size = new System.Drawing.Size(147, 14);
			this.textBoundary.TabIndex = 9;
			this.textBoundary.TabStop = false;
			this.textBoundary.Text = "250 000";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(0, 5);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(57, 13);
			this.label9.TabIndex = 8;
			this.label9.Text = "Boundary:";
			// 
			// SelectedObjectControl
			// 
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labelHeader,
																		  this.panelBound,
																		  this.panelRange});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.Name = "SelectedObjectControl";
			this.Size = new System.Drawing.Size(235, 235);
			this.panelRange.ResumeLayout(false);
			this.panelRange.PerformLayout();
			this.panelBound.ResumeLayout(false);
			this.panelBound.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#endregion

		/// <summary>
		/// Added to DX for the link x position, so links start at 9 + 22 = 31 while the arrow spans
		/// x 22 to 25.
		/// </summary>
		private const int MARKER = 9;
		/// <summary>
		/// Links start at MARKER + DX, leaving room for the arrow that OnPaint draws at x = DX.
		/// </summary>
		private const int DX = MARKER + 13;
		/// <summary>
		/// Y of the first link; the separator line in OnPaint sits 7 above it, at y = 23.
		/// </summary>
		private const int DY = 30;
		/// <summary>
		/// Vertical distance between links; OnPaint uses it to put arrow i at DY + i * STEP, so it
		/// must match the layout in SetObject.
		/// </summary>
		private const int STEP = 16;

		private EventHandler linkClickedHandler;
		public event EventHandler LinkClicked
		{
			add    { this.linkClickedHandler += value; }
			remove { this.linkClickedHandler -= value; }
		}

		/// <summary>
		/// LinkLabels currently added to Controls, in the order of the enabled commands; null until
		/// SetObject first runs with an environment.
		/// </summary>
		private ArrayList Links;
		private SpmEnvironment Env;
		private PartitionFunction Function;
		/// <summary>
		/// Type of the last clicked command, kept after the event so callers can read it later.
		/// </summary>
		public CommandType ExecutedCommandType;

		public void Initialize(SpmEnvironment environment)
		{
			this.Env = environment;
		}

		/// <summary>
		/// Call Initialize first: with no environment the old links are removed and none are
		/// created, and the panels keep their last position.
		/// </summary>
		public void SetObject(TopDbObject dbObject, DiagSelType objType, object obj)
		{
			#region set the partition function

			// For a table the function is reached through its partition scheme; any other object
			// type, or null, clears it.
			if (dbObject == null)
				this.Function = null;
			else if (dbObject is PartitionFunction)
				this.Function = (PartitionFunction)dbObject;
			else if (dbObject is PartitionScheme)
				this.Function = ((PartitionScheme)dbObject).Function;
			else if (dbObject is DbTable)
				this.Function = ((DbTable)dbObject).PartitionScheme.Function;
			else
				this.Function = null;

			#endregion

			#region remove hyperlinks

			// Old links are removed and disposed before new ones are made, otherwise each call
			// would stack another column of links.
			if (this.Links != null)
			{
				foreach (LinkLabel l in this.Links)
				{
					this.Controls.Remove(l);
					l.Dispose();
				}
				this.Links.Clear();
			}

			#endregion

			#region create hyperlinks

			// Without an environment the list stays empty or null, so OnPaint draws no arrows.
			if (this.Env != null)
			{
				this.Links = new ArrayList();

				// The order of the returned commands is the top-to-bottom order of the links.
				ArrayList cmds = this.Env.GetCommands();
				int ytop = DY;
				foreach (Command cmd in cmds)
				{
					// Only enabled commands get a link, so the link index matches the arrow index
					// in OnPaint.
					if (cmd.Enabled)
					{
						LinkLabel link = new LinkLabel();
						link.LinkColor = Painting.Colors.Link;
						link.Text = cmd.Text;
						link.AutoSize = true;
						link.Location = new Point(MARKER + DX, ytop);
						link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);
						// The command type goes in Tag so that the click handler can tell which
						// command was chosen.
						link.Tag = cmd.Type;
						ytop += STEP;

						this.Controls.Add(link);
						this.Links.Add(link);

						link.TabStop = false;
					}
				}

				// The panels move to just below the last link, for example three links give ytop =
				// 30 + 3 * 16 = 78.
				this.SetPanelsTop(ytop);
			}

			#endregion

			// Runs after Function is set, because both detail methods format values through it.
			this.SetDetails(dbObject, objType, obj);

			// Repaints so the arrows match the new number of links.
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// horizontal separator line
			e.Graphics.DrawLine(SystemPens.ControlDark, 12, DY - 7, this.Width - DY, DY - 7);

			if (this.Links != null)
			{
				// draw the little arrows near the hyperlinks
				for (int i = 0; i < this.Links.Count; i++)
				{
					// Example: for i = 1 the arrow is a triangle from y 50 to 56 with its tip at
					// (25, 53), pointing at the second link.
					int ytop = DY + i * STEP + 4;
					e.Graphics.FillPolygon(Painting.Brushes.Link, new Point[]{
																				 new Point(DX, ytop),
																				 new Point(DX + 3, ytop + 3),
																				 new Point(DX, ytop + 6)});
				}
			}
		}

		private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Subscribers read ExecutedCommandType during the event, so it must be set before the
			// event is raised.
			this.ExecutedCommandType = (CommandType)((LinkLabel)sender).Tag;

			if (this.linkClickedHandler != null)
				this.linkClickedHandler(this, new EventArgs());
		}

		#region Selected object

		/// <summary>
		/// A partition selection needs obj to be a boxed int, since the else branch unboxes it as
		/// the partition index.
		/// </summary>
		private void SetDetails(TopDbObject dbObject, DiagSelType objType, object obj)
		{
			// With nothing selected both panels are hidden and the header goes back to its default
			// text.
			if (obj == null || objType == DiagSelType.None)
			{
				this.panelRange.Visible = false;
				this.panelBound.Visible = false;
				this.labelHeader.Text = "Selected object";
			}
			else if (objType == DiagSelType.Bound)
				this.SetBoundDetails(dbObject, obj);
			else
				this.SetPartitionDetails(dbObject, (int)obj);
		}

		private void SetPartitionDetails(TopDbObject dbObject, int partitionID)
		{
			this.labelHeader.Text = "Selected partition";
			this.panelRange.Visible = true;
			this.panelBound.Visible = false;

			// Needs Function, which SetObject sets just before this; with no function this throws.
			this.textLower.Text = this.GetStringValue(this.Function.GetBoundForPartition(partitionID, true));
			// The bound lookup takes true for the lower bound and false for the upper; a null
			// bound shows as an empty box.
			this.textUpper.Text = this.GetStringValue(this.Function.GetBoundForPartition(partitionID, false));

			PartitionScheme scheme = null;
			bool recordVisible = false;

			if (dbObject is DbTable)
			{
				DbTable table = (DbTable)dbObject;

				// Row and page counts appear only when the table's partition list holds this
				// index; otherwise they are hidden.
				if (table.Partitions != null && partitionID < table.Partitions.Count)
				{
					PartitionInfo pinfo = table.Partitions[partitionID];
					this.textRecords.Text = pinfo.RowsCount.ToString();
					this.textDataPages.Text = pinfo.PagesCount.ToString();
					recordVisible = true;
				}

				scheme = table.PartitionScheme;
			}
			else if (dbObject is PartitionScheme)
			{
				scheme = ((PartitionScheme)dbObject);
			}

			// With no scheme, such as when a function is selected, the filegroup caption is hidden
			// and the value emptied.
			if (scheme == null)
			{
				this.labelFilegroup.Visible = false;
				this.textFilegroup.Text = string.Empty;
			}
			else
			{
				this.labelFilegroup.Visible = true;
				// The scheme's filegroup list is indexed by the same partition number as the
				// bounds.
				this.textFilegroup.Text = scheme.Filegroups[partitionID];
			}

			this.SetRecordsVisible(recordVisible);
		}

		private void SetRecordsVisible(bool visible)
		{
			this.textRecords.Visible = visible;
			this.textDataPages.Visible = visible;
			this.labelRecords.Visible = visible;
			this.labelDataPages.Visible = visible;
		}

		/// <summary>
		/// Formats a value by the function's parameter SQL type, so Function must be non-null for
		/// any non-null value.
		/// </summary>
		private string GetStringValue(object value)
		{
			if (value == null)
				return string.Empty;

			return GenOptions.Inst.ValueToString(value, this.Function.Parameter.SqlType, FormatType.Display);
		}

		private void SetBoundDetails(TopDbObject dbObject, object oValue)
		{
			this.labelHeader.Text = "Selected boundary";
			this.panelBound.Visible = true;
			this.panelRange.Visible = false;

			if (oValue == null)
			{
				this.textBoundary.Text = string.Empty;
				return;
			}

			this.textBoundary.Text = GenOptions.Inst.ValueToString(oValue, this.Function.Parameter.SqlType, FormatType.Display);
		}

		private void SetPanelsTop(int top)
		{
			// Both panels get the same top and height, so whichever is visible fills the space
			// under the links.
			top += INDENT_AFTER_LINKS;
			// Example: top 78 gives panels starting at 83 and, with a height of 235, 235 - 83 - 5
			// = 147 high.
			int height = this.Height - top - INDENT_AFTER_LINKS;

			this.panelRange.Height = height;
			this.panelBound.Height = height;

			this.panelBound.Top = top;
			this.panelRange.Top = top;
		}

		#endregion
	}
}
