/*
 * xUnit tests for the control library's widgets and for the start page dialog: numeric buttons and
 * edits, the color button, the layer list, virtual controls under a hoster, the shared appearance
 * colors and the HTML dialog's link handling. The tests do not use real input. They drive the
 * controls through TestUtil.Call on their handlers and window procedures, or through KeyDown and
 * NcClick, which build raw Windows messages. Tests that need a window handle, focus or screen
 * coordinates put the control on a shown Form inside a using block, while the others work on a
 * bare control. Each expected number is a rule the controls must keep.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pelravik.Windows.Forms;
using Xunit;
using Appearance = Pelravik.Windows.Forms.Appearance;

namespace ArtStudio.Tests
{
    public class NumericButtonTests
    {
        /// <summary>
        /// With no bounds set the button is expected to use 0 to 100: 150 is pulled down to 100 and
        /// -5 up to 0.
        /// </summary>
        [Fact]
        public void ValueIsClampedToTheBounds()
        {
            NumericButton nb = new NumericButton();
            nb.Value = 150;
            Assert.Equal(100, nb.Value);
            nb.Value = -5;
            Assert.Equal(0, nb.Value);
        }

        [Fact]
        public void DecimalDigitsRoundsTheValueAndTheBounds()
        {
            // Setting DecimalDigits is expected to round values already held. After Value 3.14159
            // reads 3.142 at three digits, two digits give 3.14, and the Maximum of 10.4567 gives
            // 10.46. The last argument of Assert.Equal compares to five decimal places.
            NumericButton nb = new NumericButton();
            nb.DecimalDigits = 3;
            nb.Maximum = 10.4567;
            nb.Value = 3.14159;
            Assert.Equal(3.142, nb.Value, 5);
            nb.DecimalDigits = 2;
            Assert.Equal(3.14, nb.Value, 5);
            Assert.Equal(10.46, nb.Maximum, 5);
        }

        [Fact]
        public void ValueChangedFiresOnAChangeOnly()
        {
            NumericButton nb = new NumericButton();
            int count = 0;
            nb.ValueChanged += delegate { count++; };
            // A count of 1 needs the first assignment to change the value and the second, equal
            // one to raise nothing.
            nb.Value = 40;
            nb.Value = 40;
            Assert.Equal(1, count);
        }

        /// <summary>
        /// A key press as the message loop hands it on: the form's dialog keys come first unless
        /// the control claims the key.
        /// </summary>
        static void KeyDown(Control control, Keys key)
        {
            // 0x100 is the Windows key-down message; the key code goes in wParam and lParam is
            // left zero.
            Message m = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            // If pre-processing consumes the key, as it would a dialog key that moves focus,
            // WndProc never sees it.
            if (control.PreProcessControlMessage(ref m) != PreProcessControlState.MessageProcessed)
                TestUtil.Call(control, "WndProc", m);
        }

        [Fact]
        public void ArrowKeysStepByIncrement()
        {
            using (Form form = new Form())
            {
                NumericButton nb = new NumericButton();
                nb.Increment = 5;
                nb.Value = 20;
                nb.Bounds = new Rectangle(20, 20, 200, 24);
                form.Controls.Add(nb);
                // This second control gives focus somewhere to move, so the Focused check at the
                // end fails if an arrow key is taken as dialog navigation instead of a step.
                form.Controls.Add(new Button());
                form.Show();
                nb.Focus();
                // From 20 with Increment 5, Up gives 25 and Left steps back down to 20.
                KeyDown(nb, Keys.Up);
                Assert.Equal(25, nb.Value);
                KeyDown(nb, Keys.Left);
                Assert.Equal(20, nb.Value);
                Assert.True(nb.Focused);
            }
        }

        [Fact]
        public void TheEditorOpensInsideTheButtonOnAForm()
        {
            using (Form form = new Form())
            {
                NumericButton nb = new NumericButton();
                nb.Bounds = new Rectangle(20, 20, 200, 24);
                form.Controls.Add(nb);
                form.Show();
                // Return's key-up opens the editor; DoEvents runs pending window messages before
                // the editor is measured.
                TestUtil.Call(nb, "OnKeyUp", new KeyEventArgs(Keys.Return));
                Application.DoEvents();

                Control editor = nb.Controls[0];
                // The editor's point (1, 1), taken to screen coordinates, must fall inside the
                // button's client area on screen, so the editor lies within the button and not
                // elsewhere on the form.
                Assert.True(nb.RectangleToScreen(nb.ClientRectangle).Contains(editor.PointToScreen(new Point(1, 1))));
            }
        }

        [Fact]
        public void EscapeInTheEditorRestoresTheValue()
        {
            NumericButton nb = new NumericButton();
            nb.Value = 30;
            // Return opens the editor, as a user does.
            TestUtil.Call(nb, "OnKeyUp", new KeyEventArgs(Keys.Return));
            NumericEdit editor = (NumericEdit)nb.Controls[0];
            Assert.True(editor.Visible);

            // Setting the editor's value passes through to the button at once, so the Escape below
            // has a changed value to roll back.
            editor.Value = 70;
            Assert.Equal(70, nb.Value);

            TestUtil.Call(editor, "OnKeyUp", new KeyEventArgs(Keys.Escape));
            Assert.Equal(30, nb.Value);
        }

        [Fact]
        public void AValueTypedAfterAnEscapeThatChangedNothingIsTaken()
        {
            using (Form form = new Form())
            {
                NumericButton nb = new NumericButton();
                nb.Value = 100;
                nb.Bounds = new Rectangle(20, 20, 200, 24);
                form.Controls.Add(nb);
                form.Show();
                nb.Focus();
                // The editor is expected to exist as the button's first child before Return is
                // pressed.
                NumericEdit editor = (NumericEdit)nb.Controls[0];

                // Open, then Escape with nothing typed; the reopened editor must still commit 40
                // on Return.
                TestUtil.Call(nb, "OnKeyUp", new KeyEventArgs(Keys.Return));
                TestUtil.Call(editor, "OnKeyUp", new KeyEventArgs(Keys.Escape));
                TestUtil.Call(nb, "OnKeyUp", new KeyEventArgs(Keys.Return));
                editor.Text = "40";
                TestUtil.Call(editor, "OnKeyUp", new KeyEventArgs(Keys.Return));
                Assert.Equal(40, nb.Value);

                // Escape after typing still drops the typed text.
                TestUtil.Call(nb, "OnKeyUp", new KeyEventArgs(Keys.Return));
                editor.Text = "70";
                // Escape restores the last committed value, 40, not the 100 the button started
                // with.
                TestUtil.Call(editor, "OnKeyUp", new KeyEventArgs(Keys.Escape));
                Assert.Equal(40, nb.Value);
            }
        }
    }

    public class NumericEditTests
    {
        [Fact]
        public void ValueRoundsAndClamps()
        {
            NumericEdit ne = new NumericEdit();
            // With one decimal place 3.14 becomes 3.1 in both Value and Text; the default range is
            // expected to be 0 to 100, so 500 and -1 clamp to its ends.
            ne.DecimalPlaces = 1;
            ne.Value = 3.14M;
            Assert.Equal(3.1M, ne.Value);
            Assert.Equal("3.1", ne.Text);
            ne.Value = 500;
            Assert.Equal(100M, ne.Value);
            ne.Value = -1;
            Assert.Equal(0M, ne.Value);
        }

        [Fact]
        public void ChangingABoundReclampsTheValue()
        {
            NumericEdit ne = new NumericEdit();
            ne.Value = 50;
            // Lowering Maximum below the value pulls the value down to 40; raising Minimum above
            // it later pushes it up to 60.
            ne.Maximum = 40;
            Assert.Equal(40M, ne.Value);
            ne.Maximum = 100;
            ne.Minimum = 60;
            Assert.Equal(60M, ne.Value);
            // A bound set past the other one before that one is moved, on a thread of its own, so
            // that a stack overflow fails this test instead of ending the run.
            Exception error = null;
            // error is written on the worker thread and read after Join, which waits for that
            // thread to end.
            System.Threading.Thread thread = new System.Threading.Thread(() => { try { ne.Minimum = 200; } catch (Exception e) { error = e; } });
            thread.Start();
            thread.Join();
            Assert.Null(error);
            // With Minimum at 200 and Maximum then raised to 300, the value is expected to settle
            // at 200.
            ne.Maximum = 300;
            Assert.Equal(200M, ne.Value);
        }

        [Fact]
        public void TypedTextIsTakenOnLeavingAndBadTextIsPutBack()
        {
            NumericEdit ne = new NumericEdit();
            ne.Text = "12";
            // Text set without a commit becomes the value when the control loses focus.
            TestUtil.Call(ne, "OnLeave", EventArgs.Empty);
            Assert.Equal(12M, ne.Value);

            ne.Text = "abc";
            // Text that does not parse is replaced by the text of the current value, 12, and the
            // value is unchanged.
            TestUtil.Call(ne, "OnLeave", EventArgs.Empty);
            Assert.Equal("12", ne.Text);
            Assert.Equal(12M, ne.Value);
        }

        [Fact]
        public void UpAndDownStepByIncrement()
        {
            NumericEdit ne = new NumericEdit();
            ne.Increment = 2.5M;
            ne.DecimalPlaces = 1;
            // From the default 0 with Increment 2.5, Up and Up give 5, then Down gives 2.5.
            TestUtil.Call(ne, "OnKeyDown", new KeyEventArgs(Keys.Up));
            TestUtil.Call(ne, "OnKeyDown", new KeyEventArgs(Keys.Up));
            Assert.Equal(5M, ne.Value);
            TestUtil.Call(ne, "OnKeyDown", new KeyEventArgs(Keys.Down));
            Assert.Equal(2.5M, ne.Value);
        }

        [Fact]
        public void SpinButtonsInTheFrameStepTheValue()
        {
            using (Form form = new Form())
            {
                NumericEdit ne = new NumericEdit();
                ne.Bounds = new Rectangle(10, 10, 120, 21);
                ne.Increment = 3;
                form.Controls.Add(ne);
                form.Show();
                // Runs pending window messages for the newly shown form before the clicks are
                // sent.
                Application.DoEvents();

                // The frame's right strip holds Up over Down; the mouse arrives in screen coordinates.
                Point up = ne.PointToScreen(new Point(ne.Width - 8, 3));
                Point down = ne.PointToScreen(new Point(ne.Width - 8, ne.Height - 4));
                // Up, Up, Down with Increment 3 from 0 go 3, 6 and back to 3.
                NcClick(ne, up);
                NcClick(ne, up);
                NcClick(ne, down);
                Application.DoEvents();
                Assert.Equal(3M, ne.Value);
            }
        }

        static void NcClick(NumericEdit ne, Point screen)
        {
            // Screen Y goes in the high 16 bits and X in the low 16 bits of lParam, as Windows
            // packs mouse positions for non-client messages.
            IntPtr lParam = (IntPtr)((screen.Y << 16) | screen.X);
            // 0xA1 and 0xA2 are the Windows non-client left-button down and up messages, for
            // clicks in a window's frame and not its client area; they go straight to WndProc, so
            // the control's own handling of its frame is what is tested.
            Message down = Message.Create(ne.Handle, 0xA1, (IntPtr)1, lParam);
            Message up = Message.Create(ne.Handle, 0xA2, IntPtr.Zero, lParam);
            TestUtil.Call(ne, "WndProc", down);
            TestUtil.Call(ne, "WndProc", up);
        }
    }

    public class ColorButtonTests
    {
        [Fact]
        public void NewValueRaisesValueChangedOnceAndTheSameValueNone()
        {
            ColorButton cb = new ColorButton();
            int count = 0;
            cb.ValueChanged += delegate { count++; };
            // The second assignment is the same color, so the count stays at 1.
            cb.Value = Color.Red;
            cb.Value = Color.Red;
            Assert.Equal(1, count);
            Assert.Equal(Color.Red, cb.Value);
        }
    }

    public class LayerListTests
    {
        [Fact]
        public void ClickInTheEyeBoxFlipsVisibilityAndElsewhereDoesNothing()
        {
            using (Form form = new Form())
            {
                LayerList list = new LayerList();
                list.Size = new Size(200, 100);
                form.Controls.Add(list);
                form.Show();
                list.Items.Add(new LayerItem("Top"));
                list.Items.Add(new LayerItem("Bottom"));
                List<VisibleEventArgs> events = new List<VisibleEventArgs>();
                list.ItemVisbleChanged += delegate (object sender, VisibleEventArgs e) { events.Add(e); };

                List<Rectangle> repainted = new List<Rectangle>();
                list.Invalidated += delegate (object sender, InvalidateEventArgs e) { repainted.Add(e.InvalidRect); };

                // Item 1 is the second one added, Bottom; clicks are placed relative to its
                // rectangle so the test does not depend on row height.
                Rectangle item = list.GetItemRectangle(1);
                // A click 10 pixels inside the item's right edge is in the eye box. It hides the
                // item, repaints an area covering the click, and raises one event carrying index 1
                // and Visible false.
                TestUtil.Call(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, item.Right - 10, item.Top + 10, 0));
                Assert.False(((LayerItem)list.Items[1]).Visible);
                Assert.Contains(repainted, r => r.Contains(item.Right - 10, item.Top + 10));
                Assert.Single(events);
                Assert.Equal(1, events[0].Index);
                Assert.False(events[0].Visible);

                // A click 40 pixels in from the left edge is outside the eye box: the item stays
                // hidden and no second event is raised.
                TestUtil.Call(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, item.Left + 40, item.Top + 10, 0));
                Assert.False(((LayerItem)list.Items[1]).Visible);
                Assert.Single(events);
            }
        }
    }

    public class VirtualControlTests
    {
        /// <summary>
        /// A virtual control that counts its clicks and double-clicks and, when Fill is set, paints
        /// its AbsoluteRect before the base drawing.
        /// </summary>
        class TestControl : VirtualControl
        {
            public int Clicks, DoubleClicks;
            public Color Fill = Color.Empty;

            public TestControl(Rectangle area)
            {
                AreaRect = area;
                VirtualClick += delegate { Clicks++; };
                VirtualDoubleClick += delegate { DoubleClicks++; };
            }

            public override void VirtualDraw(VirtualControlDrawParams pe)
            {
                if (!Fill.IsEmpty)
                    pe.Graphics.FillRectangle(new SolidBrush(Fill), AbsoluteRect);
                base.VirtualDraw(pe);
            }
        }

        /// <summary>
        /// xUnit makes a new instance of the test class for each test, so every test starts with
        /// its own hoster and no children.
        /// </summary>
        readonly WinFormsVirtualHoster m_Hoster = new WinFormsVirtualHoster();

        TestControl HostedChild()
        {
            TestControl child = new TestControl(new Rectangle(10, 10, 20, 20));
            // Setting HostOwner places the child under the hoster, which is how the mouse tests
            // below reach it.
            child.HostOwner = m_Hoster;
            return child;
        }

        void Mouse(string method, int x, int y)
        {
            // Each call is a left-button event with a click count of 1 at hoster coordinates.
            TestUtil.Call(m_Hoster, method, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void PressAndReleaseInsideAChildClickIt()
        {
            TestControl child = HostedChild();

            // The press at (15, 15) and the release at (16, 16) both fall in the child's (10, 10,
            // 20, 20) area, so the pair counts as a click even though the mouse moved.
            Mouse("OnMouseDown", 15, 15);
            Mouse("OnMouseUp", 16, 16);
            Assert.Equal(1, child.Clicks);
            Assert.Equal(0, child.DoubleClicks);
        }

        [Fact]
        public void TwoQuickReleasesMakeADoubleClickAndNoClick()
        {
            TestControl child = HostedChild();

            Mouse("OnMouseDown", 15, 15);
            Mouse("OnMouseUp", 15, 15);
            // With no wait between the pairs, the second release is expected to raise DoubleClick
            // alone and not a second Click.
            Mouse("OnMouseDown", 15, 15);
            Mouse("OnMouseUp", 15, 15);
            Assert.Equal(1, child.Clicks);
            Assert.Equal(1, child.DoubleClicks);
        }

        [Fact]
        public void PressReleasedOutsideRaisesNoClick()
        {
            TestControl child = HostedChild();

            Mouse("OnMouseDown", 15, 15);
            // Releasing at (50, 50) is outside the child and ends the press; the later release at
            // (15, 15) has no press of its own, so neither counts.
            Mouse("OnMouseUp", 50, 50);
            Mouse("OnMouseUp", 15, 15);
            Assert.Equal(0, child.Clicks);
        }

        [Fact]
        public void AChildRegisteredTwiceThrows()
        {
            TestControl child = new TestControl(new Rectangle(0, 0, 5, 5));
            // A second registration of the same child is rejected by both kinds of owner, the
            // WinForms hoster and a virtual control.
            m_Hoster.Register(child);
            Assert.Throws<ArgumentException>(() => m_Hoster.Register(child));

            TestControl owner = new TestControl(new Rectangle(0, 0, 5, 5));
            owner.Register(child);
            Assert.Throws<ArgumentException>(() => owner.Register(child));
        }

        [Fact]
        public void NestedChildAbsoluteRectAddsItsOwnersOffset()
        {
            TestControl owner = new TestControl(new Rectangle(10, 20, 100, 100));
            owner.HostOwner = m_Hoster;
            TestControl child = new TestControl(new Rectangle(5, 5, 10, 10));
            child.HostOwner = owner;

            // Owner offset (10, 20) plus child position (5, 5) gives (15, 25); the size stays 10
            // by 10.
            Assert.Equal(new Rectangle(15, 25, 10, 10), child.AbsoluteRect);
        }

        [Fact]
        public void ANestedChildIsDrawnAtItsAbsoluteRectClippedToItsOwner()
        {
            TestControl owner = new TestControl(new Rectangle(20, 20, 40, 40));
            owner.HostOwner = m_Hoster;
            TestControl child = new TestControl(new Rectangle(30, 30, 20, 20));
            child.Fill = Color.Red;
            child.HostOwner = owner;
            TestControl sibling = new TestControl(new Rectangle(0, 0, 10, 10));
            sibling.Fill = Color.Blue;
            sibling.HostOwner = m_Hoster;

            bool painted = false;
            m_Hoster.Paint += delegate { painted = true; };

            using (Bitmap bmp = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                TestUtil.Call(m_Hoster, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 100, 100)));
                // The hoster's Paint event must still be raised when it draws its virtual
                // children.
                Assert.True(painted);
                // The owner spans 20 to 60 on each axis and the child's absolute area 50 to 70, so
                // only 50 to 60 is red. (65, 65) lies in the child but outside the owner and stays
                // white. (35, 35), where the child would sit if its relative rect were used, stays
                // white too.
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(55, 55).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(35, 35).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(65, 65).ToArgb());
                // The sibling hosted directly at (0, 0, 10, 10) is drawn blue, so top-level
                // children are painted alongside nested ones.
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void MovingOrResizingAChildRepaintsTheAreaItLeaves()
        {
            using (Form form = new Form())
            {
                m_Hoster.Size = new Size(100, 100);
                // The hoster goes on a shown form so it has a window handle, which Invalidate
                // needs before it raises Invalidated.
                form.Controls.Add(m_Hoster);
                form.Show();
                TestControl child = HostedChild();
                List<Rectangle> repainted = new List<Rectangle>();
                m_Hoster.Invalidated += delegate (object sender, InvalidateEventArgs e) { repainted.Add(e.InvalidRect); };

                child.AreaRect = new Rectangle(50, 50, 20, 20);
                // A move repaints the old area first and then the new one; the arrays are compared
                // element by element, so the order matters.
                Assert.Equal(new[] { new Rectangle(10, 10, 20, 20), new Rectangle(50, 50, 20, 20) }, repainted);
                repainted.Clear();
                child.AreaWidth = 10;
                // A width change alone invalidates the full old rect and then the narrower new
                // one.
                Assert.Equal(new[] { new Rectangle(50, 50, 20, 20), new Rectangle(50, 50, 10, 20) }, repainted);
            }
        }

        [Fact]
        public void MouseMoveRaisesEnterAndLeave()
        {
            TestControl child = HostedChild();

            Mouse("OnMouseMove", 15, 15);
            Assert.True(child.MouseOver);
            Mouse("OnMouseMove", 50, 50);
            Assert.False(child.MouseOver);
            Mouse("OnMouseMove", 15, 15);
            // The hoster losing the mouse must clear MouseOver on the child the pointer was last
            // over.
            TestUtil.Call(m_Hoster, "OnMouseLeave", EventArgs.Empty);
            Assert.False(child.MouseOver);
        }
    }

    public class AppearanceTests
    {
        [Fact]
        public void ControlColorsFollowTheState()
        {
            PelravikVisualStyle style = new PelravikVisualStyle();
            // The expected colors are read from the same style object that Appearance was
            // initialized with.
            Appearance.Initialize(style);

            // The pairs (true, false), (true, true) and (false, true) are expected to give the
            // normal, highlighted and disabled color sets.
            ControlColors normal = Appearance.GetControlColors(true, false);
            Assert.Equal(style.cNormalFill, normal.ColorFill);
            Assert.Equal(style.cNormalFillDark, normal.ColorLine);
            Assert.Equal(Color.White, normal.ColorText);

            ControlColors highlighted = Appearance.GetControlColors(true, true);
            Assert.Equal(style.cHighlightedFill, highlighted.ColorFill);
            Assert.Equal(style.cCaption, highlighted.ColorText);

            ControlColors disabled = Appearance.GetControlColors(false, true);
            Assert.Equal(style.cDisabledFill, disabled.ColorFill);
            Assert.Equal(Color.Black, disabled.ColorSlider);
            Assert.Equal(style.cDisabledBackground, disabled.ColorBack);
        }

        [Fact]
        public void DeltaColorClampsEachChannel()
        {
            // Adding 50 to each color channel of (10, 250, 10, 100) gives 300, 60 and 150, with
            // 300 clamped to 255, and alpha comes back as 255 though the input's was 10.
            // Subtracting 50 from (20, 30, 40) clamps every channel at 0.
            Color c = VirtualsUtils.DeltaColor(Color.FromArgb(10, 250, 10, 100), 50);
            Assert.Equal(Color.FromArgb(255, 255, 60, 150), c);
            Assert.Equal(Color.FromArgb(255, 0, 0, 0), VirtualsUtils.DeltaColor(Color.FromArgb(20, 30, 40), -50));
        }

        [Fact]
        public void ContrastColorShiftsTheGrayAndKeepsAlpha()
        {
            // White and black alike map to gray 127; the alpha of 128 passes through unchanged.
            Assert.Equal(Color.FromArgb(128, 127, 127, 127), VirtualsUtils.ContrastColor(Color.FromArgb(128, 255, 255, 255)));
            Assert.Equal(Color.FromArgb(255, 127, 127, 127), VirtualsUtils.ContrastColor(Color.Black));
        }
    }

    public class HtmlDialogTests
    {
        /// <summary>
        /// Feeds one navigation to the dialog's handler with a null sender and reports whether it
        /// was cancelled. A cancelled navigation is a recognized link and must also set
        /// DialogResult to OK, while a let-through one leaves it at None.
        /// </summary>
        static HtmlResult Follow(string url, out bool cancelled)
        {
            HtmlDialog dialog = new HtmlDialog("start.html");
            WebBrowserNavigatingEventArgs e = new WebBrowserNavigatingEventArgs(new Uri(url), string.Empty);
            TestUtil.Call(dialog, "OnNavigating", null, e);
            cancelled = e.Cancel;
            Assert.Equal(cancelled ? DialogResult.OK : DialogResult.None, dialog.DialogResult);
            return dialog.Result;
        }

        [Fact]
        public void LinksChooseTheResult()
        {
            bool cancelled;
            Assert.Equal(HtmlResultType.NewProject, Follow("file:///app/new", out cancelled).Result);
            Assert.True(cancelled);
            Assert.Equal(HtmlResultType.OpenProject, Follow("file:///app/open", out cancelled).Result);
            Assert.Equal(HtmlResultType.Navigate, Follow("file:///app/website", out cancelled).Result);

            // The sample number can come URL-encoded, %23 being '#', or as a plain fragment; both
            // give the number as Data.
            HtmlResult sample = Follow("file:///app/sample%233", out cancelled);
            Assert.Equal(HtmlResultType.OpenSampleProject, sample.Result);
            Assert.Equal("3", sample.Data);
            sample = Follow("file:///app/sample#4", out cancelled);
            Assert.Equal(HtmlResultType.OpenSampleProject, sample.Result);
            Assert.Equal("4", sample.Data);
        }

        [Fact]
        public void HidingTheDialogWhileItsPageLoadsReturnsCancel()
        {
            // The page never loads under Mono, so the wait goes on until the timer hides the dialog.
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                // Timer here is the Windows Forms timer, whose Tick runs through the message loop,
                // so it fires only while ShowHtml keeps messages flowing; stopping it first keeps
                // the hide from running twice.
                timer.Tick += delegate { timer.Stop(); HtmlDialogManager.Instance.HideDialog(); };
                timer.Start();
                // Hiding before any link is followed is expected to give Cancel.
                Assert.Equal(HtmlResultType.Cancel, HtmlDialogManager.Instance.ShowHtml(null, "start.html").Result);
            }
        }

        [Fact]
        public void AnyOtherPageIsLetThrough()
        {
            bool cancelled;
            HtmlResult other = Follow("file:///app/help.html", out cancelled);
            Assert.False(cancelled);
            // A page that is not one of the recognized links is not cancelled and keeps the
            // default result, Cancel.
            Assert.Equal(HtmlResultType.Cancel, other.Result);
        }
    }
}
