/*
 * Hosts the editor's main window, where each edit first changes Core's layers and then registers
 * an undo action through UndoRedoManager.Instance. The name, opacity and colour handlers compare
 * the control's value with the layer's and register only on a difference, so code that sets
 * controls to match the scene, such as LoadSelectedLayer, passes through them without adding
 * history. After each registration, undo, redo, selection change or paint step, SceneChanged
 * reloads the editors if another layer is selected, renders the scene again and updates the menus
 * and title. A mask paint stroke lasts from mouse down to mouse up and becomes one action holding
 * the mask before and after it. The manager reaches the list, the name box and the parameter
 * editors through three callbacks that the constructor subscribes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Pelravik.Windows.Forms;

namespace ArtStudio
{
    /// <summary>
    /// The main window: the layer list and the selected layer's editors beside a view of the
    /// rendered scene. Every change goes through UndoRedoManager.Instance.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Half the pen width in scene pixels; PaintStroke draws with a 20 pixel wide pen and grows
        /// each painted rectangle by 11 on every side.
        /// </summary>
        const int BrushRadius = 10;

        protected ResourceManager ResStrings;
        /// <summary>
        /// A shared singleton, so the handlers subscribed to it must be removed again in Dispose.
        /// </summary>
        UndoRedoManager m_Manager = UndoRedoManager.Instance;
        Bitmap m_SceneImage;

        /// <summary>
        /// The layer that the editors show.
        /// </summary>
        Layer m_EditedLayer;

        /// <summary>
        /// The list item pressed where a drag may start, or -1.
        /// </summary>
        int m_iDragIndex = -1;
        /// <summary>
        /// Where the press happened, in list client coordinates; MouseMove measures the drag
        /// distance from it.
        /// </summary>
        Point m_DragStart;

        /// <summary>
        /// While a paint stroke lasts: the mask before it, the last brush point and the part
        /// painted so far.
        /// </summary>
        FileInfo m_StrokeOldMask;
        Point m_StrokeLast;
        /// <summary>
        /// Grows by union during a stroke and is empty at its start, which PaintStroke checks
        /// before its first union.
        /// </summary>
        Rectangle m_StrokeRect;

        #region Form methods

        public MainForm()
        {
            // Must come before InitializeComponent, which reads menu and editor captions from
            // ResStrings.
            ResStrings = new ResourceManager("ArtStudio.Strings", typeof(MainForm).Assembly);
            InitializeComponent();

            // Gives the manager the strings it uses for action names, such as the ones shown in
            // the Undo and Redo captions.
            m_Manager.ResManager = ResStrings;
            m_Manager.GetLayersListBoxNeeded += Manager_GetLayersListBoxNeeded;
            m_Manager.GetLayerNameTextBoxNeeded += Manager_GetLayerNameTextBoxNeeded;
            m_Manager.GetParamEditorNeeded += Manager_GetParamEditorNeeded;

            // Starts from one background layer at index 0, with its list item added in step so
            // that SelectedLayer sees equal counts.
            Core.Layers.Clear();
            Core.Layers.Add(Core.CreateLayer(ResStrings.GetString("Layer_Background"), 0));
            lbLayers.Items.Add(new LayerItem(Core.Layers[0].Name));
            lbLayers.SelectedIndex = 0;

            // Sets the scroll ranges once for the initial box size; later sizes come through the
            // Resize event.
            vpView_Resize(vpView, EventArgs.Empty);
            // Renders the first scene, so m_SceneImage is set before the view paints.
            SceneChanged();
        }

        /// <summary>
        /// The history is disposed with the window, which deletes its temporary files.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The manager outlives this window, so leaving these subscribed would keep the
                // form reachable through them.
                m_Manager.GetLayersListBoxNeeded -= Manager_GetLayersListBoxNeeded;
                m_Manager.GetLayerNameTextBoxNeeded -= Manager_GetLayerNameTextBoxNeeded;
                m_Manager.GetParamEditorNeeded -= Manager_GetParamEditorNeeded;
                m_Manager.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem miFile;
        public System.Windows.Forms.ToolStripMenuItem miSaveImage;
        private System.Windows.Forms.ToolStripMenuItem miEdit;
        public System.Windows.Forms.ToolStripMenuItem miUndo;
        public System.Windows.Forms.ToolStripMenuItem miRedo;
        private System.Windows.Forms.ToolStripMenuItem miLayer;
        public System.Windows.Forms.ToolStripMenuItem miNewLayer;
        public System.Windows.Forms.ToolStripMenuItem miDeleteLayer;
        private System.Windows.Forms.ToolStripMenuItem miMask;
        public System.Windows.Forms.ToolStripMenuItem miImportMask;
        public System.Windows.Forms.ToolStripMenuItem miFillWhite;
        public System.Windows.Forms.ToolStripMenuItem miFillBlack;
        public System.Windows.Forms.ToolStripMenuItem miCopyMaskBelow;
        public Pelravik.Windows.Forms.LayerList lbLayers;
        public System.Windows.Forms.TextBox tbLayerName;
        public Pelravik.Windows.Forms.NumericButton nbOpacity;
        public Pelravik.Windows.Forms.ColorButton cbColor;
        public Pelravik.Windows.Forms.ViewPanel vpView;

        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveImage = new System.Windows.Forms.ToolStripMenuItem();
            this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.miUndo = new System.Windows.Forms.ToolStripMenuItem();
            this.miRedo = new System.Windows.Forms.ToolStripMenuItem();
            this.miLayer = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewLayer = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeleteLayer = new System.Windows.Forms.ToolStripMenuItem();
            this.miMask = new System.Windows.Forms.ToolStripMenuItem();
            this.miImportMask = new System.Windows.Forms.ToolStripMenuItem();
            this.miFillWhite = new System.Windows.Forms.ToolStripMenuItem();
            this.miFillBlack = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyMaskBelow = new System.Windows.Forms.ToolStripMenuItem();
            this.lbLayers = new Pelravik.Windows.Forms.LayerList();
            this.tbLayerName = new System.Windows.Forms.TextBox();
            this.nbOpacity = new Pelravik.Windows.Forms.NumericButton();
            this.cbColor = new Pelravik.Windows.Forms.ColorButton();
            this.vpView = new Pelravik.Windows.Forms.ViewPanel();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miEdit,
            this.miLayer,
            this.miMask});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(660, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSaveImage});
            this.miFile.Name = "miFile";
            this.miFile.Text = ResStrings.GetString("Menu_File");
            // 
            // miSaveImage
            // 
            this.miSaveImage.Name = "miSaveImage";
            this.miSaveImage.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.miSaveImage.Text = ResStrings.GetString("Menu_SaveImage");
            this.miSaveImage.Click += new System.EventHandler(this.miSaveImage_Click);
            // 
            // miEdit
            // 
            this.miEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miUndo,
            this.miRedo});
            this.miEdit.Name = "miEdit";
            this.miEdit.Text = ResStrings.GetString("Menu_Edit");
            // 
            // miUndo
            // 
            this.miUndo.Name = "miUndo";
            this.miUndo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
            this.miUndo.Click += new System.EventHandler(this.miUndo_Click);
            // 
            // miRedo
            // 
            this.miRedo.Name = "miRedo";
            this.miRedo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Y)));
            this.miRedo.Click += new System.EventHandler(this.miRedo_Click);
            // 
            // miLayer
            // 
            this.miLayer.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewLayer,
            this.miDeleteLayer});
            this.miLayer.Name = "miLayer";
            this.miLayer.Text = ResStrings.GetString("Menu_Layer");
            // 
            // miNewLayer
            // 
            this.miNewLayer.Name = "miNewLayer";
            this.miNewLayer.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) | System.Windows.Forms.Keys.N)));
            this.miNewLayer.Text = ResStrings.GetString("Menu_NewLayer");
            this.miNewLayer.Click += new System.EventHandler(this.miNewLayer_Click);
            // 
            // miDeleteLayer
            // 
            this.miDeleteLayer.Name = "miDeleteLayer";
            this.miDeleteLayer.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Delete)));
            this.miDeleteLayer.Text = ResStrings.GetString("Menu_DeleteLayer");
            this.miDeleteLayer.Click += new System.EventHandler(this.miDeleteLayer_Click);
            // 
            // miMask
            // 
            this.miMask.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miImportMask,
            this.miFillWhite,
            this.miFillBlack,
            this.miCopyMaskBelow});
            this.miMask.Name = "miMask";
            this.miMask.Text = ResStrings.GetString("Menu_Mask");
            // 
            // miImportMask
            // 
            this.miImportMask.Name = "miImportMask";
            this.miImportMask.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
            this.miImportMask.Text = ResStrings.GetString("Menu_ImportMask");
            this.miImportMask.Click += new System.EventHandler(this.miImportMask_Click);
            // 
            // miFillWhite
            // 
            this.miFillWhite.Name = "miFillWhite";
            this.miFillWhite.Text = ResStrings.GetString("Menu_FillWhite");
            this.miFillWhite.Click += new System.EventHandler(this.miFillWhite_Click);
            // 
            // miFillBlack
            // 
            this.miFillBlack.Name = "miFillBlack";
            this.miFillBlack.Text = ResStrings.GetString("Menu_FillBlack");
            this.miFillBlack.Click += new System.EventHandler(this.miFillBlack_Click);
            // 
            // miCopyMaskBelow
            // 
            this.miCopyMaskBelow.Name = "miCopyMaskBelow";
            this.miCopyMaskBelow.Text = ResStrings.GetString("Menu_CopyMaskBelow");
            this.miCopyMaskBelow.Click += new System.EventHandler(this.miCopyMaskBelow_Click);
            // 
            // lbLayers
            // 
            this.lbLayers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.lbLayers.EyeImage = CreatePlaceholderImage(System.Drawing.Color.DimGray);
            this.lbLayers.LayerImage = CreatePlaceholderImage(System.Drawing.Color.SteelBlue);
            this.lbLayers.Location = new System.Drawing.Point(8, 32);
            this.lbLayers.Name = "lbLayers";
            this.lbLayers.Size = new System.Drawing.Size(200, 254);
            this.lbLayers.TabIndex = 1;
            this.lbLayers.SelectedIndexChanged += new System.EventHandler(this.lbLayers_SelectedIndexChanged);
            this.lbLayers.ItemVisbleChanged += new Pelravik.Windows.Forms.ItemVisibleChangedHandler(this.lbLayers_ItemVisbleChanged);
            this.lbLayers.AllowDrop = true;
            this.lbLayers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lbLayers_MouseDown);
            this.lbLayers.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lbLayers_MouseMove);
            this.lbLayers.DragOver += new System.Windows.Forms.DragEventHandler(this.lbLayers_DragOver);
            this.lbLayers.DragLeave += new System.EventHandler(this.lbLayers_DragLeave);
            this.lbLayers.DragDrop += new System.Windows.Forms.DragEventHandler(this.lbLayers_DragDrop);
            // 
            // tbLayerName
            // 
            this.tbLayerName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbLayerName.Location = new System.Drawing.Point(8, 294);
            this.tbLayerName.Name = "tbLayerName";
            this.tbLayerName.Size = new System.Drawing.Size(200, 20);
            this.tbLayerName.TabIndex = 2;
            this.tbLayerName.TextChanged += new System.EventHandler(this.tbLayerName_TextChanged);
            // 
            // nbOpacity
            // 
            this.nbOpacity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.nbOpacity.Location = new System.Drawing.Point(8, 322);
            this.nbOpacity.Name = "nbOpacity";
            this.nbOpacity.Postfix = "%";
            this.nbOpacity.Size = new System.Drawing.Size(200, 24);
            this.nbOpacity.TabIndex = 3;
            this.nbOpacity.Text = ResStrings.GetString("Param_Opacity");
            this.nbOpacity.ValueChanged += new System.EventHandler(this.nbOpacity_ValueChanged);
            // 
            // cbColor
            // 
            this.cbColor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbColor.Location = new System.Drawing.Point(8, 354);
            this.cbColor.Name = "cbColor";
            this.cbColor.Size = new System.Drawing.Size(200, 24);
            this.cbColor.TabIndex = 4;
            this.cbColor.Text = ResStrings.GetString("Param_Color");
            this.cbColor.ValueChanged += new System.EventHandler(this.cbColor_ValueChanged);
            // 
            // vpView
            // 
            this.vpView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.vpView.Location = new System.Drawing.Point(216, 32);
            this.vpView.Name = "vpView";
            this.vpView.Size = new System.Drawing.Size(436, 346);
            this.vpView.TabIndex = 5;
            this.vpView.Resize += new System.EventHandler(this.vpView_Resize);
            this.vpView.ViewBox.Paint += new System.Windows.Forms.PaintEventHandler(this.ViewBox_Paint);
            this.vpView.ViewBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ViewBox_MouseDown);
            this.vpView.ViewBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ViewBox_MouseMove);
            this.vpView.ViewBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ViewBox_MouseUp);
            this.vpView.HScrollBar.ValueChanged += new System.EventHandler(this.ViewScroll_ValueChanged);
            this.vpView.VScrollBar.ValueChanged += new System.EventHandler(this.ViewScroll_ValueChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(660, 386);
            this.Controls.Add(this.vpView);
            this.Controls.Add(this.cbColor);
            this.Controls.Add(this.nbOpacity);
            this.Controls.Add(this.tbLayerName);
            this.Controls.Add(this.lbLayers);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// A filled square, standing in for the program's missing icons.
        /// </summary>
        static Image CreatePlaceholderImage(Color Fill)
        {
            // A 16 by 16 image with a 12 by 12 square inset by 2 pixels on each side.
            Bitmap image = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.FillRectangle(new SolidBrush(Fill), 2, 2, 12, 12);
            }
            return image;
        }

        #region History

        /// <summary>
        /// Lets the manager's actions reach the layer list.
        /// </summary>
        Control Manager_GetLayersListBoxNeeded()
        {
            return lbLayers;
        }

        Control Manager_GetLayerNameTextBoxNeeded()
        {
            return tbLayerName;
        }

        /// <summary>
        /// The editors show the selected layer only: parameter 0 is the opacity, 1 the colour.
        /// </summary>
        Control Manager_GetParamEditorNeeded(int Layer, int Param)
        {
            // Returns null for any layer other than the selected one, as the editors show only
            // that layer.
            if (Layer != lbLayers.SelectedIndex)
                return null;
            if (Param == 0)
                return nbOpacity;
            if (Param == 1)
                return cbColor;
            return null;
        }

        /// <summary>
        /// Registration comes first so that SceneChanged reads the new CanUndo, action names and
        /// dirty state.
        /// </summary>
        void Register(Action_Base Action)
        {
            m_Manager.RegisterAction(Action);
            SceneChanged();
        }

        /// <summary>
        /// Draws the view again and brings the editors, the menus and the title up to date.
        /// </summary>
        void SceneChanged()
        {
            // Runs before rendering so the editors follow a selection that an undone or redone
            // action may have changed.
            LoadSelectedLayer();

            // The previous render is disposed before it is replaced, as each render allocates a
            // new bitmap.
            if (m_SceneImage != null)
                m_SceneImage.Dispose();
            m_SceneImage = Core.Render();
            vpView.ViewBox.Invalidate();

            // The strings resource gives a format with a slot for the action name.
            miUndo.Text = string.Format(ResStrings.GetString("Menu_Undo"), m_Manager.UndoActionName);
            miRedo.Text = string.Format(ResStrings.GetString("Menu_Redo"), m_Manager.RedoActionName);
            miUndo.Enabled = m_Manager.CanUndo;
            miRedo.Enabled = m_Manager.CanRedo;

            int selected = lbLayers.SelectedIndex;
            // Every layer command except copying needs a selected layer.
            miDeleteLayer.Enabled = miImportMask.Enabled = miFillWhite.Enabled = miFillBlack.Enabled = selected >= 0;
            // Copying needs a layer beneath the selected one; the first layer lies on top, so with
            // three layers only indexes 0 and 1 enable it.
            miCopyMaskBelow.Enabled = selected >= 0 && selected < Core.Layers.Count - 1;

            // The dirty mark comes from the manager's state, so undoing back to the saved point
            // can clear it again.
            Text = ResStrings.GetString("MainForm_Title") + (m_Manager.SceneDirty ? ResStrings.GetString("MainForm_DirtyMark") : string.Empty);
        }

        private void miUndo_Click(object sender, EventArgs e)
        {
            // The manager's action updates the scene and controls; SceneChanged then renders and
            // refreshes the menus.
            m_Manager.Undo();
            SceneChanged();
        }

        private void miRedo_Click(object sender, EventArgs e)
        {
            m_Manager.Redo();
            SceneChanged();
        }

        #endregion

        #region Layers and editors

        private void lbLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            SceneChanged();
        }

        /// <summary>
        /// Loads another selected layer into the editors; their handlers find the scene agreeing
        /// and register nothing.
        /// </summary>
        void LoadSelectedLayer()
        {
            // SelectedLayer yields -1 while the list and the layers differ in count, and then the
            // editors are left as they are.
            int selected = SelectedLayer;
            Layer layer = (selected >= 0) ? Core.Layers[selected] : null;
            // Skipping an unchanged layer keeps the editors from being reset on every render, such
            // as on each mouse move of a paint stroke.
            if (layer == m_EditedLayer)
                return;

            // Set before the controls so that their handlers, which fire during the loads below,
            // find the layer already holding each value and register nothing.
            m_EditedLayer = layer;
            if (null != layer)
            {
                tbLayerName.Text = layer.Name;
                nbOpacity.Value = layer.Params[Core.OpacityParam].x;
                sVector4 color = layer.Params[Core.ColorParam];
                // Converts 0..1 floats to bytes with truncation; white, 1 in all four, becomes 255
                // in each channel.
                cbColor.Value = Color.FromArgb((int)(255.0 * color.w), (int)(255.0 * color.x), (int)(255.0 * color.y), (int)(255.0 * color.z));
            }
        }

        /// <summary>
        /// The selected layer's index, or -1; also -1 while an action has changed the scene and
        /// not yet the list.
        /// </summary>
        int SelectedLayer
        {
            // A drop of layer count versus item count happens between an action changing
            // Core.Layers and the list catching up.
            get { return (lbLayers.Items.Count == Core.Layers.Count) ? lbLayers.SelectedIndex : -1; }
        }

        private void tbLayerName_TextChanged(object sender, EventArgs e)
        {
            int selected = SelectedLayer;
            if (selected < 0)
                return;

            ((LayerItem)lbLayers.Items[selected]).Text = tbLayerName.Text;
            // The list item is renamed on every keystroke, even one that registers nothing.
            lbLayers.Invalidate();

            Layer layer = Core.Layers[selected];
            // Text set by LoadSelectedLayer or by an undo already equals the layer's name, so no
            // action is registered for it.
            if (layer.Name != tbLayerName.Text)
            {
                string oldName = layer.Name;
                // The layer changes before registration, matching the rule that the scene leads
                // and the history follows.
                layer.Name = tbLayerName.Text;
                Register(new Action_LayerNameChanged(m_Manager, selected, oldName, layer.Name));
            }
        }

        private void nbOpacity_ValueChanged(object sender, EventArgs e)
        {
            int selected = SelectedLayer;
            if (selected < 0)
                return;

            Layer layer = Core.Layers[selected];
            sVector4 oldValue = layer.Params[Core.OpacityParam];
            // Only x carries the opacity, in percent; Core.Render divides it by 100.
            if (oldValue.x != (float)nbOpacity.Value)
            {
                sVector4 newValue = new sVector4((float)nbOpacity.Value, 0, 0, 0);
                layer.Params[Core.OpacityParam] = newValue;
                Register(new Action_NumericParamChanged(m_Manager, selected, 0, Core.OpacityParam, oldValue, newValue));
            }
        }

        private void cbColor_ValueChanged(object sender, EventArgs e)
        {
            int selected = SelectedLayer;
            if (selected < 0)
                return;

            Layer layer = Core.Layers[selected];
            sVector4 oldValue = layer.Params[Core.ColorParam];
            Color c = cbColor.Value;
            // Bytes become 0..1 floats: 255 gives 1 and 0 gives 0.
            sVector4 newValue = new sVector4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
            // Struct Equals compares all four fields, so any channel's change registers one
            // action.
            if (!oldValue.Equals(newValue))
            {
                layer.Params[Core.ColorParam] = newValue;
                Register(new Action_ColorParamChanged(m_Manager, selected, 1, Core.ColorParam, oldValue, newValue));
            }
        }

        private void lbLayers_ItemVisbleChanged(object sender, VisibleEventArgs e)
        {
            // Visibility is changed directly with no action, so it takes no place in the history.
            Core.Layers[e.Index].Visible = e.Visible;
            SceneChanged();
        }

        private void lbLayers_MouseDown(object sender, MouseEventArgs e)
        {
            // IndexFromPoint gives -1 on empty list space, which also blocks a drag.
            m_iDragIndex = (e.Button == MouseButtons.Left) ? lbLayers.IndexFromPoint(e.Location) : -1;
            m_DragStart = e.Location;
        }

        /// <summary>
        /// A drag of an item moves its layer to where it is dropped.
        /// </summary>
        private void lbLayers_MouseMove(object sender, MouseEventArgs e)
        {
            Size drag = SystemInformation.DragSize;
            // The drag starts only after the pointer leaves the system drag rectangle around the
            // press, so a plain click still just selects.
            if (m_iDragIndex >= 0 && e.Button == MouseButtons.Left &&
                (Math.Abs(e.X - m_DragStart.X) > drag.Width || Math.Abs(e.Y - m_DragStart.Y) > drag.Height))
            {
                // DoDragDrop returns only after the drop ends, so DragDrop still finds
                // m_iDragIndex set; the resets below run after it.
                lbLayers.DoDragDrop(lbLayers.Items[m_iDragIndex], DragDropEffects.Move);
                m_iDragIndex = -1;
                lbLayers.DropIndex = -1;
            }
        }

        private void lbLayers_DragOver(object sender, DragEventArgs e)
        {
            // Move is offered only for a drag that began in this list, so data from elsewhere
            // cannot be dropped.
            e.Effect = (m_iDragIndex >= 0) ? DragDropEffects.Move : DragDropEffects.None;
            // Drag coordinates are in screen space and are turned into list client coordinates
            // before the hit test.
            int index = lbLayers.IndexFromPoint(lbLayers.PointToClient(new Point(e.X, e.Y)));
            if (index != lbLayers.DropIndex)
                lbLayers.DropIndex = index;
        }

        private void lbLayers_DragLeave(object sender, EventArgs e)
        {
            lbLayers.DropIndex = -1;
        }

        private void lbLayers_DragDrop(object sender, DragEventArgs e)
        {
            int to = lbLayers.DropIndex;
            lbLayers.DropIndex = -1;
            // A drop on empty space or on the dragged item itself registers nothing.
            if (m_iDragIndex >= 0 && to >= 0 && to != m_iDragIndex)
                Register(new Action_LayerPositionChanged(m_Manager, m_iDragIndex, to));
        }

        private void miNewLayer_Click(object sender, EventArgs e)
        {
            using (NewLayerDialog dialog = new NewLayerDialog(ResStrings))
            {
                for (int i = 0; i < Core.FilterTypes.Length; ++i)
                {
                    string category = ResStrings.GetString(Core.FilterCategories[i]);
                    TreeNode[] found = dialog.tvFilters.Nodes.Find(category, false);
                    // Categories are found by key, so two filter types of one category share a
                    // node; the catalogue's two colour entries land under one node.
                    TreeNode node = (found.Length > 0) ? found[0] : dialog.tvFilters.Nodes.Add(category, category, 1, 1);
                    node.Nodes.Add(new NewLayerDialog.FilterTypeItem(Core.FilterTypes[i], ResStrings.GetString(Core.FilterTypes[i]), i));
                }
                dialog.tvFilters.ExpandAll();
                // The suggested name is numbered one past the current count, so the first added
                // layer after the background gets 2.
                dialog.tbLayerName.Text = string.Format(ResStrings.GetString("Layer_NewName"), Core.Layers.Count + 1);

                // The choice is kept as it is made: Mono forgets the tree's selection on closing.
                NewLayerDialog.FilterTypeItem filter = null;
                dialog.tvFilters.AfterSelect += delegate (object node, TreeViewEventArgs args) { filter = args.Node as NewLayerDialog.FilterTypeItem; };
                // Cancelling, or closing with a category node or nothing selected, leaves filter
                // null and adds no layer.
                if (DialogResult.OK != dialog.ShowDialog(this) || null == filter)
                    return;

                // The new layer goes above the selected one.
                int index = Math.Max(lbLayers.SelectedIndex, 0);
                // The layer object is only a source of settings and the mask; it is not added to
                // Core.Layers here.
                Layer layer = Core.CreateLayer(dialog.tbLayerName.Text, filter.Index);
                FileInfo mask = Core.TempFile(".png");
                // The new mask goes to a temporary PNG and the bitmap is disposed, so the action
                // holds the mask only as a file.
                layer.Mask.Save(mask.FullName, ImageFormat.Png);
                layer.Mask.Dispose();

                Register(new Action_LayerAddRemove(m_Manager, true, (uint)index, layer.Name, layer.FilterType,
                                                   layer.Visible, layer.Params, mask));
            }
        }

        private void miDeleteLayer_Click(object sender, EventArgs e)
        {
            int selected = lbLayers.SelectedIndex;
            if (selected < 0)
                return;

            Layer layer = Core.Layers[selected];
            // The current mask reaches the action as a file from the manager's dumper, taken
            // before the layer goes.
            Register(new Action_LayerAddRemove(m_Manager, false, (uint)selected, layer.Name, layer.FilterType,
                                               layer.Visible, layer.Params, m_Manager.MaskDumper.DumpSourceMask(selected, 0)));
        }

        #endregion

        #region Masks

        private void miImportMask_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = ResStrings.GetString("Filter_OpenImage");
                if (DialogResult.OK == dialog.ShowDialog(this))
                    ImportMask(dialog.FileName);
            }
        }

        public void ImportMask(string FileName)
        {
            // The action deletes the file it holds, so it gets a copy.
            FileInfo copy = Core.TempFile(Path.GetExtension(FileName));
            // The copy keeps the source's extension.
            File.Copy(FileName, copy.FullName);
            Register(new Action_MaskImported(m_Manager, lbLayers.SelectedIndex, copy.FullName));
        }

        private void miFillWhite_Click(object sender, EventArgs e)
        {
            Register(new Action_MaskFill(m_Manager, lbLayers.SelectedIndex, Color.White));
        }

        private void miFillBlack_Click(object sender, EventArgs e)
        {
            Register(new Action_MaskFill(m_Manager, lbLayers.SelectedIndex, Color.Black));
        }

        private void miCopyMaskBelow_Click(object sender, EventArgs e)
        {
            // The source is the next index, which is the layer directly beneath the selected one.
            Register(new Action_MaskCopied(m_Manager, lbLayers.SelectedIndex, lbLayers.SelectedIndex + 1));
        }

        /// <summary>
        /// The view's offset in the scene, from its scroll bars.
        /// </summary>
        Point ViewOffset
        {
            // Scroll values are in scene pixels, since each bar's Maximum is the scene length
            // minus one.
            get { return new Point(vpView.HScrollBar.Value, vpView.VScrollBar.Value); }
        }

        private void ViewBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left or right press on a selected layer starts a stroke.
            if (lbLayers.SelectedIndex < 0 || (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right))
                return;

            // The mask before the stroke is saved first; it being non-null marks a stroke in
            // progress for MouseMove and MouseUp.
            m_StrokeOldMask = m_Manager.MaskDumper.DumpSourceMask(lbLayers.SelectedIndex, 0);
            m_StrokeRect = Rectangle.Empty;
            // Box coordinates become scene coordinates: a press at (10, 20) with the bars at (50,
            // 0) paints at (60, 20).
            m_StrokeLast = e.Location + (Size)ViewOffset;
            // With the last point equal to this one, the first call paints a single dot.
            PaintStroke(m_StrokeLast, e.Button);
        }

        private void ViewBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (null != m_StrokeOldMask)
                PaintStroke(e.Location + (Size)ViewOffset, e.Button);
        }

        /// <summary>
        /// Ends a stroke: one action holds the changed part, and the dumper is reset because the
        /// mask changed.
        /// </summary>
        private void ViewBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (null == m_StrokeOldMask)
                return;

            // The reset comes before the second dump, which must show the mask after the stroke.
            m_Manager.MaskDumper.ForceReset();
            int layer = lbLayers.SelectedIndex;
            // Copies the stroke's bounds field by field into the IntRect that the action takes.
            IntRect rect = new IntRect();
            rect.x = m_StrokeRect.X;
            rect.y = m_StrokeRect.Y;
            rect.width = m_StrokeRect.Width;
            rect.height = m_StrokeRect.Height;
            Register(new Action_MaskEdited(m_Manager, layer, rect, m_StrokeOldMask, m_Manager.MaskDumper.DumpSourceMask(layer, 0)));
            // Cleared last so that later mouse moves paint nothing until the next press.
            m_StrokeOldMask = null;
        }

        /// <summary>
        /// A round brush from the last point to this one, white for the left button and black for
        /// the right.
        /// </summary>
        void PaintStroke(Point To, MouseButtons Button)
        {
            // Paints straight into the live mask; the history learns of it only at mouse up.
            Bitmap mask = Core.Layers[lbLayers.SelectedIndex].Mask;
            using (Graphics g = Graphics.FromImage(mask))
            using (Pen pen = new Pen(Button == MouseButtons.Right ? Color.Black : Color.White, 2 * BrushRadius))
            {
                pen.StartCap = pen.EndCap = LineCap.Round;
                g.DrawLine(pen, m_StrokeLast, To);
                // The circle at the end point keeps a zero-length segment, such as the first dot,
                // from leaving nothing painted.
                g.FillEllipse(pen.Brush, To.X - BrushRadius, To.Y - BrushRadius, 2 * BrushRadius, 2 * BrushRadius);
            }

            Rectangle painted = Rectangle.FromLTRB(Math.Min(m_StrokeLast.X, To.X), Math.Min(m_StrokeLast.Y, To.Y),
                                                   Math.Max(m_StrokeLast.X, To.X), Math.Max(m_StrokeLast.Y, To.Y));
            // Growing by the radius plus one covers the round caps: from (100, 50) to (110, 40)
            // the box (100, 40)-(110, 50) becomes x 89, y 29, 32 by 32.
            painted.Inflate(BrushRadius + 1, BrushRadius + 1);
            // Clipped to the mask so the changed part never reaches beyond the scene.
            painted.Intersect(new Rectangle(Point.Empty, mask.Size));
            m_StrokeRect = m_StrokeRect.IsEmpty ? painted : Rectangle.Union(m_StrokeRect, painted);
            m_StrokeLast = To;

            // The whole scene is rendered again after each segment so the stroke shows as it is
            // drawn.
            SceneChanged();
        }

        #endregion

        #region View

        private void ViewBox_Paint(object sender, PaintEventArgs e)
        {
            // Drawing at the negative offset shifts the scrolled-in part of the scene to the box's
            // origin.
            e.Graphics.DrawImageUnscaled(m_SceneImage, -ViewOffset.X, -ViewOffset.Y);
        }

        private void ViewScroll_ValueChanged(object sender, EventArgs e)
        {
            vpView.ViewBox.Invalidate();
        }

        /// <summary>
        /// The scroll bars move the scene only where the box is smaller than it.
        /// </summary>
        private void vpView_Resize(object sender, EventArgs e)
        {
            // Both bars measure the scene against the box's client area, not the panel's.
            SetScrollRange(vpView.HScrollBar, Core.SceneSize.Width, vpView.ViewBox.ClientSize.Width);
            SetScrollRange(vpView.VScrollBar, Core.SceneSize.Height, vpView.ViewBox.ClientSize.Height);
        }

        static void SetScrollRange(ScrollBar Bar, int SceneLength, int BoxLength)
        {
            // A box at least as large as the scene, or of zero size, needs no scrolling.
            Bar.Enabled = BoxLength > 0 && BoxLength < SceneLength;
            Bar.Maximum = SceneLength - 1;
            // The bar's reachable top is Maximum minus LargeChange plus one: a 400 pixel scene in
            // a 300 pixel box scrolls 0 to 100.
            Bar.LargeChange = Math.Max(BoxLength, 1);
            // Clamps the value to the new range; a box larger than the scene takes it back to 0.
            Bar.Value = Math.Min(Bar.Value, Math.Max(SceneLength - BoxLength, 0));
        }

        private void miSaveImage_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = ResStrings.GetString("Filter_SaveImage");
                if (DialogResult.OK == dialog.ShowDialog(this))
                    SaveImage(dialog.FileName);
            }
        }

        /// <summary>
        /// Saves the rendered scene as JPEG for a .jpg or .jpeg name, else as PNG.
        /// </summary>
        public void SaveImage(string FileName)
        {
            string extension = Path.GetExtension(FileName).ToLowerInvariant();
            ImageFormat format = (extension == ".jpg" || extension == ".jpeg") ? ImageFormat.Jpeg : ImageFormat.Png;
            using (Bitmap image = Core.Render())
            {
                // The 90 goes to ImageHelper along with the chosen format.
                ImageHelper.SaveImage(image, FileName, format, 90);
            }
            // Marks the history's current state as saved, then SceneChanged drops the dirty mark
            // from the title.
            m_Manager.SetCurrentStateAsSaved();
            SceneChanged();
        }

        #endregion
    }
}
