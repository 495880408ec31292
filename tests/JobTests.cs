/*
 * Drives Form1 as a user would and checks the results. Each test shows a form, usually with a
 * generated image, then clicks menu items and toolbar buttons, presses keys or invokes private
 * handlers by name. It then checks the title bar, the status labels and the canvas. The title ends
 * in " *" while there are unsaved changes. Pump keeps the message loop running in real time, so
 * timer-driven status clearing can be observed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static PaperCutter.TestUi;

namespace PaperCutter
{
    /// <summary>
    /// One short test a job of the program, through Form1's menus, keys and canvas.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_ShowsUntitledWindow_AndExitClosesIt()
        {
            // Not wrapped in using, because clicking miExit is expected to dispose the form
            // itself.
            Form1 form = ShowForm();
            Assert.Equal("裁纸刀 - 未命名", form.Text);
            Assert.Equal("未加载图片", Status(form, "lblImageSize"));

            Get<ToolStripMenuItem>(form, "miExit").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Open_ShowsTheImageFitted()
        {
            using (Form1 form = ShowWithImage("a.png", 200, 100))
            {
                Assert.Equal("裁纸刀 - a.png", form.Text);
                Assert.Equal("尺寸: 200 × 100", Status(form, "lblImageSize"));
                Assert.Equal("已打开: a.png", Status(form, "lblMessage"));
                ImageCanvas canvas = Canvas(form);
                Assert.True(canvas.FitMode);
                // Fit mode takes the smaller of the two client-to-image ratios, so the whole image
                // shows; a 600 × 400 client with this 200 × 100 image gives min(3, 4) = 3.
                Assert.Equal(Math.Min(canvas.ClientSize.Width / 200f, canvas.ClientSize.Height / 100f), canvas.Zoom, 3);
            }
        }

        [Fact]
        public void DragDrop_OpensTheFirstImageFile_AndRefusesOtherFiles()
        {
            using (Form1 form = ShowForm())
            {
                string image = WriteImage("b.png", 30, 20);
                string text = Path.ChangeExtension(image, ".txt");
                File.WriteAllText(text, "no image");

                // The only file dropped is a .txt file, so drag-enter must leave Effect at None.
                var refused = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { text }),
                    0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                Call(form, "OnDragEnter", form, refused);
                Assert.Equal(DragDropEffects.None, refused.Effect);

                // The text file comes first in the list, so the drop must skip it and open b.png.
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { text, image }),
                    0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
                Call(form, "OnDragDrop", form, drop);
                Assert.Equal("裁纸刀 - b.png", form.Text);
            }
        }

        [Fact]
        public void MouseSelection_DrawsMovesAndResizes_AndMarksTheImageChanged()
        {
            using (Form1 form = ShowWithImage())
            {
                ImageCanvas canvas = Canvas(form);
                Point c = Centre(canvas);
                float zoom = canvas.Zoom;

                // Dragged 60 by 30 screen pixels from the centre; the selection is kept in image
                // pixels, so its size is 60 / zoom by 30 / zoom.
                Drag(canvas, c, Offset(c, 60, 30));
                Assert.Equal(60 / zoom, canvas.Selection.Width, 2);
                Assert.Equal(30 / zoom, canvas.Selection.Height, 2);
                Assert.StartsWith("选区: X ", Status(form, "lblSelection"));
                // Drawing a selection alone already marks the document as changed.
                Assert.EndsWith(" *", form.Text);

                float x = canvas.Selection.X;
                // This drag starts inside the selection, so it moves it 20 screen pixels right and
                // leaves the width unchanged.
                Drag(canvas, Offset(c, 30, 15), Offset(c, 50, 15));
                Assert.Equal(x + 20 / zoom, canvas.Selection.X, 2);
                Assert.Equal(60 / zoom, canvas.Selection.Width, 2);

                // The bottom-right corner is now 80, 30 from the centre.
                Drag(canvas, Offset(c, 80, 30), Offset(c, 100, 50));
                // Grabbing the corner resizes from 60 × 30 to 80 × 50 screen pixels rather than
                // moving.
                Assert.Equal(80 / zoom, canvas.Selection.Width, 2);
                Assert.Equal(50 / zoom, canvas.Selection.Height, 2);
            }
        }

        [Fact]
        public void SelectAll_AndEscapeClears()
        {
            using (Form1 form = ShowWithImage("a.png", 200, 100))
            {
                ImageCanvas canvas = Canvas(form);
                Get<ToolStripMenuItem>(form, "miSelectAll").PerformClick();
                // Select all covers the whole image in image coordinates, whatever the zoom.
                Assert.Equal(new RectangleF(0, 0, 200, 100), canvas.Selection);
                Assert.Equal("选区: X 0, Y 0, 200 × 100", Status(form, "lblSelection"));

                PressKey(form, Keys.Escape);
                Assert.False(canvas.HasSelection);
                Assert.Equal("选区: 无", Status(form, "lblSelection"));
            }
        }

        [Fact]
        public void Shape_FollowsNumberKeysAndMenu()
        {
            using (Form1 form = ShowWithImage())
            {
                // Key 3 picks the ellipse; the shape menu items are checked one at a time, so the
                // rectangle entry loses its check.
                PressKey(form, Keys.D3);
                Assert.Equal(CropShape.Ellipse, Canvas(form).Shape);
                Assert.True(Get<ToolStripMenuItem>(form, "miShapeEllipse").Checked);
                Assert.False(Get<ToolStripMenuItem>(form, "miShapeRect").Checked);
                Assert.Equal("形状: 椭圆", Status(form, "lblShape"));

                Get<ToolStripMenuItem>(form, "miShapeTriangle").PerformClick();
                Assert.Equal(CropShape.Triangle, Canvas(form).Shape);
                Assert.Equal("形状: 三角形", Status(form, "lblShape"));
            }
        }

        [Fact]
        public void CornerRadius_IsLiveOnlyForRoundedRectangle_AndTakesDigitsOnEnter()
        {
            using (Form1 form = ShowWithImage())
            {
                var radius = Get<ToolStripTextBox>(form, "txtRadius");
                // The radius box stays disabled until key 2 selects the rounded rectangle.
                Assert.False(radius.Enabled);

                PressKey(form, Keys.D2);
                Assert.True(radius.Enabled);
                var letter = new KeyPressEventArgs('a');
                // The key-press handler is called directly; marking a letter as handled means it
                // is rejected.
                Call(form, "OnRadiusTextBoxKeyPress", radius.TextBox, letter);
                Assert.True(letter.Handled);

                radius.Text = "45";
                // Enter applies the box text as the canvas corner radius.
                Call(form, "OnRadiusTextBoxKeyDown", radius.TextBox, new KeyEventArgs(Keys.Enter));
                Assert.Equal(45f, Canvas(form).CornerRadius);
            }
        }

        [Fact]
        public void Crop_CutsTheImageToTheSelection_OrAsksForOne()
        {
            using (Form1 form = ShowWithImage())
            {
                var crop = Get<ToolStripMenuItem>(form, "miCrop");
                // Crop without a selection posts a prompt in the message label.
                crop.PerformClick();
                Assert.Equal("请先在图片上框选裁剪区域", Status(form, "lblMessage"));

                // X of 10.4 gives a width of 21: the crop is widened to whole pixels, so 10.4 to
                // 30.4 covers columns 10 through 30.
                Canvas(form).SetSelection(new RectangleF(10.4f, 10, 20, 15));
                crop.PerformClick();
                Assert.Equal("尺寸: 21 × 15", Status(form, "lblImageSize"));
                Assert.Equal("裁剪完成: 21 × 15", Status(form, "lblMessage"));
                // After a crop the selection is gone and the view is back in fit mode.
                Assert.False(Canvas(form).HasSelection);
                Assert.True(Canvas(form).FitMode);
            }
        }

        [Fact]
        public void Undo_BringsBackTheImageAndTheSelectionItWasCutFrom()
        {
            using (Form1 form = ShowWithImage("a.png", 200, 100))
            {
                ImageCanvas canvas = Canvas(form);
                var cut = new RectangleF(10, 10, 20, 15);
                canvas.SetSelection(cut);
                // The toolbar button crops just as the miCrop menu item does.
                Get<ToolStripButton>(form, "btnCrop").PerformClick();

                Get<ToolStripButton>(form, "btnUndo").PerformClick();
                // One undo restores the full 200-pixel image and the selection it was cut from.
                // With the only step spent, the undo button turns disabled.
                Assert.Equal(200, canvas.Image.Width);
                Assert.Equal(cut, canvas.Selection);
                Assert.Equal("已撤销", Status(form, "lblMessage"));
                Assert.False(Get<ToolStripButton>(form, "btnUndo").Enabled);
            }
        }

        [Fact]
        public void Save_WritesAnOpenedFileBack_AndAShapedCutAsPng_AndClearsTheUnsavedMark()
        {
            // No using: the final Close must dispose the form without prompting, because
            // everything has been saved.
            Form1 form = ShowWithImage("c.jpg", 200, 100);
            string jpg = Get<string>(form, "_sourcePath");
            Canvas(form).SetSelection(new RectangleF(0, 0, 50, 40));
            Get<ToolStripMenuItem>(form, "miCrop").PerformClick();
            Assert.Equal("裁纸刀 - c.jpg *", form.Text);
            // A rectangle crop of an opened JPEG is written back to the same path, and the unsaved
            // mark clears.
            Get<ToolStripMenuItem>(form, "miSave").PerformClick();
            using (var saved = new Bitmap(jpg)) Assert.Equal(new Size(50, 40), saved.Size);
            Assert.Equal("裁纸刀 - c.jpg", form.Text);

            // After an ellipse cut, saving writes a PNG beside the source that keeps the
            // transparent corner, and the title takes the new name.
            PressKey(form, Keys.D3);
            Canvas(form).SetSelection(new RectangleF(0, 0, 30, 20));
            Get<ToolStripMenuItem>(form, "miCrop").PerformClick();
            Get<ToolStripButton>(form, "btnSave").PerformClick();
            string png = Path.ChangeExtension(jpg, ".png");
            using (var saved = new Bitmap(png)) Assert.Equal(0, saved.GetPixel(0, 0).A);
            Assert.Equal("裁纸刀 - c.png", form.Text);
            // Saved, so closing asks nothing.
            form.Close();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SaveSelection_IsDisabledWithoutASelection()
        {
            using (Form1 form = ShowWithImage())
            {
                // With only the selection to be saved, the save commands need a selection; select
                // all enables them again.
                Get<CheckBox>(form, "chkSaveSelBox").Checked = true;
                Assert.False(Get<ToolStripMenuItem>(form, "miSave").Enabled);
                Assert.False(Get<ToolStripButton>(form, "btnSaveAs").Enabled);

                Canvas(form).SelectAll();
                Assert.True(Get<ToolStripMenuItem>(form, "miSave").Enabled);
            }
        }

        [Fact]
        public void Zoom_MenuListAndFit_AndTheStatusFollows()
        {
            using (Form1 form = ShowWithImage())
            {
                ImageCanvas canvas = Canvas(form);
                var combo = Get<ToolStripComboBox>(form, "comboZoom");
                float fit = canvas.Zoom;

                Get<ToolStripMenuItem>(form, "miZoomIn").PerformClick();
                // Zoom in multiplies the fitted zoom by 1.25 and leaves fit mode; the status shows
                // the rounded percent, for example a fit of 0.6 gives 75%.
                Assert.Equal(fit * 1.25f, canvas.Zoom, 4);
                Assert.False(canvas.FitMode);
                Assert.Equal((int)Math.Round(fit * 125f) + "%", Status(form, "lblZoom"));

                // Index 4 of the zoom list is 100%, and index 0 is the fit entry.
                combo.SelectedIndex = 4;
                Assert.Equal(1f, canvas.Zoom);
                Assert.Equal("100%", Status(form, "lblZoom"));
                // Zoom out from 100% divides by 1.25, giving 80%. That value is not in the list,
                // so the combo box shows no entry.
                Get<ToolStripMenuItem>(form, "miZoomOut").PerformClick();
                Assert.Equal("80%", Status(form, "lblZoom"));
                Assert.Equal(-1, combo.SelectedIndex);

                Get<ToolStripMenuItem>(form, "miFit").PerformClick();
                Assert.True(canvas.FitMode);
                Assert.Equal(0, combo.SelectedIndex);
            }
        }

        [Fact]
        public void StatusMessage_ClearsThreeSecondsAfterTheLatest()
        {
            using (Form1 form = ShowWithImage("a.png"))
            {
                // The crop prompt is posted 2 s after the open message and is still shown at 3.8
                // s, after the first message's three seconds have run out. So each new message
                // restarts the clock, and the prompt is gone by 5.6 s.
                Pump(2000);
                Get<ToolStripMenuItem>(form, "miCrop").PerformClick();
                Pump(1800);
                Assert.Equal("请先在图片上框选裁剪区域", Status(form, "lblMessage"));
                Pump(1800);
                Assert.Equal("", Status(form, "lblMessage"));
            }
        }

        private static void Pump(int milliseconds)
        {
            // Wall-clock wait in 20 ms steps that processes queued window messages, so WinForms
            // timers fire meanwhile; the wait can run slightly over.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
