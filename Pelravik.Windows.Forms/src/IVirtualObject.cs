using System;
using System.Drawing;

namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// An interface for all virtual controls.
	/// </summary>
	public interface IVirtualObject
	{
		/// <summary>
		/// Gets / Sets which Virtualhoster owns this object.
		/// </summary>
		IVirtualHoster HostOwner
		{ get; set; }

		/// <summary>
		/// Gets / Sets the rectangle were this control resides (relative to the Virtualhost).
		/// </summary>
		Rectangle AreaRect
		{ get; set; }


		/// <summary>
		/// Gets the controls rectangle (relative to the upper-left corner of the form/window
		/// it resides in).
		/// </summary>
		Rectangle AbsoluteRect
		{ get; }

		/// <summary>
		/// Gets the controls offset (relative to the upper-left corner of the form/window
		/// it resides in).
		/// </summary>
		Point AbsoluteOffset
		{ get; }

		/// <summary>
		/// Gets / Sets the controls width in pixels.
		/// </summary>
		int AreaWidth
		{ get; set; }

		/// <summary>
		/// Gets / Sets the controls height in pixels.
		/// </summary>
		int AreaHeight
		{ get; set; }

		/// <summary>
		/// gets / sets if this control is visible.
		/// </summary>
		bool Visible
		{ get; set; }

		/// <summary>
		/// Gets / Sets if this control is enabled (can produce events etc. if false it's a dead control).
		/// </summary>
		bool Enabled
		{ get; set; }

		/// <summary>
		/// Gets if the mouse is currently over the control.
		/// </summary>
		bool MouseOver
		{ get; }

		/// <summary>
		/// Gets / Sets an object stored in this object.
		/// </summary>
		Object Object
		{get; set; }
	}
}
