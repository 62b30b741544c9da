/*
 * Owner-draws a list box of LayerItem rows. Each row has a gradient background, an optional layer
 * icon, the item text, and a box at the right edge that shows an eye when the item is visible. The
 * normal and selected backgrounds are pre-rendered as row-wide bitmaps on resize and drawn
 * unscaled in OnDrawItem. A click inside the box flips the item's Visible flag, repaints the row
 * and raises ItemVisbleChanged. DropIndex marks a row where a horizontal insertion line is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace Pelravik.Windows.Forms
{
    public class LayerItem
    {
        /// <summary>
        /// Text is what the row displays through ToString, and Visible decides whether the eye is
        /// drawn.
        /// </summary>
        public string Text = string.Empty;
        public bool Visible = true;
        public LayerItem(string text)
        {
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class VisibleEventArgs : EventArgs
    {
        public bool Visible;
        public int Index;

        public VisibleEventArgs(bool visible, int index)
        {
            Visible = visible;
            Index = index;
        }
    }

    public class LayerList : ListBox
    {
        Image m_LayerImage;
        Image m_EyeImage;
        Bitmap m_ImageBackNormal;
        Bitmap m_ImageBackSelected;
        #region Public Properties

        /// <summary>
        /// LayerImage is painted into the background bitmaps, so a new image appears only after
        /// they are rebuilt on the next resize.
        /// </summary>
        [global::System.ComponentModel.Category("Appearance")]
        public Image LayerImage
        {
            get { return m_LayerImage; }
            set { m_LayerImage = value; }
        }

        [global::System.ComponentModel.Category("Appearance")]
        public Image EyeImage
        {
            get { return m_EyeImage; }
            set { m_EyeImage = value; }
        }


        /// <summary>
        /// The constructor's value of -1 matches no row and draws no line. The setter repaints
        /// immediately.
        /// </summary>
        [global::System.ComponentModel.Category("Appearance")]
        public int DropIndex
        {
            get { return m_DropIndex; }
            set
            {
                m_DropIndex = value;
                Refresh();
            }
        }
        #endregion

        #region Public Events
        /// <summary>
        /// Raised after the flip with the item's new Visible value and its index.
        /// </summary>
        public event ItemVisibleChangedHandler ItemVisbleChanged;
        #endregion

        public LayerList()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.DrawMode = DrawMode.OwnerDrawFixed;
            // The background bitmaps, the 22-pixel icon and the 19-pixel box are all laid out for
            // this 25-pixel row height.
            this.ItemHeight = 25;
            m_DropIndex = -1;
        }


        int m_DropIndex;

        protected Bitmap CreateGradientBitmap(int Width, int Height, Color color1, Color color2)
        {
            Rectangle gradient_rectangle = new Rectangle(0, 0, Width, Height);
            Bitmap result = new Bitmap(Width, Height);
            Brush gradient_brush = new LinearGradientBrush(gradient_rectangle, color1, color2, LinearGradientMode.Vertical);
            Brush white = new SolidBrush(Color.White);
            Pen borderColor = new Pen(SystemColors.ControlDark);

            Graphics g = Graphics.FromImage(result);

            g.FillRectangle(gradient_brush, gradient_rectangle);
            // The box sits 23 pixels from the right edge and 3 from the top, 19 pixels square.
            // OnMouseClick hit-tests the same square, so both must change together; for a
            // 200-pixel-wide row it spans x 177 to 196.
            g.DrawRectangle(borderColor, Width - 23, 3, 19, 19);
            g.FillRectangle(white, Width - 22, 4, 17, 17);

            
            if (m_LayerImage != null)
            {
                g.DrawImage(m_LayerImage, 2, 2, 22,22);
            }
            // The lines at top and bottom separate adjacent rows.
            g.DrawLine(borderColor, 0, 0, Width, 0);
            g.DrawLine(borderColor, 0, Height - 1, Width, Height - 1);
            
            gradient_brush.Dispose();
            white.Dispose();
            borderColor.Dispose();
            g.Dispose();

            return result;

        }

        protected void RebuildBackGroundImages()
        {
            m_ImageBackNormal = CreateGradientBitmap(ClientSize.Width, ItemHeight, SystemColors.Menu, SystemColors.MenuBar);
            m_ImageBackSelected = CreateGradientBitmap(ClientSize.Width, ItemHeight, Color.LightSteelBlue, Color.SteelBlue);
            // The previous bitmaps are dropped without Dispose. These collections and the
            // finalizer wait let their native memory be freed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // A Bitmap cannot have zero width or height, so a collapsed control keeps its old
            // bitmaps.
            if (ClientSize.Width > 0 && ClientSize.Height > 0)
            {
                RebuildBackGroundImages();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {

            if (Items.Count == 0 || e.Index < 0)
            {
                return;
            }

            // Every item is expected to be a LayerItem, since it is used below without a null
            // check.
            LayerItem item = Items[e.Index] as LayerItem;

            Image image = (e.State & DrawItemState.Selected) == DrawItemState.Selected ? m_ImageBackSelected : m_ImageBackNormal;
            e.Graphics.DrawImageUnscaled(image, e.Bounds.X, e.Bounds.Y);

            if (m_EyeImage != null && item.Visible)
                e.Graphics.DrawImage(m_EyeImage, e.Bounds.Left + e.Bounds.Width - 21, e.Bounds.Top + 5, 16, 16);

            // The text starts 30 pixels in, past the icon at x 2 to 24, and stops 22 pixels short
            // of the right edge so it clears the box. WordEllipsis trims long names.
            Rectangle textRect = Rectangle.FromLTRB(e.Bounds.Left + 30, e.Bounds.Top, e.Bounds.Right - 22, e.Bounds.Bottom); 
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis;
            TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font, textRect, e.ForeColor, flags);

            if (e.Index == m_DropIndex && e.Index != SelectedIndex)
            {
                // The line goes on the side of the drop row away from the selected row. With row 1
                // selected and DropIndex 3 it runs along row 3's bottom; with row 5 selected it
                // runs along row 3's top.
                int y = SelectedIndex <= m_DropIndex ? e.Bounds.Bottom - 1 : e.Bounds.Top;
                e.Graphics.DrawLine(Pens.Black, e.Bounds.X, y, e.Bounds.Right, y);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            int index = IndexFromPoint(e.X, e.Y);
            if (index != -1)
            {
                Rectangle r = this.GetItemRectangle(index);
                // Offset moves the item rectangle right by its width minus 23 and down 3, so it
                // lands on the box drawn in CreateGradientBitmap.
                r.Offset(r.Width - 23, 3);
                r.Width = 19;
                r.Height = 19;
                if (r.Contains(e.X, e.Y))
                {
                    LayerItem item = Items[index] as LayerItem;
                    item.Visible = !item.Visible;
                    // The click was drawn before the flip, so the eye is repainted here.
                    Invalidate(GetItemRectangle(index));
                    if (ItemVisbleChanged != null)
                    {
                        ItemVisbleChanged(this, new VisibleEventArgs(item.Visible, index));
                    }
                }
            }
        }
    }
}
