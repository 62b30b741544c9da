using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using Pelravik.Windows.Forms;
using StdNative;

namespace ArtStudio
{
	public class UndoRedoManager : IDisposable
	{
        static UndoRedoManager m_pInstance = null;

        private System.Resources.ResourceManager m_ResManager;

        public delegate Control GetParamEditorHandler(int Layer, int Param);
        public delegate Control GetLayersListBoxHandler();
        public delegate Control GetLayerNameTextBoxHandler();

        /// <summary>
        /// Index of the last applied action. -1 means nothing can be undone, and the redo entry is
        /// always at m_iCurrentAction + 1.
        /// </summary>
        private int m_iCurrentAction = -1;
        /// <summary>
        /// The scene counts as dirty whenever the current action differs from this save point.
        /// </summary>
        private int m_iSavedOnAction = -1;

        List<Action_Base> m_Actions = new List<Action_Base>();

        private UndoRedoManager()
        {
        }

        public void SetCurrentStateAsSaved()
        {
            m_iSavedOnAction = m_iCurrentAction;
        }

        /// <summary>
        /// Each action is freed before the list is cleared, because actions hold native strings,
        /// parameter maps and mask files on disk that dropping the reference alone would not
        /// release.
        /// </summary>
        public void ClearActions()
        {
            for (int i = 0; i < m_Actions.Count; ++i)
                m_Actions[i].Free();

            m_Actions.Clear();
            m_iCurrentAction = -1;

            // The mask dumper is reset together with the history so that none of its state
            // outlives the actions.
            m_MaskDumper.ForceReset();

            Utils.FullCollect();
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
                if (m_iCurrentAction >= 0 && m_iCurrentAction < m_Actions.Count)
                    return m_Actions[m_iCurrentAction].ActionName;
                
                return string.Empty;                    
            }
        }

        public string RedoActionName
        {
            get
            {
                // Empty when the current action is the last one, so there is nothing to redo.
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
            // True while any entry follows the current one. For example, with 5 actions and
            // current 2, entries 3 and 4 can be redone.
            get { return (m_iCurrentAction < m_Actions.Count - 1); }
        }

        public bool SceneDirty
        {
            get { return (m_iCurrentAction != m_iSavedOnAction); }
        }

        public event GetParamEditorHandler GetParamEditorNeeded;
        public event GetLayersListBoxHandler GetLayersListBoxNeeded;
        public event GetLayerNameTextBoxHandler GetLayerNameTextBoxNeeded;

        /// <summary>
        /// Returns null when no handler is attached, or when the handler finds no editor, so
        /// callers must allow for null.
        /// </summary>
        public Control GetParamEditor(int Layer, int Param)
        {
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

        /// <summary>
        /// Only an explicit Dispose frees the history. With disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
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
        protected int                       m_LayerIndex;

        protected NativeWideString          m_OldName;
        protected NativeWideString          m_NewName;

        protected override void UndoSetControlValue()
        {
            TextBox nameBox = m_pManager.GetLayerNameTextBox() as TextBox;
            
            nameBox.Text = m_OldName.ToString();
        }

        protected override void RedoSetControlValue()
        {
            TextBox nameBox = m_pManager.GetLayerNameTextBox() as TextBox;
            
            nameBox.Text = m_NewName.ToString();

        }

        /// <summary>
        /// Each field is copied to a local, disposed, then set to null. A second Free, such as from
        /// Dispose after ClearActions, therefore does nothing more.
        /// </summary>
        override public void Free()
        {
            NativeWideString nameOld = m_OldName;
            if (null != nameOld)
            {
                nameOld.Dispose();
                m_OldName = null;
            }

            NativeWideString nameNew = m_NewName;
            if (null != nameNew)
            {
                nameNew.Dispose();
                m_NewName = null;
            }
        }

        /// <summary>
        /// Consecutive renames of the same layer fold into this action. The original old name is
        /// kept and only the new name is replaced, so one undo restores the name from before the
        /// whole run. Returns false for any other action or layer, so the caller keeps it as a
        /// separate entry.
        /// </summary>
        override public bool Merge(Action_Base Action)
        {
            Action_LayerNameChanged pTargetAction = Action as Action_LayerNameChanged;
            
            if (null != pTargetAction)
            {
                if (m_LayerIndex == pTargetAction.m_LayerIndex)
                {
                    // The current new name is disposed before it is overwritten. The target's name
                    // is copied rather than shared because the target frees its own copy.
                    m_NewName.Dispose();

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
        protected NativeWideString m_LayerName;
        protected int           m_FilterIndex;
        protected bool          m_bVisible;
        protected uint          m_LayerIndex;
        protected NativeParamMap m_mapParams;
        protected FileInfo      m_MaskFile;
        protected bool          m_bIsActionAdd;

        /// <summary>
        /// Undoing an add removes the item at the stored index and selects the one before it. For
        /// example, index 3 is removed and item 2 is selected. At index 0 the selection becomes -1.
        /// </summary>
        protected override void UndoSetControlValue()
        {
            LayerList layersList = m_pManager.GetLayersListBox() as LayerList;

            layersList.Items.RemoveAt((int)m_LayerIndex);
            layersList.SelectedIndex = (int)m_LayerIndex - 1;
        }

        /// <summary>
        /// Redo puts the item back at the same index and selects it.
        /// </summary>
        protected override void RedoSetControlValue()
        {
            LayerList layersList = m_pManager.GetLayersListBox() as LayerList;

            layersList.Items.Insert((int)m_LayerIndex, new LayerItem(m_LayerName.ToString()));
            layersList.SelectedIndex = (int)m_LayerIndex;
            layersList.DropIndex = -1;

        }

        override public void Free()
        {
            NativeWideString layerName = m_LayerName;
            if (null != layerName)
            {
                layerName.Dispose();
                m_LayerName = null;
            }

            NativeParamMap mapParams = m_mapParams;
            if (null != mapParams)
            {
                mapParams.Dispose();
                m_mapParams = null;
            }

            // Freeing this action deletes the stored mask file from disk, not just the reference.
            FileInfo mask = m_MaskFile;
            if (null != mask)
            {
                mask.Delete();
                m_MaskFile = null;
            }
        }

        /// <summary>
        /// Add and remove actions are never combined.
        /// </summary>
        override public bool Merge(Action_Base Action)
        {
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
        protected int                    m_LayerIndex;
        protected int                    m_ParamIndex;

        protected NativeParamName       m_pParamName;
        protected sVector4_ptr          m_pVecOld;
        protected sVector4_ptr          m_pVecNew;

        protected override void UndoSetControlValue()
        {
            // The editor may be absent, and then only the stored values change. Only the x
            // component is shown on the numeric control.
            Control paramCtrl = m_pManager.GetParamEditor(m_LayerIndex, m_ParamIndex);
            if (null != paramCtrl)
            {
                NumericButton pNumericButton = paramCtrl as NumericButton;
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
            NativeParamName name = m_pParamName;
            if (null != name)
            {
                name.Dispose();
                m_pParamName = null;
            }

            sVector4_ptr vecOld = m_pVecOld;
            if (null != vecOld)
            {
                vecOld.Dispose();
                m_pVecOld = null;
            }

            sVector4_ptr vecNew = m_pVecNew;
            if (null != vecNew)
            {
                vecNew.Dispose();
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
        protected FileInfo  m_OldMask;

        /// <summary>
        /// Each mask action supplies its own Undo and Redo. The control hooks below are empty
        /// because no editor control reflects a mask.
        /// </summary>
        public abstract override void Undo();

        public abstract override void Redo();

        protected override void UndoSetControlValue()
        {
        }

        protected override void RedoSetControlValue()
        {
	    }

        /// <summary>
        /// The old mask file is deleted when the action is freed, so it must not be used after
        /// Free.
        /// </summary>
        public override void Free()
        {
            FileInfo oldmask = m_OldMask;
            if (null != oldmask)
            {
                oldmask.Delete();
                m_OldMask = null;
            }
        }

        override public bool Merge(Action_Base Action)
        {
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
