/*
 * Shows a horizontal row of link labels that act as tabs. SetTabs builds one auto-sized label per
 * name, laid out left to right, and selects the first one. Clicking a label sets SelectedIndex.
 * That restores the link on the previously selected label, turns the new one into plain text and
 * raises SelectedIndexChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace SpmGuiExe
{
	class HyperTabControl:UserControl
	{
		const int LEFT_INDENT = 10;
		const int TOP_INDENT = 10;

		private Container components;
		private Font HyperFont;

		private LinkLabel[] links;
		private int _SelectedIndex;
		[Browsable(false)]
		public int SelectedIndex
		{
			get { return _SelectedIndex; }
			// If SetTabs has not run yet (links is null), the value is not stored, but the event
			// below still fires.
			set
			{
				if (links != null)
				{
					if (_SelectedIndex >= 0 && _SelectedIndex < links.Length)
					{
						links[_SelectedIndex].LinkArea = new LinkArea(0, links[_SelectedIndex].Text.Length);
					}
					_SelectedIndex = value;
					if (_SelectedIndex >= 0 && _SelectedIndex < links.Length)
					{
						// An empty LinkArea makes no text clickable, so the selected tab reads as
						// plain text.
						links[_SelectedIndex].LinkArea = new LinkArea(0, 0);
					}
				}
				// Raised on every assignment, including re-assigning the current index.
				if (SelectedIndexChanged != null)
				{
					SelectedIndexChanged(this, new EventArgs());
				}
			}
		}
		private string[] Names;
		public event EventHandler SelectedIndexChanged;

		public HyperTabControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			Font = new Font("Verdana", 12.0f, FontStyle.Regular);
			HyperFont = new Font(Font, FontStyle.Underline);
		}

		// UserControl overrides dispose to clean up the component list.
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "HyperTabControl";
		}
		#endregion

		public void SetTabs(string[] names)
		{
			Names = names;
			if (links != null)
			{
				for (int i = 0; i < links.Length; i++)
				{
					links[i].Dispose();
				}
			}

			// A null names array throws here, after the old labels were already disposed.
			links = new LinkLabel[Names.Length];
			LinkLabel link;
			int x = LEFT_INDENT;
			for (int i = 0; i < links.Length; i++)
			{
				link = new LinkLabel();
				link.Text = Names[i];
				link.AutoSize = true;
				link.LinkClicked += new LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
				Controls.Add(link);
				link.Location = new Point(x, TOP_INDENT);
				// Labels sit edge to edge; widths 60 and 80 give x positions 10 and 70.
				x += link.Width;
				links[i] = link;
			}
			// With an empty names array, index 0 is out of range, so no label is marked but the
			// event still fires.
			SelectedIndex = 0;
		}
		private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			for (int i = 0; i < links.Length; i++)
			{
				if (links[i] == sender)
				{
					SelectedIndex = i;
					break;
				}
			}
		}
	}
}
