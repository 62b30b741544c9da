using System;
using System.Windows.Forms;
using System.Drawing;

namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// An interface for all virtual controls.
	/// </summary>
	public interface IVirtualControl : IVirtualObject
	{
		#region Properties

		/// <summary>
		/// This property returns true if nothing happens when you click on it.
		/// </summary>
		bool CancelSelect
		{ get; }
		#endregion

		#region Events

		/// <summary>
		/// Raised by VirtualOnClick or VirtualOnDoubleClick, which the hosting surface calls
		/// because a virtual control has no window of its own to receive input.
		/// </summary>
		event EventHandler VirtualClick;
		event EventHandler VirtualDoubleClick;

		/// <summary>
		/// Mouse coordinates arrive from the hoster; AreaRect is relative to that hoster.
		/// </summary>
		event MouseEventHandler VirtualMouseDown;
		event MouseEventHandler VirtualMouseUp;
		#endregion

		#region Event fire Methods

		void VirtualOnClick(EventArgs e);
		void VirtualOnDoubleClick(EventArgs e);

		void VirtualOnMouseDown(MouseEventArgs e);
		void VirtualOnMouseUp(MouseEventArgs e);
		void VirtualOnMouseMove(MouseEventArgs e);

		void VirtualOnMouseEnter(EventArgs e);
		void VirtualOnMouseLeave(EventArgs e);
		#endregion

		#region Other

		/// <summary>
		/// Lets the hoster end a press on this control without a mouse-up reaching it.
		/// </summary>
		void VirtualMouseReleased();

		/// <summary>
		/// Returns true if a point is in the virtualcontrol's area.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		bool PointInArea(Point pt);

		/// <summary>
		/// Called when the control has to draw itself.
		/// </summary>
		/// <param name="pe"></param>
		void VirtualDraw(VirtualControlDrawParams pe);

		/// <summary>
		/// Invalidates the controls drawing area.
		/// </summary>
		void VirtualInvalidate();
		#endregion
	}
}
