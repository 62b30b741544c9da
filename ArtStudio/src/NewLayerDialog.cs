/*
 * Shows a modal dialog for naming a new layer in tbLayerName and choosing an entry in the
 * tvFilters tree, where top-level nodes cannot be confirmed and nodes below them can. The expand
 * and collapse handlers swap a node's icon between the open and closed images, and AfterSelect
 * enables bnOk only for nodes below the top level. Confirming by bnOk or by double-clicking such a
 * node ends the dialog with DialogResult.OK. Code outside the form reaches the chosen node and
 * typed name through the public tvFilters and tbLayerName fields.
 */
using System;
using System.Windows.Forms;
using System.Resources;

namespace ArtStudio
{
    /// <summary>
    /// Summary description for NewLayerDialog.
    /// </summary>
    public partial class NewLayerDialog : System.Windows.Forms.Form
    {
        #region Controls
		/// <summary>
		/// Public, so code outside the form can add nodes and read SelectedNode after the dialog
		/// returns.
		/// </summary>
		public System.Windows.Forms.TreeView tvFilters;
        private System.Windows.Forms.ImageList imageList1;

		protected ResourceManager ResStrings;
        
        #endregion

        /// <summary>
        /// Tree node for one filter type; the tree shows Caption, and ToString returns it as well.
        /// </summary>
        public class FilterTypeItem : TreeNode
        {
            /// <summary>
            /// This field hides TreeNode.Name, so code holding the node typed as TreeNode reads the
            /// base property, which this constructor does not set.
            /// </summary>
            public string Name;
            public string Caption;
            public int Index;

            /// <summary>
            /// The caption becomes the node's Text through the base constructor and is also kept in
            /// Caption.
            /// </summary>
            public FilterTypeItem(string name, string caption, int index)
                : base(caption)
            {
                Name = name;
                Caption = caption;
                Index = index;

                // Image 2 is filtertype.png; setting both indexes keeps the icon the same when the
                // node is selected.
                this.SelectedImageIndex = 2;
                this.ImageIndex = 2;
            }

            public override String ToString()
            {
                return Caption;
            }
        }

        #region Form methods

        /// <summary>
        /// The manager is stored before InitializeComponent runs; the designer's own resources come
        /// from a separate ComponentResourceManager created inside InitializeComponent.
        /// </summary>
        public NewLayerDialog(ResourceManager manager)
		{
			//
			// Required for Windows Form Designer support
			//
            ResStrings = manager;
			InitializeComponent();
		}
        
        #endregion

        #region Windows Form Designer generated code
        private System.Windows.Forms.Label llLayerEffect;
		private System.Windows.Forms.Label llLayerName;
        
        /// <summary>
        /// Public, like tvFilters and bnOk, so code outside the form can read the typed name.
        /// </summary>
        public System.Windows.Forms.TextBox tbLayerName;
		private System.Windows.Forms.PictureBox pictureBox1;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// The OK button
		/// </summary>
		public System.Windows.Forms.Button bnOk;

		/// <summary>
		/// The cancel button
		/// </summary>
		private System.Windows.Forms.Button bnCancel;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
		#endregion

        #region Form methods
		/// <summary>
		/// Release the designer components
		/// </summary>
		private void ReleaseComponents()
		{
			// components is null only when disposal happens before InitializeComponent has
			// assigned it.
			if (components != null)
			{
				components.Dispose();
			}
		}
        #endregion

        /// <summary>
        /// Image keys 0, 1 and 2 are used by index in the expand, collapse and FilterTypeItem code,
        /// so keep this order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewLayerDialog));
            this.llLayerEffect = new System.Windows.Forms.Label();
            this.llLayerName = new System.Windows.Forms.Label();
            this.tbLayerName = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.bnOk = new System.Windows.Forms.Button();
            this.bnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tvFilters = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // llLayerEffect
            // 
            resources.ApplyResources(this.llLayerEffect, "llLayerEffect");
            this.llLayerEffect.Name = "llLayerEffect";
            // 
            // llLayerName
            // 
            resources.ApplyResources(this.llLayerName, "llLayerName");
            this.llLayerName.Name = "llLayerName";
            // 
            // tbLayerName
            // 
            this.tbLayerName.AcceptsReturn = true;
            this.tbLayerName.AcceptsTab = true;
            resources.ApplyResources(this.tbLayerName, "tbLayerName");
            this.tbLayerName.Name = "tbLayerName";
            this.tbLayerName.ShortcutsEnabled = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // bnOk
            // 
            resources.ApplyResources(this.bnOk, "bnOk");
            this.bnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bnOk.Name = "bnOk";
            this.bnOk.UseVisualStyleBackColor = true;
            // 
            // bnCancel
            // 
            resources.ApplyResources(this.bnCancel, "bnCancel");
            this.bnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bnCancel.Name = "bnCancel";
            this.bnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Name = "label2";
            // 
            // tvFilters
            // 
            resources.ApplyResources(this.tvFilters, "tvFilters");
            this.tvFilters.ImageList = this.imageList1;
            this.tvFilters.Name = "tvFilters";
            this.tvFilters.StateImageList = this.imageList1;
            this.tvFilters.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tvFilters_MouseDoubleClick);
            this.tvFilters.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvFilters_AfterCollapse);
            this.tvFilters.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvFilters_AfterSelect);
            this.tvFilters.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvFilters_AfterExpand);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "categoryopen.png");
            this.imageList1.Images.SetKeyName(1, "category.png");
            this.imageList1.Images.SetKeyName(2, "filtertype.png");
            // 
            // NewLayerDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvFilters);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bnCancel);
            this.Controls.Add(this.bnOk);
            this.Controls.Add(this.llLayerEffect);
            this.Controls.Add(this.llLayerName);
            this.Controls.Add(this.tbLayerName);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewLayerDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void cbLayerEffect_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void tvFilters_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // Image 1 is category.png, the closed-category icon.
            e.Node.ImageIndex = 1;
        }

        private void tvFilters_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Image 0 is categoryopen.png, the open-category icon.
            e.Node.ImageIndex = 0;
        }

        private void tvFilters_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only a filter type, below a category, can be confirmed.
            bnOk.Enabled = e.Node.Level != 0;
        }

        /// <summary>
        /// The test uses SelectedNode, not the node under the pointer, so a double-click anywhere
        /// in the tree confirms whatever lower-level node is already selected.
        /// </summary>
        private void tvFilters_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Top-level nodes never close the dialog; only nodes below them confirm a choice.
            if (tvFilters.SelectedNode != null && tvFilters.SelectedNode.Level != 0)
            {
                // The result is set to OK before closing, so the caller sees the same result as
                // with bnOk.
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the designer container
        /// throws; the container is touched only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ReleaseComponents();
                }
                finally
                {
					base.Dispose(disposing);
                }
            }
            else
            {
                // When not disposing, as from a finalizer, the designer container is left alone
                // and only the base form is released.
                base.Dispose(disposing);
            }
        }

    }
}
