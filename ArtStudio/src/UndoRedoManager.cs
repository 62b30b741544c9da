/*
 * Keeps a linear history of reversible scene edits and tracks whether the scene differs from the
 * last save. UndoRedoManager is a lazily created singleton that stores Action_Base objects in
 * order, with an index to the last applied one. Registering a new action drops every entry after
 * that index, and Undo and Redo move the index back and forth while calling the action at it.
 * Actions reach the UI only through the manager's Get methods, which ask the subscribers of its
 * events for the controls to refresh. The action classes hold native copies of old and new values,
 * or files on disk, and release them in Free, which the manager calls for every action it
 * discards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using Pelravik.Windows.Forms;
using StdNative;

namespace ArtStudio
{
	public class UndoRedoManager : IDisposable
	{
        /// <summary>
        /// Set on the first use of Instance; the private constructor leaves Instance as the only
        /// way to get a manager.
        /// </summary>
        static UndoRedoManager m_pInstance = null;

        private System.Resources.ResourceManager m_ResManager;

        public delegate Control GetParamEditorHandler(int Layer, int Param);
        public delegate Control GetLayersListBoxHandler();
        public delegate Control GetLayerNameTextBoxHandler();

        /// <summary>
        /// Index of the last applied action. At -1 nothing is applied, so every entry in m_Actions
        /// can only be redone.
        /// </summary>
        private int m_iCurrentAction = -1;
        /// <summary>
        /// Value of m_iCurrentAction at the last save. -1 matches a fresh, empty history, and -2
        /// marks a saved state that no index can reach again.
        /// </summary>
        private int m_iSavedOnAction = -1;

        /// <summary>
        /// Ordered history: entries up to m_iCurrentAction are applied and those after it are
        /// redoable. The manager owns them and frees each one it drops.
        /// </summary>
        List<Action_Base> m_Actions = new List<Action_Base>();

        private UndoRedoManager()
        {
        }

        public void SetCurrentStateAsSaved()
        {
            // SceneDirty reads false from here until the index moves away from this value.
            m_iSavedOnAction = m_iCurrentAction;
        }

        public void ClearActions()
        {
            // Each action releases its native memory or files before the list forgets it.
            for (int i = 0; i < m_Actions.Count; ++i)
                m_Actions[i].Free();

            m_Actions.Clear();
            // m_iSavedOnAction is left as it is, so the scene reads as clean afterwards only if it
            // was saved with nothing applied.
            m_iCurrentAction = -1;

            m_MaskDumper.ForceReset();

            Utils.FullCollect();
        }

        /// <summary>
        /// Adds an action after the current one, unless the current action merges it; the entries
        /// that could have been redone are freed and dropped.
        /// </summary>
        public void RegisterAction(Action_Base Action)
        {
            // With nothing applied there is nothing to merge into. A merge folds the new change
            // into the current entry so one undo step covers both, and the absorbed action is
            // freed because the manager keeps no reference to it.
            if (m_iCurrentAction >= 0 && m_Actions[m_iCurrentAction].Merge(Action))
            {
                Action.Free();
                // The saved state is gone once the saved action has taken in another change.
                if (m_iSavedOnAction == m_iCurrentAction)
                    m_iSavedOnAction = -2;
                return;
            }

            // Walks down from the end so each RemoveAt leaves the remaining indices valid.
            // Example: five entries with the index at 2 after two undos; entries 4 and 3 are
            // freed, and the new action becomes entry 3.
            for (int i = m_Actions.Count - 1; i > m_iCurrentAction; --i)
            {
                m_Actions[i].Free();
                m_Actions.RemoveAt(i);
            }
            // A dropped saved entry can never be current again, so the scene stays dirty until
            // the next save.
            if (m_iSavedOnAction > m_iCurrentAction)
                m_iSavedOnAction = -2;

            m_Actions.Add(Action);
            // The index is set before Redo, so the action is already current while it applies
            // itself.
            m_iCurrentAction = m_Actions.Count - 1;

            // Actions flagged this way, such as layer add and remove, are built before the change
            // happens and perform it here; the others record a change the UI has already made.
            if (Action.m_DoOnRegister)
                Action.Redo();
        }

        public void Undo()
        {
            if (CanUndo)
            {
                // Undo reverts the current entry and then steps back, while Redo steps forward
                // first. Example: with three entries at index 2, Undo reverts entry 2 and leaves
                // index 1, and Redo reapplies entry 2.
                m_Actions[m_iCurrentAction].Undo();
                --m_iCurrentAction;
            }
        }

        public void Redo()
        {
            if (CanRedo)
            {
                ++m_iCurrentAction;
                m_Actions[m_iCurrentAction].Redo();
            }
        }

        public static UndoRedoManager Instance
        {
            get
            {
                if (null == m_pInstance)
                    m_pInstance = new UndoRedoManager();

                return m_pInstance;
            }
        }

        public MaskEditionDumper MaskDumper
        {
            get { return m_MaskDumper; }
            set { m_MaskDumper = value; }
        }

        public System.Resources.ResourceManager ResManager
        {
            get { return m_ResManager; }
            set { m_ResManager = value; }
        }

        MaskEditionDumper m_MaskDumper = new MaskEditionDumper();

        public string UndoActionName
        {
            get
            {
                // Empty when nothing is applied.
                if (m_iCurrentAction >= 0 && m_iCurrentAction < m_Actions.Count)
                    return m_Actions[m_iCurrentAction].ActionName;
                
                return string.Empty;                    
            }
        }

        public string RedoActionName
        {
            get
            {
                // Empty when the current entry is the last one, so nothing waits to be redone.
                if (m_iCurrentAction + 1 >= 0 && m_iCurrentAction < (m_Actions.Count-1))
                    return m_Actions[m_iCurrentAction + 1].ActionName;
               
                return string.Empty;
            }
        }

	    public bool CanUndo
	    {
		    get { return (m_iCurrentAction >= 0); }
	    }

        public bool CanRedo
        {
            get { return (m_iCurrentAction < m_Actions.Count - 1); }
        }

        public bool SceneDirty
        {
            // Dirty whenever the index differs from the saved one, in either direction; undoing
            // back to the saved index makes the scene clean again.
            get { return (m_iCurrentAction != m_iSavedOnAction); }
        }

        /// <summary>
        /// Subscribers supply UI controls, so actions can refresh them without holding references
        /// to forms.
        /// </summary>
        public event GetParamEditorHandler GetParamEditorNeeded;
        public event GetLayersListBoxHandler GetLayersListBoxNeeded;
        public event GetLayerNameTextBoxHandler GetLayerNameTextBoxNeeded;

        public Control GetParamEditor(int Layer, int Param)
        {
            // With no subscriber, callers get null.
            if (null != GetParamEditorNeeded)
                return GetParamEditorNeeded(Layer, Param);

            return null;
        }

        public Control GetLayerNameTextBox()
        {
            if (null != GetLayerNameTextBoxNeeded)
                return GetLayerNameTextBoxNeeded();

            return null;
        }

        public Control GetLayersListBox()
        {
            if (null != GetLayersListBoxNeeded)
                return GetLayersListBoxNeeded();

            return null;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Actions are freed only on this managed path; the class has no finaliser.
                ClearActions();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    };

    public class Action_LayerNameChanged : Action_Base, IDisposable
    {
        /// <summary>
        /// One index addresses the layer both in Core.Layers and in the layer list.
        /// </summary>
        protected int                       m_LayerIndex;

        /// <summary>
        /// Names are kept in native wide-string form and turned back into strings with ToString
        /// when applied.
        /// </summary>
        protected NativeWideString          m_OldName;
        protected NativeWideString          m_NewName;

        public Action_LayerNameChanged(UndoRedoManager Manager, int iLayerIndex, string OldName, string NewName)
            : base(Manager)
        {
            m_LayerIndex = iLayerIndex;
            m_OldName = new NativeWideString(OldName);
            m_NewName = new NativeWideString(NewName);
        }

        public override void Undo()
        {
            SetLayerName(m_OldName);
            base.Undo();
        }

        public override void Redo()
        {
            SetLayerName(m_NewName);
            base.Redo();
        }

        /// <summary>
        /// Renames the layer in the scene and selects it in the layer list, because the name box
        /// shows the selected layer.
        /// </summary>
        void SetLayerName(NativeWideString Name)
        {
            Core.Layers[m_LayerIndex].Name = Name.ToString();

            LayerList layersList = m_pManager.GetLayersListBox() as LayerList;
            // Needs a subscriber that returns a LayerList; the as cast gives null for anything
            // else.
            layersList.SelectedIndex = m_LayerIndex;
        }

        protected override void UndoSetControlValue()
        {
            TextBox nameBox = m_pManager.GetLayerNameTextBox() as TextBox;
            
            // Needs a subscriber that returns a TextBox.
            nameBox.Text = m_OldName.ToString();
        }

        protected override void RedoSetControlValue()
        {
            TextBox nameBox = m_pManager.GetLayerNameTextBox() as TextBox;
            
            nameBox.Text = m_NewName.ToString();

        }

        /// <summary>
        /// Each field is disposed, then set to null. A second Free, such as from Dispose after
        /// ClearActions, therefore does nothing more.
        /// </summary>
        override public void Free()
        {
            if (null != m_OldName)
            {
                m_OldName.Dispose();
                m_OldName = null;
            }

            if (null != m_NewName)
            {
                m_NewName.Dispose();
                m_NewName = null;
            }
        }

        override public bool Merge(Action_Base Action)
        {
            Action_LayerNameChanged pTargetAction = Action as Action_LayerNameChanged;
            
            if (null != pTargetAction)
            {
                // Only renames of the same layer merge. The old name stays and the new name comes
                // from the later action, so renaming A to B and then B to C gives one step from A
                // to C.
                if (m_LayerIndex == pTargetAction.m_LayerIndex)
                {
                    m_NewName.Dispose();

                    // Copied rather than shared, because the manager frees the merged action right
                    // after this returns, which disposes its strings.
                    m_NewName = new NativeWideString(pTargetAction.m_NewName);
                    
                    return true;
                }
            }

            return false;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    };

    public class Action_LayerAddRemove : Action_Base, IDisposable
    {
        /// <summary>
        /// Everything needed to rebuild the layer; m_bIsActionAdd sets which direction Redo goes.
        /// </summary>
        protected NativeWideString m_LayerName;
        protected int           m_FilterIndex;
        protected bool          m_bVisible;
        /// <summary>
        /// Kept unsigned and cast to int wherever it indexes the layers or the list.
        /// </summary>
        protected uint          m_LayerIndex;
        protected NativeParamMap m_mapParams;
        /// <summary>
        /// File holding the layer's mask, loaded again on every insert.
        /// </summary>
        protected FileInfo      m_MaskFile;
        protected bool          m_bIsActionAdd;

        /// <summary>
        /// The layer is added or removed when the action is registered. The action copies the
        /// parameters and takes over the mask file, which it deletes in Free.
        /// </summary>
        public Action_LayerAddRemove(UndoRedoManager Manager, bool bIsActionAdd, uint LayerIndex, string LayerName,
                                     int FilterIndex, bool bVisible, NativeParamMap mapParams, FileInfo MaskFile)
            : base(Manager)
        {
            m_bIsActionAdd = bIsActionAdd;
            m_LayerIndex = LayerIndex;
            m_LayerName = new NativeWideString(LayerName);
            m_FilterIndex = FilterIndex;
            m_bVisible = bVisible;
            m_mapParams = new NativeParamMap(mapParams);
            m_MaskFile = MaskFile;

            // The one class serves both directions, with this key setting them apart.
            m_ActionNameKey = bIsActionAdd ? "Action_LayerAdd" : "Action_LayerRemove";
            m_DoOnRegister = true;
        }

        public override void Undo()
        {
            // Undo and Redo mirror each other: an add is undone by removal, and a removal by
            // reinsertion at the same index.
            if (m_bIsActionAdd)
                RemoveLayer();
            else
                InsertLayer();
        }

        public override void Redo()
        {
            if (m_bIsActionAdd)
                InsertLayer();
            else
                RemoveLayer();
        }

        void InsertLayer()
        {
            // The layer gets a new map object built from the stored one, so it never holds
            // m_mapParams itself, which stays with the action for later redos until Free disposes
            // it.
            Core.Layers.Insert((int)m_LayerIndex, new Layer(m_LayerName.ToString(), m_FilterIndex, m_bVisible,
                                                            new NativeParamMap(m_mapParams), Core.LoadImage(m_MaskFile)));
            // The scene is changed first, then the list, so both hold the layer at the same index.
            RedoSetControlValue();
        }

        void RemoveLayer()
        {
            Core.Layers.RemoveAt((int)m_LayerIndex);
            UndoSetControlValue();
        }

        /// <summary>
        /// Undoing an add, or redoing a removal, removes the item at the stored index and selects
        /// the one before it. For example, index 3 is removed and item 2 is selected. At index 0
        /// the selection becomes -1.
        /// </summary>
        protected override void UndoSetControlValue()
        {
            LayerList layersList = m_pManager.GetLayersListBox() as LayerList;

            layersList.Items.RemoveAt((int)m_LayerIndex);
            layersList.SelectedIndex = (int)m_LayerIndex - 1;
        }

        /// <summary>
        /// Redoing an add, or undoing a removal, puts the item back at the same index and selects it.
        /// </summary>
        protected override void RedoSetControlValue()
        {
            LayerList layersList = m_pManager.GetLayersListBox() as LayerList;

            layersList.Items.Insert((int)m_LayerIndex, new LayerItem(m_LayerName.ToString()) { Visible = m_bVisible });
            layersList.SelectedIndex = (int)m_LayerIndex;
            layersList.DropIndex = -1;

        }

        override public void Free()
        {
            if (null != m_LayerName)
            {
                m_LayerName.Dispose();
                m_LayerName = null;
            }

            if (null != m_mapParams)
            {
                m_mapParams.Dispose();
                m_mapParams = null;
            }

            if (null != m_MaskFile)
            {
                m_MaskFile.Delete();
                m_MaskFile = null;
            }
        }

        override public bool Merge(Action_Base Action)
        {
            // Each add or remove stays its own undo step.
            return false;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    };

    public class Action_NumericParamChanged : Action_Base, IDisposable
    {
        /// <summary>
        /// Layer and parameter index find the editor control, and the name finds the value in the
        /// layer's parameter map.
        /// </summary>
        protected int                    m_LayerIndex;
        protected int                    m_ParamIndex;

        protected NativeParamName       m_pParamName;
        /// <summary>
        /// Old and new values are held in native memory and passed to SetSceneValue as pointers.
        /// </summary>
        protected sVector4_ptr          m_pVecOld;
        protected sVector4_ptr          m_pVecNew;

        public Action_NumericParamChanged(UndoRedoManager Manager, int iLayerIndex, int iParamIndex, string ParamName,
                                          sVector4 OldValue, sVector4 NewValue)
            : base(Manager)
        {
            m_LayerIndex = iLayerIndex;
            m_ParamIndex = iParamIndex;
            m_pParamName = new NativeParamName(ParamName);
            m_pVecOld = new sVector4_ptr(OldValue);
            m_pVecNew = new sVector4_ptr(NewValue);
        }

        public override unsafe void Undo()
        {
            SetSceneValue(m_pVecOld);
            base.Undo();
        }

        public override unsafe void Redo()
        {
            SetSceneValue(m_pVecNew);
            base.Redo();
        }

        unsafe void SetSceneValue(sVector4* Value)
        {
            // The whole four-component value is copied into the layer's parameter; the stored
            // vector stays with the action.
            Core.Layers[m_LayerIndex].Params[m_pParamName.ToString()] = *Value;
        }

        protected override void UndoSetControlValue()
        {
            Control paramCtrl = m_pManager.GetParamEditor(m_LayerIndex, m_ParamIndex);
            // Nothing to refresh when no editor is returned.
            if (null != paramCtrl)
            {
                NumericButton pNumericButton = paramCtrl as NumericButton;
                // The editor shows one number, so only the x component goes to it, while the scene
                // received the full vector.
                pNumericButton.Value = m_pVecOld.x;
            }
        }

        protected override void RedoSetControlValue()
        {
            Control paramCtrl = m_pManager.GetParamEditor(m_LayerIndex, m_ParamIndex);
            if (null != paramCtrl)
            {
                NumericButton pNumericButton = paramCtrl as NumericButton;
                pNumericButton.Value = m_pVecNew.x;
            }
        }

        public override void Free()
        {
            if (null != m_pParamName)
            {
                m_pParamName.Dispose();
                m_pParamName = null;
            }

            if (null != m_pVecOld)
            {
                m_pVecOld.Dispose();
                m_pVecOld = null;
            }

            if (null != m_pVecNew)
            {
                m_pVecNew.Dispose();
                m_pVecNew = null;
            }
        }


        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    };

    public abstract class Action_MaskEditionBase : Action_Base, IDisposable
    {
        protected int       m_LayerIndex;
        /// <summary>
        /// Never assigned in this class; Free deletes the file if one is set.
        /// </summary>
        protected FileInfo  m_OldMask;

        protected Action_MaskEditionBase(UndoRedoManager Manager, int iLayerIndex)
            : base(Manager)
        {
            m_LayerIndex = iLayerIndex;
        }

        /// <summary>
        /// Writes the file's image into the layer's mask: all of it for a null rectangle, else only
        /// that rectangle.
        /// </summary>
        protected unsafe void ApplyImage(FileInfo ImageFile, IntRect* pRect)
        {
            // The mask belongs to the layer and is drawn into in place, so only the loaded image
            // and the Graphics are disposed.
            Bitmap mask = Core.Layers[m_LayerIndex].Mask;
            using (Bitmap image = Core.LoadImage(ImageFile))
            using (Graphics g = Graphics.FromImage(mask))
            {
                // With no rectangle, the whole file image is drawn over the whole mask and scaled
                // if the sizes differ.
                Rectangle source = new Rectangle(Point.Empty, image.Size);
                Rectangle target = new Rectangle(Point.Empty, mask.Size);
                if (null != pRect)
                    source = target = new Rectangle(pRect->x, pRect->y, pRect->width, pRect->height);

                // SourceCopy replaces mask pixels, alpha included, instead of blending over them.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(image, target, source, GraphicsUnit.Pixel);
            }
        }

        public abstract override void Undo();

        public abstract override void Redo();

        /// <summary>
        /// Mask edits have no control to refresh.
        /// </summary>
        protected override void UndoSetControlValue()
        {
        }

        protected override void RedoSetControlValue()
        {
	    }

        public override void Free()
        {
            if (null != m_OldMask)
            {
                m_OldMask.Delete();
                m_OldMask = null;
            }
        }

        override public bool Merge(Action_Base Action)
        {
            // Each mask edit stays its own undo step.
            return false;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Free();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    };
}
