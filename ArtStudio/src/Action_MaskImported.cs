using System;
using System.IO;
using System.Windows.Forms;

namespace ArtStudio
{
    /// <summary>
    /// Replaces a layer's mask with an external file; the old mask is dumped so undo can restore
    /// it.
    /// </summary>
    public class Action_MaskImported : Action_MaskEditionBase
    {
        protected FileInfo m_NewMask = null;

        public unsafe Action_MaskImported(UndoRedoManager Manager, int iLayerIndex, String MaskFile)
        : base(Manager, iLayerIndex)
        {
            m_NewMask = null;

            bool bInitSuccess = false;
            try
            {
                // The step is applied as soon as it is registered, not only on redo.
                m_DoOnRegister = true;

                m_OldMask = m_pManager.MaskDumper.DumpSourceMask(m_LayerIndex, 0);
               
                // The imported file becomes owned by this step and is deleted in Free, so the
                // caller must not need it afterwards.
                m_NewMask = new FileInfo(MaskFile);

                bInitSuccess = true;
            }
            finally
            {
                if (!bInitSuccess)
                {
                    // If the dump or FileInfo creation throws, resources already taken are
                    // released before the exception leaves the constructor.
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
                    Free();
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

        public override void Free()
        {
            // Remove masked image
            if (null != m_NewMask)
            {
                // Deletes the imported source file itself, not a copy of it.
                m_NewMask.Delete();
                m_NewMask = null;
            }

            // Delete mask
            base.Free();
        }
        
        public override unsafe void Undo()
        {
            // A null rectangle applies the whole mask image.
            ApplyImage(m_OldMask, null);

            m_pManager.MaskDumper.ForceReset();
        }

        public override unsafe void Redo()
        {
            ApplyImage(m_NewMask, null);

            // Unlike an edit, redo also resets the dumper because the whole mask has changed.
            m_pManager.MaskDumper.ForceReset();
        }
    }
}
