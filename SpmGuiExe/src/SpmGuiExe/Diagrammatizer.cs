/*
 * Shows a drawn diagram of a table, partition scheme or partition function inside a
 * ScrollableContainer parent. SetObject picks a reflector for the object, prepares it and sizes it
 * to the parent's size and the control's font. The reflector renders a background image, which
 * ChangeImage copies to the control and reports to the container. Mouse clicks and SetSubObject
 * move the reflector's selection, and only a click that changes it raises Changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;

namespace SpmGuiExe
{
    internal class Diagrammatizer : UserControl
    {
        public event EventHandler Changed;

        /// <summary>
        /// Double-buffered user painting with full redraw on resize keeps the swapped background
        /// image from flickering; Selectable and TabStop are off so the control never takes
        /// keyboard focus.
        /// </summary>
        public Diagrammatizer()
        {
            InitializeComponent();
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Each call disposes the previous reflector before replacing it; null, or an object that
        /// is not a table, scheme or function, leaves no diagram and clears the image.
        /// </summary>
        public void SetObject(TopDbObject current, Database db)
        {
            if (reflector != null)
                reflector.Dispose();

            if (current == null)
            {
                reflector = null;
            }
            else if (current is DbTable)
            {
                reflector = new TableReflector(db, current as DbTable);
            }
            else if (current is PartitionScheme)
            {
                reflector = new SchemeReflector(db, current as PartitionScheme);
            }
            else if (current is PartitionFunction)
            {
                reflector = new FunctionReflector(current as PartitionFunction);
            }
            else
            {
                reflector = null;
            }

            if (reflector != null)
            {
                // Prepare can return a SqlErrorInfo, which is shown with the object's creation
                // script only after the diagram has been sized and drawn.
                object result = reflector.Prepare();
                // Layout and image need the parent's size, so without a parent they are left for a
                // later AfterResize.
                if (Parent != null)
                {
                    reflector.SetSettings(Parent.Size, Font);
                    ChangeImage(true);
                }

                if (result != null && result is SqlErrorInfo)
                {
                    SqlErrorForm.Show(Parent, (SqlErrorInfo)result, current.CreationScript);
                }
            }
            else
            {
                ChangeImage(true);
            }

            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only left and right clicks hit-test the diagram; ChangeImage runs with reset false
            // and Changed fires only when ReactMouse reports a change.
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                if (reflector == null)
                    return;

                if (reflector.ReactMouse(e.X, e.Y))
                {
                    ChangeImage(false);
                    if (Changed != null)
                        Changed(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Selects a part by type and index from outside code; it redraws when the reflector
        /// reports a change but does not raise Changed.
        /// </summary>
        public void SetSubObject(DiagSelType type, int index)
        {
            if (reflector == null)
                return;

            if (reflector.SetSubObject(type, index))
                ChangeImage(false);
        }

        /// <summary>
        /// Recomputes the diagram from the parent's current size and the font and redraws with
        /// reset true.
        /// </summary>
        public void AfterResize()
        {
            if (reflector != null && Parent != null)
            {
                reflector.SetSettings(Parent.Size, Font);
                ChangeImage(true);
            }
        }

        public object SelectedObject
        {
            get
            {
                if (reflector == null)
                    return null;

                return reflector.SelectedObject;
            }
        }

        /// <summary>
        /// Reports None whenever no index is selected, even if the reflector still holds a type.
        /// </summary>
        public DiagSelType SelectedObjectType
        {
            get
            {
                if (reflector == null || reflector.SelectedObjectIndex < 0)
                    return DiagSelType.None;

                return reflector.SelectedObjectType;
            }
        }

        /// <summary>
        /// -1 when no diagram is shown.
        /// </summary>
        public int SelectedObjectIndex
        {
            get
            {
                if (reflector == null)
                    return -1;

                return reflector.SelectedObjectIndex;
            }
        }

        /// <summary>
        /// The control takes the image's size and the parent, which must be a ScrollableContainer,
        /// is given that size, or Size.Empty when there is no image; reset is passed on unchanged.
        /// </summary>
        private void ChangeImage(bool reset)
        {
            if (reflector != null && reflector.BackImage != null)
            {
                BackgroundImage = reflector.BackImage;
                Size = BackgroundImage.Size;
                ((ScrollableContainer)Parent).SetSize(Size, reset);
            }
            else
            {
                BackgroundImage = null;
                ((ScrollableContainer)Parent).SetSize(Size.Empty, reset);
            }

            Invalidate();
        }

        /// <summary>
        /// Null when nothing diagrammable is shown; the members that use it check for null first.
        /// </summary>
        private BaseReflector reflector;
        private System.ComponentModel.Container components;
    }
}
