/*
 * Shared drawing resources reached through static fields of Painting: fonts, string formats,
 * embedded images, colors, pens and brushes. Colors is a singleton that StorePens and StoreBrushes
 * read directly through StoreColors.Instance while they are constructed, so they do not depend on
 * the order of Painting's initializers. Images and the icon load lazily from manifest resources on
 * first access and are cached afterwards. A missing resource yields null.
 */
namespace SpmGuiExe
{
	using System.Drawing;
	using System.Reflection;
	using System.IO;
	using System.Windows.Forms;

	internal class Painting
	{
		/// <summary>
		/// Painting holds only static members, so it cannot be instantiated.
		/// </summary>
		private Painting()
		{
		}

		/// <summary>
		/// Shared, writable scale value that starts at 1.
		/// </summary>
		public static decimal ScaleFactor = 1;

		public static readonly StoreFonts Fonts = new StoreFonts();
		public static readonly StoreSfs Sfs = new StoreSfs();
		public static readonly StoreImages Images = new StoreImages();
		public static readonly StoreColors Colors = StoreColors.Instance;
		public static readonly StorePens Pens = new StorePens();
		public static readonly StoreBrushes Brushes = new StoreBrushes();
	}

	/// <summary>
	/// Each font is created once per instance, and Painting holds a single instance. Sizes are in
	/// points, which is the Font constructor's default unit.
	/// </summary>
	internal class StoreFonts
	{
		public readonly Font ObjectTitle = new Font("Tahoma", 14.25F, FontStyle.Bold);
		public readonly Font Tahoma10Bold = new Font("Tahoma", 10.25F, FontStyle.Bold);
		public readonly Font Tahoma10 = new Font("Tahoma", 10);
		public readonly Font Tahoma8Italic = new Font("Tahoma", 8.25F, FontStyle.Italic);
		public readonly Font Tahoma8Bold = new Font("Tahoma", 8.25F, FontStyle.Bold);
		public readonly Font Tahoma8 = new Font("Tahoma", 8.25F);
		public readonly Font Georgia10Bold = new Font("Georgia", 10.25F, FontStyle.Bold);
	}

	/// <summary>
	/// Text layouts used when drawing strings. Each field is created once in the constructor.
	/// </summary>
	internal class StoreSfs
	{
		public readonly StringFormat LeftCenter;
		public readonly StringFormat CenterCenter;
		public readonly StringFormat LeftBottom;
		public readonly StringFormat LeftCenterTrimmed;
		public readonly StringFormat CenterTop;

		public StoreSfs()
		{
			// Centered both ways on a single line, with an ellipsis when the text does not fit.
			CenterCenter = new StringFormat();
			CenterCenter.Trimming = StringTrimming.EllipsisCharacter;
			CenterCenter.LineAlignment = StringAlignment.Center;
			CenterCenter.Alignment = StringAlignment.Center;
			CenterCenter.FormatFlags = StringFormatFlags.NoWrap;

			// Like LeftCenter, which also shows the hotkey prefix, so "&" underlines the following
			// character instead of being drawn.
			LeftCenter = new StringFormat();
			LeftCenter.LineAlignment = StringAlignment.Center;
			LeftCenter.Alignment = StringAlignment.Near;
			LeftCenter.Trimming = StringTrimming.EllipsisCharacter;
			LeftCenter.FormatFlags = StringFormatFlags.NoWrap;
			LeftCenter.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

			// Bottom-aligned with default near horizontal alignment. Wrapping is allowed.
			LeftBottom = new StringFormat();
			LeftBottom.LineAlignment = StringAlignment.Far;

			// Same layout as LeftCenter, but with the default hotkey setting, so "&" is drawn as a
			// literal character.
			LeftCenterTrimmed = new StringFormat();
			LeftCenterTrimmed.LineAlignment = StringAlignment.Center;
			LeftCenterTrimmed.Trimming = StringTrimming.EllipsisCharacter;
			LeftCenterTrimmed.FormatFlags = StringFormatFlags.NoWrap;

			// Horizontally centered, with the default top line alignment, and the text may wrap.
			CenterTop = new StringFormat();
			CenterTop.Alignment = StringAlignment.Center;
		}
	}

	/// <summary>
	/// Each property loads its resource on first read and caches the result. Resource names are the
	/// default namespace followed by the folder and file name, joined with dots.
	/// </summary>
	internal class StoreImages
	{
		private Image _FgActive = null;
		public Image FgActive
		{
			get
			{
				// A null result is not cached, so a missing resource is looked up again on every
				// access.
				if (this._FgActive == null)
					this._FgActive = this.get_image("SpmGuiExe.Images.fg_selected.png");
				return this._FgActive;
			}
		}

		private Image _FgInactive = null;
		public Image FgInactive
		{
			get
			{
				if (this._FgInactive == null)
					this._FgInactive = this.get_image("SpmGuiExe.Images.fg.png");
				return this._FgInactive;
			}
		}

		private Image _TableBarTop = null;
		public Image TableBarTop
		{
			get
			{
				if (this._TableBarTop == null)
					this._TableBarTop = this.get_image("SpmGuiExe.Images.bar_top.png");
				return this._TableBarTop;
			}
		}

		private Image _TableBarTopActive = null;
		public Image TableBarTopActive
		{
			get
			{
				if (this._TableBarTopActive == null)
					this._TableBarTopActive = this.get_image("SpmGuiExe.Images.bar_top_selected.png");
				return this._TableBarTopActive;
			}
		}

		private Image _FuncMarks = null;
		public Image FuncMarks
		{
			get
			{
				if (this._FuncMarks == null)
					this._FuncMarks = this.get_image("SpmGuiExe.Images.function_type.png");
				return this._FuncMarks;
			}
		}

		private Image _WinHeader = null;
		public Image WinHeader
		{
			get
			{
				if (this._WinHeader == null)
					this._WinHeader = this.get_image("SpmGuiExe.Images.window_title.png");
				return this._WinHeader;
			}
		}

		private Image _WinHeaderActive = null;
		public Image WinHeaderActive
		{
			get
			{
				if (this._WinHeaderActive == null)
					this._WinHeaderActive = this.get_image("SpmGuiExe.Images.window_title_active.png");
				return this._WinHeaderActive;
			}
		}

		private Image _ObjHeader = null;
		public Image ObjHeader
		{
			get
			{
				if (this._ObjHeader == null)
					this._ObjHeader = this.get_image("SpmGuiExe.Images.object_header.png");
				return this._ObjHeader;
			}
		}

		private Image _ArrowForward = null;
		public Image ArrowForward
		{
			get
			{
				if (this._ArrowForward == null)
					this._ArrowForward = this.get_image("SpmGuiExe.Images.arrow-forward_24.gif");
				return this._ArrowForward;
			}
		}

		private Image _AnimationConnect = null;
		internal Image AnimationConnect
		{
			get
			{
				if (this._AnimationConnect == null)
					this._AnimationConnect = this.get_image("SpmGuiExe.Images.AnimationConnect.gif");
				return this._AnimationConnect;
			}
		}

		private Image _AnimationConnectFirstFrame = null;
		internal Image AnimationConnectFirstFrame
		{
			get
			{
				if (this._AnimationConnectFirstFrame == null)
					this._AnimationConnectFirstFrame = this.get_image("SpmGuiExe.Images.AnimationConnectFirstFrame.gif");
				return this._AnimationConnectFirstFrame;
			}
		}

		private Icon _MainIcon = null;
		public Icon MainIcon
		{
			get
			{
				if (this._MainIcon == null)
					this._MainIcon = this.get_icon("SpmGuiExe.main.ico", 48);
				return this._MainIcon;
			}
		}

		/// <summary>
		/// The stream is left open, because Image.FromStream needs it for the lifetime of the
		/// image.
		/// </summary>
		private Image get_image(string resourceName)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			if (stream == null) return null;
			else return Image.FromStream(stream);
		}

		/// <summary>
		/// Requests a 48 by 48 icon; the Icon constructor picks the closest size stored in the
		/// file.
		/// </summary>
		private Icon get_icon(string resourceName, int size)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			if (stream == null) return null;
			return new Icon(stream, size, size);
		}
	}

	/// <summary>
	/// Single shared palette. The private constructor means Instance is the only object.
	/// </summary>
	internal class StoreColors
	{
		public readonly System.Drawing.Color Link = Color.FromArgb(210, 133, 0);
		public readonly System.Drawing.Color Fg = Color.FromArgb(193, 194, 211);
		public readonly System.Drawing.Color Back = Color.FromArgb(242, 242, 242);
		public readonly System.Drawing.Color TableBar = Color.FromArgb(220, 227, 236);
		public readonly System.Drawing.Color TableBarBorder = Color.FromArgb(94, 109, 131);
		public readonly System.Drawing.Color TableBarActive = Color.FromArgb(251, 231, 160);
		public readonly System.Drawing.Color Selection = Color.FromArgb(255, 233, 156);
		public readonly System.Drawing.Color SelectionInactive = Color.FromArgb(255, 239, 195);
		public readonly System.Drawing.Color ForeGray = Color.FromArgb(79, 78, 89);
		public readonly System.Drawing.Color Fonts = Color.FromArgb(58, 58, 55);
		public readonly System.Drawing.Color FormFont = Color.FromArgb(77, 76, 76);
		public readonly System.Drawing.Color FuncHorLines = Color.FromArgb(208, 205, 205);
		public readonly System.Drawing.Color FuncVertLines = Color.FromArgb(154, 154, 154);

		private StoreColors()
		{
		}

		public static readonly StoreColors Instance = new StoreColors();
	}

	/// <summary>
	/// Pens are built once from the shared palette and are never disposed here.
	/// </summary>
	internal class StorePens
	{
		public readonly Pen TableBarBorder;
		public readonly Pen FuncHor, FuncVertDot;
		public readonly Pen LinkDash;
		public readonly Pen Link;

		public StorePens()
		{
			StoreColors colors = StoreColors.Instance;

			TableBarBorder = new Pen(colors.TableBarBorder);

			FuncHor = new Pen(colors.FuncHorLines);
			FuncVertDot = new Pen(colors.FuncVertLines);
			// Dotted pen for the vertical lines.
			FuncVertDot.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;

			LinkDash = new Pen(colors.Link);
			// Dashed variant of the link pen; Link below is its solid form.
			LinkDash.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

			Link = new Pen(colors.Link);
		}
	}

	internal class StoreBrushes
	{
		/// <summary>
		/// This static field is initialized before any instance field initializer below runs, so
		/// the brushes can read it.
		/// </summary>
		private static readonly StoreColors Colors = StoreColors.Instance;

		public readonly Brush Fg = new SolidBrush(Colors.Fg);
		public readonly Brush DiagBackBrush = new SolidBrush(Colors.Back);
		public readonly Brush DiagFontBrush = new SolidBrush(Colors.Fonts);
		public readonly Brush TableBar = new SolidBrush(Colors.TableBar);
		public readonly Brush TableBarActive = new SolidBrush(Colors.TableBarActive);
		public readonly Brush Selection = new SolidBrush(Colors.Selection);
		public readonly Brush SelectionInactive = new SolidBrush(Colors.SelectionInactive);
		public readonly Brush ForeGray = new SolidBrush(Colors.ForeGray);
		public readonly Brush Link = new SolidBrush(Colors.Link);
	}
}
