/*
 * Provides a tab page with a toolbar of close, help, delete and edit buttons, of which close, edit
 * and delete turn their clicks into CloseTabEvent, EditTabEvent and DeleteTabEvent for whatever
 * code hosts the page. InitializeComponent creates the buttons and wires their Click handlers, and
 * only after that does the constructor hand each button and an image to the toolbar. Deleting
 * first asks for a Yes/No confirmation, then raises the close event before the delete event.
 */
namespace Seldeza.SessionNet.NetDocControl {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using XSystem.MultipleImageToolStrip;
    using Seldeza.SessionNet.NetDocControl.Properties;

    /// <summary>
    /// Summary description for XTabPage.
    /// </summary>
    public class XTabPage : TabPage
    {
        #region Instance Variables
        private IContainer components;
        /// <summary>
        /// Internal so pages derived in this assembly, such as BrowserDocControl, can add the
        /// toolbar to their own Controls.
        /// </summary>
        internal MultipleImageToolStrip toolStrip1;
        /// <summary>
        /// All four buttons are right-aligned and added as close, help, delete, edit, so
        /// right-to-left layout puts close at the far right.
        /// </summary>
        internal ToolStripButton closeButton;
        internal ToolStripButton editButton;
        internal ToolStripButton deleteButton;
        internal ToolStripButton helpButton;

        #endregion // Instance Variables

        #region Construction and Destruction

        public XTabPage()
        {
            // In der benutzerdefinierten Steuerung müssen die Aufrufe der Designerunterstützung
            // erfolgen.
            this.InitializeComponent();

            // Must follow InitializeComponent, since the buttons passed to AssignImage are created
            // there; the four assignments are bracketed by BeginUpdateImages and EndUpdateImages.
            this.toolStrip1.BeginUpdateImages();
            this.toolStrip1.AssignImage(this.closeButton, Resources.CloseWindow);
            this.toolStrip1.AssignImage(this.deleteButton, Resources.Delete);
            this.toolStrip1.AssignImage(this.editButton, Resources.Comment);
            this.toolStrip1.AssignImage(this.helpButton, Resources.Help);
            this.toolStrip1.EndUpdateImages();
            this.toolStrip1.SetAutoSize();
        }

        #endregion // Construction and Destruction

        #region Public Event Handling

        public event EventHandler<EventArgs> CloseTabEvent;
        public event EventHandler<EventArgs> DeleteTabEvent;
        public event EventHandler<EventArgs> EditTabEvent;

        #endregion // Public Event Handling

        #region Event Handling

        /// <summary>
        /// Close the page
        /// </summary>
        public void OnCloseClick(object sender, EventArgs e)
        {
            // Raised only when someone subscribes; sender is passed through unchanged, which for a
            // toolbar click is the button itself. Being public, this can also be called from
            // outside.
            if (CloseTabEvent != null) {
                CloseTabEvent(sender, e);
            }
        }

        /// <summary>
        /// Edit the document
        /// </summary>
        private void OnEditClick(object sender, EventArgs e)
        {
            if (EditTabEvent != null) {
                EditTabEvent(sender, e);
            }
        }


        /// <summary>
        /// Delete the document
        /// </summary>
        private void OnDeleteClick(object sender, EventArgs e)
        {
            // Answering No leaves the page and document untouched; only Yes goes on to raise
            // events.
            if (MessageBox.Show("Sind Sie sicher dass Sie diese Datei löschen wollen ?", "Dokument löschen", MessageBoxButtons.YesNo) == DialogResult.No) {
                return;
            }

            // Close is raised before delete, so close handlers finish before any delete handler
            // runs; each event is skipped when it has no subscribers.
            if (CloseTabEvent != null) {
                CloseTabEvent(sender, e);
            }
            if (DeleteTabEvent != null) {
                DeleteTabEvent(sender, e);
            }

        }

        #endregion // Event Handling

        #region Control Support Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose and only when it was ever
            // assigned.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(XTabPage));
            this.toolStrip1 = new MultipleImageToolStrip();
            this.closeButton = new ToolStripButton();
            this.editButton = new ToolStripButton();
            this.deleteButton = new ToolStripButton();
            this.helpButton = new ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();

            // 
            // toolStrip1
            // 
            this.toolStrip1.Location = new System.Drawing.Point(3, 3);
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Stretch = true;
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.closeButton,
            this.helpButton,
            this.deleteButton,
            this.editButton});

            // 
            // closeButton
            // 
            this.closeButton.Alignment = ToolStripItemAlignment.Right;
            this.closeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.closeButton.Image = ((System.Drawing.Image)(resources.GetObject("CloseTab")));
            this.closeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(23, 22);
            this.closeButton.Text = "Dokument schliessen";
            this.closeButton.Click += new System.EventHandler(this.OnCloseClick);

            // 
            // editButton
            // 
            this.editButton.Alignment = ToolStripItemAlignment.Right;
            this.editButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.editButton.Image = ((System.Drawing.Image)(resources.GetObject("CommentHS")));
            this.editButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.editButton.Name = "editButton";
            this.editButton.Size = new System.Drawing.Size(23, 22);
            this.editButton.Text = "Dokument bearbeiten";
            this.editButton.Click += new System.EventHandler(this.OnEditClick);

            // 
            // deleteButton
            // 
            this.deleteButton.Alignment = ToolStripItemAlignment.Right;
            this.deleteButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.deleteButton.Image = ((System.Drawing.Image)(resources.GetObject("DeleteHS")));
            this.deleteButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(23, 22);
            this.deleteButton.Text = "Dokument löschen";
            this.deleteButton.Click += new System.EventHandler(this.OnDeleteClick);

            // 
            // helpButton
            // 
            this.helpButton.Alignment = ToolStripItemAlignment.Right;
            this.helpButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.helpButton.Image = ((System.Drawing.Image)(resources.GetObject("Help")));
            this.helpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(23, 22);
            this.helpButton.Text = "Hilfe anzeigen";

            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion // Control Support Code

    }
}
