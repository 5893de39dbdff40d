/*
 * Shows a vertical list of steps, each a text label with a status icon to its left. Initialize
 * builds the rows from the given texts. UpdateOperationStatus stores a row's state and sets its
 * icon from the image list, and GetPendingOperation reads the stored states back. Initialize must
 * run first, because it creates the three parallel arrays the other methods index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SpmEngine;
using SpmEngine.Operators;

namespace SpmGuiExe
{
    internal class ListProgressControl : UserControl
    {
        /// <summary>
        /// Vertical spacing between rows in pixels: row i sits at y = 24 * i, so row 3 starts at
        /// 72.
        /// </summary>
        private const int DY = 24;

        private PictureBox[] icons;
        private Label[] labels;
        /// <summary>
        /// Indexed by row, with the same length as icons and labels. All entries start at the
        /// enum's default value.
        /// </summary>
        private OperationState[] states;

        private ImageList stateImages;
        private IContainer components;

        public ListProgressControl()
        {
            this.InitializeComponent();
        }
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListProgressControl));
            this.stateImages = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // stateImages
            // 
            this.stateImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImages.ImageStream")));
            this.stateImages.TransparentColor = System.Drawing.Color.Transparent;
            this.stateImages.Images.SetKeyName(0, "стрелка.png");
            this.stateImages.Images.SetKeyName(1, "галочка.png");
            this.stateImages.Images.SetKeyName(2, "крестик.png");
            // 
            // ListProgressControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ListProgressControl";
            this.ResumeLayout(false);
        }

        public void Initialize(params String[] lines)
        {
            var font = new Font("Tahoma", 10);

            icons = new PictureBox[lines.Length];
            labels = new Label[lines.Length];
            states = new OperationState[lines.Length];
            for (int i = 0; i < lines.Length; ++i)
            {
                var picture = new PictureBox();
                picture.Location = new Point(0, DY * i);
                picture.Size = stateImages.ImageSize;

                Controls.Add(picture);
                icons[i] = picture;

                var label = new Label();
                label.Font = font;
                // The label starts at the icon's right edge and shares its top, keeping text level
                // with the icon.
                label.Location = new Point(picture.Right, picture.Top);
                label.AutoSize = true;
                label.Text = lines[i];

                Controls.Add(label);
                labels[i] = label;
            }
        }

        public void UpdateOperationStatus(PartitionerEvent ev, OperationState state)
        {
            // The event's numeric value is the row, so event values must follow the order of the
            // lines passed to Initialize.
            var row = (int)ev;

            // Events with no matching row are ignored, and nothing is stored for them.
            if (row < 0 || row >= labels.Length)
                return;

            states[row] = state;
            // InProgress maps to image 0 and the next two states to 1 and 2. For example, InProgress + 2
            // gives index 2. Any state outside that range clears the icon.
            var index = (int)state - (int)OperationState.InProgress;

            if (index >= stateImages.Images.Count)
                index = -1;

            if (index < 0)
                icons[row].Image = null;
            else
                icons[row].Image = stateImages.Images[index];
        }

        /// <summary>
        /// Returns the first row still in the InProgress state, or Unknown when none is.
        /// </summary>
        public PartitionerEvent GetPendingOperation()
        {
            // Rows are checked in order, so the lowest pending row is returned.
            for (int i = 0; i < labels.Length; ++i)
            {
                if (states[i] == OperationState.InProgress)
                    return (PartitionerEvent)i;
            }

            return PartitionerEvent.Unknown;
        }
    }
}
