/*
 * Supplies the IVisualStyle colors. Most roles map to Windows system colors read at each access,
 * and a few use fixed colors such as an aqua slider and white text. Lighter and darker fills are
 * derived from a base fill through VirtualsUtils.DeltaColor, with offsets of 50, 25 and -25.
 */
using System.Drawing;

namespace Pelravik.Windows.Forms
{
    public sealed class PelravikVisualStyle : IVisualStyle
    {

        public Color cBackground { get { return SystemColors.Window; } }
        public Color cDisabledBackground { get { return SystemColors.Control; } }

        /// <summary>
        /// Both light variants and the dark variant start from cNormalFill, so changing it moves
        /// all four colors.
        /// </summary>
        public Color cLightLightFill { get { return VirtualsUtils.DeltaColor(this.cNormalFill, 50); } }
        public Color cLightFill { get { return VirtualsUtils.DeltaColor(this.cNormalFill, 25); } }
        public Color cNormalFill { get { return SystemColors.GradientInactiveCaption; } }
        public Color cNormalFillDark { get { return VirtualsUtils.DeltaColor(this.cNormalFill, -25); } }

        public Color cHighlightedFill { get { return SystemColors.Highlight; } }
        /// <summary>
        /// The highlighted and disabled fills use the same -25 offset for their dark variants as
        /// the normal fill.
        /// </summary>
        public Color cHighlightedFillDark { get { return VirtualsUtils.DeltaColor(this.cHighlightedFill, -25); } }

        public Color cDisabledFill { get { return System.Drawing.SystemColors.ControlLight; } }
        public Color cDisabledFillDark { get { return VirtualsUtils.DeltaColor(this.cDisabledFill, -25); } }

        public Color cSlider { get { return System.Drawing.Color.Aqua; } }
        public Color cSliderDisabled { get { return System.Drawing.Color.Black; } }

        public Color cCaption { get { return SystemColors.ActiveCaptionText; } }
        public Color cText { get { return Color.White; } }
        public Color cTextBorder { get { return SystemColors.Highlight; } }

        public Color cDisabledText { get { return SystemColors.GrayText; } }
        public Color cDisabledCaption { get { return SystemColors.ControlDark; } }

        public Color cBorder { get { return SystemColors.Highlight; } }
        public Color cDisabledBorder { get { return SystemColors.ControlDark; } }

        public Color cToolFormBorder { get { return Color.Black; } }
    }
}
