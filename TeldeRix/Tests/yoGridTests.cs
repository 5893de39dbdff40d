/*
 * Checks three behaviours of yoGrid with xUnit facts: which calls raise CurCellChanged and where
 * the current row ends up, how an edit commits or is cancelled through CellEditing and
 * CellTextChanged, and how a DockFill column is sized. KeyGrid subclasses the grid only to reach
 * the protected OnKeyDown. NewGrid gives each test a 300 by 200 grid with a 100-wide first column
 * and an 80-wide second column of the requested edit type, already through EndInit.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace TeldeRix.Tests
{
    public class yoGridTests
    {
        private class KeyGrid : yoGrid
        {
            public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        }

        private static KeyGrid NewGrid(EditType editType)
        {
            KeyGrid grid = new KeyGrid();
            grid.Size = new Size(300, 200);
            grid.Columns.Add(new yoColumn("Name", 100));
            grid.Columns.Add(new yoColumn("Value", 80, editType, true));
            grid.EndInit();
            return grid;
        }

        [Fact]
        public void FillClearAndMovesRaiseCurCellChanged()
        {
            KeyGrid grid = NewGrid(EditType.None);
            int raised = 0;
            grid.CurCellChanged += delegate { raised++; };

            // The first row of an empty grid becomes current; later rows leave it.
            grid.AddRow("a", 1);
            grid.AddRow("b", 2);
            grid.AddRow("c", 3);
            // Count and row are packed into one array so that a failure shows both. Three AddRow
            // calls are expected to raise the event once, when the first row becomes current.
            Assert.Equal(new[] { 1, 0 }, new[] { raised, grid.CurrentRow });

            grid.Press(Keys.Down);
            grid.Press(Keys.End);
            grid.CurrentRow = 2;
            // The expected count goes from 1 to 3: Down (row 0 to 1) and End (row 1 to 2) each
            // raise the event, while setting CurrentRow to the row it already holds raises
            // nothing.
            Assert.Equal(new[] { 3, 2 }, new[] { raised, grid.CurrentRow });

            // Removing the current last row moves the current row up.
            grid.RemoveRow(2);
            // Row 2 is current and last, so removing it is expected to make row 1 current and
            // raise the event once, bringing the count to 4.
            Assert.Equal(new[] { 4, 1 }, new[] { raised, grid.CurrentRow });

            grid.Clear();
            grid.Clear();
            // The first Clear raises the event once more, to 5, and leaves no current row (-1).
            // The second Clear, on an already empty grid, is expected to raise nothing.
            Assert.Equal(new[] { 5, -1, 0 }, new[] { raised, grid.CurrentRow, grid.RowCount });
        }

        [Fact]
        public void EditCommitsThroughCellTextChangedUnlessCancelled()
        {
            KeyGrid grid = NewGrid(EditType.TextBox);
            grid.AddRow("a", "old");
            grid.CurrentCol = 1;
            int changed = 0;
            grid.CellTextChanged += delegate(object s, CellEventArgs e) { Assert.Equal(1, e.Col); changed++; };
            bool cancel = true;
            // The handler reads cancel through the closure, so flipping the local between the two
            // rounds changes what CellEditing answers.
            grid.CellEditing += delegate(object s, EditCellEventArgs e) { e.Cancel = cancel; };

            grid.BeginEdit();
            grid.Editor.Text = "new";
            // In this first round CellEditing cancels the edit, so the cell keeps "old" and
            // CellTextChanged must not fire.
            grid.EndEdit(true);
            Assert.Equal("old", grid[0, 1].Text);
            Assert.Equal(0, changed);

            cancel = false;
            grid.BeginEdit();
            grid.Editor.Text = "new";
            grid.EndEdit(true);
            Assert.Equal("new", grid[0, 1].Text);
            Assert.Equal(1, changed);
            // A committed EndEdit is also expected to drop the editor, leaving Editor null.
            Assert.Null(grid.Editor);
        }

        [Fact]
        public void DockFillColumnTakesLeftoverWidth()
        {
            yoGrid grid = NewGrid(EditType.None);
            grid.Columns.Add(new yoColumn("Last", 50));
            grid.Columns[1].DockFill = true;
            // EndInit is called a second time so the layout takes in the added third column and
            // the DockFill flag.
            grid.EndInit();

            // The fill column gets whatever width the fixed columns (100 + 50) leave. For example,
            // a client width of 296 gives Value 146 and puts Last at left 246.
            Assert.Equal(grid.ClientSize.Width - 150, grid.Columns[1].Width);
            Assert.Equal(grid.ClientSize.Width - 50, grid.Columns[2].Left);
        }
    }
}
