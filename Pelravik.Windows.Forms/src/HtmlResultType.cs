namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// The type of a html result.
	/// </summary>
	public enum HtmlResultType
	{
		/// <summary>
		/// Nothing was done.
		/// </summary>
		Cancel,
		/// <summary>
		/// A new project was opened.
		/// </summary>
		NewProject,
		/// <summary>
		/// A project was opened.
		/// </summary>
		OpenProject,
		/// <summary>
		/// A sample project was opened.
		/// </summary>
		OpenSampleProject,
		/// <summary>
		/// The html control navigated to a new page.
		/// </summary>
		Navigate,
	}
}
