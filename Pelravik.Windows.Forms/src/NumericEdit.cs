/*
 * Edits a decimal in a TextBox and draws two spin buttons in a strip taken from the right side of
 * its non-client area. Every change, whether typed, keyed or clicked, goes through the Value
 * setter. That setter rounds to DecimalPlaces, clamps to Minimum..Maximum, raises ValueChanged and
 * rewrites Text. WndProc shrinks the client rectangle on WM_NCCALCSIZE, paints the VirtualButton
 * pair on WM_NCPAINT, and turns non-client hit tests, moves, clicks and leaves into button state.
 * Each button redraws through invalidateNC. A held button repeats its Press event on a speeding
 * timer, and the parent turns each Press into an increment or decrement.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Pelravik.Windows.Forms
{
    public class NumericEdit : TextBox
    {
        /// <summary>
        /// Width in pixels of the spin-button strip on the right; BorderOffset is the one-pixel
        /// frame used on the top, bottom and right edges.
        /// </summary>
        const int ButtonsRegionSize = 16;
        const int BorderOffset = 1;

        decimal m_Value = 0.0M;
        public decimal Value
        {
            get { return m_Value; }
            set
            {
                // Rounds first, then clamps by assigning the bound back to Value, so the inner
                // call stores it and raises the event once. Example with Minimum 0, Maximum 100
                // and DecimalPlaces 1: setting 123.456 rounds to 123.5. That exceeds the maximum,
                // so the inner call stores 100, fires ValueChanged and sets Text to "100.0".
                value = Math.Round(value, m_DecimalPlaces);
                if (value != m_Value)
                {
                    if (value < m_Minimum)
                    {
                        Value = m_Minimum;
                    }
                    // While the bounds cross, the minimum wins, so the two clamps cannot hand the
                    // value back and forth.
                    else if (value > m_Maximum && m_Maximum >= m_Minimum)
                    {
                        Value = m_Maximum;
                    }
                    else
                    {
                        // The field is stored before the event so handlers read the new Value;
                        // Text is rewritten after they run.
                        m_Value = value;
                        OnValueChanged();
                        SetTextFromValue();
                    }
                }
            }
        }

        decimal m_Minimum = 0.0M;
        public decimal Minimum
        {
            get { return m_Minimum; }
            // Changing a bound re-clamps the current value through UpdateValue, which may raise
            // ValueChanged; with Value 80, setting Maximum to 50 yields Value 50.
            set { SetValueParam<decimal>(ref m_Minimum, value); }
        }

        decimal m_Maximum = 100.0M;
        public decimal Maximum
        {
            get { return m_Maximum; }
            set { SetValueParam<decimal>(ref m_Maximum, value); }
        }

        decimal m_Increment = 1.0M;
        public decimal Increment
        {
            get { return m_Increment; }
            // Used only by IncValue and DecValue, whose results still pass through rounding and
            // clamping in the Value setter.
            set { m_Increment = value; }
        }

        /// <summary>
        /// Digits after the decimal point, used both for rounding and for display; Math.Round
        /// accepts only 0 through 28.
        /// </summary>
        int m_DecimalPlaces;

        public int DecimalPlaces
        {
            get { return m_DecimalPlaces; }
            set
            {
                SetValueParam<int>(ref m_DecimalPlaces, value);
                // Needed because a value already at the new precision is left unchanged by
                // UpdateValue and would keep its old text; for example, 5 with places going from 0
                // to 2 becomes "5.00" only here.
                SetTextFromValue();
            }
        }

        /// <summary>
        /// Works for any IComparable field: it assigns and re-evaluates Value only when the new
        /// setting differs, so equal assignments cause no event.
        /// </summary>
        void SetValueParam<T>(ref T v, T n) where T : IComparable
        {
            if ( 0 != v.CompareTo(n) )
            {
                v = n;
                UpdateValue();
            }
        }

        void UpdateValue()
        {
            // Clamps to the maximum before the minimum, so when the bounds cross the minimum wins,
            // matching the Value setter.
            decimal EvaluatedValue = m_Value;
            if (EvaluatedValue > m_Maximum)
                EvaluatedValue = m_Maximum;
            if (EvaluatedValue < m_Minimum)
                EvaluatedValue = m_Minimum;
            // The setter rounds again with the same result and raises ValueChanged only if the
            // stored value actually moves.
            Value = Math.Round(EvaluatedValue, m_DecimalPlaces);
        }

        public event EventHandler ValueChanged;

        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Non-digit characters allowed through. Both ',' and '.' pass; which one decimal.TryParse
        /// reads as the decimal point depends on the current culture. '\b' keeps Backspace working.
        /// </summary>
        char[] AcceptedChars = new char[] { ',', '.', '-', '\b' };

        public NumericEdit()
        {
            SetStyle(ControlStyles.Selectable, true);
            // Buttons[0] steps up and Buttons[1] steps down; both must exist before OnResize
            // positions them.
            Buttons = new VirtualButton[] { new VirtualButton(this, VirtualButton.SpinButtonType.Up),
                                            new VirtualButton(this, VirtualButton.SpinButtonType.Down) };
            Buttons[0].Press += new EventHandler(Up_Press);
            Buttons[1].Press += new EventHandler(Down_Press);

            // Sets the initial Text, "0" with the default of zero decimal places.
            SetTextFromValue();
        }

        void IncValue()
        {
            // Goes through the Value setter, so stepping past a bound stops at the bound; the
            // caret then moves to the start with nothing selected.
            Value += m_Increment;
            base.SelectionStart = 0;
            base.SelectionLength = 0;
        }

        void DecValue()
        {
            Value -= m_Increment;
            base.SelectionStart = 0;
            base.SelectionLength = 0;
        }

        void Up_Press(object sender, EventArgs e)
        {
            IncValue();
        }

        void Down_Press(object sender, EventArgs e)
        {
            DecValue();
        }

        /// <summary>
        /// Commits parsed text as a side effect: the number is assigned to Value, and the result is
        /// true only if it survived rounding and clamping unchanged. With Maximum 100, text "150"
        /// stores 100 and returns false. Text "abc" returns false and leaves Value alone.
        /// </summary>
        bool IsInputValid()
        {
            decimal i;
            if (decimal.TryParse(Text, out i))
            {
                Value = i;
                return Value == i;
            }
            else
                return false;
        }

        void SetTextFromValue()
        {
            // Fixed-point format with the current culture's separator, e.g. 3.5 with two places
            // gives "3.50".
            Text = m_Value.ToString("f" + m_DecimalPlaces.ToString());
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            Focus();
            base.OnEnter(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // Text that could not be parsed, or whose number was clamped or rounded, is rewritten
            // from the stored value.
            if (!IsInputValid())
                SetTextFromValue();
            base.OnLostFocus(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            // Runs the same check as OnLostFocus, so either focus path commits the typed value.
            if (!IsInputValid())
                SetTextFromValue();
            base.OnLeave(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Digits always pass through; Enter commits the text, and any other character is
            // dropped unless listed in AcceptedChars.
            if (!char.IsDigit(e.KeyChar))
            {
                // IsInputValid runs only for Enter. Enter with valid text has already been
                // committed by that call. It then falls to the branch below, where it is swallowed
                // as well, since '\r' is not in AcceptedChars.
                if (e.KeyChar == '\r' && !IsInputValid())
                {
                    SetTextFromValue();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;

                    foreach (char c in AcceptedChars)
                    {
                        if (e.KeyChar == c)
                        {
                            e.Handled = false;
                            base.OnKeyPress(e);
                            break;
                        }
                    }
                }                
            } else {
                base.OnKeyPress(e);
            }
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Arrow keys step the value before the base TextBox handling runs.
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                    IncValue();
                    break;
                case System.Windows.Forms.Keys.Down:
                    DecValue();
                    break;
            }
            base.OnKeyDown(e);
        }
        
        protected override void OnResize(EventArgs e)
        {
            // The strip is split at the rounded-up half height. With Width 100 and Height 21, both
            // buttons span x 83 to 99. The up button spans y 1 to 11 and the down button y 11 to
            // 20.
            Buttons[0].ClientRectangle = Rectangle.FromLTRB(Width - ButtonsRegionSize - BorderOffset,
                                                                BorderOffset,
                                                                Width - BorderOffset,
                                                                (Height + 1) / 2);
            Buttons[1].ClientRectangle = Rectangle.FromLTRB(Width - ButtonsRegionSize - BorderOffset,
                                                                (Height + 1) / 2, 
                                                                Width - BorderOffset,
                                                                Height - BorderOffset);

            base.OnResize(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Clears hover and press when the pointer leaves the client area.
            DiscardButtonsStates();
            base.OnMouseLeave(e);
        }
    
        protected override void OnMouseEnter(EventArgs e)
        {
            TrackMouse();
            base.OnMouseEnter(e);
        }

        void TrackMouse()
        {
            // Asks Windows for WM_NCMOUSELEAVE when the pointer leaves the non-client area, and
            // WndProc answers it by clearing button states. Tracking ends once that message is
            // posted, so hit testing calls this again. cbSize must hold the structure's size.
            WinAPI.TRACKMOUSEEVENT evt = new WinAPI.TRACKMOUSEEVENT();
            evt.cbSize = (uint)Marshal.SizeOf(evt);
            evt.hwndTrack = Handle;
            evt.dwFlags = (uint)( WinAPI.TME.TME_LEAVE | WinAPI.TME.TME_NONCLIENT );
            evt.dwHoverTime = 3000;
            WinAPI.TrackMouseEvent(ref evt);
        }

        internal void invalidateNC()
        {
            // With no move, size, Z-order or activation change, this call only makes Windows
            // recalculate and redraw the frame, and that redraw repaints the buttons through
            // WM_NCPAINT.
            if (!NCInvalidateDisabled)
            {
                WinAPI.SetWindowPos(base.Handle, IntPtr.Zero, 0, 0, 0, 0, 
                    (uint) ( 
                                WinAPI.SWP.SWP_FRAMECHANGED |
                                WinAPI.SWP.SWP_NOACTIVATE   |
                                WinAPI.SWP.SWP_NOMOVE       |
                                WinAPI.SWP.SWP_NOSIZE       |
                                WinAPI.SWP.SWP_NOZORDER
                    ) );
            }
        }
        
        private void DiscardButtonsStates()
        {
            // Suppresses the per-property frame refresh while both buttons are cleared, then
            // refreshes once, and only if some state actually changed. A hovered and pushed button
            // would otherwise refresh twice.
            NCInvalidateDisabled = true;
            bool bReset = false;
            foreach (NumericEdit.VirtualButton button in Buttons)
            {
                if (button.Pushed || button.MouseOver)
                {
                    button.Pushed = false;
                    button.MouseOver = false;
                    bReset = true;
                }
            }
            NCInvalidateDisabled = false;
            if (bReset)
            {
                invalidateNC();
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch ((WinAPI.WM)m.Msg)
            {
                // Both forms adjust the proposed client rectangle before base.WndProc processes
                // it. The right edge moves in by 15 pixels (16 minus 1) to leave room for the
                // buttons, and the top moves up one pixel. wParam 0 passes a bare RECT. wParam 1
                // passes NCCALCSIZE_PARAMS, whose first rectangle becomes the client area.
                case WinAPI.WM.WM_NCCALCSIZE:
                    if (m.WParam == IntPtr.Zero)
                    {
                        WinAPI.RECT rc = (WinAPI.RECT) Marshal.PtrToStructure(m.LParam, typeof(WinAPI.RECT));
                        rc.Top -= BorderOffset;
                        rc.Right -= ButtonsRegionSize - BorderOffset;
                        Marshal.StructureToPtr(rc, m.LParam, false);
                    }
                    else if (m.WParam == new IntPtr(1))
                    {
                        WinAPI.NCCALCSIZE_PARAMS ncP = (WinAPI.NCCALCSIZE_PARAMS)Marshal.PtrToStructure(m.LParam, typeof(WinAPI.NCCALCSIZE_PARAMS));
                        ncP.rgrc0.Top -= BorderOffset;
                        ncP.rgrc0.Right -= ButtonsRegionSize - BorderOffset;
                        Marshal.StructureToPtr(ncP, m.LParam, false);
                    }
                    break;

                case WinAPI.WM.WM_NCPAINT:
                    // The window DC covers the frame, where the buttons are drawn. The Graphics is
                    // disposed before the DC it wraps is released, and default non-client handling
                    // runs afterwards.
                    IntPtr hDC = WinAPI.GetWindowDC(m.HWnd);
                    Graphics g = Graphics.FromHdc(hDC);
                    try
                    {
                        foreach (VirtualButton NCButton in Buttons)
                        {
                            NCButton.Paint(g);
                        }
                    }
                    finally
                    {
                        g.Dispose();
                        WinAPI.ReleaseDC(m.HWnd, hDC);
                    }
                    break;
                
                case WinAPI.WM.WM_NCHITTEST:
                    // Every path of this case returns without calling base.WndProc, so the result
                    // set here is final. A point inside a button becomes HTOBJECT. A point with Y
                    // ≤ 1, Y ≥ Height − 1 or X ≥ Width − 1 becomes HTBORDER. Both non-client codes
                    // make Windows send the WM_NC mouse messages handled below, and both re-arm
                    // leave tracking.
                    m.Result = new IntPtr( WinAPI.HT.HTCLIENT );
                    // lParam packs screen x and y into its low 32 bits, which this Point constructor
                    // splits; in a 64-bit process ToInt32 would throw once y is negative.
                    Point pt = PointToClient( new Point( (int)m.LParam.ToInt64() ) );
                    foreach (VirtualButton button in Buttons)
                    {
                        Rectangle rcButton = button.ClientRectangle;
                        if ( rcButton.Contains (pt) )
                        {
                            m.Result = new IntPtr( WinAPI.HT.HTOBJECT );
                            TrackMouse();
                            return;
                        }
                        else if (pt.Y <= BorderOffset ||
                                 pt.Y >= Height - BorderOffset ||
                                 pt.X >= Width - BorderOffset)
                        {
                            m.Result = new IntPtr( WinAPI.HT.HTBORDER );
                            TrackMouse();
                            return;
                        }
                        
                    }
                    return;
                
                case WinAPI.WM.WM_NCMOUSEMOVE:
                    // Sets hover on the button under the pointer and clears it on the other, each
                    // change redrawing the frame.
                    pt = PointToClient ( new Point( (int)m.LParam.ToInt64() ) );
                    foreach (VirtualButton button in Buttons)
                    {
                        Rectangle rcButton = button.ClientRectangle;
                        if ( rcButton.Contains (pt) )
                        {
                            button.MouseOver = true;
                            button.MouseMove(pt);
                        }
                        else if (button.MouseOver)
                        {
                            button.MouseOver = false;
                        }
                    }
                    break;

                case WinAPI.WM.WM_NCLBUTTONDOWN:
                // A double-click counts as a press, so a quick second click still steps the value.
                case WinAPI.WM.WM_NCLBUTTONDBLCLK:
                    pt = PointToClient ( new Point( (int)m.LParam.ToInt64() ) );
                    foreach (VirtualButton button in Buttons)
                    {
                        Rectangle rcButton = button.ClientRectangle;
                        if ( rcButton.Contains (pt) )
                        {
                            // Pushed is set before the first Press fires and the repeat timer
                            // starts.
                            button.Pushed = true;
                            button.MouseLButtonDown(pt);
                        }
                           
                    }
                    break;

                case WinAPI.WM.WM_NCLBUTTONUP:
                    pt = PointToClient(new Point((int)m.LParam.ToInt64()));
                    foreach (VirtualButton button in Buttons)
                    {
                        // Every button is released, which stops its timer through the Pushed
                        // setter even if the pointer has moved off it. MouseLButtonUp runs only
                        // for the button under the pointer.
                        button.Pushed = false;
                        if (button.ClientRectangle.Contains(pt))
                        {
                            button.MouseLButtonUp(pt);
                        }
                    }
                    break;

                case WinAPI.WM.WM_NCMOUSELEAVE:
                    // Arrives because TrackMouse requested non-client leave notification.
                    DiscardButtonsStates();
                    break;
            }

            // Reached by every message except WM_NCHITTEST, so default handling follows the
            // adjusted rectangle and the painted buttons.
            base.WndProc(ref m);
        }

        /// <summary>
        /// One spin arrow drawn in the parent's non-client area. It keeps its own type, hover,
        /// press and enabled state, and asks the parent to repaint the frame whenever any of these
        /// or its rectangle changes. While held it raises Press repeatedly from a timer.
        /// </summary>
        internal class VirtualButton
        {
            NumericEdit m_Parent;

            internal VirtualButton(NumericEdit Parent)
            {
                m_Parent = Parent;
            }

            internal VirtualButton(NumericEdit Parent, SpinButtonType Type) : this (Parent)
            {
                m_Type = Type;
            }

            internal enum SpinButtonType { Up, Down }

            SpinButtonType m_Type;
            public SpinButtonType Type
            {
                get { return m_Type; }
                set { SetStateValue(ref m_Type, value); }
            }

            bool m_Pushed;
            public bool Pushed
            {
                get { return m_Pushed; }
                set { 
                    SetStateValue(ref m_Pushed, value);
                    // Releasing always ends auto-repeat, including when the parent clears states
                    // on mouse leave.
                    if (!m_Pushed) StopTimer();
                }
            }

            bool m_Enabled = true;
            public bool Enabled
            {
                get { return m_Enabled; }
                set { 
                    SetStateValue(ref m_Enabled, value);
                }
            }

            bool m_MouseOver;
            public bool MouseOver
            {
                get { return m_MouseOver; }
                set { SetStateValue(ref m_MouseOver, value); }
            }

            Rectangle m_ClientRectangle;
            public Rectangle ClientRectangle
            {
                get { return m_ClientRectangle; }
                // Assigned on every parent resize, and each assignment refreshes the frame even
                // when the rectangle is unchanged.
                set { m_ClientRectangle = value; m_Parent.invalidateNC(); }
            }

            void SetStateValue<T>(ref T v, T n) where T : IComparable
            {
                if (0 != v.CompareTo(n) )
                {
                    v = n;
                    this.m_Parent.invalidateNC();
                }
            }

            /// <summary>
            /// Windows Forms timer, ticking on the UI thread; created per press and null while the
            /// button is not held.
            /// </summary>
            Timer m_Timer;

            void StartTimer()
            {
                // Any previous timer is disposed first, so a button has at most one repeat timer.
                StopTimer();
                m_Timer = new Timer();
                // The first repeat comes 500 ms after the immediate press made in
                // MouseLButtonDown.
                m_Timer.Interval = 500;
                m_Timer.Tick += new EventHandler(OnRolling);
                m_Timer.Enabled = true;
            }

            void StopTimer()
            {
                if (m_Timer != null)
                {
                    m_Timer.Enabled = false;
                    m_Timer.Dispose();
                    m_Timer = null;
                }
            }

            /// <summary>
            /// Each tick cuts the interval to three quarters in integer arithmetic, never below 25
            /// ms: 500, 375, 281, 210, 157, 117, 87, 65, 48, 36, 27, then 25 onward. The null check
            /// ignores a tick arriving after StopTimer.
            /// </summary>
            void OnRolling(object sender, EventArgs e)
            {
                if (m_Timer != null)
                {
                    m_Timer.Interval = m_Timer.Interval * 3/4;
                    if (m_Timer.Interval < 25) m_Timer.Interval = 25;
                    OnPress();
                }
            }

            public event EventHandler Press;

            /// <summary>
            /// The parent's Up_Press and Down_Press turn each Press into one increment or
            /// decrement.
            /// </summary>
            void OnPress()
            {
                if (Press != null)
                {
                    Press(this, EventArgs.Empty);
                }
            }

            System.Windows.Forms.VisualStyles.VisualStyleElement GetVisualStyleElement(System.Type t, string Name)
            {
                // Reads a public static property by name, such as "Hot", from the Spin.Up or
                // Spin.Down element class.
                return t.GetProperty(Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                        .GetValue(null, null) as System.Windows.Forms.VisualStyles.VisualStyleElement;
            }

            System.Windows.Forms.VisualStyles.VisualStyleRenderer VisualStyleRenderer
            {
                get
                {
                    // The base element is Hot or Normal depending on hover. A Disabled or Pressed
                    // element, if added, is applied afterwards with SetParameters and replaces it.
                    // So Disabled beats Pressed, both beat hover, and a hovered pushed button
                    // draws as Pressed.
                    System.Collections.Generic.List<System.Windows.Forms.VisualStyles.VisualStyleElement> states = 
                        new System.Collections.Generic.List<System.Windows.Forms.VisualStyles.VisualStyleElement>();
                    
                    Type st = (m_Type == SpinButtonType.Up) ?   typeof(System.Windows.Forms.VisualStyles.VisualStyleElement.Spin.Up) :
                                                                typeof(System.Windows.Forms.VisualStyles.VisualStyleElement.Spin.Down);
                    
                    if (m_MouseOver)
                    {
                        states.Add(GetVisualStyleElement(st, "Hot"));
                    }
                    else
                    {
                        states.Add(GetVisualStyleElement(st, "Normal"));
                    }
                    
                    if (!m_Enabled)
                    {
                        states.Add(GetVisualStyleElement(st, "Disabled"));
                    }
                    else if (Pushed)
                    {
                        states.Add(GetVisualStyleElement(st, "Pressed"));
                    }
                   
                    System.Windows.Forms.VisualStyles.VisualStyleRenderer vsr = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(states[0]);
                    for (int i = 1; i < states.Count; i++)
                    {
                        vsr.SetParameters(states[i]);
                    }
                    return vsr;
                }
            }

            internal void Paint(Graphics g)
            {
                // Without visual styles the classic scroll arrow is drawn; Pushed takes priority
                // over disabled, and hover is not shown.
                if (Application.RenderWithVisualStyles)
                {
                    VisualStyleRenderer.DrawBackground(g, m_ClientRectangle);
                }
                else
                {
                    ControlPaint.DrawScrollButton(
                        g,
                        m_ClientRectangle,
                        (m_Type == SpinButtonType.Up) ? ScrollButton.Up : ScrollButton.Down,
                        ( m_Pushed ? ButtonState.Pushed : m_Enabled ? ButtonState.Normal : ButtonState.Inactive)
                    );
                }
            }

            internal void MouseMove(Point pt)
            {
            }

            internal void MouseLButtonDown(Point pt)
            {
                OnPress();
                StartTimer();
            }

            internal void MouseLButtonUp(Point pt)
            {
                StopTimer();
            }
        }

        /// <summary>
        /// Set by DiscardButtonsStates to batch several state changes into one frame refresh.
        /// </summary>
        bool NCInvalidateDisabled = false;
        /// <summary>
        /// Index 0 is the up button and index 1 the down button, as created in the constructor.
        /// </summary>
        NumericEdit.VirtualButton[] Buttons;

        static class WinAPI
        {
            [DllImport("user32.dll")]
            internal static extern IntPtr GetWindowDC(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("user32.dll")]
            internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

            [DllImport("user32.dll")]
            internal static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT lpEventTrack);

            [DllImport("user32.dll")]
            internal static extern bool ReleaseCapture();

            internal enum WM
            {
                WM_NCCALCSIZE = 0x0083,
                WM_NCHITTEST = 0x84,
                WM_NCLBUTTONDOWN = 0xA1,
                WM_NCLBUTTONUP = 0xa2,
                WM_NCLBUTTONDBLCLK = 0xA3,
                WM_NCMOUSEMOVE = 0xA0,
                WM_NCMOUSELEAVE = 0x2A2,
                WM_NCPAINT = 0x85,
                WM_LBUTTONDOWN = 0x201,
                WM_MOUSEMOVE = 0x200
            }

            
            /// <summary>
            /// Field order and types follow the native structure, because Marshal copies it to and
            /// from the message's lParam.
            /// </summary>
            internal struct NCCALCSIZE_PARAMS
            {
                public RECT rgrc0;
                public RECT rgrc1;
                public RECT rgrc2;
                public IntPtr lppos;
            }

            internal struct RECT
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            internal struct TRACKMOUSEEVENT
            {
                public uint cbSize;
                public uint dwFlags;
                public IntPtr hwndTrack;
                public uint dwHoverTime;
            }

            internal struct HT 
            {
                public const uint HTERROR = unchecked((uint)(-2));
                public const uint HTTRANSPARENT = unchecked((uint)(-1));
                public const int HTNOWHERE = 0;
                public const int HTCLIENT = 1;
                public const int HTCAPTION = 2;
                public const int HTSYSMENU = 3;
                public const int HTGROWBOX = 4;
                public const int HTSIZE = HTGROWBOX;
                public const int HTMENU = 5;
                public const int HTHSCROLL = 6;
                public const int HTVSCROLL = 7;
                public const int HTMINBUTTON = 8;
                public const int HTMAXBUTTON = 9;
                public const int HTLEFT = 10;
                public const int HTRIGHT = 11;
                public const int HTTOP = 12;
                public const int HTTOPLEFT = 13;
                public const int HTTOPRIGHT = 14;
                public const int HTBOTTOM = 15;
                public const int HTBOTTOMLEFT = 16;
                public const int HTBOTTOMRIGHT = 17;
                public const int HTBORDER = 18;
                public const int HTREDUCE = HTMINBUTTON;
                public const int HTZOOM = HTMAXBUTTON;
                public const int HTSIZEFIRST = HTLEFT;
                public const int HTSIZELAST = HTBOTTOMRIGHT;
                public const int HTOBJECT = 19;
            }

            internal struct TME 
            {
		        public const int TME_HOVER      =0x00000001;
		        public const int TME_LEAVE      =0x00000002;
		        public const int TME_NONCLIENT  =0x00000010;
            }
            
            internal struct SWP 
            {
                public const int SWP_NOSIZE = 0x0001;
                public const int SWP_NOMOVE = 0x0002;
                public const int SWP_NOZORDER = 0x0004;
                public const int SWP_NOREDRAW = 0x0008;
                public const int SWP_NOACTIVATE = 0x0010;
                public const int SWP_FRAMECHANGED = 0x0020;  /* The frame changed: send WM_NCCALCSIZE */
                public const int SWP_DRAWFRAME = SWP_FRAMECHANGED;
                public const int SWP_SHOWWINDOW = 0x0040;
                public const int SWP_HIDEWINDOW = 0x0080;
                public const int SWP_NOCOPYBITS = 0x0100;
                public const int SWP_NOOWNERZORDER = 0x0200;  /* Don't do owner Z ordering */
                public const int SWP_NOREPOSITION = SWP_NOOWNERZORDER;
                public const int SWP_NOSENDCHANGING = 0x0400;  /* Don't send WM_WINDOWPOSCHANGING */
            }
        }
    }
}
