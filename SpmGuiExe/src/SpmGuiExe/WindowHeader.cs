using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace SpmGuiExe
{
  internal class WindowHeader : UserControl
  {
    /// <summary>
    /// Both header images are static, so every header shares the two images and loads each at most
    /// once, on the first SetActivity call that needs it.
    /// </summary>
    private static Image NormalImage;
    private static Image ActiveImage;
    private bool IsActive;
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    private string _Caption;
    /// <summary>
    /// Text displayed before line
    /// </summary>
    [Category("Appearance")]
    public string Caption
    {
      get { return _Caption; }
      set { _Caption = value; Invalidate(); }
    }
    private bool _DrawBottom = true;
    /// <summary>
    /// Should a line be drawn at the bottom?
    /// </summary>
    [DefaultValue(true)]
    [Category("Appearance")]
    public bool DrawBottom
    {
      get { return _DrawBottom; }
      set { _DrawBottom = value; }
    }
    private bool _DrawTop = true;
    /// <summary>
    /// Should a line be draw at the to?
    /// </summary>
    [DefaultValue(true)]
    [Category("Appearance")]
    public bool DrawTop
    {
      get { return _DrawTop; }
      set { _DrawTop = value; }
    }

    public WindowHeader()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
      // Double buffering with ResizeRedraw and AllPaintingInWmPaint repaints the whole bar without
      // flicker whenever its size changes.
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      // The header is never selectable and has no tab stop, so focus and tabbing skip it and stay
      // with the pane contents.
      SetStyle(ControlStyles.Selectable, false);
      TabStop = false;
      // Starting inactive gives the bar its normal background image before its first paint.
      SetActivity(false);
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      // 
      // WindowHeader
      // 
      Name = "WindowHeader";
      Size = new Size(150, 19);

    }

    #endregion

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      Graphics g = e.Graphics;
      // A null caption draws no text, only the lines.
      if (_Caption != null)
      {
        Rectangle rc = ClientRectangle;
        // The 7 pixel shift keeps the text off the left border line; the rectangle loses the
        // same width, so trimming applies at the right edge.
        rc.Offset(7, 0);
        rc.Width -= 7;
        Brush fore = (IsActive) ? Brushes.Black : Painting.Brushes.ForeGray;
        g.DrawString(_Caption, Painting.Fonts.Tahoma8Bold, fore, rc, Painting.Sfs.LeftCenterTrimmed);
      }
      if (_DrawTop)
      {
        g.DrawLine(SystemPens.ControlDark, 0, 0, Width - 1, 0);
      }
      if (_DrawBottom)
      {
        g.DrawLine(SystemPens.ControlDark, 0, Height - 1, Width - 1, Height - 1);
      }
      // --- Left and right
      g.DrawLine(SystemPens.ControlDark, 0, 0, 0, Height - 1);
      g.DrawLine(SystemPens.ControlDark, Width - 1, 0, Width - 1, Height - 1);
    }

    /// <summary>
    /// Changing the background image repaints the control, so a new caption color shows with it.
    /// </summary>
    public void SetActivity(bool active)
    {
      IsActive = active;
      if (!active)
      {
        if (NormalImage == null)
        {
          NormalImage = Painting.Images.WinHeader;
        }
        BackgroundImage = NormalImage;
      }
      else
      {
        if (ActiveImage == null)
        {
          ActiveImage = Painting.Images.WinHeaderActive;
        }
        BackgroundImage = ActiveImage;
      }
    }
  }
}
