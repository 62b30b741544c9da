namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// A virtual control that can host virtual children of its own.
	/// </summary>
	public interface IVirtualHosterControl : IVirtualControl, IVirtualHoster
	{
	}
}
