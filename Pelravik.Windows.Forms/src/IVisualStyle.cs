using System.Drawing;

namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// Defines all colors for a specific style of window elements.
	/// </summary>
	public interface IVisualStyle
	{
		#region Styling Colors

		/// <summary>
		/// Gets the background color.
		/// </summary>
		Color cBackground
		{get; }

		/// <summary>
		/// Gets the disabled background color.
		/// </summary>
		Color cDisabledBackground
		{get; }

		/// <summary>
		/// Gets the light-light fill color.
		/// </summary>
		Color cLightLightFill
		{ get; }

		/// <summary>
		/// Gets the light fill color.
		/// </summary>
		Color cLightFill
		{ get; }

		/// <summary>
		/// Gets the normal fill color.
		/// </summary>
		Color cNormalFill
		{ get; }

		/// <summary>
		/// Gets the normal fill dark color.
		/// </summary>
		Color cNormalFillDark
		{ get; }

		/// <summary>
		/// Gets the highlighted fill color.
		/// </summary>
		Color cHighlightedFill
		{ get; }

		/// <summary>
		/// Gets the highlighted fill dark color.
		/// </summary>
		Color cHighlightedFillDark
		{ get; }

		/// <summary>
		/// Gets the disabled fill color.
		/// </summary>
		Color cDisabledFill
		{ get; }

		/// <summary>
		/// Gets the disabled fill dark color.
		/// </summary>
		Color cDisabledFillDark
		{ get; }

		/// <summary>
		/// Gets the slider color.
		/// </summary>
		Color cSlider
		{ get; }

		/// <summary>
		/// Gets the disabled slider color.
		/// </summary>
		Color cSliderDisabled
		{ get; }

		/// <summary>
		/// Gets the caption color.
		/// </summary>
		Color cCaption
		{ get; }

		/// <summary>
		/// Gets the text color.
		/// </summary>
		Color cText
		{ get; }

		/// <summary>
		/// The color of the border around the text.
		/// </summary>
		Color cTextBorder
		{ get; }

		/// <summary>
		/// Gets the disabled text color.
		/// </summary>
		Color cDisabledText
		{ get; }

		/// <summary>
		/// Gets the disabled caption color.
		/// </summary>
		Color cDisabledCaption
		{ get; }

		/// <summary>
		/// Gets the border color.
		/// </summary>
		Color cBorder
		{ get; }

		/// <summary>
		/// Gets the disabled border color.
		/// </summary>
		Color cDisabledBorder
		{ get; }

		/// <summary>
		/// Gets the ToolForm border color.
		/// </summary>
		Color cToolFormBorder
		{ get; }

		#endregion
	}
}
