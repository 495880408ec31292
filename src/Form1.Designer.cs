using System.Windows.Forms;

namespace PaperCutter
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        private MenuStrip menuStrip;
        private ToolStripMenuItem miFile;
        private ToolStripMenuItem miOpen;
        private ToolStripMenuItem miSave;
        private ToolStripMenuItem miSaveAs;
        private ToolStripMenuItem miExit;
        private ToolStripMenuItem miEdit;
        private ToolStripMenuItem miUndo;
        private ToolStripMenuItem miCrop;
        private ToolStripMenuItem miSelectAll;
        private ToolStripMenuItem miClearSel;
        private ToolStripMenuItem miShape;
        private ToolStripMenuItem miShapeRect;
        private ToolStripMenuItem miShapeRound;
        private ToolStripMenuItem miShapeEllipse;
        private ToolStripMenuItem miShapeTriangle;
        private ToolStripMenuItem miView;
        private ToolStripMenuItem miFit;
        private ToolStripMenuItem miZoomIn;
        private ToolStripMenuItem miZoomOut;
        private ToolStripMenuItem miHelp;
        private ToolStripMenuItem miAbout;

        private ToolStrip toolbar;
        private ToolStripButton btnOpen;
        private ToolStripButton btnSave;
        private ToolStripButton btnSaveAs;
        private ToolStripButton btnUndo;
        private ToolStripButton btnCrop;
        private ToolStripButton btnFit;
        private ToolStripComboBox comboZoom;
        private ToolStripLabel lblRadius;
        private ToolStripTextBox txtRadius;
        private ToolStripControlHost chkSaveSelHost;
        private CheckBox chkSaveSelBox;

        private StatusStrip status;
        private ToolStripStatusLabel lblImageSize;
        private ToolStripStatusLabel lblSelection;
        private ToolStripStatusLabel lblShape;
        private ToolStripStatusLabel lblZoom;
        private ToolStripStatusLabel lblMessage;

        private ImageCanvas canvas;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.menuStrip = new MenuStrip();
            this.miFile = new ToolStripMenuItem();
            this.miOpen = new ToolStripMenuItem();
            this.miSave = new ToolStripMenuItem();
            this.miSaveAs = new ToolStripMenuItem();
            this.miExit = new ToolStripMenuItem();

            this.miEdit = new ToolStripMenuItem();
            this.miUndo = new ToolStripMenuItem();
            this.miCrop = new ToolStripMenuItem();
            this.miSelectAll = new ToolStripMenuItem();
            this.miClearSel = new ToolStripMenuItem();

            this.miShape = new ToolStripMenuItem();
            this.miShapeRect = new ToolStripMenuItem();
            this.miShapeRound = new ToolStripMenuItem();
            this.miShapeEllipse = new ToolStripMenuItem();
            this.miShapeTriangle = new ToolStripMenuItem();

            this.miView = new ToolStripMenuItem();
            this.miFit = new ToolStripMenuItem();
            this.miZoomIn = new ToolStripMenuItem();
            this.miZoomOut = new ToolStripMenuItem();

            this.miHelp = new ToolStripMenuItem();
            this.miAbout = new ToolStripMenuItem();

            this.toolbar = new ToolStrip();
            this.btnOpen = new ToolStripButton();
            this.btnSave = new ToolStripButton();
            this.btnSaveAs = new ToolStripButton();
            this.btnUndo = new ToolStripButton();
            this.btnCrop = new ToolStripButton();
            this.btnFit = new ToolStripButton();
            this.comboZoom = new ToolStripComboBox();

            this.lblRadius = new ToolStripLabel();
            this.txtRadius = new ToolStripTextBox();

            this.chkSaveSelBox = new CheckBox();
            this.chkSaveSelHost = new ToolStripControlHost(this.chkSaveSelBox);

            this.status = new StatusStrip();
            this.lblImageSize = new ToolStripStatusLabel();
            this.lblSelection = new ToolStripStatusLabel();
            this.lblShape = new ToolStripStatusLabel();
            this.lblZoom = new ToolStripStatusLabel();
            this.lblMessage = new ToolStripStatusLabel();

            this.canvas = new ImageCanvas();

            this.menuStrip.SuspendLayout();
            this.toolbar.SuspendLayout();
            this.status.SuspendLayout();
            this.SuspendLayout();

            // ---------------- Menu ----------------
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                this.miFile, this.miEdit, this.miView, this.miHelp });
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1000, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip";

            // File menu
            this.miFile.DropDownItems.AddRange(new ToolStripItem[] {
                this.miOpen, this.miSave, this.miSaveAs,
                new ToolStripSeparator(),
                this.miExit});
            this.miFile.Name = "miFile";
            this.miFile.Text = "文件(&F)";

            this.miOpen.Name = "miOpen";
            this.miOpen.ShortcutKeys = Keys.Control | Keys.O;
            this.miOpen.Text = "打开(&O)...";

            this.miSave.Name = "miSave";
            this.miSave.ShortcutKeys = Keys.Control | Keys.S;
            this.miSave.Text = "保存(&S)";

            this.miSaveAs.Name = "miSaveAs";
            this.miSaveAs.ShortcutKeys = Keys.Control | Keys.Shift | Keys.S;
            this.miSaveAs.Text = "另存为(&A)...";

            this.miExit.Name = "miExit";
            this.miExit.Text = "退出(&X)";

            // Edit menu
            this.miEdit.DropDownItems.AddRange(new ToolStripItem[] {
                this.miUndo,
                new ToolStripSeparator(),
                this.miCrop,
                this.miSelectAll,
                this.miClearSel,
                new ToolStripSeparator(),
                this.miShape });
            this.miEdit.Name = "miEdit";
            this.miEdit.Text = "编辑(&E)";

            this.miUndo.Name = "miUndo";
            this.miUndo.ShortcutKeys = Keys.Control | Keys.Z;
            this.miUndo.Text = "撤销(&U)";

            this.miCrop.Name = "miCrop";
            this.miCrop.ShortcutKeys = Keys.Control | Keys.C;
            this.miCrop.Text = "裁剪(&C)";

            this.miSelectAll.Name = "miSelectAll";
            this.miSelectAll.ShortcutKeys = Keys.Control | Keys.A;
            this.miSelectAll.Text = "全选(&A)";

            this.miClearSel.Name = "miClearSel";
            this.miClearSel.Text = "清除选区(&C)";

            this.miShape.DropDownItems.AddRange(new ToolStripItem[] {
                this.miShapeRect,
                this.miShapeRound,
                this.miShapeEllipse,
                this.miShapeTriangle });
            this.miShape.Name = "miShape";
            this.miShape.Text = "裁纸刀形状(&S)";

            this.miShapeRect.Name = "miShapeRect";
            this.miShapeRect.Text = "矩形 (1)";

            this.miShapeRound.Name = "miShapeRound";
            this.miShapeRound.Text = "圆角矩形 (2)";

            this.miShapeEllipse.Name = "miShapeEllipse";
            this.miShapeEllipse.Text = "椭圆 (3)";

            this.miShapeTriangle.Name = "miShapeTriangle";
            this.miShapeTriangle.Text = "三角形 (4)";

            // View menu
            this.miView.DropDownItems.AddRange(new ToolStripItem[] {
                this.miFit, this.miZoomIn, this.miZoomOut });
            this.miView.Name = "miView";
            this.miView.Text = "视图(&V)";

            this.miFit.Name = "miFit";
            this.miFit.Text = "适应窗口(&F)";

            this.miZoomIn.Name = "miZoomIn";
            this.miZoomIn.ShortcutKeys = Keys.Control | Keys.Oemplus;
            this.miZoomIn.Text = "放大(&+)";

            this.miZoomOut.Name = "miZoomOut";
            this.miZoomOut.ShortcutKeys = Keys.Control | Keys.OemMinus;
            this.miZoomOut.Text = "缩小(&-)";

            // Help menu
            this.miHelp.DropDownItems.AddRange(new ToolStripItem[] {
                this.miAbout });
            this.miHelp.Name = "miHelp";
            this.miHelp.Text = "帮助(&H)";

            this.miAbout.Name = "miAbout";
            this.miAbout.Text = "关于(&A)";

            // ---------------- Toolbar ----------------
            this.toolbar.Items.AddRange(new ToolStripItem[] {
                this.btnOpen,
                this.btnSave,
                this.btnSaveAs,
                this.btnUndo,
                this.btnCrop,
                new ToolStripSeparator(),
                this.chkSaveSelHost,
                new ToolStripSeparator(),
                this.btnFit,
                this.comboZoom,
                new ToolStripSeparator(),
                this.lblRadius,
                this.txtRadius});
            this.toolbar.Location = new System.Drawing.Point(0, 24);
            this.toolbar.Name = "toolbar";
            this.toolbar.Size = new System.Drawing.Size(1000, 25);
            this.toolbar.TabIndex = 1;
            this.toolbar.Text = "toolbar";

            this.btnOpen.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Text = "打开";

            this.btnSave.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "保存";

            this.btnSaveAs.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Text = "另存为";

            this.btnUndo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnUndo.Name = "btnUndo";
            this.btnUndo.Text = "撤销";

            this.btnCrop.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnCrop.Name = "btnCrop";
            this.btnCrop.Text = "裁剪";

            this.btnFit.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnFit.Name = "btnFit";
            this.btnFit.Text = "适应窗口";

            this.comboZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboZoom.Items.AddRange(new object[] {
                "适应窗口", "25%", "50%", "75%", "100%", "125%", "150%", "200%", "400%" });
            this.comboZoom.Name = "comboZoom";
            this.comboZoom.Size = new System.Drawing.Size(90, 25);
            this.comboZoom.SelectedIndex = 0;

            // Shape settings
            this.lblRadius.Name = "lblRadius";
            this.lblRadius.Text = "圆角:";

            this.txtRadius.Name = "txtRadius";
            this.txtRadius.Size = new System.Drawing.Size(50, 25);
            this.txtRadius.Text = "30";

            this.chkSaveSelBox.AutoSize = true;
            this.chkSaveSelBox.Text = "直接保存选区";
            this.chkSaveSelHost.Name = "chkSaveSelHost";

            // ---------------- Canvas ----------------
            this.canvas.AllowDrop = true;
            this.canvas.BackColor = System.Drawing.Color.FromArgb(45, 48, 51);
            this.canvas.Dock = DockStyle.Fill;
            this.canvas.Location = new System.Drawing.Point(0, 49);
            this.canvas.Name = "canvas";
            this.canvas.Size = new System.Drawing.Size(1000, 606);
            this.canvas.TabIndex = 3;

            // ---------------- Status bar ----------------
            this.status.Items.AddRange(new ToolStripItem[] {
                this.lblImageSize,
                this.lblSelection,
                this.lblShape,
                this.lblZoom,
                this.lblMessage});
            this.status.Location = new System.Drawing.Point(0, 655);
            this.status.Name = "status";
            this.status.Size = new System.Drawing.Size(1000, 22);
            this.status.TabIndex = 2;
            this.status.Text = "status";

            this.lblImageSize.Name = "lblImageSize";
            this.lblImageSize.Size = new System.Drawing.Size(200, 17);
            this.lblImageSize.Spring = true;
            this.lblImageSize.Text = "未加载图片";
            this.lblImageSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.lblSelection.AutoSize = true;
            this.lblSelection.Name = "lblSelection";
            this.lblSelection.Size = new System.Drawing.Size(10, 17);
            this.lblSelection.Text = "";

            this.lblZoom.AutoSize = true;
            this.lblZoom.Name = "lblZoom";
            this.lblZoom.Size = new System.Drawing.Size(10, 17);
            this.lblZoom.Text = "";

            this.lblShape.AutoSize = true;
            this.lblShape.Name = "lblShape";
            this.lblShape.Size = new System.Drawing.Size(10, 17);
            this.lblShape.Text = "";

            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(10, 17);
            this.lblMessage.Text = "";
            this.lblMessage.AutoSize = true;

            // ---------------- Form ----------------
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1000, 677);
            this.Controls.Add(this.canvas);
            this.Controls.Add(this.toolbar);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.status);
            this.Font = new System.Drawing.Font("微软雅黑", 9F);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new System.Drawing.Size(600, 420);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "裁纸刀";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.status.ResumeLayout(false);
            this.status.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
