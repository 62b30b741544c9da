/*
 * Shows an HtmlDialog modally for a URL, polling until its document loads while pumping the
 * message loop, then returns the dialog's result. The single currentDialog field is shared by both
 * ShowHtml overloads and HideDialog, so calling HideDialog while the document is still loading
 * aborts the show.
 */
using System.Windows.Forms;
using Pelravik.Windows.Forms.Common;

namespace Pelravik.Windows.Forms
{
    public class HtmlDialogManager : Singleton<HtmlDialogManager>
    {
        HtmlDialog currentDialog;

        public HtmlDialogManager()
        {
        }
        
        public HtmlResult ShowHtml(IWin32Window Owner, string HtmlUrl, System.Drawing.Size MaximumSize)
        {
            HtmlResult result = new HtmlResult();
            // The result stays Cancel if HideDialog clears currentDialog during the load wait.
            result.Result = HtmlResultType.Cancel;

            currentDialog = new HtmlDialog(HtmlUrl);
            while (currentDialog != null && !currentDialog.WaitForDocumentLoaded(10))
            {
                // DoEvents keeps the UI responsive and lets handlers call HideDialog, which nulls
                // currentDialog and ends this loop.
                Application.DoEvents();
            }
            if (currentDialog != null)
            {
                currentDialog.MaximumSize = MaximumSize;
                currentDialog.ShowDialog(Owner);
                result = currentDialog.Result;
                // The result is read before the dialog is closed, disposed and cleared.
                HideDialog();
            }
            return result;
        }

        /// <summary>
        /// As in the overload above, HideDialog called during DoEvents ends the wait and returns
        /// Cancel.
        /// </summary>
        public HtmlResult ShowHtml(IWin32Window Owner, string HtmlUrl)
        {
            currentDialog = new HtmlDialog(HtmlUrl);
            while (currentDialog != null && !currentDialog.WaitForDocumentLoaded(10))
            {
                Application.DoEvents();
            }
            // Aborted during loading, so a new HtmlResult with empty Data is returned.
            if (currentDialog == null)
                return new HtmlResult();
            currentDialog.ShowDialog(Owner);
            HtmlResult result = currentDialog.Result;
            HideDialog();
            return result;
        }

        public void HideDialog()
        {
            if (currentDialog != null)
            {
                currentDialog.Close();
                currentDialog.Dispose();
                // The ShowHtml wait loops stop when they see this field become null.
                currentDialog = null;
            }
        }

    }
}
