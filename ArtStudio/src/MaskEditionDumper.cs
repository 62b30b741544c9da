using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ArtStudio
{
    /// <summary>
    /// Writes layer masks to temporary PNG files for the mask actions. The image of the last dump
    /// is kept with the layer it came from and serves the next dump of that layer, until
    /// ForceReset, which every change of a mask outside a paint stroke calls.
    /// </summary>
    public class MaskEditionDumper
    {
        Layer m_DumpedLayer;
        Bitmap m_DumpedMask;

        /// <summary>
        /// The caller owns the returned file. The scene has one frame, 0.
        /// </summary>
        public FileInfo DumpSourceMask(int LayerIndex, int Frame)
        {
            Layer layer = Core.Layers[LayerIndex];
            if (layer != m_DumpedLayer)
            {
                ForceReset();
                m_DumpedMask = new Bitmap(layer.Mask);
                m_DumpedLayer = layer;
            }

            FileInfo file = Core.TempFile(".png");
            m_DumpedMask.Save(file.FullName, ImageFormat.Png);
            return file;
        }

        public void ForceReset()
        {
            if (null != m_DumpedMask)
            {
                m_DumpedMask.Dispose();
                m_DumpedMask = null;
            }
            m_DumpedLayer = null;
        }
    }
}
