// The native core's types and its scene, written in C#. Its renderer (Core.Render) is a plain
// stand-in that shows each layer's colour through its mask.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using StdNative;

namespace ArtStudio
{
    /// <summary>
    /// Four floats; a colour keeps red, green and blue in x, y and z and alpha in w, each in 0..1.
    /// </summary>
    public struct sVector4
    {
        public float x, y, z, w;

        public sVector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    /// <summary>
    /// One sVector4 in unmanaged memory, owned until Dispose.
    /// </summary>
    public unsafe class sVector4_ptr : IDisposable
    {
        sVector4* m_pVector;

        public sVector4_ptr(sVector4 Value)
        {
            m_pVector = (sVector4*)Marshal.AllocHGlobal(sizeof(sVector4));
            *m_pVector = Value;
        }

        public float x
        {
            get { return m_pVector->x; }
        }

        public static implicit operator sVector4*(sVector4_ptr Vector)
        {
            return Vector.m_pVector;
        }

        public void Dispose()
        {
            if (null != m_pVector)
            {
                Core.delete(m_pVector);
                m_pVector = null;
            }
        }
    }

    /// <summary>
    /// The part of a mask that an edit changed, in pixels.
    /// </summary>
    public struct IntRect
    {
        public int x, y, width, height;
    }

    public struct Vec2
    {
        public float x, y;
    }

    /// <summary>
    /// The buffers of the core's strings.
    /// </summary>
    public static unsafe class NativeStrings
    {
        public static char* char_buffer(WString* String)
        {
            return String->m_pBuffer;
        }

        public static byte* char_bufferA(AString* String)
        {
            return String->m_pBuffer;
        }
    }

    /// <summary>
    /// A layer of the scene. Its mask is a greyscale image of the scene's size; white shows the
    /// layer.
    /// </summary>
    public class Layer
    {
        public string Name;
        public int FilterType;
        public bool Visible;
        public NativeParamMap Params;
        public Bitmap Mask;

        public Layer(string Name, int FilterType, bool Visible, NativeParamMap Params, Bitmap Mask)
        {
            this.Name = Name;
            this.FilterType = FilterType;
            this.Visible = Visible;
            this.Params = Params;
            this.Mask = Mask;
        }
    }

    /// <summary>
    /// The core: the scene of one frame and its layers, the filter types, and the memory that the
    /// native types allocate. Its renderer is a plain stand-in that shows each layer's colour
    /// through its mask.
    /// </summary>
    public static unsafe class Core
    {
        public const string OpacityParam = "Opacity";
        public const string ColorParam = "Color";

        public static Size SceneSize = new Size(400, 300);

        /// <summary>
        /// The layers in list order: the first one lies on top.
        /// </summary>
        public static List<Layer> Layers = new List<Layer>();

        /// <summary>
        /// The filter type catalogue: the strings resource key of each type's caption and of its
        /// category's. All of them render the same way.
        /// </summary>
        public static readonly string[] FilterTypes = { "Filter_SolidColor", "Filter_Tint", "Filter_Glow" };
        public static readonly string[] FilterCategories = { "Category_Color", "Category_Color", "Category_Light" };

        public static void delete(void* Pointer)
        {
            Marshal.FreeHGlobal((IntPtr)Pointer);
        }

        /// <summary>
        /// A new layer: opaque white, shown everywhere.
        /// </summary>
        public static Layer CreateLayer(string Name, int FilterType)
        {
            NativeParamMap map = new NativeParamMap();
            map[OpacityParam] = new sVector4(100, 0, 0, 0);
            map[ColorParam] = new sVector4(1, 1, 1, 1);

            Bitmap mask = new Bitmap(SceneSize.Width, SceneSize.Height);
            using (Graphics g = Graphics.FromImage(mask))
            {
                g.Clear(Color.White);
            }
            return new Layer(Name, FilterType, true, map, mask);
        }

        public static void MoveLayer(int From, int To)
        {
            Layer layer = Layers[From];
            Layers.RemoveAt(From);
            Layers.Insert(To, layer);
        }

        /// <summary>
        /// A new name in the temporary folder; the file is not created.
        /// </summary>
        public static FileInfo TempFile(string Extension)
        {
            return new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Extension));
        }

        /// <summary>
        /// Reads an image without keeping its file open.
        /// </summary>
        public static Bitmap LoadImage(FileInfo File)
        {
            using (FileStream stream = File.OpenRead())
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// Black, then every visible layer from the bottom of the list up, blended at its opacity.
        /// </summary>
        public static Bitmap Render()
        {
            Bitmap scene = new Bitmap(SceneSize.Width, SceneSize.Height);
            using (Graphics g = Graphics.FromImage(scene))
            {
                g.Clear(Color.Black);
            }

            for (int i = Layers.Count - 1; i >= 0; --i)
            {
                Layer layer = Layers[i];
                if (layer.Visible)
                {
                    using (Bitmap colored = ColorThroughMask(layer.Params[ColorParam], layer.Mask))
                    {
                        ImageHelper.BlendImages(scene, colored, layer.Params[OpacityParam].x / 100.0);
                    }
                }
            }
            return scene;
        }

        /// <summary>
        /// The colour everywhere, its alpha scaled by the mask's grey.
        /// </summary>
        static Bitmap ColorThroughMask(sVector4 Color, Bitmap Mask)
        {
            Rectangle area = new Rectangle(Point.Empty, Mask.Size);
            Bitmap result = new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb);
            BitmapData src = Mask.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData dst = result.LockBits(area, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            uint rgb = (uint)(255 * Color.x) << 16 | (uint)(255 * Color.y) << 8 | (uint)(255 * Color.z);
            for (int y = 0; y < area.Height; ++y)
            {
                byte* pSrc = (byte*)src.Scan0 + y * src.Stride;
                uint* pDst = (uint*)((byte*)dst.Scan0 + y * dst.Stride);
                for (int x = 0; x < area.Width; ++x, pSrc += 4)
                {
                    // Pixels are stored blue, green, red, alpha.
                    int grey = (pSrc[2] * 30 + pSrc[1] * 59 + pSrc[0] * 11) / 100;
                    pDst[x] = (uint)(grey * Color.w) << 24 | rgb;
                }
            }

            Mask.UnlockBits(src);
            result.UnlockBits(dst);
            return result;
        }
    }
}
