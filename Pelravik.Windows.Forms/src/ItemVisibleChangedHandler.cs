namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// Event handler for changing item visibility changes
	/// </summary>
	public delegate void ItemVisibleChangedHandler(object sender, VisibleEventArgs e);
}
