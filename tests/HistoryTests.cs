/*
 * Tests UndoRedoManager's actions against the global Core scene, using the controls the manager
 * asks for through its three events. UndoRedoManager.Instance and Core.Layers are shared by all
 * tests, so the constructor resets both for each test instance. It clears the history, marks it
 * saved, sets the resource set for action names, hooks the events, and rebuilds two layers, "Top"
 * and "Bottom", with a matching list item for each. Dispose clears the history and unhooks the
 * events. Pixels compares images exactly and is internal static so other tests can reuse it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Pelravik.Windows.Forms;
using StdNative;
using Xunit;

namespace ArtStudio.Tests
{
    /// <summary>
    /// The history and its actions against the scene and the controls that a main window hands in
    /// through the manager's events. Editors exist for layer 0 only.
    /// </summary>
    public class HistoryTests : IDisposable
    {
        /// <summary>
        /// A singleton that outlives every test instance, which is why handlers are added here and
        /// removed in Dispose.
        /// </summary>
        readonly UndoRedoManager m_Manager = UndoRedoManager.Instance;
        readonly LayerList m_List = new LayerList();
        readonly TextBox m_NameBox = new TextBox();
        readonly NumericButton m_Opacity = new NumericButton();
        readonly ColorButton m_Color = new ColorButton();

        public HistoryTests()
        {
            // The history is cleared before it is marked saved, so SceneDirty starts false.
            m_Manager.ClearActions();
            m_Manager.SetCurrentStateAsSaved();
            // Action names such as "Rename Layer" come from this resource set.
            m_Manager.ResManager = new ResourceManager("ArtStudio.Strings", typeof(UndoRedoManager).Assembly);
            m_Manager.GetLayersListBoxNeeded += GetList;
            m_Manager.GetLayerNameTextBoxNeeded += GetNameBox;
            m_Manager.GetParamEditorNeeded += GetEditor;

            // Core.Layers and m_List must stay index-aligned; index 0 is the top layer in both.
            Core.Layers.Clear();
            foreach (string name in new string[] { "Top", "Bottom" })
            {
                Core.Layers.Add(Core.CreateLayer(name, 0));
                m_List.Items.Add(new LayerItem(name));
            }
        }

        public void Dispose()
        {
            m_Manager.ClearActions();
            // If these handlers stayed on the singleton, later tests would be handed this
            // instance's controls.
            m_Manager.GetLayersListBoxNeeded -= GetList;
            m_Manager.GetLayerNameTextBoxNeeded -= GetNameBox;
            m_Manager.GetParamEditorNeeded -= GetEditor;
        }

        Control GetList() { return m_List; }
        Control GetNameBox() { return m_NameBox; }
        /// <summary>
        /// Only layer 0 has editors: param 0 maps to the opacity button and any other param maps to
        /// the colour button. Other layers get null, which the no-editor test relies on.
        /// </summary>
        Control GetEditor(int layer, int param) { return layer != 0 ? null : param == 0 ? (Control)m_Opacity : m_Color; }

        /// <summary>
        /// Locks the whole image as 32-bit ARGB, with one int per pixel. At 4 bytes per pixel a row
        /// is never padded, so the rows copy as one block. The bits are unlocked after copying, and
        /// the result allows exact comparison.
        /// </summary>
        internal static int[] Pixels(Bitmap image)
        {
            Rectangle area = new Rectangle(Point.Empty, image.Size);
            BitmapData data = image.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[area.Width * area.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            image.UnlockBits(data);
            return pixels;
        }

        static void Fill(Bitmap image, Color color, Rectangle area)
        {
            using (Graphics g = Graphics.FromImage(image))
                g.FillRectangle(new SolidBrush(color), area);
        }

        /// <summary>
        /// A mask of the scene's size with a grey band in it, saved to a temporary PNG file.
        /// </summary>
        static FileInfo PatternFile(out int[] pixels)
        {
            // The pattern matches the scene size so it can serve as a layer mask. Its pixels are
            // read before saving, and PNG is lossless, so a reloaded mask can be compared with
            // them exactly.
            using (Bitmap pattern = new Bitmap(Core.SceneSize.Width, Core.SceneSize.Height))
            {
                Fill(pattern, Color.Black, new Rectangle(Point.Empty, pattern.Size));
                Fill(pattern, Color.FromArgb(90, 90, 90), new Rectangle(30, 40, 120, 50));
                pixels = Pixels(pattern);
                // The file is passed on to the action that receives it; tests check that clearing
                // or dropping that action deletes it.
                FileInfo file = Core.TempFile(".png");
                pattern.Save(file.FullName, ImageFormat.Png);
                return file;
            }
        }

        [Fact]
        public void RenameUndoAndRedoChangeTheSceneSelectTheLayerAndSetTheNameBox()
        {
            // The rename is applied to the scene before registering, so registering this action
            // does not change the scene.
            Core.Layers[0].Name = "Sky";
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 0, "Top", "Sky"));
            // Selecting the other layer first shows that Undo selects the renamed layer again.
            m_List.SelectedIndex = 1;

            Assert.Equal("Rename Layer", m_Manager.UndoActionName);
            m_Manager.Undo();
            Assert.Equal("Top", Core.Layers[0].Name);
            Assert.Equal(0, m_List.SelectedIndex);
            Assert.Equal("Top", m_NameBox.Text);
            Assert.Equal("Rename Layer", m_Manager.RedoActionName);

            m_Manager.Redo();
            Assert.Equal("Sky", Core.Layers[0].Name);
            Assert.Equal("Sky", m_NameBox.Text);
        }

        [Fact]
        public void ConsecutiveRenamesOfOneLayerMergeAndOfTwoLayersDoNot()
        {
            // The first two renames hit the same layer one after another, so they merge; the third
            // targets layer 1 and becomes a separate entry.
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 0, "Top", "A"));
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 0, "A", "AB"));
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 1, "Bottom", "C"));

            m_Manager.Undo();
            Assert.Equal("Bottom", Core.Layers[1].Name);
            m_Manager.Redo();
            m_Manager.Undo();
            // This second Undo reverts both merged renames at once, back to "Top", and then
            // nothing is left to undo.
            m_Manager.Undo();
            Assert.Equal("Top", Core.Layers[0].Name);
            Assert.False(m_Manager.CanUndo);
            m_Manager.Redo();
            // The merged entry keeps the first old name and the last new name, so Redo gives "AB".
            Assert.Equal("AB", Core.Layers[0].Name);
        }

        [Fact]
        public void RegisteringAfterUndoFreesAndDropsTheRedoEntries()
        {
            int[] pattern;
            FileInfo mask = PatternFile(out pattern);
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 0, "Top", "A"));
            // Adds a layer named "New" with the mask file; both entries are then undone, so they
            // sit on the redo side.
            m_Manager.RegisterAction(new Action_LayerAddRemove(m_Manager, true, 0, "New", 0, true, Core.Layers[1].Params, mask));
            m_Manager.Undo();
            m_Manager.Undo();
            Assert.True(m_Manager.CanRedo);

            // Registering a new action while redo entries exist drops all of them.
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 1, "Bottom", "B"));
            Assert.False(m_Manager.CanRedo);
            Assert.Equal(string.Empty, m_Manager.RedoActionName);
            // The dropped add-layer action held the mask file, and dropping it deletes that file.
            Assert.False(File.Exists(mask.FullName));
            m_Manager.Undo();
            // Only the new rename remains, so after one Undo nothing is left to undo.
            Assert.False(m_Manager.CanUndo);
        }

        [Fact]
        public void AddingALayerRunsOnRegisterAndUndoRemovesIt()
        {
            int[] pattern;
            FileInfo mask = PatternFile(out pattern);
            // Copies layer 0's parameters and sets opacity to 30. The copy is disposed right after
            // registering, yet the added layer still reads 30 below.
            NativeParamMap values = new NativeParamMap(Core.Layers[0].Params);
            values[Core.OpacityParam] = new sVector4(30, 0, 0, 0);
            // The arguments are: add, at index 1, named "Mid", filter type 2, not visible.
            m_Manager.RegisterAction(new Action_LayerAddRemove(m_Manager, true, 1, "Mid", 2, false, values, mask));
            values.Dispose();

            Assert.Equal("New Layer", m_Manager.UndoActionName);
            Assert.Equal(3, Core.Layers.Count);
            Layer added = Core.Layers[1];
            Assert.Equal(new object[] { "Mid", 2, false, 30f }, new object[] { added.Name, added.FilterType, added.Visible, added.Params[Core.OpacityParam].x });
            Assert.Equal(pattern, Pixels(added.Mask));
            Assert.Equal("Mid", m_List.Items[1].ToString());
            Assert.False(((LayerItem)m_List.Items[1]).Visible);
            // The list selects the newly added layer.
            Assert.Equal(1, m_List.SelectedIndex);

            m_Manager.Undo();
            Assert.Equal(new[] { "Top", "Bottom" }, Core.Layers.ConvertAll(l => l.Name));
            Assert.Equal(2, m_List.Items.Count);
            Assert.Equal(0, m_List.SelectedIndex);

            // Redo must rebuild the mask from the same file, so the file must survive Undo.
            m_Manager.Redo();
            Assert.Equal(pattern, Pixels(Core.Layers[1].Mask));
        }

        [Fact]
        public void RemovingALayerUndoesByPuttingItBack()
        {
            Layer top = Core.Layers[0];
            int[] mask = Pixels(top.Mask);
            // The removal carries everything needed to restore the layer, including a dump of its
            // mask, which Undo reads back.
            m_Manager.RegisterAction(new Action_LayerAddRemove(m_Manager, false, 0, top.Name, top.FilterType, top.Visible,
                                                               top.Params, m_Manager.MaskDumper.DumpSourceMask(0, 0)));
            Assert.Equal("Delete Layer", m_Manager.UndoActionName);
            Assert.Equal("Bottom", Assert.Single(Core.Layers).Name);
            Assert.Single(m_List.Items);

            m_Manager.Undo();
            Assert.Equal("Top", Core.Layers[0].Name);
            Assert.Equal(mask, Pixels(Core.Layers[0].Mask));
            Assert.Equal("Top", m_List.Items[0].ToString());
        }

        [Fact]
        public void MovingALayerRunsOnRegisterAndUndoMovesItBack()
        {
            // Unlike a rename, this move is applied on register, and the selection follows the
            // moved layer to index 1.
            m_Manager.RegisterAction(new Action_LayerPositionChanged(m_Manager, 0, 1));
            Assert.Equal(new[] { "Bottom", "Top" }, Core.Layers.ConvertAll(l => l.Name));
            Assert.Equal("Top", m_List.Items[1].ToString());
            Assert.Equal(1, m_List.SelectedIndex);

            m_Manager.Undo();
            Assert.Equal(new[] { "Top", "Bottom" }, Core.Layers.ConvertAll(l => l.Name));
            Assert.Equal("Top", m_List.Items[0].ToString());
        }

        [Fact]
        public void ParameterChangesSetTheSceneThenTheEditor()
        {
            // The scene and the editor already hold the new value, 40; the action takes the old
            // value, 100, first and the new value second.
            Core.Layers[0].Params[Core.OpacityParam] = new sVector4(40, 0, 0, 0);
            m_Opacity.Value = 40;
            m_Manager.RegisterAction(new Action_NumericParamChanged(m_Manager, 0, 0, Core.OpacityParam,
                                                                    new sVector4(100, 0, 0, 0), new sVector4(40, 0, 0, 0)));
            Core.Layers[0].Params[Core.ColorParam] = new sVector4(1, 0, 0, 1);
            // Colour vectors are r, g, b, a in 0..1, so the old value (0, 0, 1, 1) is opaque blue
            // and the new value (1, 0, 0, 1) is red.
            m_Manager.RegisterAction(new Action_ColorParamChanged(m_Manager, 0, 1, Core.ColorParam,
                                                                  new sVector4(0, 0, 1, 1), new sVector4(1, 0, 0, 1)));

            // Undo runs in reverse order, colour first; the editor shows (0, 0, 1, 1) scaled to
            // ARGB(255, 0, 0, 255).
            m_Manager.Undo();
            Assert.Equal(new sVector4(0, 0, 1, 1), Core.Layers[0].Params[Core.ColorParam]);
            Assert.Equal(Color.FromArgb(255, 0, 0, 255), m_Color.Value);
            m_Manager.Undo();
            Assert.Equal(100f, Core.Layers[0].Params[Core.OpacityParam].x);
            Assert.Equal(100, m_Opacity.Value);

            m_Manager.Redo();
            m_Manager.Redo();
            Assert.Equal(40, m_Opacity.Value);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), m_Color.Value);
        }

        [Fact]
        public void UndoingAParameterOfALayerWithoutEditorChangesTheSceneOnly()
        {
            m_Opacity.Value = 55;
            // Layer 1 has no editor, because GetEditor returns null, so Undo must change only the
            // scene and leave the opacity button at 55.
            m_Manager.RegisterAction(new Action_NumericParamChanged(m_Manager, 1, 0, Core.OpacityParam,
                                                                    new sVector4(20, 0, 0, 0), new sVector4(100, 0, 0, 0)));
            m_Manager.Undo();
            Assert.Equal(20f, Core.Layers[1].Params[Core.OpacityParam].x);
            Assert.Equal(55, m_Opacity.Value);
        }

        [Fact]
        public void AnEditedMaskGetsBackItsExactPixelsInTheChangedRectangleOnly()
        {
            Bitmap mask = Core.Layers[0].Mask;
            Fill(mask, Color.FromArgb(200, 200, 200), new Rectangle(0, 0, 60, 60));
            // ForceReset makes the dumper read the current mask, which now includes the grey fill,
            // rather than an image it kept earlier.
            m_Manager.MaskDumper.ForceReset();
            FileInfo before = m_Manager.MaskDumper.DumpSourceMask(0, 0);
            int[] original = Pixels(mask);

            Fill(mask, Color.FromArgb(17, 17, 17), new Rectangle(10, 10, 20, 20));
            m_Manager.MaskDumper.ForceReset();
            FileInfo after = m_Manager.MaskDumper.DumpSourceMask(0, 0);
            int[] painted = Pixels(mask);
            IntRect rect = new IntRect();
            rect.x = rect.y = 10;
            rect.width = rect.height = 20;
            // The rectangle (10, 10, 20, 20) matches the painted square; the action restores only
            // this area from the before and after dumps.
            m_Manager.RegisterAction(new Action_MaskEdited(m_Manager, 0, rect, before, after));

            m_Manager.Undo();
            Assert.Equal(original, Pixels(mask));
            // This black square lies outside the rectangle, so Redo must leave it alone.
            Fill(mask, Color.Black, new Rectangle(100, 100, 5, 5));
            m_Manager.Redo();
            // (15, 15) is inside the rectangle and gets the painted value back; (102, 102) keeps
            // the black that was painted after Undo.
            Assert.Equal(Color.FromArgb(17, 17, 17), mask.GetPixel(15, 15));
            Assert.Equal(Color.FromArgb(0, 0, 0), mask.GetPixel(102, 102));

            // The action holds both dump files, and clearing the history deletes them.
            m_Manager.ClearActions();
            Assert.False(File.Exists(before.FullName) || File.Exists(after.FullName));
        }

        [Fact]
        public void ImportFillAndCopyOfAMaskUndoToTheExactPixels()
        {
            Bitmap mask = Core.Layers[0].Mask;
            Fill(mask, Color.FromArgb(120, 120, 120), new Rectangle(5, 5, 50, 70));
            int[] original = Pixels(mask);

            int[] pattern;
            FileInfo imported = PatternFile(out pattern);
            // The import sets the mask to the file's pixels as soon as it is registered.
            m_Manager.RegisterAction(new Action_MaskImported(m_Manager, 0, imported.FullName));
            Assert.Equal(pattern, Pixels(mask));
            m_Manager.Undo();
            Assert.Equal(original, Pixels(mask));
            m_Manager.Redo();
            Assert.Equal(pattern, Pixels(mask));

            // Fill and copy are applied on register; each Undo must return to the imported pattern
            // exactly.
            m_Manager.RegisterAction(new Action_MaskFill(m_Manager, 0, Color.Black));
            Assert.Equal(Color.FromArgb(0, 0, 0), mask.GetPixel(40, 60));
            m_Manager.Undo();
            Assert.Equal(pattern, Pixels(mask));

            // Copies layer 1's mask into layer 0.
            m_Manager.RegisterAction(new Action_MaskCopied(m_Manager, 0, 1));
            Assert.Equal(Pixels(Core.Layers[1].Mask), Pixels(mask));
            m_Manager.Undo();
            Assert.Equal(pattern, Pixels(mask));

            m_Manager.ClearActions();
            // The imported file was handed to the action, so clearing the history deletes it.
            Assert.False(File.Exists(imported.FullName));
        }

        [Fact]
        public void TheDumperServesItsKeptImageUntilReset()
        {
            Bitmap mask = Core.Layers[0].Mask;
            int[] white = Pixels(mask);
            // The first dump makes the dumper keep the mask's current white image; the file itself
            // is not needed.
            m_Manager.MaskDumper.DumpSourceMask(0, 0).Delete();
            Fill(mask, Color.Black, new Rectangle(0, 0, 10, 10));

            // The mask is now partly black, but without a reset the dumper still writes out the
            // white image it kept.
            FileInfo kept = m_Manager.MaskDumper.DumpSourceMask(0, 0);
            Assert.Equal(white, Pixels(Core.LoadImage(kept)));
            m_Manager.MaskDumper.ForceReset();
            FileInfo fresh = m_Manager.MaskDumper.DumpSourceMask(0, 0);
            Assert.Equal(Pixels(mask), Pixels(Core.LoadImage(fresh)));

            // A mask action's Redo resets it as well.
            m_Manager.RegisterAction(new Action_MaskFill(m_Manager, 0, Color.White));
            FileInfo filled = m_Manager.MaskDumper.DumpSourceMask(0, 0);
            Assert.Equal(white, Pixels(Core.LoadImage(filled)));
            // No action owns these dumps, so the test deletes them itself.
            kept.Delete();
            fresh.Delete();
            filled.Delete();
        }

        [Fact]
        public void SceneIsDirtyAwayFromTheSavedAction()
        {
            Assert.False(m_Manager.SceneDirty);
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 0, "Top", "A"));
            Assert.True(m_Manager.SceneDirty);
            m_Manager.SetCurrentStateAsSaved();
            Assert.False(m_Manager.SceneDirty);

            // A rename merged into the saved action leaves the saved state behind.
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 0, "A", "AB"));
            Assert.True(m_Manager.SceneDirty);
            m_Manager.SetCurrentStateAsSaved();

            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 1, "Bottom", "B"));
            Assert.True(m_Manager.SceneDirty);
            // Undo returns to the saved action, so the scene is clean again.
            m_Manager.Undo();
            Assert.False(m_Manager.SceneDirty);

            // Dropping the saved entry keeps the scene dirty until the next save.
            m_Manager.Undo();
            m_Manager.RegisterAction(new Action_LayerNameChanged(m_Manager, 1, "Bottom", "C"));
            Assert.True(m_Manager.SceneDirty);
            m_Manager.SetCurrentStateAsSaved();
            Assert.False(m_Manager.SceneDirty);
        }
    }
}
