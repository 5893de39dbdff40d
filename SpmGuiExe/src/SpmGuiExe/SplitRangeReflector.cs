/*
 * Builds a picture of one range being split: the current range and its filegroup, an arrow, then
 * the two ranges that result. Which half gets the new filegroup depends on the function's boundary
 * side. SetSettings supplies the size and then calls CreateOutline, and every NewFg assignment
 * calls CreateOutline again to rebuild BackImage. The constructor's partition index labels the
 * left half, and that index plus one labels the right half.
 */
using System.Drawing;
using SpmEngine;

namespace SpmGuiExe
{
    internal class SplitRangeReflector: BaseBarReflector
    {
        private string _NewFg;
        private readonly int PartitionID;

        public SplitRangeReflector(Database db, PartitionScheme scheme, int partitionID)
            : base(db, scheme)
        {
            PartitionID = partitionID;
        }

        public SplitRangeReflector(Database db, PartitionFunction function, int partitionID)
            : base(db, function)
        {
            PartitionID = partitionID;
        }

        public string NewFg
        {
            // A null filegroup reads as an empty string, so the drawing code never receives null.
            get { return _NewFg == null ? string.Empty : _NewFg; }
            set
            {
                _NewFg = value; 
                // Before SetSettings the size is still zero, so this redraw returns at once and
                // only the value is kept.
                CreateOutline();
            }
        }

        /// <summary>
        /// Draws the old range, an arrow, then the two resulting ranges; a zero size skips drawing,
        /// and a function with no bounds leaves only the background.
        /// </summary>
        protected override void CreateOutline()
        {
            int W = SuggestedSize.Width;
            int H = SuggestedSize.Height;
            if (W == 0 || H == 0)
                return;
            // The previous bitmap is released before it is replaced, so repeated NewFg changes do
            // not pile up images.
            if (BackImage != null)
                BackImage.Dispose();
            BackImage = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(BackImage);
            g.FillRectangle(Painting.Brushes.DiagBackBrush, 0, 0, W, H);
            if (Function.Bounds.Count == 0)
                { g.Dispose(); return; }
            // draw split
            string fg = (Scheme == null) ?
                string.Empty : Scheme.Filegroups[PartitionID];
            // With no scheme, fg is empty, so the current range and one of the halves show no
            // filegroup name.
            string fg1 = string.Empty, fg2 = string.Empty;
            // With a left-side boundary the new filegroup takes the lower half of the split,
            // otherwise the upper half.
            if (Function.BoundarySide == BoundarySide.Left)
            {
                fg1 = NewFg;
                fg2 = fg;
            }
            else
            {
                fg1 = fg;
                fg2 = NewFg;
            }
            // The range before the split is drawn 90 pixels wide, while each half uses RW.
            int WFG = 90;

            int y = (H - RH) / 2;
            int hind = 7;
            // Every separator has a 7-pixel gap on each side; for example, the first box starts at
            // 17 + 7 = 24 and the next separator sits at 24 + 90 + 7 = 121.
            int x = 17;
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);
            x += hind;
            DrawFilegroup(g, PartitionID, x, y, WFG, RH, false, fg); //current
            x += WFG + hind;
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);
            x += hind;
            // bound
            Image img = Painting.Images.ArrowForward;
            // If the arrow image is missing, the two halves are drawn further left, where the
            // arrow would have been.
            if (img != null)
            {
                g.DrawImage(img, x, (H - img.Height) / 2);
                x += img.Width + hind;
            }
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);
            x += hind;
            DrawFilegroup(g, PartitionID, x, y, RW, RH, false, fg1);
            x += RW + hind;
            // A dashed line marks the new boundary between the two halves.
            g.DrawLine(Painting.Pens.LinkDash, x, y, x, y + RH);
            x += hind;
            DrawFilegroup(g, PartitionID + 1, x, y, RW, RH, false, fg2);
            x += RW + hind;
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);

            // draw borders
            g.DrawLine(Painting.Pens.FuncVertDot, 0, 0, W, 0);
            g.DrawLine(SystemPens.ControlDark, 0, H - 1, W, H - 1);
            g.Dispose();
        }

        public override object SelectedObject
        {
            get { throw new System.Exception("The method or operation is not implemented."); }
        }
        protected override void DrawBound(Graphics g, int index)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
