/*
 * Carries a dialog's outcome kind and its string data, with Data starting empty rather than null.
 */
namespace Pelravik.Windows.Forms
{
    public class HtmlResult
    {
        public HtmlResultType Result;
        public string Data = string.Empty;

        public HtmlResult()
        {
        }

        private HtmlResult(HtmlResultType Result, string Data)
        {
            this.Result = Result;
            this.Data = Data;
        }
    }
}
