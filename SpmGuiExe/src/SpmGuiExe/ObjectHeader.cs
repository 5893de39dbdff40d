/*
 * Draws a header banner for a selected database object: a caption, then a row of pairs, each a
 * bold description label followed by a link label listing related object names. SetObject drives
 * it: it sets the caption, removes the old pairs, builds new ones according to the object's kind,
 * lays them out left to right and repaints. Each pair is stored at the same index across parallel
 * lists, so a clicked link can be matched to the object type stored with it. A click records that
 * type and the clicked name, then raises LinkClicked for listeners to read ClickedObjectType and
 * ClickedObjectName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe
{
	internal class ObjectHeader : UserControl
	{
		
		#region Construction

		private System.ComponentModel.Container components = null;

		public ObjectHeader()
		{
			#region required

			InitializeComponent();

			#endregion

			//
			// to reduce refreshing flashes
			//
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			// Together with TabStop below, this keeps the header from taking focus by mouse or
			// keyboard.
			this.SetStyle(ControlStyles.Selectable, false);

			this.TabStop = false;

			this.BackgroundImage = Painting.Images.ObjHeader;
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

		private void InitializeComponent() {
			this.Name = "ObjectHeader";
		}

		#endregion

		#endregion

		#region Drawing the caption

		private string _Caption;

		/// <summary>
		/// Draws the caption at (19, 8) only when one is set, then a border; Width - 1 and Height -
		/// 1 keep the right and bottom edges inside the control.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			Graphics g = e.Graphics;

			// draw caption
			if (this._Caption != null)
				g.DrawString(this._Caption, Painting.Fonts.ObjectTitle, SystemBrushes.ControlText, 
					19, 8);

			// draw banner rectangle
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, this.Width - 1, this.Height - 1);
		}
		#endregion

		#region Selected object information links

		/// <summary>
		/// Parallel lists indexed per sub-title, created on the first AddSubTitle call; types holds
		/// null for pairs that are not links.
		/// </summary>
		private System.Collections.ArrayList labelsDesc;
		private System.Collections.ArrayList labelsTexts;
		private System.Collections.ArrayList textLengths;
		private System.Collections.ArrayList types;

		/// <summary>
		/// Labels are removed from Controls and disposed before the lists are cleared, so old pairs
		/// do not stay on screen.
		/// </summary>
		private void ResetSubTitles() {
			if (this.labelsDesc != null) {
				foreach (Label l in this.labelsDesc) {
					this.Controls.Remove(l);
					l.Dispose();
				}
				foreach (LinkLabel l in this.labelsTexts) {
					this.Controls.Remove(l);
					l.Dispose();
				}

				this.types.Clear();
				this.labelsTexts.Clear();
				this.labelsDesc.Clear();
				this.textLengths.Clear();
			}
		}

		/// <summary>
		/// Builds both labels and stores them without adding them to Controls; ApplySubTitles
		/// places them later.
		/// </summary>
		private void AddSubTitle(string description, bool hyper, Type type, params string[] items) {
			if (this.labelsDesc == null) {
				this.labelsDesc = new System.Collections.ArrayList();
				this.labelsTexts = new System.Collections.ArrayList();
				this.textLengths = new System.Collections.ArrayList();
				this.types = new System.Collections.ArrayList();
			}

			this.types.Add(type);

			// first - just a bold description
			Label l = new Label();
			l.Font = Painting.Fonts.Tahoma8Bold;
			l.AutoSize = true;
			l.Text = description;

			l.ForeColor = Painting.Colors.ForeGray;
			l.BackColor = Color.Transparent;

			this.labelsDesc.Add(l);

			LinkLabel textLabel = new LinkLabel();
			textLabel.AutoSize = true;
			textLabel.LinkColor = Color.FromArgb(185, 118, 1);
			textLabel.BackColor = Color.Transparent;

			{
				string text = string.Empty;
				if (items.Length > 0) {
					foreach (string s in items)
						text += s + ", ";

					// Strips the trailing separator, e.g. {"a", "bc"} gives "a, bc, " and then "a,
					// bc"; no items leaves the text empty.
					text = text.Remove(text.Length - 2, 2);
				}

				textLabel.Text = text;
			}

			// Clears the default link, which would cover the whole text, so only the links added
			// below are clickable.
			textLabel.LinkArea = new LinkArea(0, 0);

			if (hyper) {
				int offsetLength = 0;
				foreach (string link in items) {
					textLabel.Links.Add(offsetLength, link.Length);
					// Each name starts 2 characters after the previous one ends, skipping ", ":
					// "a" starts at 0 with length 1, "bc" at 3 with length 2.
					offsetLength += link.Length + 2;
				}
			}

			textLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(label_LinkClicked);

			this.labelsTexts.Add(textLabel);
		}

		/// <summary>
		/// Runs after all AddSubTitle calls; each label's Right is used as the next one's x, so the
		/// label must be added and placed before its width is read.
		/// </summary>
		private void ApplySubTitles() {
			if (this.labelsDesc == null)
				return;

			// Running x position; each label starts where the previous one ends, all at y = 30.
			int x = 21;
			for (int i = 0; i < this.labelsDesc.Count; i++) {
				Label l = (Label)this.labelsDesc[i];
				this.Controls.Add(l);
				l.Location = new Point(x, 30);
				x = l.Right;

				// the value
				LinkLabel cLabel = (LinkLabel)this.labelsTexts[i];
				this.Controls.Add(cLabel);
				cLabel.Location = new Point(x, 30);
				x = cLabel.Right;
			}
		}

		#endregion

		#region Links clicking

		private EventHandler linkClickedHandler;
		public event EventHandler LinkClicked
		{
			add    { this.linkClickedHandler += value; }
			remove { this.linkClickedHandler -= value; }
		}

		private Type clicked_object_type;
		private string clicked_object_name;

		/// <summary>
		/// Finds the sender's index to get its stored type, and takes the name from the label text
		/// using the clicked link's start and length.
		/// </summary>
		private void label_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			for (int j = 0; j < this.labelsTexts.Count; j++) {
				if (this.labelsTexts[j] == sender) {
					this.clicked_object_type = (Type)this.types[j];
					this.clicked_object_name = ((LinkLabel)sender).Text.Substring(e.Link.Start, e.Link.Length);

					if (this.linkClickedHandler != null) {
						this.linkClickedHandler(this, new EventArgs());
					}
				}
			}
		}

		public Type ClickedObjectType {
			get { return this.clicked_object_type; }
		}

		public string ClickedObjectName {
			get { return this.clicked_object_name; }
		}

		#endregion

		#region Filling the header with sub titles

		/// <summary>
		/// A null obj gives an empty caption and no pairs; a type other than the three handled ones
		/// gets only a caption.
		/// </summary>
		public void SetObject(TopDbObject obj, Database db) {
			// setting the header text
			if (obj == null)
				this._Caption = string.Empty;
			else
				this._Caption = obj.FullName;

			this.ResetSubTitles();
			
			if (obj is DbTable) {
				DbTable table = (DbTable)obj;

				this.AddSubTitle("Partition Column:", false, null, table.PartitioningColumn.Name);

				this.AddSubTitle("Partition Scheme:", true, typeof(PartitionScheme), table.PartitionScheme.FullName);

				// The function is reached through the table's scheme.
				this.AddSubTitle("Partition Function:", true, typeof(PartitionFunction),  
					table.PartitionScheme.Function.FullName);

			}
			else if (obj is PartitionFunction) {
				PartitionFunction func = (PartitionFunction)obj;
				StringCollection schemes = new StringCollection();
				// Lists the full names of the schemes whose Function is this function.
				foreach (PartitionScheme scheme in db.Schemes.Values) {				
					if (scheme.Function == func)
						schemes.Add(scheme.FullName);
				}

				this.AddSubTitle("Partition Key:", false, null, func.Parameter.ParameterToString(false));

				this.AddSubTitle("Schemes that base on it:", true, typeof(PartitionScheme), schemes.ToStringArray());
			}
			else if (obj is PartitionScheme) {
				PartitionScheme scheme = (PartitionScheme)obj;
				StringCollection tables = new StringCollection();
				// Lists the full names of the tables whose Space is this scheme.
				foreach (DbTable table in db.Tables.Values) {				
					if (table.Space == scheme)
						tables.Add(table.FullName);
				}

				this.AddSubTitle("Partition Function:", true, typeof(PartitionFunction), 
					scheme.Function.FullName);

				this.AddSubTitle("Tables that base on it:", true, typeof(DbTable), tables.ToStringArray());
			}

			this.ApplySubTitles();

			// Repaints at once only when visible; a hidden header paints its new caption when
			// shown.
			if (this.Visible) {
				this.Invalidate(false);
			}
		}

		#endregion
	}
}
