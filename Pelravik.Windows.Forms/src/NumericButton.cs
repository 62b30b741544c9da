/*
 * Implements a numeric control whose value is changed by dragging the mouse sideways, by the arrow
 * keys, or by typing into an embedded NumericEdit opened by double-click or Return. The position
 * m_dPos is clamped to Minimum and Maximum and rounded to DecimalDigits. A step counter
 * m_totalPixels mirrors it as position divided by Increment. Dragging moves the counter and
 * derives the position from it, while keys, the editor and the Value setter set the position and
 * then resync the counter. During a drag the cursor is hidden and wrapped at the screen's
 * working-area edges, and painting uses cached gradient and stripe bitmaps rebuilt on resize.
 */
#region UsingClauses
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
#endregion

namespace Pelravik.Windows.Forms
{
    public class NumericButton: Control
    {
        /// <summary>
        /// Win32 dialog-code query and the flag that tells the dialog manager to deliver arrow keys
        /// to this control; both are used in WndProc.
        /// </summary>
        private const int WM_GETDLGCODE = 0x87;
        private const int DLGC_WANTARROWS = 0x1;

        /// <summary>
        /// Range and current position; m_dPos is kept inside [m_dMin, m_dMax] by every setter and
        /// key or drag path.
        /// </summary>
        private double m_dMin = 0, m_dMax = 100, m_dPos = 0;
        private double m_dIncrement = 1;
        /// <summary>
        /// Height in pixels of the striped strip drawn while sliding, and also the repeat period of
        /// its stripes; m_BaseLineWidth is how many 1-pixel diagonal lines make up each stripe.
        /// </summary>
        private int m_BaseHeight = 6;
        private int m_BaseLineWidth = 4;

        private string m_sPostfix = string.Empty;
        private int m_iDecimalDigits = 0;
        private bool m_bCenteredText = false;
        /// <summary>
        /// m_bSliding turns on at the first nonzero horizontal move with the left button held and
        /// off on release or disable; it selects the pressed background and the stripe strip.
        /// </summary>
        private bool m_bSliding = false;
        /// <summary>
        /// Set when Escape cancels an edit, so that one following editor value change is ignored.
        /// </summary>
        private bool m_bEditCanceled = false;

        /// <summary>
        /// Exponent applied to fast mouse moves in OnMouseMove; larger values make quick drags jump
        /// further.
        /// </summary>
        private float m_fReactivePower = 3f;

        /// <summary>
        /// Last step counter value that triggered a repaint, compared in OnMouseMove to skip
        /// redundant Invalidate calls.
        /// </summary>
        private int m_iSliderLeft;
        /// <summary>
        /// Position saved when the editor opens, restored on Escape.
        /// </summary>
        private decimal m_dcPositionWas;

        /// <summary>
        /// Screen position of the press, restored on release when no drag happened.
        /// </summary>
        private Point m_ptCursorWas = new Point(0, 0);
        /// <summary>
        /// m_lastX is the client X of the previous mouse event; m_totalPixels is the step counter
        /// whose value times Increment gives the drag position.
        /// </summary>
        private int m_lastX;
        private int m_totalPixels;
        /// <summary>
        /// Working area of the screen under the cursor, used as the wrap boundary while dragging.
        /// </summary>
        private Rectangle m_rWorkingArea = new Rectangle(0, 0, 0, 0);

        private Bitmap m_BackNormal = null;
        private Bitmap m_BackPressed = null;
        private Bitmap m_BaseBitmap = null;

        private NumericEdit m_udEdit;

        #region PublicStuff

        /// <summary>
        /// Value postfix
        /// </summary>
        [Category("Preferences"),DefaultValue(""), Description("Custom postfix")]
        public string Postfix
        {
            get
            {
                return m_sPostfix;
            }
            set
            {
                // Only a real change triggers a repaint.
                if (value != m_sPostfix)
                {
                    m_sPostfix = value;
                    Invalidate();
                }
            }
        }

        [Category("Preferences"), DefaultValue(0), Description("Slider button width")]
        public int DecimalDigits
        {
            get
            {
                return m_iDecimalDigits;
            }
            set
            {
                // Values outside 0..5 are ignored, though the control still repaints.
                if (value >= 0 && value <= 5 && value != m_iDecimalDigits)
                {
                    // The editor gets the same number of decimal places, then Minimum, Maximum and
                    // Value are reassigned so the stored numbers are re-rounded to the new
                    // precision, in that order so the position is clamped against the updated
                    // range.
                    m_iDecimalDigits = m_udEdit.DecimalPlaces = value;

                    Minimum = (float)Math.Round(m_dMin, m_iDecimalDigits);
                    Maximum = (float)Math.Round(m_dMax, m_iDecimalDigits);
                    Value = (float)Math.Round(m_dPos, m_iDecimalDigits);
                }
                
                Invalidate();
            }
        }

        /// <summary>
        /// Left border of sliding
        /// </summary>
        [AmbientValue(0.0), Category("Preferences"),Description("Left border of slider")]
        public double Minimum
        {
            get { return m_dMin;}
            set
            {
                // A minimum above the current maximum is lowered to it; the rounded result is
                // pushed to the editor and the current position is re-clamped, which may raise
                // ValueChanged.
                m_dMin = value;
                
                if (m_dMin > m_dMax)
                    m_dMin = m_dMax;

                m_dMin = Math.Round(m_dMin, m_iDecimalDigits);
                m_udEdit.Minimum = (decimal)m_dMin;
                InternalChangeValue(m_dPos);
            }
        }

        /// <summary>
        /// Right border of sliding
        /// </summary>
        [Category("Preferences"), AmbientValue(100.0), Description("Right border of slider")]
        public double Maximum
        {
            get { return m_dMax; }
            set
            {
                // Mirrors Minimum: a maximum below the minimum is raised to it, then rounded,
                // copied to the editor and the position re-clamped.
                m_dMax = value;
                
                if (m_dMax < m_dMin)
                    m_dMax = m_dMin;
                
                m_dMax = Math.Round(m_dMax, m_iDecimalDigits);
                m_udEdit.Maximum = (decimal)m_dMax;
                InternalChangeValue(m_dPos);
            }
        }

        /// <summary>
        /// Value
        /// </summary>
        [Category("Preferences"), DefaultValue(0.0), Description("Current value")]
        public double Value
        {
            // Returned rounded to DecimalDigits and narrowed to float.
            get { return InternalToExternal(m_dPos); }
            set
            {
                double dWas = m_dPos;
                // SetSliderPosition clamps the rounded value to the range without raising events
                // and recomputes the step counter; the event is raised here instead.
                SetSliderPosition(Math.Round(value,m_iDecimalDigits));
                CheckParams();

                Invalidate();
                // The previous position is compared with the stored one, after rounding and clamping.
                if ( dWas != m_dPos && ValueChanged != null )
                        ValueChanged(this, EventArgs.Empty);
                
            }
        }

        [Category("Preferences"),DefaultValue(1.0), Description("Slider position increment/decrement per control key press")]
        public double Increment
        {
            get { return m_dIncrement; }
            set
            {
                // Also the divisor that maps position to the step counter in CheckParams and to
                // the drag caps in OnMouseMove.
                m_dIncrement = value;
                m_udEdit.Increment = (decimal)value;
            }
        }

        /// <summary>
        /// Reactiveness of slider
        /// </summary>
        [Category("Preferences"), Description("'Reactiveness' of sliding. Bigger value - bigger changing during mouse dragging value")]
        public float ReactivePower
        {
            get { return m_fReactivePower; }
            set
            {
                // Zero or negative values are ignored.
                if (value > 0)
                    m_fReactivePower = value;
            }
        }

        /// <summary>
        /// Draws value in the center
        /// </summary>
        public bool CenteredText
        {
            get
            {
                return m_bCenteredText;
            }
            set
            {
                if (value != m_bCenteredText)
                {
                    m_bCenteredText = value;
                    Invalidate();
                }
            }
        }

        public override Cursor Cursor
        {
            get
            {
                // Reads always yield the horizontal-move cursor; assignments still go to the base
                // setter.
                return Cursors.NoMoveHoriz;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        private bool MaxMinIntervalExists
        {
            get
            {
                // False when Minimum equals Maximum, in which case dragging, keys and the editor
                // are all disabled through ChangingEnabled.
                return !(m_dMax == m_dMin);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private bool ChangingEnabled
        {
            get
            {
                return Enabled && MaxMinIntervalExists;
            }
        }

        #endregion

        public NumericButton()
        {
            // CustomInit runs before the styles are set; at this point the control may have zero
            // size, in which case RecreateBaseBitmap builds nothing.
            CustomInit();

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        #region private Methods

        private void CustomInit()
        {
            Cursor = Cursors.NoMoveHoriz;
            RecreateBaseBitmap();
            /*
             * Меняется курсор внутри editbox, отдавать уже созданный экземпляр курсора 
             * нельзя, т.к. хэндл, переданный из уже созданного является
             * рабочим, но пр присваивании курсора другим элементам начинает не работать
             * FIX: просто в editbox присваиваем курсор, какой нужно
             */
            
            m_udEdit = new NumericEdit();
            // The editor starts hidden and is parented to this control; its range is copied from
            // the defaults and kept in step by the Minimum and Maximum setters.
            m_udEdit.Cursor = Cursors.Default;
            m_udEdit.Maximum = (decimal)m_dMax;
            m_udEdit.Minimum = (decimal)m_dMin;

            m_udEdit.Parent = this;
            m_udEdit.Visible = false;
            m_udEdit.ValueChanged += new EventHandler(m_udEdit_ValueChanged);
            m_udEdit.KeyUp += new KeyEventHandler(m_udEdit_KeyUp);
            m_udEdit.Leave += new EventHandler(m_udEdit_Leave);
            // Both Leave and LostFocus hide the editor, so either way of losing focus ends
            // editing.
            m_udEdit.LostFocus += new EventHandler(m_udEdit_Leave);
        }

        #region Handlers

        void m_udEdit_ValueChanged(object sender, EventArgs e)
        {
            // A typed value is clamped and applied, then the step counter is resynced so a later
            // drag continues from it. A cancel and an unchanged value both land in the else
            // branch, so either one clears the flag.
            if (!m_bEditCanceled && m_dPos != (double)m_udEdit.Value)
            {
                InternalChangeValue((double)m_udEdit.Value);

                SetSliderPosition(m_dPos);
            }
            else
                m_bEditCanceled = false;
        }

        void m_udEdit_Leave(object sender, EventArgs e)
        {
            // Hiding the editor also brings back the value text in OnPaint.
            m_udEdit.Visible = false;
            // The editor commits its text before this is raised, so a cancel ends here even when
            // the restore raised no event to clear it.
            m_bEditCanceled = false;
            Invalidate();
        }

        void m_udEdit_KeyUp(object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                // Escape puts back the position saved when the editor opened; Return just returns
                // focus, which hides the editor and keeps the typed value.
                case Keys.Escape:
                    m_udEdit.Value = m_dcPositionWas ;
                    m_bEditCanceled = true;
                    Focus();
                    break;
                case Keys.Return:
                    Focus();
                    break;
            }
        }

        #endregion

        #region reimplementing Events

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // The editor makes its window on its first resize, which can come before this
            // control has one; Mono then leaves that window outside, so it is put back inside.
            m_udEdit.Parent = null;
            m_udEdit.Parent = this;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            Invalidate();

            base.OnFontChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();

            base.OnTextChanged(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // Disabling ends any drag and closes the editor.
            base.OnEnabledChanged(e);
            if ( ! Enabled )
            {
                m_bSliding = false;
                m_udEdit.Visible = false;
            }
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
        }
        
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Opens the editor with the current value selected, saving that value for Escape;
            // ignored right after a drag while m_bSliding is still set.
            if (ChangingEnabled && MouseButtons.Left == e.Button && !m_bSliding)
            {
                m_dcPositionWas = (decimal)m_dPos;
                m_udEdit.Visible = true;
                m_udEdit.Value = (decimal)m_dPos;
                m_udEdit.Focus();
                m_udEdit.Select(0, m_udEdit.Text.Length);
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (ChangingEnabled)
            {
                if (MouseButtons.Left == e.Button)
                {
                    // Remembers where the press happened, hides the cursor for the drag, sets the
                    // baseline X for the first move and finds the screen area used for wrapping.
                    m_ptCursorWas = Cursor.Position;
                    Cursor.Hide();
                    m_lastX = e.X;
                    m_rWorkingArea = Screen.GetWorkingArea(Cursor.Position);
                    
                }
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (ChangingEnabled)
            {
                // Only a left press hid the cursor, so only a left release shows it again.
                bool left = e.Button == MouseButtons.Left;
                // Only a left press hid the cursor.
                if (left)
                    Cursor.Show();

                // Focus is not taken back while the editor is open, which would close it.
                if (!m_udEdit.Visible)
                    Focus();

                if (left)
                {
                    // After a drag the hidden cursor may be anywhere on the screen, so it
                    // reappears at the control's centre; after a plain click it goes back to where
                    // it was pressed.
                    if (m_bSliding)
                        Cursor.Position = PointToScreen(new Point(Width / 2, Height / 2));
                    else
                        Cursor.Position = m_ptCursorWas;

                    m_bSliding = false;

                    Invalidate();
                }
            }
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            if (ChangingEnabled)
            {
                switch (e.KeyCode)
                {
                    // Return opens the editor just like a double-click; here the selection length
                    // comes from the value's string rather than the editor text.
                    case Keys.Return:
                        {
                            m_dcPositionWas = (decimal)m_dPos;
                            m_udEdit.Visible = true;
                            m_udEdit.Value = (decimal)m_dPos;
                            m_udEdit.Focus();
                            m_udEdit.Select(0, m_udEdit.Value.ToString().Length);
                            Invalidate();
                            break;
                        }
                }
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (ChangingEnabled)
            {
                switch (e.KeyCode)
                {
                    // Left and Down step down, Up and Right step up, by Increment, clamped to the
                    // range; SetSliderPosition then resyncs the step counter so dragging resumes
                    // from the new value.
                    case Keys.Left:
                    case Keys.Down:
                        {
                            InternalChangeValue(m_dPos - m_dIncrement);

                            SetSliderPosition(m_dPos);
                            Invalidate();
                            break;
                        }
                    case Keys.Up:
                    case Keys.Right:
                        {
                            InternalChangeValue(m_dPos+m_dIncrement);

                            SetSliderPosition(m_dPos);
                            Invalidate();
                            break;
                        }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The step counter and the cached bitmaps follow the new size; the editor fills the
            // right half with a 2-pixel margin and is centred vertically, e.g. Width 200 gives
            // Left 102 and Width 96.
            CheckParams();
            RecreateBaseBitmap();
            m_udEdit.Left = Width / 2 + 2;
            m_udEdit.Width = Width / 2 - 4;
            m_udEdit.Top = Height / 2 - m_udEdit.Height / 2;
        }


        protected override void OnSystemColorsChanged(EventArgs e)
        {
            base.OnSystemColorsChanged(e);
            // Rebuilds the cached bitmaps so their colours are read again from
            // Appearance.VisualStyle.
            RecreateBaseBitmap();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (ChangingEnabled)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Every pixel of movement is one step. A move of more than 2 pixels adds sign
                    // times |dx| raised to ReactivePower, so with power 3 a 3-pixel move adds 3 +
                    // 27 = 30 steps while a 2-pixel move adds only 2.
                    int x_dif = e.X - m_lastX;
                    m_lastX = e.X;

                    m_totalPixels += x_dif;

                    if (x_dif != 0)
                        m_bSliding = true;
                    // Dragging takes the focus so the border highlight and keys follow.
                    if (!Focused)
                        Select();
                    
                    int slider_left = 0;
                    double NewPos=0;

                    double dWas = m_dPos;

                    int abs = Math.Abs(x_dif);
                    if ( abs > 2 )
                        m_totalPixels += Math.Sign(x_dif) * (int)Math.Pow(abs, m_fReactivePower);

                    // Caps on the step counter: the upper cap is Maximum / Increment rounded up,
                    // the lower one Minimum / Increment rounded down. With Minimum -3 and
                    // Increment 2 the lower cap is -2, giving -4, which Clamp then raises to -3.
                    int iMaxTotalPixels = (int)Math.Ceiling(m_dMax / m_dIncrement);
                    int iMinTotalPixels = (int)Math.Floor(m_dMin / m_dIncrement);

                    if (m_totalPixels > iMaxTotalPixels)
                        m_totalPixels = iMaxTotalPixels;
                    else if (m_totalPixels < iMinTotalPixels)
                        m_totalPixels = iMinTotalPixels;

                    slider_left = m_totalPixels;
                    // Position is steps times Increment, clamped; e.g. 37 steps with Increment 0.5
                    // in 0..100 gives 18.5.
                    NewPos = Clamp(m_totalPixels * m_dIncrement, m_dMin, m_dMax);
                    
                    InternalChangeValue(NewPos);

                    // When the hidden cursor reaches an edge of the working area it is moved to
                    // the opposite edge, and m_lastX is set to that point in client coordinates so
                    // the jump itself is not counted as movement.
                    int minX = m_rWorkingArea.Left;
                    int maxX = m_rWorkingArea.Left + m_rWorkingArea.Width - 1;
					
                    if (Cursor.Position.X <= minX)
                    {
                        m_lastX = PointToClient(new Point(maxX - 1, 0)).X;
                        Cursor.Position = new Point(maxX - 1, Cursor.Position.Y);
                    }
                    else if (Cursor.Position.X >= maxX)
                    {
                        m_lastX = PointToClient(new Point(minX + 1, 0)).X;
                        Cursor.Position = new Point(minX + 1, Cursor.Position.Y);
                    }

                    // Refreshed each move so wrapping follows the screen the cursor is now on.
                    m_rWorkingArea = Screen.GetWorkingArea(Cursor.Position);

                    if (slider_left != m_iSliderLeft || NewPos != dWas ) 
                    {
                        m_iSliderLeft = slider_left;
                        Invalidate();
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            ControlColors CurrentColors = Appearance.GetControlColors(Enabled, m_bSliding);

            // The bottom strip is reserved only while enabled and the editor is closed; Y is then
            // the top of that strip.
            int offs = m_udEdit.Visible || !Enabled ? 0 : m_BaseHeight;
            int Y = Height - offs; // lowerY

            if (Enabled)
            {
                pe.Graphics.DrawImageUnscaled((m_bSliding) ? m_BackPressed : m_BackNormal, 1, 1);
            }
            else
                using (SolidBrush FillBrush = new SolidBrush(CurrentColors.ColorFill))
                    pe.Graphics.FillRectangle(FillBrush, 0, 0, Width - 1, Height - 1);

            if (m_BaseBitmap != null && m_bSliding)
            {
				// Stripes repeat every m_BaseHeight pixels, so shifting the strip by the counter's
				// remainder makes them scroll with the drag. With height 6, counter 8 gives 2 - 6
				// = -4 and counter -8 gives -2, so the offset stays in -6..0; the bitmap is wider
				// than the control by 4 pixels to allow for it.
				int srcX = m_totalPixels % m_BaseHeight - (m_totalPixels > 0 ? m_BaseHeight : 0);
                pe.Graphics.DrawImage(m_BaseBitmap, srcX, Y - 1);
            }

            if (Enabled)
            {
                // The border is highlighted while this control or its editor has focus.
                Color highlight = (Focused || m_udEdit.Focused) ? SystemColors.Highlight : CurrentColors.ColorBorder;
                VirtualsUtils.DrawButtonBorder(pe.Graphics, highlight, Width, Height, false);
            }
            else
                using (Pen BorderPen = new Pen(CurrentColors.ColorBorder))
                    pe.Graphics.DrawRectangle(BorderPen, 0, 0, Width - 1, Height - 1);

            Rectangle r = ClientRectangle;
            // While sliding the text area excludes the strip so the text stays centred above it.
            if (m_bSliding)
                r.Height -= offs;

            if (m_bCenteredText && !m_udEdit.Visible)
            {
                // Format "f" plus DecimalDigits, e.g. 2 digits, position 3.5 and postfix " %" give
                // "3.50 %".
                string str = Text + m_dPos.ToString("f" + m_iDecimalDigits.ToString()) + m_sPostfix;

                DrawAlignedText(pe.Graphics, str, r, HorizontalAlignment.Center);
            }
            else
            {
                // Label right-aligned in the left half and value left-aligned in the right half;
                // the value is skipped while the editor covers that half.
                Rectangle rLeft = Rectangle.FromLTRB(r.X, r.Y, r.Width / 2, r.Height);
                Rectangle rRight = Rectangle.FromLTRB(r.Width / 2, r.Y, r.Right, r.Height);

                DrawAlignedText(pe.Graphics, Text, rLeft, HorizontalAlignment.Right);
                if (!m_udEdit.Visible)
                {
                    string str = m_dPos.ToString("f" + m_iDecimalDigits.ToString()) + m_sPostfix;
					DrawAlignedText(pe.Graphics, str, rRight, HorizontalAlignment.Left);
                }
            }

            base.OnPaint(pe);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_GETDLGCODE) // request arrow keys
            {
                // The base result is kept and DLGC_WANTARROWS is added, so arrow keys reach
                // OnKeyDown instead of moving focus between controls.
                base.WndProc(ref m);
                int x = m.Result.ToInt32();
                x |= DLGC_WANTARROWS;
                m.Result = new IntPtr(x);
            }
            else
                base.WndProc(ref m);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Mono sends no WM_GETDLGCODE; its key handling asks here before the arrow keys move
            // the focus, so they are claimed for OnKeyDown on both.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        #endregion
        #endregion

        #region Private methods

        private float InternalToExternal(double val_internal)
        {
            // Rounds to DecimalDigits and narrows to float; used for Value and to decide whether a
            // change is visible enough to report.
            return (float)Math.Round(val_internal, m_iDecimalDigits);
        }

        private void InternalChangeValue(double value)
        {
            // Clamps and stores the position, raising ValueChanged only when the rounded value
            // differs. With 0 digits, 2.2 to 2.6 reports (2 vs 3) but 2.2 to 2.4 does not. It
            // neither resyncs the step counter nor repaints; callers do that.
            value = Clamp(value, m_dMin, m_dMax);
                    
            if (m_dPos != value)
            {
                double dWas = m_dPos;
                m_dPos = value;

                if (InternalToExternal(dWas) != InternalToExternal(m_dPos)
                    && ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);

            }
        }

        private void CheckParams()
        {
            // Truncates toward zero: position 7.9 with Increment 2 gives 3, position -3 gives -1.
            m_totalPixels = (int)(m_dPos / m_dIncrement);
        }

        /// <summary>
        /// Устанавливает текущую позицию слайдера
        /// </summary>
        /// <param name="value">Позиция</param>
        private void SetSliderPosition(double value)
        {
            // Clamps without raising events; the step counter is resynced only once the control
            // has a width.
            m_dPos = value;
            if (m_dPos > m_dMax)
                m_dPos = m_dMax;
            else if (m_dPos < m_dMin)
                m_dPos = m_dMin;
 
            if (Width > 0)
                CheckParams();
        }

        /// <summary>
        /// Clamps integer value between min and max
        /// </summary>
        /// <param name="val">Value</param>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        /// <returns>Clamped value</returns>
        private int Clamp(int val, int min, int max)
        {
            if (val > max) return max;
            else if (val < min) return min;
            else return val;
        }

        /// <summary>
        /// Clamps double value between min and max
        /// </summary>
        /// <param name="val">Value</param>
        /// <param name="min">Min value</param>
        /// <param name="max">Max value</param>
        /// <returns>Clamped value</returns>
        private double Clamp(double val, double min, double max)
        {
            if (val > max) return max;
            else if (val < min) return min;
            else return val;
        }

        private Bitmap TempGradientBitmap(Color colorTop, Color colorBottom, Size szFill)
        {
            // Fills a new bitmap of the given size with a vertical gradient from colorTop to
            // colorBottom; the caller owns and disposes it.
            Rectangle GradRect = new Rectangle(new Point(0, 0), szFill);
            Bitmap bmpRet = new Bitmap(szFill.Width, szFill.Height);
            using (LinearGradientBrush gradBrush =
                    new LinearGradientBrush(GradRect, colorTop, colorBottom, LinearGradientMode.Vertical))
            {
                using (Graphics gfx = Graphics.FromImage(bmpRet))
                {
                    gfx.FillRectangle(gradBrush, GradRect);
                }
            }
            return bmpRet;
        }

        private Bitmap BuildBackBitmap(Color colorCenter, Color colorSide)
        {
            // Covers the client area inset by 1 pixel, matching the (1,1) offset used in OnPaint.
            // An odd height is rounded up so two equal halves fit, e.g. 19 becomes 20 with halves
            // of 10. The top half fades from side to centre colour and the bottom half back.
            Rectangle RectForGradientFill = ClientRectangle;
            RectForGradientFill.Inflate(-1, -1);
            if (RectForGradientFill.Height % 2 != 0)
                RectForGradientFill.Height++;
            Size szFill = new Size(RectForGradientFill.Width, RectForGradientFill.Height / 2);

            Bitmap bmpRet = new Bitmap(RectForGradientFill.Width, RectForGradientFill.Height);
            using ( Bitmap upside = TempGradientBitmap(colorSide,colorCenter,szFill) )
                using(Bitmap downside = TempGradientBitmap(colorCenter, colorSide, szFill))
                {
                    using (Graphics gfx = Graphics.FromImage(bmpRet))
                    {
                        gfx.DrawImageUnscaled(upside, 0, 0);
                        gfx.DrawImageUnscaled(downside, 0, szFill.Height);
                    }
                }

            return bmpRet;
        }

        private void RecreateBaseBitmap()
        {
            // The three cached bitmaps are disposed and cleared first; when width or height is
            // zero they stay null.
            if (m_BaseBitmap != null)
            {
                m_BaseBitmap.Dispose();
                m_BaseBitmap = null;
            }
            if (m_BackNormal != null)
            {
                m_BackNormal.Dispose();
                m_BackNormal = null;
            }
            if (m_BackPressed != null)
            {
                m_BackPressed.Dispose();
                m_BackPressed = null;
            }
            
            if (Width > 0 && Height > 0)
            {
                m_BackNormal = BuildBackBitmap(Appearance.VisualStyle.cNormalFillDark,Appearance.VisualStyle.cNormalFill);
                m_BackPressed = BuildBackBitmap(Appearance.VisualStyle.cHighlightedFill,Appearance.VisualStyle.cHighlightedFillDark);

                // Fills the strip, then draws m_BaseLineWidth adjacent diagonal lines every
                // m_BaseHeight pixels starting one period left of 0, so the stripes reach both
                // ends of the bitmap.
                int width = Width + m_BaseHeight - 2;
                m_BaseBitmap = new Bitmap(width, m_BaseHeight);
                Graphics gfx = Graphics.FromImage(m_BaseBitmap);
                Pen BasePen = new Pen(Appearance.VisualStyle.cNormalFill, 1f);
                using (SolidBrush BaseBrush = new SolidBrush(Appearance.VisualStyle.cHighlightedFillDark))
                    gfx.FillRectangle(BaseBrush, 0,0,width,m_BaseHeight);
                int x0 = -m_BaseHeight;
                while (x0 < width)
                {
                    for(int i=0;i<m_BaseLineWidth;i++)
                        gfx.DrawLine(BasePen, x0 + i, m_BaseHeight, x0 + m_BaseHeight + i, 0);
                    x0 += m_BaseHeight;
                }
                BasePen.Dispose();
                gfx.Dispose();
            }
        }

        private void DrawAlignedText(Graphics g, string Text, Rectangle Rect, HorizontalAlignment align)
        {
            // Text is centred vertically in Rect; horizontally it ends at Rect.Right for Right, is
            // centred for Center, and starts at Rect.X otherwise.
            SizeF szTextSize = g.MeasureString(Text, Font);

            int x = Rect.X;
            int y = Rect.Y + (int)(Rect.Height / 2 - szTextSize.Height / 2);

            switch (align)
            {
                case HorizontalAlignment.Right:
                    x = (int)(Rect.Right - szTextSize.Width);
                    break;
                case HorizontalAlignment.Center:
                    x = Rect.X + (int)(Rect.Width / 2 - szTextSize.Width / 2);
                    break;
                default:
                    break;
            }

            VirtualsUtils.DrawTextWithBorder(g, Text, Font, Appearance.VisualStyle.cText, Appearance.VisualStyle.cTextBorder, x, y);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by the Value setter when the stored position changes, and by InternalChangeValue
        /// when the rounded value changes through dragging, keys, the editor or range changes.
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion
    }
}
