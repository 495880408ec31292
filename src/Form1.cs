/*
 * A Windows Forms window that loads one image, lets the user mark a region on an ImageCanvas in
 * one of four shapes, cuts that region out, and writes the result back to disk. `_image` is the
 * single working bitmap; Crop replaces it and pushes the old one onto `_undoHistory`, while each
 * committed selection change pushes only the previous selection. Saving picks a GDI+ format from
 * the file extension, forcing PNG for shaped cuts and flattening alpha onto white for JPEG, BMP
 * and GIF. After each state change, UpdateTitle, UpdateStatus and UpdateCommandStates are called
 * again so the title, status bar and enabled commands follow `_image`, `_dirty` and the undo
 * count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PaperCutter
{
    public partial class Form1 : Form
    {
        // ------------------------------------------------------------------
        // Undo history
        // ------------------------------------------------------------------
        private class UndoEntry
        {
            public Bitmap Image;            // non-null for crop undos
            /// <summary>
            /// Selection to restore when this entry is popped; if HasSelection is false, Undo
            /// clears the canvas selection instead and Selection is ignored.
            /// </summary>
            public bool HasSelection;
            public RectangleF Selection;
        }

        /// <summary>
        /// Used as a stack: Add pushes and PopUndo takes the last element, so index 0 is always the
        /// oldest entry and the first dropped when the cap is passed.
        /// </summary>
        private readonly List<UndoEntry> _undoHistory = new List<UndoEntry>();
        /// <summary>
        /// With 20 entries already held, the 21st push evicts index 0 and disposes its bitmap, so
        /// at most 20 old images stay in memory.
        /// </summary>
        private const int MaxUndo = 20;

        /// <summary>
        /// Fires once, 3000 ms after the most recent SetMessage, to blank the status message.
        /// </summary>
        private readonly System.Windows.Forms.Timer _msgTimer = new System.Windows.Forms.Timer { Interval = 3000 };

        // ------------------------------------------------------------------
        // State
        // ------------------------------------------------------------------
        private Bitmap _image;
        /// <summary>
        /// Null until a file is loaded or saved; serves as the default save target and as the name
        /// in the title bar.
        /// </summary>
        private string _sourcePath;
        /// <summary>
        /// Format used for a plain Save to `_sourcePath` and to choose the default extension in the
        /// save dialog.
        /// </summary>
        private ImageFormat _sourceFormat;
        /// <summary>
        /// Set by crops, by undoing a crop and by committed selection changes; cleared by load and
        /// successful save. When set, closing or opening another image asks first.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// True while SyncZoomCombo sets the combo by code, so OnZoomComboChanged ignores those
        /// changes and does not push a zoom back into the canvas.
        /// </summary>
        private bool _syncingCombo;

        private const string OpenFilter = "图片文件 (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff|所有文件 (*.*)|*.*";
        private const string SaveFilter = "PNG 图片 (*.png)|*.png|JPEG 图片 (*.jpg;*.jpeg)|*.jpg;*.jpeg|BMP 位图 (*.bmp)|*.bmp|GIF 图片 (*.gif)|*.gif|TIFF 图片 (*.tif;*.tiff)|*.tif;*.tiff|所有文件 (*.*)|*.*";

        // ------------------------------------------------------------------
        // Construction
        // ------------------------------------------------------------------
        public Form1()
        {
            // Must run first: every handler wired below uses controls that InitializeComponent
            // creates.
            InitializeComponent();
            DoubleBuffered = true;

            // Load icon from embedded resource.
            using (var ico = typeof(Form1).Assembly.GetManifestResourceStream("PaperCutter.app.ico"))
            {
                // The icon is only replaced when the embedded resource exists; otherwise the form
                // keeps its default icon.
                if (ico != null) Icon = new System.Drawing.Icon(ico);
            }

            _msgTimer.Tick += OnMsgTimerTick;

            // ---- Menu ----
            miOpen.Click += (s, e) => OpenImageDialog();
            // SaveCurrent(false) writes to the current path without a dialog when it can;
            // SaveCurrent(true) always shows the dialog.
            miSave.Click += (s, e) => SaveCurrent(false);
            miSaveAs.Click += (s, e) => SaveCurrent(true);
            miExit.Click += (s, e) => Close();
            miUndo.Click += (s, e) => Undo();
            miCrop.Click += (s, e) => Crop();
            miSelectAll.Click += (s, e) => canvas.SelectAll();
            miClearSel.Click += (s, e) => canvas.ClearSelection();
            miFit.Click += (s, e) => canvas.FitToWindow();
            miZoomIn.Click += (s, e) => canvas.ZoomIn();
            miZoomOut.Click += (s, e) => canvas.ZoomOut();
            miAbout.Click += (s, e) => ShowAbout();
            miShapeRect.Click += (s, e) => canvas.SetShape(CropShape.Rectangle);
            miShapeRound.Click += (s, e) => canvas.SetShape(CropShape.RoundedRectangle);
            miShapeEllipse.Click += (s, e) => canvas.SetShape(CropShape.Ellipse);
            miShapeTriangle.Click += (s, e) => canvas.SetShape(CropShape.Triangle);

            // ---- Toolbar ----
            btnOpen.Click += (s, e) => OpenImageDialog();
            btnSave.Click += (s, e) => SaveCurrent(false);
            btnSaveAs.Click += (s, e) => SaveCurrent(true);
            btnUndo.Click += (s, e) => Undo();
            btnCrop.Click += (s, e) => Crop();
            btnFit.Click += (s, e) => canvas.FitToWindow();

            // The zoom combo, the radius box and the canvas events form two-way links;
            // `_syncingCombo` keeps the combo link from looping.
            comboZoom.SelectedIndexChanged += OnZoomComboChanged;
            // Handlers go on the inner TextBox, because the ToolStripTextBox wrapper is a
            // ToolStripItem and the key events used here belong to the hosted control.
            txtRadius.TextBox.KeyDown += OnRadiusTextBoxKeyDown;
            txtRadius.TextBox.KeyPress += OnRadiusTextBoxKeyPress;
            // Leaving the box commits the radius just as Enter does, so a typed value is not lost
            // when focus moves away.
            txtRadius.Leave += (s, e) => ApplyRadiusInput();

            // ---- Canvas events ----
            canvas.SelectionChanged += (s, e) => { UpdateStatus(); UpdateCommandStates(); };
            // The checkbox decides whether saving needs a selection, so toggling it must recompute
            // the Save buttons.
            chkSaveSelBox.CheckedChanged += (s, e) => UpdateCommandStates();
            // Committed edits go through OnSelectionCommitted so each one becomes an undo step;
            // plain SelectionChanged only refreshes the UI.
            canvas.SelectionCommitted += OnSelectionCommitted;
            canvas.ZoomChanged += OnCanvasZoomChanged;
            canvas.ImageChanged += (s, e) => { SyncZoomCombo(); UpdateStatus(); };
            canvas.ShapeChanged += (s, e) => { UpdateShapeUI(); UpdateStatus(); };

            // ---- Drag & drop (form + canvas) ----
            AllowDrop = true;
            // Both the form and the canvas get the same handlers, so files can be dropped on
            // either one.
            DragEnter += OnDragEnter;
            DragDrop += OnDragDrop;
            canvas.DragEnter += OnDragEnter;
            canvas.DragDrop += OnDragDrop;

            // ---- Keyboard ----
            KeyDown += OnFormKeyDown;

            // Runs once with no image, so the title reads as unnamed and all image commands start
            // disabled.
            UpdateTitle();
            UpdateStatus();
            UpdateCommandStates();
        }

        // ------------------------------------------------------------------
        // Open / Save
        // ------------------------------------------------------------------
        private void OpenImageDialog()
        {
            // Shown before the file dialog, so cancelling the save prompt leaves the current image
            // untouched.
            if (!ConfirmDiscardChanges()) return;

            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = "打开图片";
                dlg.Filter = OpenFilter;
                dlg.Multiselect = false;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    LoadImageFile(dlg.FileName);
            }
        }

        private void LoadImageFile(string path)
        {
            try
            {
                // Load via stream so the file stays unlocked, then copy into a
                // freshly created bitmap.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var loaded = new Bitmap(fs))
                {
                    // A GDI+ Bitmap built from a stream needs that stream for its whole lifetime;
                    // copying into a new Bitmap is what lets both usings close the file right
                    // away.
                    var copy = new Bitmap(loaded);
                    // The old image is disposed only after the new copy exists, so a file that
                    // fails to decode leaves `_image` and the canvas as they were.
                    if (_image != null) _image.Dispose();
                    _image = copy;
                }

                _sourcePath = path;
                // Unknown extensions, such as a file with none, fall back to PNG for later saves.
                _sourceFormat = ImageFormatFromExtension(path) ?? ImageFormat.Png;
                _dirty = false;
                // Undo entries belong to the previous image, so they are disposed and cleared;
                // undo cannot reach back across a load.
                ClearUndo();

                canvas.Image = _image;

                UpdateTitle();
                UpdateStatus();
                UpdateCommandStates();
                SetMessage("已打开: " + Path.GetFileName(path));
            }
            catch (Exception ex)
            {
                // Any failure, from a missing file to an undecodable one, ends here;
                // `_sourcePath`, `_dirty` and the undo history remain unchanged.
                MessageBox.Show(this, "无法打开图片：\n" + ex.Message, "裁纸刀",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Saves the current image. Returns true if the file was written.
        /// </summary>
        private bool SaveCurrent(bool saveAs)
        {
            // With no image loaded nothing is written, and callers see false exactly as after a
            // cancelled dialog.
            if (_image == null) return false;

            // With the checkbox on, Save first crops the selection and then writes the cropped
            // image; that crop pushes an undo entry like a manual crop.
            bool doCrop = chkSaveSelBox.Checked;
            if (doCrop)
            {
                if (!canvas.HasSelection)
                {
                    SetMessage("请先在图片上框选裁剪区域");
                    return false;
                }
                // Crop implicitly before saving.
                if (!Crop()) return false;
            }

            // Any shape other than Rectangle may leave transparent pixels after cropping, so the
            // output is locked to PNG to keep the alpha channel.
            bool saveAsPng = canvas.Shape != CropShape.Rectangle;
            string target = _sourcePath;
            ImageFormat fmt = _sourceFormat;

            // Show the dialog for "save as", when no target is known yet,
            // or when saving a cropped result.
            string baseName = string.IsNullOrEmpty(_sourcePath)
                ? "裁剪结果"
                : Path.GetFileNameWithoutExtension(_sourcePath) + (doCrop ? "_裁剪" : "");
            // A dialog always appears for Save As, for an image with no path yet, and whenever a
            // crop was just made, so a cropped result is never written over `_sourcePath` without
            // the user choosing a file.
            if (saveAs || string.IsNullOrEmpty(target) || doCrop)
            {
                using (var dlg = new SaveFileDialog())
                {
                    dlg.Title = saveAs ? "另存为" : "保存";
                    dlg.AddExtension = true;
                    dlg.OverwritePrompt = true;
                    if (saveAsPng)
                    {
                        dlg.Filter = "PNG 图片 (*.png)|*.png";
                        dlg.DefaultExt = "png";
                        dlg.FileName = baseName + ".png";
                    }
                    else
                    {
                        dlg.Filter = SaveFilter;
                        string ext = ExtensionForFormat(fmt) ?? ".png";
                        dlg.DefaultExt = ext.TrimStart('.');
                        dlg.FileName = baseName + ext;
                    }

                    if (dlg.ShowDialog(this) != DialogResult.OK) return false;
                    target = dlg.FileName;
                    // If the chosen name has an extension the code does not know (picked via "all
                    // files"), the format from the previous step is kept while the path keeps that
                    // extension.
                    fmt = ImageFormatFromExtension(target) ?? fmt;
                }
            }

            // Example: a rounded-rectangle crop saved as "photo.jpg" is redirected to "photo.png"
            // and encoded as PNG; no overwrite prompt covers this changed name.
            if (saveAsPng && fmt != null && fmt.Guid != ImageFormat.Png.Guid)
            {
                target = Path.ChangeExtension(target, ".png");
                fmt = ImageFormat.Png;
            }

            try
            {
                // If SaveBitmap throws, the catch runs and the path, format and dirty flag keep
                // their old values.
                SaveBitmap(_image, target, fmt);
                _sourcePath = target;
                _sourceFormat = fmt;
                _dirty = false;
                UpdateTitle();
                SetMessage("已保存: " + Path.GetFileName(target));
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "保存失败：\n" + ex.Message, "裁纸刀",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private static void SaveBitmap(Bitmap bmp, string path, ImageFormat format)
        {
            // Formats without alpha: flatten transparency onto white.
            Bitmap flattened = null;
            try
            {
                // JPEG, BMP and GIF are written from a white-backed 24-bit copy, so transparent
                // areas come out white rather than in whatever color the encoder would use.
                if (format != null && NeedsOpaqueFlatten(format))
                {
                    flattened = FlattenToOpaque(bmp, Color.White);
                    bmp = flattened;
                }

                if (format != null && format.Guid == ImageFormat.Jpeg.Guid)
                {
                    // Picks the built-in JPEG encoder; if none is found, First throws, and
                    // SaveCurrent's catch reports the failure.
                    var encoder = ImageCodecInfo.GetImageEncoders()
                        .First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    using (var ep = new EncoderParameters(1))
                    {
                        // Fixed quality 90 on the 0–100 JPEG scale; other formats use the default
                        // Save overload without encoder parameters.
                        ep.Param[0] = new EncoderParameter(Encoder.Quality, 90L);
                        bmp.Save(path, encoder, ep);
                    }
                }
                else
                {
                    bmp.Save(path, format ?? ImageFormat.Png);
                }
            }
            finally
            {
                // Only the temporary flattened copy is disposed; the caller's bitmap stays alive
                // as `_image`.
                if (flattened != null) flattened.Dispose();
            }
        }

        private static bool NeedsOpaqueFlatten(ImageFormat fmt)
        {
            Guid g = fmt.Guid;
            // PNG and TIFF are left out, so those formats keep the 32-bit alpha channel as is.
            return g == ImageFormat.Jpeg.Guid || g == ImageFormat.Bmp.Guid || g == ImageFormat.Gif.Guid;
        }

        private static Bitmap FlattenToOpaque(Bitmap src, Color background)
        {
            // A 24bpp target has no alpha channel, so drawing onto the cleared background blends
            // partly transparent pixels into it.
            var dst = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(dst))
            {
                g.Clear(background);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                // Drawn at the source's own size at (0, 0), so the pixels map 1:1 and the
                // interpolation settings have little to change.
                g.DrawImage(src, 0, 0, src.Width, src.Height);
            }
            return dst;
        }

        private static ImageFormat ImageFormatFromExtension(string path)
        {
            // Lower-casing makes the match case-insensitive, e.g. "SCAN.JPE" maps to JPEG; a path
            // with no extension yields "" and falls to default.
            string ext = Path.GetExtension(path).ToLowerInvariant();
            switch (ext)
            {
                case ".png": return ImageFormat.Png;
                case ".jpg": case ".jpeg": case ".jpe": return ImageFormat.Jpeg;
                case ".bmp": case ".dib": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".tif": case ".tiff": return ImageFormat.Tiff;
                default: return null;
            }
        }

        private static string ExtensionForFormat(ImageFormat fmt)
        {
            // Null and any unlisted format map to ".png", so the result is never null.
            if (fmt == null) return ".png";
            if (fmt.Guid == ImageFormat.Png.Guid) return ".png";
            if (fmt.Guid == ImageFormat.Jpeg.Guid) return ".jpg";
            if (fmt.Guid == ImageFormat.Bmp.Guid) return ".bmp";
            if (fmt.Guid == ImageFormat.Gif.Guid) return ".gif";
            if (fmt.Guid == ImageFormat.Tiff.Guid) return ".tif";
            return ".png";
        }

        // ------------------------------------------------------------------
        // Crop
        // ------------------------------------------------------------------
        private bool Crop()
        {
            if (_image == null) return false;
            if (!canvas.HasSelection)
            {
                SetMessage("请先在图片上框选裁剪区域");
                return false;
            }

            RectangleF sel = canvas.Selection;
            // Floor on the left and top and ceiling on the right and bottom grow the rectangle
            // outward to whole pixels: X 10.4 and Right 50.2 become x 10 and right 51, a width of
            // 41.
            int x = (int)Math.Floor(sel.X);
            int y = (int)Math.Floor(sel.Y);
            int right = (int)Math.Ceiling(sel.Right);
            int bottom = (int)Math.Ceiling(sel.Bottom);

            // Clamp to image bounds.
            x = ClampInt(x, 0, _image.Width);
            // Clamping keeps the copy inside the bitmap: a selection from -5 to 30 on a
            // 20-pixel-wide image becomes x 0, right 20, width 20.
            y = ClampInt(y, 0, _image.Height);
            right = ClampInt(right, 0, _image.Width);
            bottom = ClampInt(bottom, 0, _image.Height);
            int width = right - x;
            int height = bottom - y;

            // A selection lying wholly outside the image collapses to zero width or height here
            // and is refused before any undo entry is pushed.
            if (width <= 0 || height <= 0)
            {
                SetMessage("裁剪区域为空");
                return false;
            }

            // Save undo (push crop entry).
            Bitmap old = _image;
            // The old bitmap now belongs to the undo entry. PushUndo's UpdateCommandStates runs
            // while `_image` is null, and the later call after the crop sets the final states.
            _image = null;
            // The canvas's committed selection is stored, so undoing the crop restores the old
            // image together with the selection it had before the crop.
            PushUndo(new UndoEntry { Image = old, HasSelection = canvas.CommittedHasSelection, Selection = canvas.CommittedSelection });

            // ARGB so that shaped crops can carry transparency.
            var cropped = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(cropped))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                // A same-size source and destination rectangle copy the region pixel for pixel
                // into the new ARGB bitmap.
                g.DrawImage(old,
                    new Rectangle(0, 0, width, height),
                    new Rectangle(x, y, width, height),
                    GraphicsUnit.Pixel);
            }

            // Apply shape-based alpha zeroing for non-rectangular crops.
            if (canvas.Shape != CropShape.Rectangle)
                ApplyShapeAlpha(cropped, canvas.Shape, canvas.CornerRadius);

            // The new bitmap becomes `_image`; the old one lives on only in the undo entry until
            // it is popped or evicted.
            _image = cropped;
            canvas.Image = _image;

            _dirty = true;
            UpdateTitle();
            UpdateStatus();
            UpdateCommandStates();
            SetMessage("裁剪完成: " + width + " × " + height);
            return true;
        }

        private void PushUndo(UndoEntry entry)
        {
            // PushUndo refreshes command states itself, so the Undo buttons turn on as soon as the
            // first entry exists.
            _undoHistory.Add(entry);
            if (_undoHistory.Count > MaxUndo)
            {
                // Dispose the oldest entry's image if any.
                var oldest = _undoHistory[0];
                _undoHistory.RemoveAt(0);
                if (oldest.Image != null) oldest.Image.Dispose();
            }
            UpdateCommandStates();
        }

        private UndoEntry PopUndo()
        {
            // Precondition: the history is not empty; Undo checks the count before calling, and an
            // empty list would throw here.
            var entry = _undoHistory[_undoHistory.Count - 1];
            _undoHistory.RemoveAt(_undoHistory.Count - 1);
            return entry;
        }

        private void ClearUndo()
        {
            // Only crop entries hold bitmaps; selection-only entries have a null Image and need no
            // disposal.
            foreach (var entry in _undoHistory)
                if (entry.Image != null) entry.Image.Dispose();
            _undoHistory.Clear();
        }

        private void Undo()
        {
            // Nothing to undo leaves the state and message unchanged.
            if (_undoHistory.Count == 0) return;

            var entry = PopUndo();
            if (entry.Image != null)
            {
                // A crop was the last action.
                if (_image != null) _image.Dispose();
                _image = entry.Image;
                // The bitmap's ownership passes to `_image`; clearing the field keeps the entry,
                // now dropped, from holding a second reference.
                entry.Image = null;
                canvas.Image = _image;
                _dirty = true;
            }
            // Else: only a selection change was undone.

            if (entry.HasSelection)
                canvas.SetSelection(entry.Selection);
            else
                canvas.ClearSelection();

            // A selection-only undo leaves `_dirty` as it was, while undoing a crop always sets
            // it, since the image differs from what was last saved.
            UpdateTitle();
            UpdateStatus();
            UpdateCommandStates();
            SetMessage("已撤销");
        }

        private void OnSelectionCommitted(object sender, SelectionCommittedEventArgs e)
        {
            // Each committed drag/move/resize creates an undo entry.
            PushUndo(new UndoEntry
            {
                Image = null,
                HasSelection = e.PreviousHasSelection,
                Selection = e.PreviousSelection,
            });
            // A selection change alone marks the document dirty, so closing after only moving the
            // selection still brings up the save prompt.
            _dirty = true;
            UpdateTitle();
            UpdateStatus();
        }

        private void OnCanvasZoomChanged(object sender, EventArgs e)
        {
            SyncZoomCombo();
            UpdateStatus();
        }

        private void OnZoomComboChanged(object sender, EventArgs e)
        {
            // Index 0 is the fit entry; -1 (no item) only arises from SyncZoomCombo, whose changes
            // this guard already skips.
            if (_syncingCombo) return;
            if (comboZoom.SelectedIndex <= 0)
            {
                canvas.FitToWindow();
                return;
            }
            // Items after index 0 are percentages: "150%" trims to 150, and 150 / 100 gives a zoom
            // factor of 1.5.
            int percent = int.Parse(((string)comboZoom.SelectedItem).TrimEnd('%'));
            canvas.SetZoom(percent / 100f);
        }

        private void SyncZoomCombo()
        {
            _syncingCombo = true;
            try
            {
                // In fit mode the combo shows the fit entry instead of the actual computed
                // percentage.
                if (canvas.FitMode)
                {
                    comboZoom.SelectedIndex = 0;
                    return;
                }
                // Rounds the factor to whole percent: a zoom of 1.5 becomes "150%" and selects
                // that item.
                int percent = (int)Math.Round(canvas.Zoom * 100f);
                string target = percent + "%";
                bool matched = false;
                for (int i = 1; i < comboZoom.Items.Count; i++)
                {
                    if ((string)comboZoom.Items[i] == target)
                    {
                        comboZoom.SelectedIndex = i;
                        matched = true;
                        break;
                    }
                }
                // A zoom with no matching item, such as 110% from stepwise zoom, leaves the combo
                // blank rather than showing a wrong level.
                if (!matched) comboZoom.SelectedIndex = -1;
            }
            finally
            {
                _syncingCombo = false;
            }
        }

        // ------------------------------------------------------------------
        // Drag & drop
        // ------------------------------------------------------------------
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Copy is offered only when at least one dragged file has a known image extension;
            // otherwise the cursor shows a drop is refused.
            e.Effect = HasDroppableImage(e) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            if (!HasDroppableImage(e)) return;
            // Several files may be dropped; only the first with a supported extension is opened
            // and the rest are ignored.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            string path = null;
            if (files != null)
            {
                foreach (string f in files)
                {
                    if (IsSupportedImage(f)) { path = f; break; }
                }
            }
            if (path == null) return;
            // The discard prompt comes only after a usable file is found, so a drop of non-image
            // files never asks.
            if (!ConfirmDiscardChanges()) return;
            LoadImageFile(path);
        }

        private static bool HasDroppableImage(DragEventArgs e)
        {
            // Only file drops are accepted; dragged text or bitmaps are refused.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return false;
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (files == null || files.Length == 0) return false;
            foreach (var f in files)
                if (IsSupportedImage(f)) return true;
            return false;
        }

        private static bool IsSupportedImage(string path)
        {
            // Support is judged by extension alone; whether the content decodes is only found out
            // in LoadImageFile.
            return ImageFormatFromExtension(path) != null;
        }

        // ------------------------------------------------------------------
        // Keyboard
        // ------------------------------------------------------------------
        private void OnFormKeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears the selection whatever has focus; KeyPreview, set in the designer,
            // delivers keys to this handler first.
            if (e.KeyCode == Keys.Escape)
            {
                canvas.ClearSelection();
                return;
            }

            // Number keys: skip when a text box has focus (user is editing text).
            if (ActiveControl is TextBoxBase) return;

            // The digits 1–4 match the order and labels of the shape menu items; other keys pass
            // through untouched.
            switch (e.KeyCode)
            {
                case Keys.D1: case Keys.NumPad1: canvas.SetShape(CropShape.Rectangle); break;
                case Keys.D2: case Keys.NumPad2: canvas.SetShape(CropShape.RoundedRectangle); break;
                case Keys.D3: case Keys.NumPad3: canvas.SetShape(CropShape.Ellipse); break;
                case Keys.D4: case Keys.NumPad4: canvas.SetShape(CropShape.Triangle); break;
            }
        }

        private void OnRadiusTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                ApplyRadiusInput();
                // Suppressing the key press keeps Enter from reaching the text box as a character.
                e.SuppressKeyPress = true;
            }
        }

        private void OnRadiusTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Allow only digits, decimal points, and control keys (backspace, etc.)
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.')
                e.Handled = true;
        }

        private void ApplyRadiusInput()
        {
            float v;
            // Typed input is limited to digits and dots, yet pasted text is not; "-5" pasted in
            // parses and is raised to 0, while "1.2.3" fails to parse and changes nothing.
            if (float.TryParse(txtRadius.Text, out v))
                canvas.SetCornerRadius(Math.Max(0f, v));
            // The box is always rewritten from the canvas, so it shows the radius the canvas
            // actually holds, rounded: 12.6 displays as 13.
            txtRadius.Text = ((int)Math.Round(canvas.CornerRadius)).ToString();
        }

        // ------------------------------------------------------------------
        // Window close handling
        // ------------------------------------------------------------------
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Yes saves and cancels the close only if that save fails or its dialog is cancelled;
            // No closes and drops changes; Cancel keeps the window open.
            if (_dirty)
            {
                var r = MessageBox.Show(this, "当前图片有未保存的更改，是否保存？", "裁纸刀",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (r == DialogResult.Yes)
                {
                    if (!SaveCurrent(false)) e.Cancel = true;
                }
                else if (r == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
            // Called last so other FormClosing handlers still see the Cancel value set above.
            base.OnFormClosing(e);
        }

        // ------------------------------------------------------------------
        // Helpers
        // ------------------------------------------------------------------
        private bool ConfirmDiscardChanges()
        {
            // Returns true when the caller may go on replacing the image: nothing unsaved, the
            // user chose No, or a Yes save succeeded.
            if (!_dirty) return true;
            var r = MessageBox.Show(this, "当前图片有未保存的更改，是否保存？", "裁纸刀",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            // A failed or cancelled save returns false, so the pending open or drop is abandoned.
            if (r == DialogResult.Yes) return SaveCurrent(false);
            return r == DialogResult.No;
        }

        private void ShowAbout()
        {
            MessageBox.Show(this,
                "裁纸刀 - 轻量图片裁剪工具\n\n" +
                "· 将图片拖入窗口，或使用「文件 → 打开」\n" +
                "· 拖拽框选裁剪区域，拖动边缘/角点调整\n" +
                "· 选区与裁剪均可撤销（Ctrl+Z）\n" +
                "· Ctrl+滚轮 缩放，双击适应窗口\n\n" +
                ".NET Framework " + Environment.Version.ToString(2),
                "关于 裁纸刀", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void UpdateTitle()
        {
            string name = string.IsNullOrEmpty(_sourcePath)
                ? "未命名"
                : Path.GetFileName(_sourcePath);
            // An asterisk after the name marks unsaved changes, e.g. "裁纸刀 - photo.png *".
            Text = "裁纸刀 - " + name + (_dirty ? " *" : "");
        }

        private void UpdateStatus()
        {
            // With no image, shape and zoom are blanked, since they only mean something relative
            // to a loaded picture.
            if (_image == null)
            {
                lblImageSize.Text = "未加载图片";
                lblSelection.Text = "选区: 无";
                lblShape.Text = "";
                lblZoom.Text = "";
                return;
            }

            lblImageSize.Text = "尺寸: " + _image.Width + " × " + _image.Height;

            // The selection uses the same floor/ceiling rounding as Crop, but without clamping to
            // the image bounds.
            if (canvas.HasSelection)
            {
                RectangleF s = canvas.Selection;
                int x = (int)Math.Floor(s.X);
                int y = (int)Math.Floor(s.Y);
                // Width comes from the rounded edges, not the raw width: X 10.4 and Right 50.2
                // show as X 10 with width 41.
                int w = (int)Math.Ceiling(s.Right) - x;
                int h = (int)Math.Ceiling(s.Bottom) - y;
                lblSelection.Text = "选区: X " + x + ", Y " + y + ", " + w + " × " + h;
            }
            else
            {
                lblSelection.Text = "选区: 无";
            }

            lblShape.Text = "形状: " + ShapeName(canvas.Shape);
            lblZoom.Text = (int)Math.Round(canvas.Zoom * 100f) + "%";
        }

        private void UpdateCommandStates()
        {
            bool hasImage = _image != null;
            // Saving with the crop checkbox on needs a selection, the same check SaveCurrent
            // makes, so the buttons turn off instead of failing on click.
            bool canSave = hasImage && (!chkSaveSelBox.Checked || canvas.HasSelection);
            btnSave.Enabled = canSave;
            btnSaveAs.Enabled = canSave;
            btnCrop.Enabled = hasImage;
            btnFit.Enabled = hasImage;
            comboZoom.Enabled = hasImage;
            miSave.Enabled = canSave;
            miSaveAs.Enabled = canSave;
            miCrop.Enabled = hasImage;
            miSelectAll.Enabled = hasImage;
            miClearSel.Enabled = hasImage;
            miFit.Enabled = hasImage;
            miZoomIn.Enabled = hasImage;
            miZoomOut.Enabled = hasImage;
            btnUndo.Enabled = _undoHistory.Count > 0;
            miUndo.Enabled = _undoHistory.Count > 0;
            miShape.Enabled = hasImage;
            chkSaveSelHost.Enabled = hasImage;
            UpdateShapeUI();
        }

        private void SetMessage(string msg)
        {
            lblMessage.Text = msg;
            // Stopping before starting restarts the 3-second countdown, so each new message gets
            // its full display time.
            _msgTimer.Stop();
            _msgTimer.Start();
        }

        private void OnMsgTimerTick(object sender, EventArgs e)
        {
            // Stopping here makes the timer one-shot; it runs again only after the next
            // SetMessage.
            _msgTimer.Stop();
            lblMessage.Text = "";
        }

        private void DisposeImageResources()
        {
            // Releases the working bitmap and every bitmap held by undo entries; called from
            // Dispose.
            if (_image != null) { _image.Dispose(); _image = null; }
            foreach (var entry in _undoHistory)
                if (entry.Image != null) entry.Image.Dispose();
            _undoHistory.Clear();
        }

        private static int ClampInt(int v, int min, int max)
        {
            // Returns min for values below it and max for values above, e.g. ClampInt(-3, 0, 100)
            // is 0 and ClampInt(140, 0, 100) is 100.
            return v < min ? min : (v > max ? max : v);
        }

        private static string ShapeName(CropShape shape)
        {
            // Rectangle and any other value fall to the default label.
            switch (shape)
            {
                case CropShape.RoundedRectangle: return "圆角矩形";
                case CropShape.Ellipse: return "椭圆";
                case CropShape.Triangle: return "三角形";
                default: return "矩形";
            }
        }

        private void UpdateShapeUI()
        {
            miShapeRect.Checked = canvas.Shape == CropShape.Rectangle;
            miShapeRound.Checked = canvas.Shape == CropShape.RoundedRectangle;
            miShapeEllipse.Checked = canvas.Shape == CropShape.Ellipse;
            miShapeTriangle.Checked = canvas.Shape == CropShape.Triangle;

            // Sync radius textbox availability with shape
            bool showRadius = _image != null && canvas.Shape == CropShape.RoundedRectangle;
            // The radius input is enabled only for the rounded rectangle with an image loaded; for
            // other shapes it stays disabled and its text is left as is.
            lblRadius.Enabled = showRadius;
            txtRadius.Enabled = showRadius;
            // Refreshing the text here shows any radius the canvas holds after a shape switch.
            if (showRadius)
                txtRadius.Text = ((int)Math.Round(canvas.CornerRadius)).ToString();
        }

        /// <summary>
        /// Zeros the alpha channel of pixels outside the given shape boundary.
        /// </summary>
        private static void ApplyShapeAlpha(Bitmap bmp, CropShape shape, float radius)
        {
            // A same-sized ARGB mask is drawn with the shape in opaque white; its alpha channel
            // then scales the crop's alpha pixel by pixel.
            using (var temp = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(temp))
                {
                    // Transparent clearing gives alpha 0 outside the shape, and antialiasing gives
                    // partial alpha on edge pixels, for a soft rather than jagged edge.
                    g.Clear(Color.Transparent);
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    // The path is built over the full bitmap, so the shape touches the edges of
                    // the cropped image.
                    using (var path = CropPathBuilder.Build(
                        new RectangleF(0, 0, bmp.Width, bmp.Height), shape, radius))
                    using (var brush = new SolidBrush(Color.White))
                    {
                        g.FillPath(brush, path);
                    }
                }

                var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                // Both bitmaps are locked as 32bpp ARGB with the same size, so their strides match
                // and one byte count and index serve both buffers.
                var dstData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                var srcData = temp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // In memory each 32bpp ARGB pixel is stored as B, G, R, A, so the alpha byte
                    // sits at offset 3, 7, 11, and so on; a 32-bit row never needs padding.
                    int bytes = dstData.Stride * bmp.Height;
                    var dstBuf = new byte[bytes];
                    var srcBuf = new byte[bytes];
                    Marshal.Copy(dstData.Scan0, dstBuf, 0, bytes);
                    Marshal.Copy(srcData.Scan0, srcBuf, 0, bytes);

                    // Alpha is scaled by mask alpha / 255, for example 255 × 128 / 255 = 128 on an
                    // edge pixel, and 0 fully outside the shape. The product is at most 65025, so
                    // it fits in int before the division.
                    // For each pixel multiply alpha by shape mask alpha (with AA).
                    for (int i = 3; i < bytes; i += 4)
                        dstBuf[i] = (byte)(dstBuf[i] * srcBuf[i] / 255);

                    // Only alpha bytes were changed; the color bytes are written back as read, so
                    // pixels inside the shape look the same.
                    Marshal.Copy(dstBuf, 0, dstData.Scan0, bytes);
                }
                finally
                {
                    // Both locks are released even if a copy throws, so neither bitmap is left
                    // locked.
                    bmp.UnlockBits(dstData);
                    temp.UnlockBits(srcData);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the working image and all undo bitmaps before the designer's components
                // and the base form.
                DisposeImageResources();
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
