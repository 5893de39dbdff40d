/*
 * Lays out a partitioned object as a row of equal-width columns, one per partition, with a gap
 * after each column where a partition bound is drawn. Column i starts at DX + i*(RW+RINDENT).
 * DrawFilegroups, DrawTableDiagram, GetBoundOffset and ReactMouse all use this same stride, so
 * drawing and hit testing line up. ReactMouse turns a click into a column or gap index and hands
 * it to SetSubObject, which validates it and stores the selection that the draw methods read to
 * pick active images and brushes.
 */
using System.Drawing;
using SpmEngine;

namespace SpmGuiExe {
    internal abstract class BaseBarReflector: BaseReflector {
        #region Constants
        protected const int RH = 40;
        protected const int RINDENT = 15;
        protected const int RHINDENT = 5;
        protected const int DX = 10;
        protected const int DY = 20;
        #endregion

        #region Fields
        protected int BOUNDS_TEXT_H;          // maximum height for bound value text
        /// <summary>
        /// Computed once at construction; with a scale factor of 1 it is 60, giving a column stride
        /// RW+RINDENT of 75.
        /// </summary>
        protected int RW = (int) (60*Painting.ScaleFactor);      // filegroup width

        protected readonly Pen BoundPen;
        protected readonly Pen BoldBoundPen;
        protected readonly Database Db;
        /// <summary>
        /// Null when the function-only constructor is used; the DrawFilegroup overloads without an
        /// fg argument read Scheme.Filegroups and so need the scheme constructor.
        /// </summary>
        protected readonly PartitionScheme Scheme;
        /// <summary>
        /// Zero unless assigned elsewhere; it bounds the column loop in DrawFilegroups and the
        /// partition index accepted by SetSubObject and ReactMouse.
        /// </summary>
        protected int PartitionsCount;

        #region Select
        private int selected_object_index;
        private DiagSelType selected_object_type;
        #endregion
        #endregion

        #region Constructors
        public BaseBarReflector(Database db, PartitionFunction function) : base(function) {
            Db = db;
            if (Function.Parameter.SqlType == SqlDataType.DateTime ||
                Function.Parameter.SqlType == SqlDataType.SmallDateTime) {
                BOUNDS_TEXT_H = 30;
            } else {
                BOUNDS_TEXT_H = RINDENT;
            }

            BoundPen = new Pen(Color.Black, 1.0f);
            BoundPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            BoldBoundPen = new Pen(Color.Black, 2.0f);
            BoldBoundPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        }

        public BaseBarReflector(Database db, PartitionScheme scheme) : this(db, scheme.Function) {
            Scheme = scheme;
        }
        #endregion

        #region Dispose
        public override void Dispose() {
            base.Dispose();
            if (BoundPen != null)
                BoundPen.Dispose();
            if (BoldBoundPen != null)
                BoldBoundPen.Dispose();
        }

        #endregion

        #region Drawing Helper methods

        protected void DrawFilegroups(Graphics g, Rectangle bounds) {
            for (int i = 0; i < PartitionsCount; i++) {
                int xx = DX + i * (RW + RINDENT);
                int yy = bounds.Top;
                bool select = selected_object_type == DiagSelType.Partition && i == selected_object_index;

                DrawFilegroup(g, i, xx, yy, select);
            }
        }

        protected void DrawFilegroup(Graphics g, int partitionID, int x, int y, bool selected) {
            DrawFilegroup(g, partitionID, x, y, RW, RH, selected);
        }

        protected void DrawFilegroup(Graphics g, int partitionID, int x, int y, int w, int h, bool selected) {
            DrawFilegroup(g, partitionID, x, y, w, h, selected, Scheme.Filegroups[partitionID]);
        }

        /// <summary>
        /// Draws the active or inactive image shifted one pixel right and down, then moves the
        /// rectangle back so the centred name, the one-based number in the top-left corner and the
        /// border share the original box.
        /// </summary>
        protected void DrawFilegroup(Graphics g, int partitionID, int x, int y, int w, int h, bool selected, string fg) {
            Rectangle rect = new Rectangle(x, y, w, h);
            rect.Offset(1, 1);

            Image img;
            if (selected)
                img = Painting.Images.FgActive;
            else
                img = Painting.Images.FgInactive;
            if (img != null)
                g.DrawImage(img, rect);

            rect.Offset(-1, -1);
            g.DrawString(fg, Font, SystemBrushes.WindowText, rect, Painting.Sfs.CenterCenter);
            g.DrawString((partitionID+1).ToString() + ".", Painting.Fonts.Tahoma8Bold, SystemBrushes.WindowText, rect);
            g.DrawRectangle(Painting.Pens.TableBarBorder, rect);
            
        }

        /// <summary>
        /// Bars are scaled against the partition with the most rows, so the largest fills the full
        /// height. Example: height 200, 50 rows and a maximum of 200 give a 50-pixel bar anchored
        /// to the bottom of bounds. If every count is zero, every bar is zero high.
        /// </summary>
        protected void DrawTableDiagram(Graphics g, Rectangle bounds, DbTable table) {
            PartitionInfo pinfo;
            Pen borderPen = Painting.Pens.TableBarBorder;
            Brush fillBrush;
            Image imgTop;
            Rectangle pr;
            long rowsMax = 0;
            foreach (PartitionInfo info in table.Partitions) {
                if (info.RowsCount > rowsMax)
                    rowsMax = info.RowsCount;
            }
            int height = bounds.Height;
            for (int i = 0; i < table.Partitions.Count; i++) {
                pinfo = table.Partitions[i];
                int x = DX + i * (RW + RINDENT);
                int barheight = rowsMax > 0 ? (int)(height * pinfo.RowsCount / rowsMax) : 0;
                pr = new Rectangle(x, bounds.Top + height - barheight, RW, barheight);

                if (selected_object_type == DiagSelType.Partition && i == selected_object_index) {
                    fillBrush = Painting.Brushes.TableBarActive;
                    imgTop = Painting.Images.TableBarTopActive;
                } else {
                    fillBrush = Painting.Brushes.TableBar;
                    imgTop = Painting.Images.TableBarTop;
                }
                g.FillRectangle(fillBrush, pr);

                // The top image is drawn only when the bar is taller than the image, so short bars
                // get a plain fill.
                if (imgTop != null && barheight > imgTop.Height)
                    g.DrawImage(imgTop, pr.Left, pr.Top + 1, pr.Width, imgTop.Height);

                // A zero-height rectangle is drawn as a flat line so that empty partitions remain
                // visible.
                if (pr.Height > 0)
                    g.DrawRectangle(borderPen, pr);
                else
                    g.DrawLine(borderPen, pr.Left, pr.Top, pr.Right, pr.Top);

                // The row count is written into the bottom RH-pixel strip of bounds, aligned to
                // the left and bottom of the column.
                pr = new Rectangle(x, bounds.Bottom - RH, RW, RH);
                g.DrawString(pinfo.RowsCount.ToString(), Font, SystemBrushes.WindowText, pr, Painting.Sfs.LeftBottom);
            }
        }

        /// <summary>
        /// Returns the x of the bound that follows partition index, inside the gap after that
        /// column. Example with RW 60: index 0 gives 10 + 75 - 8 = 77, between column 0, which ends
        /// at 70, and column 1, which starts at 85.
        /// </summary>
        protected int GetBoundOffset(int index) {
            return DX + (index + 1) * (RW + RINDENT) - 8;
        }

        /// <summary>
        /// Draws with penBound, which SpecifyBound sets per bound, so SpecifyBound has to run for
        /// this index first.
        /// </summary>
        protected void DrawBoundLine(Graphics g, int index, int start, int end) {
            int offset = GetBoundOffset(index);
            g.DrawLine(penBound, offset, start, offset, end);
        }
        #endregion

        #region Selection
        public override int SelectedObjectIndex {
            get { return selected_object_index; }
        }
        public override DiagSelType SelectedObjectType {
            get { return selected_object_type; }
        }
        /// <summary>
        /// Stores the requested selection, then resets it to None and -1 and returns false when the
        /// index lies outside the bound list or the partition range, or when the type is neither
        /// Bound nor Partition.
        /// </summary>
        public override bool SetSubObject(DiagSelType type, int index) {
            selected_object_type = type;
            selected_object_index = index;
            switch (type) {
                case DiagSelType.Bound:
                    if (selected_object_index < 0 || selected_object_index >= Function.Bounds.Count) {
                        selected_object_type = DiagSelType.None;
                        selected_object_index = -1;
                        return false;
                    }
                    return true;
                case DiagSelType.Partition:
                    if ((selected_object_index < 0) || (selected_object_index >= PartitionsCount)) {
                        selected_object_type = DiagSelType.None;
                        selected_object_index = -1;
                        return false;
                    }
                    return true;
                default:
                    selected_object_type = DiagSelType.None;
                    selected_object_index = -1;
                    return false;
            }
        }

        /// <summary>
        /// After DX is removed, dividing by the stride picks the column and the remainder tells
        /// whether the click fell on the column (Partition) or in the gap after it (Bound). Example
        /// with RW 60: x=100 gives 90, index 1, remainder 15, Partition 1; x=80 gives 70, index 0,
        /// remainder 70 &gt; 60, Bound 0.
        /// </summary>
        public override bool ReactMouse(int x, int y) {
            x = x - DX;
            DiagSelType type;
            int index = x / (RINDENT + RW);
            // Integer division truncates toward zero, so clicks just left of DX also yield index
            // 0; the x < 0 test rejects those.
            if (x < 0 || index < 0 || index >= PartitionsCount) {
                type = DiagSelType.None;
            } else {
                int start = (x - (index * (RINDENT + RW)));
                if (start > RW)
                    type = DiagSelType.Bound;
                else
                    type = DiagSelType.Partition;
            }
            return SetSubObject(type, index);
        }
        #endregion
    }
}
