// Stand-in for the tree-grid WinForms control (namespace ExpandableGridView): a DataGridView whose
// rows are nodes of a tree. A node's children are rows only while it is expanded; the node keeps its
// cell values while it is not shown. Only the members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ExpandableGridView
{
    public delegate void ExpandingEventHandler(object sender, ExpandingEventArgs e);
    public delegate void TextButtonClickedEventHandler(object sender, TextButtonClickedEventArgs e);

    public class ExpandingEventArgs : EventArgs
    {
        internal ExpandingEventArgs(TreeGridNode node) { Node = node; }
        public TreeGridNode Node { get; }
    }

    public class TextButtonClickedEventArgs : EventArgs
    {
        internal TextButtonClickedEventArgs(int columnIndex, int rowIndex) { ColumnIndex = columnIndex; RowIndex = rowIndex; }
        public int ColumnIndex { get; }
        public int RowIndex { get; }
    }

    public class TreeGridView : DataGridView
    {
        public TreeGridView()
        {
            Nodes = new TreeGridNodeCollection(this, null);
            AllowUserToAddRows = false;
            CellContentClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && Columns[e.ColumnIndex] is DataGridViewTextButtonColumn)
                    TextButtonClicked?.Invoke(this, new TextButtonClickedEventArgs(e.ColumnIndex, e.RowIndex));
            };
        }

        public TreeGridNodeCollection Nodes { get; }
        public ImageList ImageList { get; set; }
        public new TreeGridNode CurrentRow => base.CurrentRow as TreeGridNode;

        public event ExpandingEventHandler NodeExpanding;
        public event TextButtonClickedEventHandler TextButtonClicked;

        internal void RaiseExpanding(TreeGridNode node)
        {
            NodeExpanding?.Invoke(this, new ExpandingEventArgs(node));
        }

        /// <summary>Shows the node as the row at <paramref name="index"/>, with its expanded children; returns the index after them.</summary>
        internal int ShowRow(TreeGridNode node, int index)
        {
            Rows.Insert(index, node);
            index++;
            if (node.IsExpanded) foreach (var child in node.Nodes) index = ShowRow(child, index);
            return index;
        }

        internal void HideRow(TreeGridNode node)
        {
            foreach (var child in node.Nodes) if (child.DataGridView != null) HideRow(child);
            if (node.DataGridView != null) Rows.Remove(node);
        }
    }

    public class TreeGridNode : DataGridViewRow
    {
        private TreeGridView _grid;

        public TreeGridNode() { Nodes = new TreeGridNodeCollection(null, this); }

        public TreeGridNodeCollection Nodes { get; }
        public TreeGridNode Parent { get; internal set; }
        public bool IsExpanded { get; private set; }
        public bool HasChildren => Nodes.Count > 0;
        public int RowIndex => Index;

        internal TreeGridView Grid
        {
            get => _grid ?? Parent?.Grid;
            set => _grid = value;
        }

        /// <summary>Gives the node its cells (for the grid's columns) if it has none yet.</summary>
        internal void Attach(TreeGridView grid)
        {
            Grid = grid;
            if (grid != null && Cells.Count == 0) CreateCells(grid);
            foreach (var child in Nodes) child.Attach(grid);
        }

        /// <summary>Whether the node is a row now: a root node, or every ancestor expanded and shown.</summary>
        internal bool IsShown => Parent == null ? Grid != null : Parent.IsExpanded && Parent.DataGridView != null;

        public bool Expand()
        {
            var grid = Grid;
            if (IsExpanded || grid == null) return false;
            grid.RaiseExpanding(this);
            IsExpanded = true;
            if (DataGridView != null)
            {
                var index = Index + 1;
                foreach (var child in Nodes) index = grid.ShowRow(child, index);
            }
            return true;
        }

        public bool Collapse()
        {
            if (!IsExpanded) return false;
            foreach (var child in Nodes) Grid?.HideRow(child);
            IsExpanded = false;
            return true;
        }
    }

    public class TreeGridNodeCollection : IEnumerable<TreeGridNode>
    {
        private readonly List<TreeGridNode> _nodes = new List<TreeGridNode>();
        private readonly TreeGridView _grid;
        private readonly TreeGridNode _owner;

        internal TreeGridNodeCollection(TreeGridView grid, TreeGridNode owner)
        {
            _grid = grid;
            _owner = owner;
        }

        private TreeGridView Grid => _grid ?? _owner?.Grid;

        public TreeGridNode this[int index] => _nodes[index];
        public int Count => _nodes.Count;

        public void Add(TreeGridNode node) => Insert(_nodes.Count, node);

        public void Insert(int index, TreeGridNode node)
        {
            node.Parent = _owner;
            _nodes.Insert(index, node);
            node.Attach(Grid);
            if (!node.IsShown) return;
            var previous = index > 0 ? Last(_nodes[index - 1]) : _owner;
            Grid.ShowRow(node, previous == null ? (index < _nodes.Count - 1 ? _nodes[index + 1].Index : Grid.Rows.Count) : previous.Index + 1);
        }

        private static TreeGridNode Last(TreeGridNode node) =>
            node.IsExpanded && node.Nodes.Count > 0 ? Last(node.Nodes[node.Nodes.Count - 1]) : node;

        public IEnumerator<TreeGridNode> GetEnumerator() => _nodes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TreeGridColumn : DataGridViewTextBoxColumn
    {
        public Image DefaultNodeImage { get; set; }
    }

    public class DataGridViewTextButtonColumn : DataGridViewColumn
    {
        public DataGridViewTextButtonColumn() : base(new DataGridViewTextButtonCell()) { }
    }

    /// <summary>A text cell that can also offer a button ("...") beside its text.</summary>
    public class DataGridViewTextButtonCell : DataGridViewTextBoxCell
    {
        public bool ShowButton { get; set; } = true;

        public override object Clone()
        {
            var clone = (DataGridViewTextButtonCell)base.Clone();
            clone.ShowButton = ShowButton;
            return clone;
        }
    }
}
