/*
 * Owner-drawn list control that shows database objects as top-level rows with optional child rows,
 * each row OBJ_DIST pixels tall. Callers fill it with AddObject and then call ApplyChanges to
 * sort. OnPaint walks the tree recursively and skips the children of collapsed nodes; hit testing,
 * height and context menu position recompute the same row layout. The selection lives in
 * SelectedNode and is changed by mouse clicks, the arrow, Home and End keys, or the SelectedObject
 * property. When the selection cannot move past the first or last row, NeedNeighbor is raised so
 * the owner can move elsewhere.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe {
    internal class EntitiesContainer : UserControl {
        
        private const int IMG_INDENT = 5;
        private const int OBJ_LEFT_INDENT = 25;
        private const int OBJ_LEVEL = 16;
        private const int OBJ_DIST = 16;
        private const int TOP_INDENT = 3;
        private const int IMG_SIZE = 16;

        public string EmptyText;
        public bool HideSelection;
        private BoxNode _SelectedNode;
        private readonly BoxNodeCollection Nodes;
        private ImageList _Images;
        private Label labelTemplate;
        private Container components;

        /// <summary>
        /// Acts only on a real change. It copies the node's name and font into the hidden label, so
        /// the label's auto-sized width matches the text, then raises AfterSelect and repaints.
        /// Null clears the label text.
        /// </summary>
        private BoxNode SelectedNode {
            get { return _SelectedNode; }
            set {
                if (_SelectedNode != value) {
                    _SelectedNode = value;
                    if (value == null) {
                        labelTemplate.Text = String.Empty;
                    } else {
                        labelTemplate.Text = value.Object.FullName;
                        if (value.Bold)
                            labelTemplate.Font = Painting.Fonts.Tahoma8Bold;
                        else
                            labelTemplate.Font = Font;
                    }
                    if (AfterSelect != null)
                        AfterSelect(this, new EventArgs());
                    Invalidate();
                }
            }
        }

        #region events

        public event EventHandler AfterSelect;

        internal event NeighborEventHandler NeedNeighbor;

        #endregion

        #region Constructor, Destructor

        /// <summary>
        /// The style flags make painting go through an off-screen buffer entirely in OnPaint and
        /// repaint on resize; Selectable and TabStop let the control take focus for keyboard
        /// navigation.
        /// </summary>
        public EntitiesContainer() {
            InitializeComponent();
            TabStop = true;
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            Nodes = new BoxNodeCollection();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.labelTemplate = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelTemplate
            // 
            this.labelTemplate.AutoSize = true;
            this.labelTemplate.Location = new System.Drawing.Point(0, 0);
            this.labelTemplate.Name = "labelTemplate";
            this.labelTemplate.Size = new System.Drawing.Size(76, 16);
            this.labelTemplate.TabIndex = 0;
            this.labelTemplate.Text = "labelTemplate";
            this.labelTemplate.Visible = false;
            // 
            // EntitiesContainer
            // 
            this.Controls.Add(this.labelTemplate);
            this.Name = "EntitiesContainer";
            this.Size = new System.Drawing.Size(285, 365);
            this.ResumeLayout(false);
        }
        #endregion

        #region Nodes
        public ImageList Images {
            get { return _Images; }
            set { _Images = value; }
        }

        /// <summary>
        /// Searches by reference through the top-level nodes and their direct children only; deeper
        /// nodes, and a null argument, give null.
        /// </summary>
        private BoxNode FindNode(TopDbObject obj) {
            if (obj == null)
                return null;
            foreach (BoxNode node in Nodes) {
                if (node.Object == obj)
                    return node;
                if (node.Nodes != null)
                    foreach (BoxNode node2 in node.Nodes) {
                        if (node2.Object == obj)
                            return node2;
                    }
            }
            return null;
        }

        /// <summary>
        /// When parent is null or FindNode does not find it, the new node goes to the top level.
        /// Nodes keep insertion order until ApplyChanges sorts them.
        /// </summary>
        public void AddObject(TopDbObject parent, TopDbObject dbObject, bool bold, int imageIndex) {
            BoxNode newNode = new BoxNode(dbObject, bold, imageIndex);
            BoxNode parentNode = parent == null ? null : FindNode(parent);
            if (parentNode != null) {
                parentNode.AddNode(newNode);
                return;
            }
            Nodes.Add(newNode);
        }

        /// <summary>
        /// Sorts the top-level list and each child list separately, so children stay under their
        /// own parent.
        /// </summary>
        public void ApplyChanges() {
            if (Nodes.Count == 0)
                return;
            Nodes.Sort();
            foreach (BoxNode node in Nodes) {
                if (node.Nodes != null)
                    node.Nodes.Sort();
            }
        }

        public void Clear() {
            Nodes.Clear();
            SelectedNode = null;
        }

        /// <summary>
        /// Returns 6 pixels of padding plus the rows of every visible node. Example: two top nodes,
        /// one of them expanded with three children, give 6 + 5*16 = 86.
        /// </summary>
        public int GetRecommendedHeight() {
            int top = 6;
            foreach (BoxNode node in Nodes) {
                top += GetNodeHeight(node);
            }
            return top;
        }

        /// <summary>
        /// Counts one row for the node plus, when it is expanded, the rows of all its descendants.
        /// </summary>
        private int GetNodeHeight(BoxNode node) {
            int res = OBJ_DIST;
            if (!node.Collapsed && node.Nodes != null) {
                foreach (BoxNode subNode in node.Nodes) {
                    res += GetNodeHeight(subNode);
                }
            }
            return res;
        }

        /// <summary>
        /// Draws node and its visible descendants starting at y = top and returns the y just below
        /// the last row drawn. Each level shifts right by OBJ_LEVEL; at level 1 the icon is at x 21
        /// and the text at x 41.
        /// </summary>
        private int DrawNode(BoxNode node, Graphics g, int top, int level) {
            int level_indent = OBJ_LEVEL * level;

            // Drawing Background
            if (node == SelectedNode) {
                // The highlight width comes from the hidden label, which holds the selected node's
                // text and font. Without focus the inactive brush is used, or no highlight at all
                // when HideSelection is set.
                if (Focused)
                    g.FillRectangle(Painting.Brushes.Selection, level_indent + OBJ_LEFT_INDENT, top, labelTemplate.Width, OBJ_DIST);
                else if (!HideSelection)
                    g.FillRectangle(Painting.Brushes.SelectionInactive, level_indent + OBJ_LEFT_INDENT, top, labelTemplate.Width, OBJ_DIST);
            }

            // Drawing TEXT
            Font fn = node.Bold ? Painting.Fonts.Tahoma8Bold : Font;
            g.DrawString(node.Object.FullName, fn, SystemBrushes.WindowText, level_indent + OBJ_LEFT_INDENT, top + 1);

            // Drawing IMAGES
            if (_Images != null && node.ImageIndex >= 0 && node.ImageIndex < _Images.Images.Count)
                g.DrawImage(_Images.Images[node.ImageIndex], level_indent + IMG_INDENT, top, IMG_SIZE, IMG_SIZE);

            // Drawing SubNodes
            top += OBJ_DIST;
            if (!node.Collapsed && node.Nodes != null) {
                foreach (BoxNode subNode in node.Nodes) {
                    top = DrawNode(subNode, g, top, level + 1);
                }
            }
            return top;
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.FillRectangle(SystemBrushes.Window, ClientRectangle);
            //draw nodes
            if (Nodes == null || Nodes.Count == 0) {
                //Draw EmptyText
                if (Enabled && !String.IsNullOrEmpty(EmptyText)) {
                    // The empty text goes in a rectangle inset 5 pixels from each edge, and only
                    // while the control is enabled.
                    int dx = 5, dy = 5;
                    Rectangle r = new Rectangle(
                        ClientRectangle.Left + dx,
                        ClientRectangle.Top + dy,
                        ClientRectangle.Width - 2 * dx,
                        ClientRectangle.Height - 2 * dy);
                    g.DrawString(EmptyText, Painting.Fonts.Tahoma8Italic, SystemBrushes.ControlDark, r, Painting.Sfs.CenterTop);
                }
            } else {
                int top = TOP_INDENT;
                foreach (BoxNode node in Nodes) {
                    top = DrawNode(node, g, top, 0);
                }
            }

            //draw borders
            g.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
        }
        #endregion

        #region Events
        /// <summary>
        /// Extra and middle buttons return before base.OnMouseDown, so MouseDown handlers never see
        /// them. Left and right clicks select the row under the pointer; a click below the last row
        /// leaves the selection unchanged.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            if (e.Button == MouseButtons.XButton1 ||
                e.Button == MouseButtons.XButton2 ||
                e.Button == MouseButtons.Middle)
                return;
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) {
                BoxNode node = GetNodeAtXY(e.X, e.Y);
                if (node != null)
                    SelectedNode = node;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// When the selection cannot move further up or down inside this control, NeedNeighbor asks
        /// the owner for the upper or lower neighbour.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Down:
                    if (!MoveDown() && NeedNeighbor != null)
                        NeedNeighbor(this, new NeighborEventArgs(Neighbor.Lower));
                    e.Handled = true;
                    break;
                case Keys.Up:
                    if (!MoveUp() && NeedNeighbor != null)
                        NeedNeighbor(this, new NeighborEventArgs(Neighbor.Upper));
                    e.Handled = true;
                    break;
                case Keys.Home:
                    MoveHome();
                    break;
                case Keys.End:
                    MoveEnd();
                    break;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Marks the arrow keys as input keys so they reach OnKeyDown instead of being used for
        /// focus navigation.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {
            switch (keyData) {
                case Keys.Down:
                case Keys.Up:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        public bool MoveHome() {
            if (Nodes.Count > 0) {
                SelectedNode = Nodes[0];
                return true;
            }
            SelectedNode = null;
            return false;
        }

        /// <summary>
        /// Selects the last child of the last top node when that node has a child list, otherwise
        /// the node itself.
        /// </summary>
        public bool MoveEnd() {
            if (Nodes.Count > 0) {
                BoxNode node = Nodes[Nodes.Count - 1];
                if (node.Nodes != null)
                    SelectedNode = node.Nodes[node.Nodes.Count - 1];
                else
                    SelectedNode = node;
                return true;
            }
            SelectedNode = null;
            return false;
        }

        /// <summary>
        /// Moves to the previous sibling, or to that sibling's last child when it is expanded. From
        /// a first child it moves to the parent. Returns false at the first top-level row.
        /// </summary>
        private bool MoveUp() {
            if (SelectedNode == null)
                return MoveHome();
            BoxNodeCollection Nodes1 = SelectedNode.Parent == null
                                          ? Nodes : SelectedNode.Parent.Nodes;
            int i = IndexOfNode(Nodes1, SelectedNode);
            if (i == 0) {
                // top node on the cource level
                if (SelectedNode.Parent != null) {
                    SelectedNode = SelectedNode.Parent;
                    return true;
                }
                return false;
            }
            BoxNode node = Nodes1[i - 1];
            if (node.Nodes == null || node.Collapsed)
                SelectedNode = node;
            else
                SelectedNode = node.Nodes[node.Nodes.Count - 1];
            return true;
        }

        /// <summary>
        /// Moves to the first child of an expanded node, otherwise to the next sibling, and from a
        /// last child to the parent's next top-level sibling. Returns false when no row follows.
        /// </summary>
        private bool MoveDown() {
            if (SelectedNode == null)
                return MoveHome();
            // In case if selected node has children:
            if (SelectedNode.Nodes != null && !SelectedNode.Collapsed) {
                SelectedNode = SelectedNode.Nodes[0];
                return true;
            }
            BoxNodeCollection Nodes1 = SelectedNode.Parent == null
                                          ? Nodes : SelectedNode.Parent.Nodes;
            int i = IndexOfNextNode(Nodes1, SelectedNode);
            if (i >= 0) {
                SelectedNode = Nodes1[i];
                return true;
            }
            if (SelectedNode.Parent == null)
                return false;
            i = IndexOfNextNode(Nodes, SelectedNode.Parent);
            if (i >= 0) {
                SelectedNode = Nodes[i];
                return true;
            }
            return false;
        }

        private int IndexOfNode(BoxNodeCollection nodes, BoxNode node) {
            if (nodes == null) return -1;
            for (int i = 0; i < nodes.Count; i++)
                if (nodes[i] == node)
                    return i;
            return -1;
        }

        /// <summary>
        /// Returns the following index, or -1 when node is absent or already the last.
        /// </summary>
        private int IndexOfNextNode(BoxNodeCollection nodes, BoxNode node) {
            if (nodes == null) return -1;
            int i = IndexOfNode(nodes, node);
            return (i < 0 || i >= nodes.Count - 1) ? -1 : i + 1;
        }

        /// <summary>
        /// Repaints on focus changes because the selection brush depends on Focused.
        /// </summary>
        protected override void OnLeave(EventArgs e) {
            base.OnLeave(e);
            Invalidate();
        }

        protected override void OnEnter(EventArgs e) {
            base.OnEnter(e);
            Invalidate();
        }
        #endregion

        #region Reflection

        [Browsable(false)]
        public TopDbObject SelectedObject {
            get { return SelectedNode != null ? SelectedNode.Object : null; }
            // A null or unknown object clears the selection.
            set { SelectedNode = FindNode(value); }
        }

        public TopDbObject GetObjectAtXY(int x, int y) {
            BoxNode result = GetNodeAtXY(x, y);
            return result == null ? null : result.Object;
        }

        /// <summary>
        /// The row index is (y - TOP_INDENT) / OBJ_DIST, counted over top nodes and the children of
        /// expanded ones. Example: y 40 gives 37 / 16 = 2, the third visible row. Past the last row
        /// the result is null.
        /// </summary>
        private BoxNode GetNodeAtXY(int x, int y) {
            //data
            int j = (y - TOP_INDENT) / OBJ_DIST;
            int m = 0;
            foreach (BoxNode node in Nodes) {
                if (m == j) return node;
                ++m;
                if (!node.Collapsed && node.Nodes != null) {
                    foreach (BoxNode node2 in node.Nodes) {
                        if (m == j) return node2;
                        ++m;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks from the selected node up to the root, adding at each level the heights of earlier
        /// siblings plus one row, so top ends at the bottom edge of the selected row. j counts the
        /// levels and sets x to that level's text indent. Example: the second child of the first
        /// top node gives 3 + 16 + 16 + 16 = 51 and x = 41.
        /// </summary>
        public Point GetContextMenuPoint() {
            BoxNode node = SelectedNode;
            if (node == null || Nodes == null)
                return new Point(0, 0);
            // calculate Y (top)
            int top = TOP_INDENT;
            int j = 0;
            while (node != null) {
                //find positioon of current node (i) and calculate top
                BoxNodeCollection tmpNodes = node.Parent == null ? Nodes : node.Parent.Nodes;
                foreach (BoxNode tmpNode in tmpNodes) {
                    if (tmpNode == node) {
                        top += OBJ_DIST;
                        break;
                    }
                    top += GetNodeHeight(tmpNode);
                }
                node = node.Parent;
                j++;
            }
            // calculate X (left)
            return new Point((j - 1) * OBJ_LEVEL + OBJ_LEFT_INDENT, top);
        }

        #endregion

    }


}
