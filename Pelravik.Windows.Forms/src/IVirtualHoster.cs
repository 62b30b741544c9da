using System.Drawing;

namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// An interface for all virtual hosting controls.
	/// </summary>
	public interface IVirtualHoster : IVirtualObject
	{
		#region Methods

		/// <summary>
		/// Registers another control.
		/// </summary>
		/// <param name="_control"></param>
		void Register(IVirtualHosterControl _control);

		/// <summary>
		/// Unregisters a control.
		/// </summary>
		/// <param name="_control"></param>
		void Unregister(IVirtualHosterControl _control);

		/// <summary>
		/// Invalidates a registered control.
		/// </summary>
		/// <param name="_control"></param>
		void VirtualInvalidate(IVirtualHosterControl _control);

		/// <summary>
		/// Invalidates the virtual host.
		/// </summary>
		/// <param name="relative_rectangle"></param>
		void VirtualInvalidate(Rectangle relative_rectangle);

		#endregion
	}
}
