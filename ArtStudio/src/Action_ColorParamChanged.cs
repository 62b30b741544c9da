/*
 * Undo step for a colour parameter. It reuses the numeric parameter action's stored old and new
 * vectors. It only changes how a four-component vector reaches the editor: the vector is turned
 * into a Color and shown on the layer's ColorButton.
 */
using System.Drawing;
using System.Windows.Forms;
using Pelravik.Windows.Forms;

namespace ArtStudio
{
    public class Action_ColorParamChanged : Action_NumericParamChanged
    {
        public Action_ColorParamChanged(UndoRedoManager Manager, int iLayerIndex, int iParamIndex, string ParamName,
                                        sVector4 OldValue, sVector4 NewValue)
            : base(Manager, iLayerIndex, iParamIndex, ParamName, OldValue, NewValue)
        {
        }

        protected unsafe override void UndoSetControlValue()
        {
            Control pControl = m_pManager.GetParamEditor(m_LayerIndex, m_ParamIndex);

            if (null != pControl)
            {
                ColorButton pButton = pControl as ColorButton;
                unsafe
                {
		             sVector4* VectorValue = m_pVecOld;
		             // Components map w to alpha, x to red, y to green and z to blue, each scaled
		             // by 255 and truncated; for w=1.0 and x=0.5 this gives 255 and 127.
		             // Color.FromArgb throws for results outside 0..255, so stored components must
		             // lie in 0..1.
		             pButton.Value = Color.FromArgb( (int)(255.0 * VectorValue->w) , (int)(255.0 * VectorValue->x) ,  (int)(255.0 * VectorValue->y),  (int)(255.0 * VectorValue->z));
	            }
            }
        }

        protected unsafe override void RedoSetControlValue()
        {
            Control pControl = m_pManager.GetParamEditor(m_LayerIndex, m_ParamIndex);

            if (null != pControl)
            {
                ColorButton pButton = pControl as ColorButton;
                unsafe
                {
		             // Redo shows the new vector, using the same component mapping as undo.
		             sVector4* VectorValue = m_pVecNew;
		             pButton.Value = Color.FromArgb( (int)(255.0 * VectorValue->w) , (int)(255.0 * VectorValue->x) ,  (int)(255.0 * VectorValue->y),  (int)(255.0 * VectorValue->z));
	            }
            }
        }
    }
}
