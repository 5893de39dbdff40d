/*
 * Paints and sizes the main form's owner-drawn menu items. The menus call MeasureItem, which sets
 * a fixed 20-pixel height and a width made of the icon column, the caption and the shortcut. They
 * call DrawItem to paint the background, an icon, the caption and the shortcut, in that order.
 * Icons are picked by comparing the item with particular menu items on the form. ShortcutToString
 * builds the shortcut text from the name of the Shortcut value.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace SpmGuiExe
{
  class MenuDrawing
  {
    readonly ImageList Images;
    readonly Font Font;
    readonly MainForm P;

    /// <summary>
    /// Positions in the image list; an item gets an icon only if the list holds an image at its
    /// index.
    /// </summary>
    const int IMG_CONNECT = 0;
    const int IMG_DISCONNECT = 1;
    const int IMG_PARTITION = 2;
    const int IMG_ADD_FUNCTION = 3;
    const int IMG_ADD_SCHEME = 4;
    const int IMG_REFRESH = 5;
    /// <summary>
    /// Icons are drawn 5 pixels from the left, and captions start 25 pixels in, after the icon
    /// column.
    /// </summary>
    const int PICTURE_INDENT = 5;
    const int TEXT_INDENT = 25;


    public MenuDrawing(ImageList images, MainForm mainForm)
    {
      P = mainForm;
      Images = images;
      Font = Painting.Fonts.Tahoma8;
    }


    void DrawBackground(Graphics g, MenuItem item, DrawItemEventArgs e)
    {
      Brush brush;
      // Selected items get the highlight colour across their full bounds; the later drawing steps
      // paint over it.
      if ((e.State & DrawItemState.Selected) != 0)
        brush = SystemBrushes.Highlight;
      else
        brush = SystemBrushes.Menu;
      e.Graphics.FillRectangle(brush, e.Bounds);
    }


    void DrawItemPicture(Graphics g, MenuItem item, DrawItemEventArgs e)
    {
      int imageIndex;
      // Items are matched by reference against the form's menu fields; any other item returns
      // without an icon.
      if (item == P.menuFileConnect)
        imageIndex = IMG_CONNECT;
      else if (item == P.menuFileDisconnect)
        imageIndex = IMG_DISCONNECT;
      else if (item == P.menuActionsPartitionTable)
        imageIndex = IMG_PARTITION;
      else if (item == P.menuActionsAddFunction)
        imageIndex = IMG_ADD_FUNCTION;
      else if (item == P.menuActionsAddScheme)
        imageIndex = IMG_ADD_SCHEME;
      else if (item == P.menuActionsRefresh)
        imageIndex = IMG_REFRESH;
      else
        return;
      if (imageIndex >= Images.Images.Count)
        return;
      Image image = Images.Images[imageIndex];
      Rectangle rect;
      // Repainting the 25-pixel icon column with the menu colour keeps the highlight off the icon
      // area of a selected item.
      rect = new Rectangle(e.Bounds.Left, e.Bounds.Top, TEXT_INDENT, e.Bounds.Height);
      g.FillRectangle(SystemBrushes.Menu, rect);
      // The icon is centred vertically: with a 20-pixel item and a 16-pixel image it sits 2 pixels
      // below the item top.
      rect = new Rectangle(
        PICTURE_INDENT,
        e.Bounds.Top + (e.Bounds.Height - image.Height) / 2,
        image.Width,
        image.Height);
      g.DrawImage(image, rect);
    }


    void DrawItemString(Graphics g, MenuItem item, DrawItemEventArgs e)
    {
      Brush brush;
      // Disabled is checked first, so a disabled item keeps the dimmed colour even while selected.
      if ((e.State & DrawItemState.Disabled) != 0)
        brush = SystemBrushes.ControlDark;
      else if ((e.State & DrawItemState.Selected) != 0)
        brush = SystemBrushes.HighlightText;
      else
        brush = SystemBrushes.MenuText;
      Rectangle rect = e.Bounds;
      rect.Offset(TEXT_INDENT, 0);
      e.Graphics.DrawString(item.Text, Font, brush, rect, Painting.Sfs.LeftCenter);
    }


    void DrawItemShortcut(Graphics g, MenuItem item, DrawItemEventArgs e)
    {
      string text = ShortcutToString(item.Shortcut);
      if (text.Length == 0)
        return;
      Brush brush;
      if ((e.State & DrawItemState.Disabled) != 0)
        brush = SystemBrushes.ControlDark;
      else if ((e.State & DrawItemState.Selected) != 0)
        brush = SystemBrushes.HighlightText;
      else
        brush = SystemBrushes.MenuText;
      Rectangle rect = e.Bounds;
      MeasureItemShortcut(item, e.Graphics);
      // The shortcut text starts 45 pixels before the item's right edge.
      rect.Offset(e.Bounds.Width - 45, 0);
      e.Graphics.DrawString(text, Font, brush, rect, Painting.Sfs.LeftCenter);
    }


    public void DrawItem(object sender, DrawItemEventArgs e)
    {
      MenuItem item = (MenuItem)sender;
      Graphics g = e.Graphics;
      DrawBackground(g, item, e);
      DrawItemPicture(g, item, e);
      DrawItemString(g, item, e);
      DrawItemShortcut(g, item, e);
    }


    int MeasureItemString(MenuItem item, Graphics g)
    {
      // Widths round up to the next multiple of 10: 63.2 pixels gives 6.32, ceiling 7, result 70.
      return (int) Math.Ceiling(g.MeasureString(item.Text, Font).Width/10F) * 10;
    }


    int MeasureItemShortcut(MenuItem item, Graphics g)
    {
      string shortcut = ShortcutToString(item.Shortcut);
      if (shortcut.Length > 0)
      {
        SizeF size = g.MeasureString(shortcut, Font);
        return (int) Math.Ceiling(size.Width/10F) * 10;
      }
      return 0;
    }


    public void MeasureItem(object sender, MeasureItemEventArgs e)
    {
      MenuItem item = (MenuItem)sender;
      // The width holds the icon column, the caption and the 45 pixels where the shortcut starts.
      int width = TEXT_INDENT + Math.Max(MeasureItemShortcut(item, e.Graphics), 50);
      width += MeasureItemString(item, e.Graphics);
      // Every item gets the same 20-pixel height, whatever its text.
      e.ItemHeight = 20;
      e.ItemWidth = width;
    }


    string ShortcutToString(Shortcut shortcut)
    {
      string text = string.Empty;
      if (shortcut == Shortcut.None)
        return text;
      // Modifiers are found in the enum name and written in the fixed order Alt, Ctrl, Shift. For
      // example, CtrlShiftS becomes Ctrl+Shift+S once both names are removed, leaving S.
      string str = shortcut.ToString();
      int idx = str.IndexOf("Alt");
      if (idx >= 0)
      {
        text += "Alt+";
        str = str.Remove(idx, 3);
      }
      idx = str.IndexOf("Ctrl");
      if (idx >= 0)
      {
        text += "Ctrl+";
        str = str.Remove(idx, 4);
      }
      idx = str.IndexOf("Shift");
      if (idx >= 0)
      {
        text += "Shift+";
        str = str.Remove(idx, 5);
      }
      // After the modifiers are removed, a single character or a name starting with 'F' is kept;
      // any other longer name, such as "Del" or "Ins", gives way to its key's name, such as
      // "Delete" or "Insert".
      if (str.Length > 1 && str[0] != 'F')
        str = ((Keys)shortcut & Keys.KeyCode).ToString();
      text += str;
      return text;
    }
  }
}
