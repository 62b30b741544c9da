/*
 * End-to-end tests that drive a shown MainForm through its menu items, control values and event
 * handlers, the last invoked by name. Each test builds a fresh form and marks the shared
 * UndoRedoManager saved, so the title and dirty checks start clean. The tests assume the form
 * starts with one "Background" layer at opacity 100, with a white colour and a white mask.
 * AddLayer answers the modal New Layer dialog from a timer, because the menu click does not return
 * until that dialog closes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Pelravik.Windows.Forms;
using Xunit;

namespace ArtStudio.Tests
{
    /// <summary>
    /// The main window's jobs, through its own menu items and handlers.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        readonly MainForm m_Form;
        readonly UndoRedoManager m_Manager = UndoRedoManager.Instance;

        public MainFormTests()
        {
            m_Form = new MainForm();
            m_Form.Show();
            // The manager is a singleton shared with other tests, so its saved point is reset for
            // this form.
            m_Manager.SetCurrentStateAsSaved();
        }

        public void Dispose()
        {
            // Closing the form is also where the history's temporary files are expected to be
            // deleted.
            m_Form.Close();
        }

        /// <summary>
        /// Layer > New..., choosing a filter type in the dialog as a user does.
        /// </summary>
        void AddLayer(string name, int filterIndex)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps running inside the modal
            // dialog's message loop. It checks every 20 ms for a visible NewLayerDialog.
            Timer timer = new Timer();
            timer.Interval = 20;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    NewLayerDialog dialog = form as NewLayerDialog;
                    if (null == dialog || !dialog.Visible)
                        continue;
                    // The timer is stopped first so the dialog is answered only once.
                    timer.Stop();
                    // Every category is searched, and the last node whose Index matches becomes
                    // the selection.
                    foreach (TreeNode category in dialog.tvFilters.Nodes)
                        foreach (TreeNode node in category.Nodes)
                            if (((NewLayerDialog.FilterTypeItem)node).Index == filterIndex)
                                dialog.tvFilters.SelectedNode = node;
                    dialog.tbLayerName.Text = name;
                    dialog.bnOk.PerformClick();
                    return;
                }
            };
            timer.Start();
            // This call blocks until the timer's OK click closes the dialog; the timer is disposed
            // only after that.
            m_Form.miNewLayer.PerformClick();
            timer.Dispose();
        }

        string[] ListNames()
        {
            string[] names = new string[m_Form.lbLayers.Items.Count];
            for (int i = 0; i < names.Length; ++i)
                names[i] = m_Form.lbLayers.Items[i].ToString();
            return names;
        }

        void ViewMouse(string handler, MouseButtons button, int x, int y)
        {
            // The view's ViewBox is the sender, with a click count of 1 and a wheel delta of 0.
            TestUtil.Call(m_Form, handler, m_Form.vpView.ViewBox, new MouseEventArgs(button, 1, x, y, 0));
        }

        [Fact]
        public void NewLayerGoesAboveTheSelectedOneAndDeleteRemovesIt()
        {
            // The only layer, Background, is selected, so the new layer goes above it at index 0
            // and becomes the selection.
            AddLayer("Glow layer", 2);
            Assert.Equal(new[] { "Glow layer", "Background" }, Core.Layers.ConvertAll(l => l.Name));
            Assert.Equal(2, Core.Layers[0].FilterType);
            Assert.Equal(new[] { "Glow layer", "Background" }, ListNames());
            Assert.Equal(0, m_Form.lbLayers.SelectedIndex);
            Assert.Equal("Glow layer", m_Form.tbLayerName.Text);

            m_Form.miDeleteLayer.PerformClick();
            Assert.Equal(new[] { "Background" }, Core.Layers.ConvertAll(l => l.Name));
            Assert.Equal(new[] { "Background" }, ListNames());

            // Undoing the delete puts the layer back in both the scene and the list.
            m_Form.miUndo.PerformClick();
            Assert.Equal(new[] { "Glow layer", "Background" }, ListNames());
            Assert.Equal(2, Core.Layers.Count);
        }

        [Fact]
        public void TwoRenamesUndoAtOnce()
        {
            // Each text change registers a rename, and consecutive renames of one layer merge, so
            // one Undo reverts both.
            m_Form.tbLayerName.Text = "A";
            m_Form.tbLayerName.Text = "AB";
            Assert.Equal("AB", Core.Layers[0].Name);
            Assert.Equal("AB", m_Form.lbLayers.Items[0].ToString());

            m_Form.miUndo.PerformClick();
            Assert.Equal("Background", Core.Layers[0].Name);
            Assert.Equal("Background", m_Form.lbLayers.Items[0].ToString());
            Assert.Equal("Background", m_Form.tbLayerName.Text);
            Assert.False(m_Manager.CanUndo);
        }

        [Fact]
        public void OpacityAndColorChangesUndoIntoTheSceneAndTheEditors()
        {
            m_Form.nbOpacity.Value = 40;
            // Each channel is divided by 255, with alpha in w, so (0, 128, 255) becomes (0,
            // 128/255, 1, 1).
            m_Form.cbColor.Value = Color.FromArgb(255, 0, 128, 255);
            Assert.Equal(40f, Core.Layers[0].Params[Core.OpacityParam].x);
            Assert.Equal(new sVector4(0, 128 / 255f, 1, 1), Core.Layers[0].Params[Core.ColorParam]);
            // The menu text is the action name with an & mnemonic prefix.
            Assert.Equal("&Undo Change Color", m_Form.miUndo.Text);

            m_Form.miUndo.PerformClick();
            Assert.Equal(new sVector4(1, 1, 1, 1), Core.Layers[0].Params[Core.ColorParam]);
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), m_Form.cbColor.Value);
            m_Form.miUndo.PerformClick();
            Assert.Equal(100f, Core.Layers[0].Params[Core.OpacityParam].x);
            Assert.Equal(100, m_Form.nbOpacity.Value);
            Assert.True(m_Manager.CanRedo);
        }

        [Fact]
        public void SelectingAnotherLayerLoadsItAndUndoLeavesItsEditors()
        {
            AddLayer("Top", 0);
            m_Form.nbOpacity.Value = 30;
            // Selecting Background loads its own values into the editors, so opacity shows 100 and
            // not Top's 30.
            m_Form.lbLayers.SelectedIndex = 1;
            Assert.Equal("Background", m_Form.tbLayerName.Text);
            Assert.Equal(100, m_Form.nbOpacity.Value);

            // Undo reverts Top's opacity in the scene but keeps the selection and editors on
            // Background.
            m_Form.miUndo.PerformClick();
            Assert.Equal(100f, Core.Layers[0].Params[Core.OpacityParam].x);
            Assert.Equal(1, m_Form.lbLayers.SelectedIndex);
            Assert.Equal("Background", m_Form.tbLayerName.Text);
            Assert.Equal("Background", Core.Layers[1].Name);
            Assert.Equal("&Redo Change Opacity", m_Form.miRedo.Text);
        }

        [Fact]
        public void DroppingALayerOnAnotherMovesIt()
        {
            AddLayer("Top", 0);
            Rectangle top = m_Form.lbLayers.GetItemRectangle(0);
            // MouseDown takes client coordinates, but DragEventArgs takes screen coordinates, so
            // the point 5 px into the item below is converted with PointToScreen.
            Point below = m_Form.lbLayers.PointToScreen(m_Form.lbLayers.GetItemRectangle(1).Location + new Size(5, 5));
            TestUtil.Call(m_Form, "lbLayers_MouseDown", m_Form.lbLayers, new MouseEventArgs(MouseButtons.Left, 1, top.X + 5, top.Y + 5, 0));
            DragEventArgs drag = new DragEventArgs(null, 0, below.X, below.Y, DragDropEffects.Move, DragDropEffects.None);
            TestUtil.Call(m_Form, "lbLayers_DragOver", m_Form.lbLayers, drag);
            // DragOver marks item 1 as the drop target.
            Assert.Equal(1, m_Form.lbLayers.DropIndex);
            TestUtil.Call(m_Form, "lbLayers_DragDrop", m_Form.lbLayers, drag);

            Assert.Equal(new[] { "Background", "Top" }, Core.Layers.ConvertAll(l => l.Name));
            Assert.Equal(new[] { "Background", "Top" }, ListNames());
            // After the drop the moved layer is selected and loaded, and DropIndex is cleared back
            // to -1.
            Assert.Equal(1, m_Form.lbLayers.SelectedIndex);
            Assert.Equal("Top", m_Form.tbLayerName.Text);
            Assert.Equal(-1, m_Form.lbLayers.DropIndex);
        }

        [Fact]
        public void MaskImportFillAndCopyFromTheLayerBelow()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap pattern = new Bitmap(Core.SceneSize.Width, Core.SceneSize.Height))
            {
                using (Graphics g = Graphics.FromImage(pattern))
                    g.Clear(Color.FromArgb(70, 70, 70));
                pattern.Save(file, ImageFormat.Png);
            }
            // A user's file is only read, never taken over, so it must still exist afterwards.
            m_Form.ImportMask(file);
            Assert.True(File.Exists(file));
            File.Delete(file);
            Assert.Equal(Color.FromArgb(70, 70, 70), Core.Layers[0].Mask.GetPixel(9, 9));

            // The new layer sits at index 0, above Background, whose mask is now grey 70, so
            // copy-below is enabled.
            AddLayer("Top", 1);
            Assert.True(m_Form.miCopyMaskBelow.Enabled);
            m_Form.miCopyMaskBelow.PerformClick();
            Assert.Equal(Color.FromArgb(70, 70, 70), Core.Layers[0].Mask.GetPixel(9, 9));
            m_Form.miFillBlack.PerformClick();
            Assert.Equal(Color.FromArgb(0, 0, 0), Core.Layers[0].Mask.GetPixel(9, 9));

            // The first Undo reverts the fill to grey 70, and the second reverts the copy to the
            // new layer's white mask.
            m_Form.miUndo.PerformClick();
            m_Form.miUndo.PerformClick();
            Assert.Equal(Color.FromArgb(255, 255, 255), Core.Layers[0].Mask.GetPixel(9, 9));
            m_Form.lbLayers.SelectedIndex = 1;
            // The bottom layer has nothing below it, so the copy item is disabled.
            Assert.False(m_Form.miCopyMaskBelow.Enabled);
        }

        [Fact]
        public void AStrokePaintsTheMaskAndUndoesAsOneAction()
        {
            // A right-button drag from (50, 50) to (90, 50) paints black: (70, 52) is covered by
            // the brush and (70, 80) is not.
            ViewMouse("ViewBox_MouseDown", MouseButtons.Right, 50, 50);
            ViewMouse("ViewBox_MouseMove", MouseButtons.Right, 90, 50);
            ViewMouse("ViewBox_MouseUp", MouseButtons.Right, 90, 50);
            Bitmap mask = Core.Layers[0].Mask;
            Assert.Equal(Color.FromArgb(0, 0, 0), mask.GetPixel(70, 52));
            Assert.Equal(Color.FromArgb(255, 255, 255), mask.GetPixel(70, 80));
            Assert.Equal("&Undo Paint Mask", m_Form.miUndo.Text);

            // A left click paints white at (70, 50), while (52, 50) keeps the first stroke's
            // black.
            ViewMouse("ViewBox_MouseDown", MouseButtons.Left, 70, 50);
            ViewMouse("ViewBox_MouseUp", MouseButtons.Left, 70, 50);
            Assert.Equal(Color.FromArgb(255, 255, 255), mask.GetPixel(70, 52));
            Assert.Equal(Color.FromArgb(0, 0, 0), mask.GetPixel(52, 50));

            // Each stroke is one action, so two Undo clicks peel them off in reverse order.
            m_Form.miUndo.PerformClick();
            Assert.Equal(Color.FromArgb(0, 0, 0), mask.GetPixel(70, 52));
            m_Form.miUndo.PerformClick();
            Assert.Equal(Color.FromArgb(255, 255, 255), mask.GetPixel(52, 50));
        }

        [Fact]
        public void ClosingTheWindowDeletesTheHistoryFiles()
        {
            // Records the PNG files already in the temp folder, so the files the fill adds to the
            // history can be told apart.
            string[] before = Directory.GetFiles(Path.GetTempPath(), "*.png");
            m_Form.miFillBlack.PerformClick();
            string[] held = Array.FindAll(Directory.GetFiles(Path.GetTempPath(), "*.png"), f => Array.IndexOf(before, f) < 0);
            Assert.NotEmpty(held);

            m_Form.Close();
            // Every file the history added must be gone after the window closes.
            Assert.True(Array.TrueForAll(held, f => !File.Exists(f)));
        }

        [Fact]
        public void SavingAnImageClearsTheTitleMark()
        {
            Assert.Equal("ArtStudio", m_Form.Text);
            m_Form.nbOpacity.Value = 50;
            // A dirty scene adds " *" to the title.
            Assert.Equal("ArtStudio *", m_Form.Text);

            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            string jpeg = Path.ChangeExtension(png, ".jpg");
            // The format follows the extension, and saving clears the dirty mark.
            m_Form.SaveImage(png);
            m_Form.SaveImage(jpeg);
            Assert.Equal("ArtStudio", m_Form.Text);
            // Image.FromFile keeps the file locked until disposed, so both images are disposed
            // before the files are deleted.
            using (Image saved = Image.FromFile(png))
                Assert.Equal(ImageFormat.Png, saved.RawFormat);
            using (Image saved = Image.FromFile(jpeg))
                Assert.Equal(ImageFormat.Jpeg, saved.RawFormat);
            File.Delete(png);
            File.Delete(jpeg);
        }
    }
}
