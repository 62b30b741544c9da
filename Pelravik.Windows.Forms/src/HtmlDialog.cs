/*
 * Shows a local HTML page in a fixed dialog and turns clicks on certain links into an HtmlResult
 * instead of following them. The constructor navigates to a path under the application's startup
 * folder. OnNavigating stores the chosen command in m_Result and closes the dialog with OK.
 * OnDocumentCompleted fits the form to each loaded page, centers it and sets m_LoadedEvent, which
 * WaitForDocumentLoaded lets another thread wait on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace Pelravik.Windows.Forms
{
    public class HtmlDialog : Form
    {
        internal HtmlDialog()
        {
            InitializeComponent();
        }

        public HtmlDialog(string strUrl)
        {
            InitializeComponent();
            m_Result = new HtmlResult();
            m_LoadedEvent = new ManualResetEvent(false);

            webBrowser.Navigate(Path.Combine(Application.StartupPath, strUrl));
        }

        private Dictionary<Uri, Size> m_SizesCache = new Dictionary<Uri, Size>();

        private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Navigation is cancelled by default and only the unmatched branch lets it go ahead.
            // The constructor's own page also passes through here, so it loads unless its file
            // name is one of the commands.
            e.Cancel = true;

            // Only the last path segment is kept, so a link ending in /open matches "open"
            // whatever folder precedes it.
            string strPage = Path.GetFileName(e.Url.LocalPath);

            if (strPage == "new") m_Result.Result = HtmlResultType.NewProject;
            else if (strPage == "open") m_Result.Result = HtmlResultType.OpenProject;
            else if (strPage == "website") m_Result.Result = HtmlResultType.Navigate;
            // The sample's data follows a '#', which the Url keeps apart as its fragment.
            else if ((strPage + e.Url.Fragment).Split('#') is string[] parts && parts.Length == 2 && parts[0] == "sample")
            {
                // A link to sample#demo gives the parts "sample" and "demo". A second '#' in the
                // data makes three parts, and the link is then not matched.
                m_Result.Result = HtmlResultType.OpenSampleProject;
                m_Result.Data = parts[1];
            }
            else e.Cancel = false;

            // Setting DialogResult on a dialog shown modally closes it, so the caller reads Result
            // after ShowDialog returns.
            if (e.Cancel) DialogResult = DialogResult.OK;
            
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (webBrowser.Document.Body.InnerHtml != null)
            {
                this.Text = webBrowser.DocumentTitle;

                // The first load of a URL measures the page, and later loads of that URL reuse the
                // cached size.
                if(!m_SizesCache.TryGetValue(webBrowser.Document.Url, out Size size))
                {
                    size = webBrowser.Document.Body.ScrollRectangle.Size;
                    // The scroll size is the client area the page needs, so the frame's extra
                    // width and height are added. A 400×300 page in a frame adding 16 and 39 gives
                    // a 416×339 form.
                    size.Width += this.Size.Width - this.ClientSize.Width;
                    size.Height += this.Size.Height - this.ClientSize.Height;
                    
                    m_SizesCache.Add(webBrowser.Document.Url, size);
                }

                this.Size = size;
                // If the form ends up at a size other than the one requested, the page no longer
                // fits, so scroll bars are enabled and width is added for them.
                if(this.Size != size)
                {
                    webBrowser.ScrollBarsEnabled = true;
                    this.Width += 2 * SystemInformation.VerticalScrollBarWidth;
                }
                else
                {
                    webBrowser.ScrollBarsEnabled = false;
                }

                this.Left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
                this.Top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;

                // A ManualResetEvent stays set, so every later wait returns true at once.
                m_LoadedEvent.Set();
               
            }
        }

        public HtmlResult Result { get => m_Result; }

        private HtmlResult m_Result;
        private ManualResetEvent m_LoadedEvent;

        /// <summary>
        /// Returns false if no page has finished loading within msInterval milliseconds.
        /// </summary>
        public bool WaitForDocumentLoaded(int msInterval) =>
            m_LoadedEvent.WaitOne(msInterval, false);

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (m_LoadedEvent != null))
            {
                m_LoadedEvent.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.Margin = new System.Windows.Forms.Padding(0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(196, 106);
            this.webBrowser.TabIndex = 1;
            this.webBrowser.Url = new System.Uri("", System.UriKind.Relative);
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnNavigating);
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
            // 
            // HtmlDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(196, 106);
            this.Controls.Add(this.webBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HtmlDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "HtmlDialog";
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private WebBrowser webBrowser;

        #endregion Codice generato da Progettazione Windows Form

    }
}
