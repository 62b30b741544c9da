/*
 * Builds a user control with a black, cross-cursor panel, a horizontal scroll bar along its
 * bottom, a vertical scroll bar along its right edge and a 17-pixel button in the corner between
 * them. InitializeComponent creates and anchors these children so the panel stretches and the bars
 * stay on their edges when the control is resized. The children are reachable through public
 * fields and matching properties. Mouse enter and leave events on the panel keep a flag saying
 * whether the pointer is over it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Pelravik.Windows.Forms
{
	public class ViewPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Set true by the panel's MouseEnter and false by its MouseLeave, and also writable
		/// through MouseOver.
		/// </summary>
		protected bool m_bMouseOver;
		private System.ComponentModel.IContainer components = null;
		public System.Windows.Forms.Panel plBox;
		public System.Windows.Forms.Button bnScroll;
		public System.Windows.Forms.HScrollBar sbH;
		public System.Windows.Forms.VScrollBar sbV;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.plBox = new System.Windows.Forms.Panel();
			this.bnScroll = new System.Windows.Forms.Button();
			this.sbH = new System.Windows.Forms.HScrollBar();
			this.sbV = new System.Windows.Forms.VScrollBar();
			this.SuspendLayout();
			// 
			// plBox
			// 
			this.plBox.Anchor =
				((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
				System.Windows.Forms.AnchorStyles.Left) |
				System.Windows.Forms.AnchorStyles.Right));
			this.plBox.BackColor = System.Drawing.Color.Black;
			this.plBox.Cursor = System.Windows.Forms.Cursors.Cross;
			this.plBox.Location = new System.Drawing.Point(0, 0);
			this.plBox.Name = "plBox";
			this.plBox.Size = new System.Drawing.Size(328, 293);
			this.plBox.TabIndex = 7;
			this.plBox.MouseLeave += new System.EventHandler(this.plBox_MouseLeave);
			this.plBox.MouseEnter += new System.EventHandler(this.plBox_MouseEnter);
			// 
			// bnScroll
			// 
			this.bnScroll.Anchor =
				((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bnScroll.Location = new System.Drawing.Point(328, 293);
			this.bnScroll.Name = "bnScroll";
			this.bnScroll.Size = new System.Drawing.Size(17, 17);
			this.bnScroll.TabIndex = 6;
			this.bnScroll.UseVisualStyleBackColor = true;
			// 
			// sbH
			// 
			this.sbH.Anchor =
				((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) |
				System.Windows.Forms.AnchorStyles.Right)));
			this.sbH.Location = new System.Drawing.Point(0, 293);
			this.sbH.Name = "sbH";
			this.sbH.Size = new System.Drawing.Size(328, 17);
			this.sbH.TabIndex = 5;
			// 
			// sbV
			// 
			this.sbV.Anchor =
				((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) |
				System.Windows.Forms.AnchorStyles.Right)));
			this.sbV.Location = new System.Drawing.Point(328, 0);
			this.sbV.Name = "sbV";
			this.sbV.Size = new System.Drawing.Size(17, 293);
			this.sbV.TabIndex = 4;
			// 
			// ViewPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.plBox);
			this.Controls.Add(this.bnScroll);
			this.Controls.Add(this.sbH);
			this.Controls.Add(this.sbV);
			this.Name = "ViewPanel";
			this.Size = new System.Drawing.Size(345, 310);
			this.ResumeLayout(false);
		}
		#endregion

		public ViewPanel()
		{
			//This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Custom properties
		/// <summary>
		/// Hidden from designer serialization, so the designer writes no code for it; the setter
		/// swaps only the field, leaving the old panel in Controls with its handlers.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden),
		 System.ComponentModel.Category("Appearance")]
		public System.Windows.Forms.Panel ViewBox
		{
			get
			{
				return plBox;
			}

			set
			{
				plBox = value;
			}
		}


		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden),
		 System.ComponentModel.Category("Appearance")]
		public System.Windows.Forms.VScrollBar VScrollBar
		{
			get
			{
				return sbV;
			}

			set
			{
				sbV = value;
			}
		}


		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden),
		 System.ComponentModel.Category("Appearance")]
		public System.Windows.Forms.HScrollBar HScrollBar
		{
			get
			{
				return sbH;
			}

			set
			{
				sbH = value;
			}
		}


		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden),
		 System.ComponentModel.Category("Appearance")]
		public System.Windows.Forms.Button ScrollButton
		{
			get
			{
				return bnScroll;
			}

			set
			{
				bnScroll = value;
			}
		}

		/// <summary>
		/// A value set here stays only until the panel's next enter or leave event overwrites it.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden),
		 System.ComponentModel.Category("Appearance")]
		public bool MouseOver
		{
			get
			{
				return m_bMouseOver;
			}

			set
			{
				m_bMouseOver = value;
			}
		}
		#endregion

		private void plBox_MouseEnter(object sender, System.EventArgs e)
		{
			m_bMouseOver = true;
		}

		private void plBox_MouseLeave(object sender, System.EventArgs e)
		{
			m_bMouseOver = false;
		}
	}
}
