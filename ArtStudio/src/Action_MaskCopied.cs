/*
 * Undo step that copies one layer's mask over another's. The constructor saves the target mask
 * through the mask dumper. Redo overwrites the target with the source mask, and undo writes the
 * saved mask back. Both directions reset the dumper afterward.
 */
using System.Windows.Forms;

namespace ArtStudio
{
    public class Action_MaskCopied : Action_MaskEditionBase
    {
        protected int m_FromLayerIndex;

        public unsafe Action_MaskCopied(UndoRedoManager Manager, int iLayerIndex, int iFromLayerIndex)
        : base(Manager, iLayerIndex)
        {
            m_FromLayerIndex = iFromLayerIndex;

            bool bInitSuccess = false;
            try
            {
                m_DoOnRegister = true;

                m_OldMask = m_pManager.MaskDumper.DumpSourceMask(m_LayerIndex, 0);
               
                bInitSuccess = true;
            }
            finally
            {
                // If dumping the old mask threw, base resources are released before the exception
                // leaves the constructor.
                if (!bInitSuccess)
                {
                    base.Dispose(true);
                }
            }
        }

        // Dispose resources must as quick as possible as they are called
        // very often. DO NOT USE ANY FUNCTION THAT CALLS DISPOSE!!! This will
        // cause a infinite loop that will slow ArtStudio to a haldt!
        protected override void
        Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                try
                {
                    // Only the base's data needs freeing; this class adds nothing but a layer
                    // index.
                    base.Free();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        public override unsafe void Undo()
        {
            ApplyImage(m_OldMask, null);
            m_pManager.MaskDumper.ForceReset();
        }

        public override void Redo()
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Core.Layers[m_LayerIndex].Mask))
            {
                // SourceCopy replaces destination pixels, alpha included, rather than blending the
                // source over the existing mask.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImageUnscaled(Core.Layers[m_FromLayerIndex].Mask, 0, 0);
            }
            m_pManager.MaskDumper.ForceReset();
        }
    }
}
