/*
 * Shows a color as a clickable swatch. Clicking opens the standard color dialog, preset to the
 * current color. On OK the pick is stored in Value, which raises ValueChanged and repaints.
 * Mouse-down and mouse-up set a pressed flag that only changes how the border is drawn. Text is
 * drawn in a color that contrasts with the fill.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Pelravik.Windows.Forms
{
	public class ColorButton : Control
	{
		private bool m_bPressed       = false;
        private bool m_bMouseAtControl = false;

		public event System.EventHandler ValueChanged;

        private Color m_Value = Color.Black;
        [Description("Current color"), Category("Preferences")]
		public Color Value
		{
			set 
			{
				// Assigning the same color does nothing, so ValueChanged fires only on a real
				// change, and it fires before the repaint is queued.
				if ( value != m_Value )
				{
					m_Value = value;
					if ( ValueChanged != null )
						ValueChanged( this, EventArgs.Empty );
					this.Invalidate();
				}
			}
			get { return m_Value; }
		}

		private Rectangle m_rWorkingArea = new Rectangle( 0, 0, 0, 0 );

		public ColorButton() 
		{
			// Painting happens only in OnPaint on a double-buffered surface, and ResizeRedraw
			// repaints the whole control on any size change.
			SetStyle( ControlStyles.AllPaintingInWmPaint, true);
			SetStyle( ControlStyles.DoubleBuffer, true);
			SetStyle( ControlStyles.Selectable, true);
			SetStyle( ControlStyles.ResizeRedraw, true);
		}

		private void DrawText( Graphics g, String Text, Rectangle Rect, System.Windows.Forms.HorizontalAlignment align, int Delta )
		{
			SizeF Size = g.MeasureString( Text, this.Font );
			int TextX = Rect.X, TextY = Rect.Y + (int)(Rect.Height/2-Size.Height/2);
			switch ( align )
			{
				case System.Windows.Forms.HorizontalAlignment.Right:
					TextX = (int)(Rect.Right - Size.Width);
					break;
				case System.Windows.Forms.HorizontalAlignment.Center:
					TextX = Rect.X + (int)(Rect.Width/2-Size.Width/2);
					break;
			}
			g.DrawString( Text, this.Font,new SolidBrush(VirtualsUtils.ContrastColor(m_Value)), TextX-Delta, TextY-Delta );
		}

		private void SetPressed( bool value )
		{
			// Only a real change of the flag queues a repaint.
			if ( value != m_bPressed )
			{
				m_bPressed = value;
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if ( MouseButtons.Left == e.Button )
			{
				SetPressed( true );
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Releasing any mouse button clears the pressed look, not only the left one.
			SetPressed( false );
			base.OnMouseUp (e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_bMouseAtControl = false;
			base.OnMouseLeave (e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_bMouseAtControl = true;
			base.OnMouseEnter (e);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick (e);
			// The dialog is disposed after use. On Cancel, Value is left alone and no event fires.
			using ( ColorDialog cd = new ColorDialog() )
			{
				cd.Color = this.Value;
				if ( DialogResult.OK == cd.ShowDialog( this ) )
				{
					this.Value = cd.Color;
				}
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			Invalidate();
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			base.OnSystemColorsChanged (e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			// A disabled button shows the theme's disabled fill instead of its color, and the text
			// contrast below is computed from whichever fill is drawn.
			Color Col = this.Enabled ? m_Value : Appearance.VisualStyle.cDisabledFill;
			Brush DrawBrush = new SolidBrush( Col );
			// The fill is inset one pixel on each side so the border drawn next frames it.
			pe.Graphics.FillRectangle( DrawBrush, 1, 1, Width - 2, Height - 2 );
			DrawBrush.Dispose();
			if ( this.Enabled )
			{
				// The focused control gets the system highlight color as its border.
				Color BoundColor = (this.Focused ? SystemColors.Highlight : Appearance.VisualStyle.cBorder);
				VirtualsUtils.DrawButtonBorder( pe.Graphics, 
					BoundColor,
					Width, Height, m_bPressed );
			}
			else
				using (Pen BorderPen = new Pen( Appearance.VisualStyle.cBorder))
					pe.Graphics.DrawRectangle( BorderPen, 0, 0, Width - 1, Height - 1 );
			TextRenderer.DrawText( pe.Graphics, this.Text, this.Font, 
				this.ClientRectangle, 
				VirtualsUtils.ContrastColor( Col ),
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter );
			base.OnPaint (pe);
		}
	}
}
