using System.Drawing;
using SpmEngine;

namespace SpmGuiExe
{
    internal class MergeReflector: BaseBarReflector
    {
        private readonly int BoundID;

        public MergeReflector(Database db, PartitionScheme scheme, int boundID)
            : base(db, scheme)
        {
            BoundID = boundID;
        }

        public MergeReflector(Database db, PartitionFunction function, int boundID)
            : base(db, function)
        {
            BoundID = boundID;
        }

        /// <summary>
        /// Draws the two ranges on either side of the bound with the bound between them, an arrow,
        /// then the one range they merge into; a zero size skips drawing, and a function with no
        /// bounds leaves only the background.
        /// </summary>
        protected override void CreateOutline()
        {
            int W = SuggestedSize.Width;
            int H = SuggestedSize.Height;
            if (W == 0 || H == 0)
                return;
            if (BackImage != null)
                BackImage.Dispose();
            BackImage = new Bitmap(W, H);
            Graphics g = Graphics.FromImage(BackImage);
            g.FillRectangle(Painting.Brushes.DiagBackBrush, 0, 0, W, H);
            if (Function.Bounds.Count == 0)
                return;
            // draw merge
            string fg1 = (Scheme == null) ? string.Empty : Scheme.Filegroups[BoundID];
            string fg2 = (Scheme == null) ? string.Empty : Scheme.Filegroups[BoundID + 1];
            // The partition that holds the bound value is removed: with a left-side boundary that
            // is the lower one, so the merged range stays on the upper filegroup, otherwise on the
            // lower one.
            string fg = (Function.BoundarySide == BoundarySide.Left) ? fg2 : fg1;
            int WFG = 90;

            int y = (H - RH) / 2;
            int hind = 7;
            int x = 17;
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);
            x += hind;
            DrawFilegroup(g, BoundID, x, y, RW, RH, false, fg1);
            x += RW + hind;
            // A dashed line marks the bound that is removed.
            g.DrawLine(Painting.Pens.LinkDash, x, y, x, y + RH);
            x += hind;
            DrawFilegroup(g, BoundID + 1, x, y, RW, RH, false, fg2);
            x += RW + hind;
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);
            x += hind;
            // bound
            Image img = Painting.Images.ArrowForward;
            if (img != null)
            {
                g.DrawImage(img, x, (H - img.Height) / 2);
                x += img.Width + hind;
            }
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);
            x += hind;
            DrawFilegroup(g, BoundID, x, y, WFG, RH, false, fg); //merged
            x += WFG + hind;
            g.DrawLine(Painting.Pens.FuncVertDot, x, y, x, y + RH);

            // draw borders
            g.DrawLine(Painting.Pens.FuncVertDot, 0, 0, W, 0);
            g.DrawLine(SystemPens.ControlDark, 0, H - 1, W, H - 1);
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
