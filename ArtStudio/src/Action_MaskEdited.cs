using System.IO;
using System.Windows.Forms;

namespace ArtStudio
{
    // Mask edition class
    public class Action_MaskEdited : Action_MaskEditionBase
    {
        // [ Common datas ]

        protected unsafe IntRect* m_pImageRect = null; //:< Mask part modified
        /// <summary>
        /// Temporary file holding the mask after the edit; Free deletes it.
        /// </summary>
        protected FileInfo m_NewMask = null;        //:< Masked image file

        /// <summary>
        /// Made when a paint stroke ends, which has already changed the mask. The action takes
        /// over both mask files.
        /// </summary>
        public unsafe Action_MaskEdited(UndoRedoManager Manager, int iLayerIndex, IntRect ImageRect, FileInfo OldMask, FileInfo NewMask)
        : base(Manager, iLayerIndex)
        {
            m_pImageRect = (IntRect*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(IntRect));
            *m_pImageRect = ImageRect;
            m_OldMask = OldMask;
            m_NewMask = NewMask;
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
                    // Free releases the rectangle and both mask files; base.Dispose still runs if
                    // Free throws.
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

        /// <summary>
        /// Safe to call twice, because every resource is set to null once released.
        /// </summary>
        public override unsafe void Free()
        {
            if (null != m_pImageRect)
            {
                Core.delete(m_pImageRect);
                m_pImageRect = null;
            }

            // Remove masked image
            if (null != m_NewMask)
            {
                m_NewMask.Delete();
                m_NewMask = null;
            }

            // Delete mask
            base.Free();
        }

        // [ Public functions ]

        public override unsafe void Undo()
        {
            // Only the modified rectangle is written back, from the file saved before the edit.
            ApplyImage(m_OldMask, m_pImageRect);

            // Forces the dumper to take a fresh dump, since its cached state no longer matches the
            // mask after undo.
            m_pManager.MaskDumper.ForceReset();
        }
        
        public override unsafe void Redo()
        {
            ApplyImage(m_NewMask, m_pImageRect);
        }
    }
}
