namespace ArtStudio
{
    /// <summary>
    /// One step of the undo/redo history. Undo and Redo change the scene first, then the
    /// controls, so that a control's change handler finds the scene already agreeing.
    /// </summary>
    public abstract class Action_Base
    {
        protected UndoRedoManager m_pManager;

        /// <summary>
        /// When set, registering the action also performs it, through Redo.
        /// </summary>
        protected internal bool m_DoOnRegister = false;

        /// <summary>
        /// The strings resource key of the action's name; the class name unless a subclass sets
        /// another.
        /// </summary>
        protected string m_ActionNameKey;

        protected Action_Base(UndoRedoManager Manager)
        {
            m_pManager = Manager;
            m_ActionNameKey = GetType().Name;
        }

        public string ActionName
        {
            get { return m_pManager.ResManager.GetString(m_ActionNameKey); }
        }

        public virtual void Undo()
        {
            UndoSetControlValue();
        }

        public virtual void Redo()
        {
            RedoSetControlValue();
        }

        protected abstract void UndoSetControlValue();

        protected abstract void RedoSetControlValue();

        /// <summary>
        /// Releases what the action holds; it is called again on Dispose, so it must be safe twice.
        /// </summary>
        public virtual void Free()
        {
        }

        /// <summary>
        /// Folds the next action into this one; true when it did, and the caller then frees it.
        /// </summary>
        public virtual bool Merge(Action_Base Action)
        {
            return false;
        }
    }
}
