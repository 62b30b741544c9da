using System.Drawing;
using System.Windows.Forms;

namespace ArtStudio
{
    /// <summary>
    /// Fills a layer's mask with one colour; only the previous mask is stored, since redo applies
    /// the colour again.
    /// </summary>
    public class Action_MaskFill : Action_MaskEditionBase
    {
        protected Color m_FillColor;

        public unsafe Action_MaskFill(UndoRedoManager Manager, int iLayerIndex, Color fillColor)
        : base(Manager, iLayerIndex)
        {
            m_FillColor = fillColor;

            bool bInitSuccess = false;
            try
            {
                // The fill is performed when the step is registered.
                m_DoOnRegister = true;

                m_OldMask = m_pManager.MaskDumper.DumpSourceMask(m_LayerIndex, 0);
               
                bInitSuccess = true;
            }
            finally
            {
                if (!bInitSuccess)
                {
                    // Releases any partly dumped mask if the dump throws.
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
                    // No extra file is owned here, so only the base mask is freed.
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
            // Resets the dumper so later dumps reflect the restored mask.
            m_pManager.MaskDumper.ForceReset();
        }

        public override void Redo()
        {
            using (Graphics g = Graphics.FromImage(Core.Layers[m_LayerIndex].Mask))
            {
                g.Clear(m_FillColor);
            }
            m_pManager.MaskDumper.ForceReset();
        }
    }
}
