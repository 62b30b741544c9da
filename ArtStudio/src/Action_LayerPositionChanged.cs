/*
 * Undo step for moving a layer in the stack. It moves the layer in Core and repeats the same move
 * in the LayerList control, so both keep the same order.
 */
using System;
using System.Windows.Forms;
using Pelravik.Windows.Forms;

namespace ArtStudio
{
    public class Action_LayerPositionChanged : Action_Base
    {
        protected int m_OldPosition = 0;
        protected int m_NewPosition = 0;

        /// <summary>
        /// The layer is moved when the action is registered.
        /// </summary>
        public Action_LayerPositionChanged(UndoRedoManager Manager, int OldPosition, int NewPosition)
            : base(Manager)
        {
            m_OldPosition = OldPosition;
            m_NewPosition = NewPosition;
            // Registration performs the move through this flag, so the positions passed in
            // describe a move not yet made.
            m_DoOnRegister = true;
        }

        public override void Undo()
        {
            Core.MoveLayer(m_NewPosition, m_OldPosition);
            base.Undo();
        }

        public override void Redo()
        {
            Core.MoveLayer(m_OldPosition, m_NewPosition);
            base.Redo();
        }

        protected override void UndoSetControlValue()
        {
            LayerList pLayerList = m_pManager.GetLayersListBox() as LayerList;

            LayerItem Item = pLayerList.Items[m_NewPosition] as LayerItem;

            // Update bracketing keeps the list from repainting between the removal and the
            // insertion.
            pLayerList.BeginUpdate();
            // Remove then insert: with old 1, new 3 and items A B C D E, redo gives A C D B E and
            // this undo restores A B C D E. Items in between shift by one.
            pLayerList.Items.RemoveAt(m_NewPosition);
            pLayerList.Items.Insert(m_OldPosition, Item);
            pLayerList.DropIndex = -1;
            pLayerList.SelectedIndex = m_OldPosition;
            pLayerList.EndUpdate();
        }

        protected override void RedoSetControlValue()
        {
            LayerList pLayerList = m_pManager.GetLayersListBox() as LayerList;

            LayerItem Item = pLayerList.Items[m_OldPosition] as LayerItem;

            pLayerList.BeginUpdate();
            pLayerList.Items.RemoveAt(m_OldPosition);
            pLayerList.Items.Insert(m_NewPosition, Item);
            pLayerList.DropIndex = -1;
            pLayerList.SelectedIndex = m_NewPosition;
            pLayerList.EndUpdate();
        }

        // [ Public functions ]

        public override bool  Merge(Action_Base Action)
        {
		    // Every move stays a separate undo step and is never folded into a neighbouring one.
		    return false;
	    }
    }
}
