/*
 * Node and list types for the object box. BoxNode wraps a database object with display flags and
 * an optional child list, and BoxNodeCollection is a sortable list of nodes. NeighborEventArgs
 * carries the direction of a neighbour request.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace SpmGuiExe {
    internal class BoxNode : IComparable {
        public readonly int ImageIndex;
        public BoxNode Parent;
        public bool Collapsed;
        public bool Bold;
        public SpmEngine.TopDbObject Object;
        public BoxNodeCollection Nodes;
        public BoxNode(SpmEngine.TopDbObject obj, bool bold, int imageIndex) {
            ImageIndex = imageIndex;
            Object = obj;
            Bold = bold;
        }
        /// <summary>
        /// Creates the child list on first use and links the child back to this node through
        /// Parent.
        /// </summary>
        public void AddNode(BoxNode node) {
            if (Nodes == null)
                Nodes = new BoxNodeCollection();
            node.Parent = this;
            Nodes.Add(node);
        }
        /// <summary>
        /// Ordering follows the wrapped objects' own comparison; anything that is not a BoxNode
        /// compares as smaller than this node.
        /// </summary>
        public int CompareTo(object obj) {
            BoxNode node = obj as BoxNode;
            return node == null ? 1 : Object.CompareTo(node.Object);
        }
        public override string ToString() {
            return Object == null ? String.Empty : Object.ToString();
        }
    }

    internal class BoxNodeCollection : IEnumerable {
        private readonly ArrayList List;
        public BoxNodeCollection() {
            List = new ArrayList();
        }
        public BoxNode this[int index] {
            get { return (BoxNode)List[index]; }
            set { List[index] = value; }
        }

        public int Count {
            get { return List.Count; }
        }
        public void Add(BoxNode value) {
            List.Add(value);
        }
        /// <summary>
        /// ArrayList.Sort orders the nodes through BoxNode.CompareTo.
        /// </summary>
        public void Sort() {
            List.Sort();
        }
        public void Clear() {
            List.Clear();
        }
        public IEnumerator GetEnumerator() {
            return List.GetEnumerator();
        }
    }

    internal class NeighborEventArgs: EventArgs {
        public readonly Neighbor Neighbor;
        public NeighborEventArgs(Neighbor neighbor) {
            Neighbor = neighbor;
        }
    }
}
