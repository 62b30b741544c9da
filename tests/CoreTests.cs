/*
 * Tests for the native wrapper types, the circle and segment test in Utils, the image saving and
 * blending helpers, the New Layer dialog's double-click handling and settings persistence. Each
 * test class stands alone and shares no state with the others. The intersection tests use one
 * helper that fixes a circle of radius 1 at the origin, so each case only varies the segment.
 * SettingsHolderTests gives every test instance its own temporary folder and deletes it in
 * Dispose, which xUnit calls after each test.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Pelravik.Common;
using StdNative;
using Xunit;

namespace ArtStudio.Tests
{
    public class NativeTypesTests
    {
        [Fact]
        public void NativeStringsRoundTripThroughUtils()
        {
            // The copy is made before the source is disposed, so it must keep its own text; the
            // second Dispose call checks that disposing twice does not throw.
            NativeWideString wide = new NativeWideString("Ebene Ω");
            NativeWideString copy = new NativeWideString(wide);
            wide.Dispose();
            wide.Dispose();
            Assert.Equal("Ebene Ω", copy.ToString());
            copy.Dispose();

            // The same double-dispose check is applied to the parameter-name wrapper.
            NativeParamName name = new NativeParamName("Opacity");
            Assert.Equal("Opacity", name.ToString());
            name.Dispose();
            name.Dispose();
        }

        /// <summary>
        /// Vec2 is taken by address here, so it is an unmanaged struct and new Vec2() leaves center
        /// at (0, 0); locals live on the stack, so no fixed block is needed for the pointers.
        /// </summary>
        static unsafe bool Intersects(float x1, float y1, float x2, float y2)
        {
            Vec2 center = new Vec2(), p1 = new Vec2(), p2 = new Vec2();
            p1.x = x1; p1.y = y1; p2.x = x2; p2.y = y2;
            return Utils.IntersectCircleLine(&center, 1, &p1, &p2);
        }

        [Fact]
        public void IntersectCircleLineCountsOnlySegmentsPassingInside()
        {
            // A segment through the centre has distance 0, which is below the radius 1.
            Assert.True(Intersects(-2, 0, 2, 0));
            // A line at y = 1 only touches the circle at distance exactly 1, and the test expects
            // that to count as no intersection.
            Assert.False(Intersects(-2, 1, 2, 1));
            // Closest point before p1: only p1's own distance counts.
            Assert.False(Intersects(2, 0, 3, 0));
            // Here p1 at x = 0.5 is inside the circle, so the result is true.
            Assert.True(Intersects(0.5f, 0, 3, 0));
            // Closest point past p2: only p2's own distance counts.
            Assert.False(Intersects(-3, 0, -2, 0));
            // p2 at x = -0.5 is inside the circle, so the result is true.
            Assert.True(Intersects(-3, 0, -0.5f, 0));
        }
    }

    public class ImageHelperTests
    {
        /// <summary>
        /// A fixed seed makes the noise the same on every run, and random noise compresses poorly,
        /// so the JPEG quality setting makes a clear difference in file size.
        /// </summary>
        static Bitmap Noise()
        {
            Bitmap image = new Bitmap(64, 64);
            Random random = new Random(1);
            for (int y = 0; y < 64; ++y)
                for (int x = 0; x < 64; ++x)
                    image.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            return image;
        }

        /// <summary>
        /// GetTempFileName creates an empty .tmp file, so the format comes from the argument and
        /// not from the extension; the file is deleted after its bytes are read.
        /// </summary>
        static byte[] Saved(Image image, ImageFormat format, long quality)
        {
            string file = Path.GetTempFileName();
            ImageHelper.SaveImage(image, file, format, quality);
            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);
            return bytes;
        }

        [Fact]
        public void JpegQualityChangesTheFileAndOtherFormatsIgnoreIt()
        {
            using (Bitmap image = Noise())
            {
                // Quality 10 must produce fewer bytes than quality 90 for the same image.
                Assert.True(Saved(image, ImageFormat.Jpeg, 10).Length < Saved(image, ImageFormat.Jpeg, 90).Length);
                // PNG output must be byte-identical whatever quality is passed.
                Assert.Equal(Saved(image, ImageFormat.Png, 10), Saved(image, ImageFormat.Png, 90));
            }
        }

        [Fact]
        public void BlendImagesScalesTheDrawnImageByAlpha()
        {
            using (Bitmap target = new Bitmap(4, 4))
            using (Bitmap red = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(target))
                    g.Clear(Color.Black);
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);

                // Red at alpha 0.5 over black gives 255 × 0.5 = 127.5; the range of 125 to 130
                // allows for rounding.
                ImageHelper.BlendImages(target, red, 0.5);
                Assert.InRange(target.GetPixel(1, 1).R, 125, 130);
                Assert.Equal(0, target.GetPixel(1, 1).G);
                // At alpha 1 the drawn image replaces the target, so red goes from about 127 to
                // 255.
                ImageHelper.BlendImages(target, red, 1);
                Assert.Equal(255, target.GetPixel(1, 1).R);
            }
        }
    }

    public class NewLayerDialogTests
    {
        [Fact]
        public void DoubleClickOnACategoryKeepsItOpenAndOnAFilterTypeClosesWithOk()
        {
            // The dialog reads its texts, such as the OK caption, from this resource set.
            ResourceManager strings = new ResourceManager("ArtStudio.Strings", typeof(NewLayerDialog).Assembly);
            using (NewLayerDialog dialog = new NewLayerDialog(strings))
            {
                // Categories are plain TreeNodes and only FilterTypeItem nodes are selectable
                // filters; the handler must tell the two apart.
                TreeNode category = dialog.tvFilters.Nodes.Add("Color");
                TreeNode filter = new NewLayerDialog.FilterTypeItem("Filter_Tint", "Tint", 1);
                category.Nodes.Add(filter);
                dialog.Show();
                // After Show the tree's image list is expected to hold 3 images.
                Assert.Equal(3, dialog.tvFilters.ImageList.Images.Count);
                Assert.Equal("OK", dialog.bnOk.Text);

                // A left-button event with a click count of 2; the handler is invoked by name
                // through TestUtil.Call, with the tree as sender.
                MouseEventArgs doubleClick = new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0);
                dialog.tvFilters.SelectedNode = category;
                TestUtil.Call(dialog, "tvFilters_MouseDoubleClick", dialog.tvFilters, doubleClick);
                // Double-clicking a category must leave the dialog open, with OK disabled.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.False(dialog.bnOk.Enabled);

                dialog.tvFilters.SelectedNode = filter;
                // Selecting a filter node alone enables OK, before any double-click.
                Assert.True(dialog.bnOk.Enabled);
                TestUtil.Call(dialog, "tvFilters_MouseDoubleClick", dialog.tvFilters, doubleClick);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }
    }

    /// <summary>
    /// Implements IDisposable so that each test's folder is deleted once the test ends.
    /// </summary>
    public class SettingsHolderTests : IDisposable
    {
        /// <summary>
        /// Only Zoom and Title carry StoreProperty; Unstored keeps its default of 7 and shows that
        /// unmarked properties are not persisted.
        /// </summary>
        class TestSettings : SettingsHolder
        {
            [StoreProperty]
            public int Zoom { get; set; } = 3;

            [StoreProperty]
            public string Title { get; set; } = "a";

            public int Unstored { get; set; } = 7;

            // A rooted folder stands in for the company folder, so nothing lands in the user's folders.
            public bool LoadFrom(string folder) { return Load(folder, "Product"); }

            /// <summary>
            /// The auto-properties never set the dirty flag, so it is set here before Save is
            /// called.
            /// </summary>
            public bool SaveNow()
            {
                m_bDirty = true;
                return Save();
            }
        }

        /// <summary>
        /// A fresh folder name per test instance keeps tests from reading each other's files.
        /// </summary>
        readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Folder))
                Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void StoredPropertiesAreSavedAndLoadedBackAndOthersAreNot()
        {
            TestSettings saved = new TestSettings();
            // Loading from a folder that does not exist yet still succeeds and leaves the default
            // Zoom of 3.
            Assert.True(saved.LoadFrom(m_Folder));
            Assert.Equal(3, saved.Zoom);
            saved.Zoom = 9;
            saved.Title = " spaced ";
            saved.Unstored = 1;
            Assert.True(saved.SaveNow());

            TestSettings loaded = new TestSettings();
            Assert.True(loaded.LoadFrom(m_Folder));
            Assert.Equal(9, loaded.Zoom);
            // The leading and trailing spaces must survive the round trip.
            Assert.Equal(" spaced ", loaded.Title);
            // Unstored was set to 1 before saving but comes back as its default of 7.
            Assert.Equal(7, loaded.Unstored);
        }

        [Fact]
        public void AnUnreadableValueMakesLoadFail()
        {
            // Load reads Product/Settings.xml under the given folder; "many" cannot become an int,
            // so Load must return false.
            Directory.CreateDirectory(Path.Combine(m_Folder, "Product"));
            File.WriteAllText(Path.Combine(m_Folder, "Product", "Settings.xml"), "<config><Zoom>many</Zoom></config>");
            Assert.False(new TestSettings().LoadFrom(m_Folder));
        }
    }
}
