/*
 * Packs a window's width, height and maximized flag into one integer and back: width in bits 0–11,
 * height in bits 12–23, maximized in bit 24.
 */
namespace SpmEngine {
  public class FormState {
    public int Width;
    public int Height;
    public bool Maximized;

    public FormState(int width, int height, bool maximized) {
      Width = width;
      Height = height;
      Maximized = maximized;
    }
    public FormState(uint value) {
      Width = (int) value & 0xFFF;
      Height = (int) (value >> 12) & 0xFFF;
      Maximized = ((value & 0x1000000) != 0);
    }

    public int ToInt() {
      if (Maximized) {
        return 0x1000000;
      } else {
        // For example, 800 by 600 gives 0x320 | (0x258 << 12) = 0x258320, and sizes above 4095
        // lose their high bits. A maximized state keeps only the flag, so decoding it yields width
        // and height 0, which IsEmpty still treats as not empty.
        return((Width & 0xFFF) | ((Height & 0xFFF) << 12));
      }
    }

    public bool IsEmpty {
      get {
        return !Maximized && (Width <= 0 || Height <= 0);
      }
    }
  }
}
