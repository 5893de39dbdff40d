/*
 * Base for diagram renderers of a partition function. It holds the function, the size and font
 * passed to SetSettings, and the pen, brush and fonts for the bound currently being drawn.
 * Subclasses supply outline creation, bound drawing, mouse handling and selection. SpecifyBound
 * must run for a bound before DrawBoundText, because it sets the brush and font that the text
 * uses.
 */
using System;
using System.Drawing;
using SpmEngine;

namespace SpmGuiExe {
    internal abstract class BaseReflector: IDisposable {
        #region Publics
        protected readonly SpmEngine.PartitionFunction Function; //must be protected
        protected Size SuggestedSize;
        protected Font Font;
        public Bitmap BackImage;
        #endregion

        #region Privates
        /// <summary>
        /// Per-bound drawing state, overwritten by every SpecifyBound call and read by
        /// DrawBoundText and by derived drawing code.
        /// </summary>
        protected Brush brushBoundText;
        protected Pen penBound;
        protected Font fontBoundValue;
        protected Font fontBoundNumber;
        protected DiagSelType selectionBound;
        #endregion

        #region Abstract Properties/Methods
        public abstract bool ReactMouse(int x, int y);
        protected abstract void CreateOutline();
        protected abstract void DrawBound(Graphics g, int index);

        #endregion
        protected BaseReflector(SpmEngine.PartitionFunction function) {
            Function = function;
        }

        /// <summary>
        /// Both values are stored before CreateOutline runs, so the subclass can build its layout
        /// from them.
        /// </summary>
        public void SetSettings(Size size, Font font) {
            SuggestedSize = size;
            Font = font;
            CreateOutline();
        }

        #region Selection
        //Returns object that reflected (TableInfo or PartitionScheme)
        public abstract object SelectedObject { get;}
        public abstract DiagSelType SelectedObjectType { get; }
        public abstract int SelectedObjectIndex { get;}
        public abstract bool SetSubObject(DiagSelType type, int index);
        #endregion

        public virtual object Prepare() { return null; }

        public virtual void Dispose() {}

        protected void DrawBoundText(Graphics g, int index, int offset, int top) {
            object val = Function.Bounds[index];
            string txt;
            if (Function.Parameter.SqlType == SqlDataType.DateTime ||
                Function.Parameter.SqlType == SqlDataType.SmallDateTime) {
                DateTime dt = (DateTime) val;
                txt = dt.ToString("MMM dd");
                string year = dt.Year.ToString();
                if (dt.Hour != 0 || dt.Minute != 0 || dt.Second != 0 || dt.Millisecond != 0) {
                    year = txt + " " + year;
                    txt = dt.ToString(GenOptions.Inst.TimeFormat);
                }

                g.DrawString(txt, fontBoundValue, brushBoundText, offset, top,
                             Painting.Sfs.CenterCenter);
                g.DrawString(year, fontBoundValue, brushBoundText, offset, top + 12,
                             Painting.Sfs.CenterCenter);
            } else {
                txt = GenOptions.Inst.ValueToString(val, Function.Parameter.SqlType, FormatType.Display);
                g.DrawString(txt, fontBoundValue, brushBoundText, offset, top, Painting.Sfs.CenterCenter);
            }
        }

        /// <summary>
        /// Picks the look of bound index from the current selection. A selected partition p
        /// highlights the bounds on both sides of it, p - 1 and p; for example, partition 2
        /// highlights bounds 1 and 2. A selected bound highlights only itself, and its value is
        /// shown in a bold font.
        /// </summary>
        protected void SpecifyBound(int index) {
            switch (SelectedObjectType) {
                case DiagSelType.Partition:
                    selectionBound = (index == SelectedObjectIndex || index == SelectedObjectIndex -
                                      1)
                                         ? DiagSelType.Partition
                                         : DiagSelType.None;
                    break;
                case DiagSelType.Bound:
                    selectionBound = index == SelectedObjectIndex
                                         ? DiagSelType.Bound
                                         : DiagSelType.None;
                    break;
                default:
                    selectionBound = DiagSelType.None;
                    break;
            }
            // Highlighted bounds use the link dash pen and that pen's brush for their text; all
            // others use the dotted pen and the normal diagram brush.
            switch (selectionBound) {
                case DiagSelType.Partition:
                    penBound = Painting.Pens.LinkDash;
                    brushBoundText = penBound.Brush;
                    fontBoundValue = Painting.Fonts.Tahoma8;
                    fontBoundNumber = Painting.Fonts.Tahoma10;
                    break;
                case DiagSelType.Bound:
                    penBound = Painting.Pens.LinkDash;
                    brushBoundText = penBound.Brush;
                    fontBoundValue = Painting.Fonts.Tahoma8Bold;
                    fontBoundNumber = Painting.Fonts.Tahoma10;
                    break;
                case DiagSelType.None:
                default:
                    penBound = Painting.Pens.FuncVertDot;
                    brushBoundText = Painting.Brushes.DiagFontBrush;
                    fontBoundValue = Painting.Fonts.Tahoma8;
                    fontBoundNumber = Painting.Fonts.Tahoma10;
                    break;
            }
        }
    }
}
