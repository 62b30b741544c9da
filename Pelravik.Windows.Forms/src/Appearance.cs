/*
 * Maps a control's enabled and highlighted state to colors taken from one process-wide visual
 * style. Appearance keeps that style statically, VisualStyle creates it lazily and Initialize
 * replaces it, and GetControlColors packs the chosen colors into a read-only ControlColors.
 */
using System.Drawing;
namespace Pelravik.Windows.Forms
{
	public class ControlColors
	{
		private Color colorFill;
		Color colorBack;
		Color colorLine;
		Color colorSlider;
		Color colorText;
		Color colorBorder;

		public Color ColorFill { get { return colorFill; } }
		public Color ColorBack { get { return colorBack; } }
		public Color ColorLine { get { return colorLine; } }
		public Color ColorSlider { get { return colorSlider; } }
		public Color ColorText { get { return colorText; } }
		public Color ColorBorder { get { return colorBorder; } }


		public ControlColors( Color ColorFill, Color ColorBack, Color ColorLine, Color ColorSlider, Color ColorText, Color ColorBorder )
		{
			colorFill = ColorFill;
			colorBack = ColorBack;
			colorLine = ColorLine;
			colorSlider = ColorSlider;
			colorText = ColorText;
			colorBorder = ColorBorder;
		}
	}

	class Appearance
	{
		static IVisualStyle g_VisualStyle;

		public static IVisualStyle VisualStyle
		{
			get
			{
				// A default style is made only on the first read when none is set; Initialize can
				// later replace it, even with null.
				if (g_VisualStyle == null)
				{
					g_VisualStyle = new PelravikVisualStyle();
				}

				return g_VisualStyle;
			}
		}

		public static void Initialize( IVisualStyle Style )
		{
			g_VisualStyle = Style;
		}

		/// <summary>
		/// Reads the static field directly, so a style must already be set by Initialize or by
		/// reading VisualStyle. Highlighting only matters while enabled.
		/// </summary>
		public static ControlColors GetControlColors( bool Enabled, bool Highlighted )
		{
			Color fill;
			Color fillDark;
			Color text;
			Color slider;
			Color border;
			Color back;

			if (Enabled)
			{
				fill = ( Highlighted ) ? g_VisualStyle.cHighlightedFill : g_VisualStyle.cNormalFill;
				fillDark = ( Highlighted ) ? g_VisualStyle.cHighlightedFillDark : g_VisualStyle.cNormalFillDark;
				text = ( Highlighted ) ? g_VisualStyle.cCaption : g_VisualStyle.cText;
				slider = g_VisualStyle.cSlider;
				border = g_VisualStyle.cBorder;
				back = g_VisualStyle.cBackground;
			}
			else
			{
				fill = g_VisualStyle.cDisabledFill;
				fillDark = g_VisualStyle.cDisabledFillDark;
				slider = Color.Black;
				text = g_VisualStyle.cDisabledText;
				border = g_VisualStyle.cDisabledBorder;
				back = g_VisualStyle.cDisabledBackground;
			}

			// The dark fill is passed third, so callers get it as ColorLine.
			return new ControlColors( fill, back, fillDark, slider, text, border );
		}
	}
}
