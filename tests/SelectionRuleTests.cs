/*
 * Checks the rules that selection and crop rest on, through a shown Form1 and its canvas. The
 * rules covered are: which actions push undo entries, how an edge dragged past the opposite one
 * flips the rectangle, and that a double-click leaves the selection in place. They also cover the
 * zoom limits, how crop clamps a selection that lies partly or wholly off the image, and how deep
 * the undo history goes.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static PaperCutter.TestUi;

namespace PaperCutter
{
    /// <summary>
    /// The rules that selection, undo, zoom and crop rest on: which changes make an undo entry,
    /// how a drag maps to image pixels, and the limits.
    /// </summary>
    public class SelectionRuleTests
    {
        [Fact]
        public void EachChangingDrag_IsOneUndoStep_AndNothingElseIs()
        {
            using (Form1 form = ShowWithImage())
            {
                ImageCanvas canvas = Canvas(form);
                // Neither makes an undo entry: the three undos below empty the history.
                canvas.SelectAll();
                canvas.ClearSelection();
                Point c = Centre(canvas);
                Drag(canvas, c, Offset(c, 40, 20));
                RectangleF drawn = canvas.Selection;
                // Starts inside the drawn selection, so this drag moves it 20 screen pixels right
                // and becomes the second undo entry.
                Drag(canvas, Offset(c, 10, 10), Offset(c, 30, 10));
                RectangleF moved = canvas.Selection;
                // A click inside moves nothing; a click outside clears the selection.
                Drag(canvas, Offset(c, 30, 10), Offset(c, 30, 10));
                Drag(canvas, Offset(c, -50, -30), Offset(c, -50, -30));
                Assert.False(canvas.HasSelection);

                var undo = Get<ToolStripMenuItem>(form, "miUndo");
                // Undo steps back one entry at a time: first the clearing click, then the move,
                // then the drawing, which leaves no selection.
                undo.PerformClick();
                Assert.Equal(moved, canvas.Selection);
                undo.PerformClick();
                Assert.Equal(drawn, canvas.Selection);
                // CommittedSelection is restored along with the selection.
                Assert.Equal(drawn, canvas.CommittedSelection);
                undo.PerformClick();
                Assert.False(canvas.HasSelection);
                Assert.False(undo.Enabled);
            }
        }

        [Fact]
        public void AnEdgeDraggedPastItsOpposite_TurnsTheSelectionOver()
        {
            using (Form1 form = ShowWithImage())
            {
                ImageCanvas canvas = Canvas(form);
                Point c = Centre(canvas);
                Drag(canvas, c, Offset(c, 40, 20));
                float right = canvas.Selection.Right;

                // The left edge, at mid-height, dragged 60 pixels right: 20 past the right edge.
                Drag(canvas, Offset(c, 0, 10), Offset(c, 60, 10));
                // Flipped: the old right edge becomes the left edge, and the width is the 20-pixel
                // overshoot in image units.
                Assert.Equal(right, canvas.Selection.Left, 2);
                Assert.Equal(20 / canvas.Zoom, canvas.Selection.Width, 2);
            }
        }

        [Fact]
        public void DoubleClick_FitsTheWindow_WithoutMovingTheSelection()
        {
            using (Form1 form = ShowWithImage())
            {
                ImageCanvas canvas = Canvas(form);
                canvas.SetZoom(0.5f);
                Point c = Centre(canvas);
                Drag(canvas, c, Offset(c, 40, 20));
                RectangleF selection = canvas.Selection;

                // The double-click arrives between mouse-down and mouse-up inside the selection,
                // as a real one does; the mouse-up that follows must not move anything.
                Call(canvas, "OnMouseDown", Mouse(Offset(c, 10, 10)));
                Call(canvas, "OnDoubleClick", System.EventArgs.Empty);
                Call(canvas, "OnMouseUp", Mouse(Offset(c, 10, 10)));
                Assert.True(canvas.FitMode);
                Assert.Equal(selection, canvas.Selection);
            }
        }

        [Fact]
        public void Zoom_IsHeldBetween5And1600Percent()
        {
            using (Form1 form = ShowWithImage())
            {
                ImageCanvas canvas = Canvas(form);
                // 15 × 1.25 would be 18.75, so it is capped at 16; below, 0.06 / 1.25 is 0.048,
                // which is raised to 0.05.
                canvas.SetZoom(15f);
                canvas.ZoomIn();
                Assert.Equal(16f, canvas.Zoom);
                canvas.SetZoom(0.06f);
                canvas.ZoomOut();
                Assert.Equal(0.05f, canvas.Zoom);
            }
        }

        [Fact]
        public void Crop_ClampsTheSelectionToTheImage_AndRefusesOneOutsideIt()
        {
            using (Form1 form = ShowWithImage("a.png", 200, 100))
            {
                ImageCanvas canvas = Canvas(form);
                // This rectangle lies wholly right of the 200-wide image, so the clamped area is
                // empty and crop refuses with a message.
                canvas.SetSelection(new RectangleF(300, 10, 20, 20));
                Get<ToolStripMenuItem>(form, "miCrop").PerformClick();
                Assert.Equal("裁剪区域为空", Status(form, "lblMessage"));

                // Clamping moves the corner from −10,−10 to 0,0, so the 40 × 30 rectangle keeps 30
                // × 20 pixels.
                canvas.SetSelection(new RectangleF(-10, -10, 40, 30));
                Get<ToolStripMenuItem>(form, "miCrop").PerformClick();
                Assert.Equal(new Size(30, 20), canvas.Image.Size);
            }
        }

        [Fact]
        public void Undo_KeepsTheLatest20Steps()
        {
            using (Form1 form = ShowWithImage("a.png", 100, 100))
            {
                ImageCanvas canvas = Canvas(form);
                // 21 crops shrink the image from 100 down to 79. The history keeps only 20 steps,
                // so the first crop, 100 to 99, is lost, and 20 undos end at width 99.
                for (int i = 0; i < 21; i++)
                {
                    canvas.SetSelection(new RectangleF(0, 0, 99 - i, 99 - i));
                    Get<ToolStripMenuItem>(form, "miCrop").PerformClick();
                }
                var undo = Get<ToolStripMenuItem>(form, "miUndo");
                for (int i = 0; i < 20; i++) undo.PerformClick();
                Assert.False(undo.Enabled);
                Assert.Equal(99, canvas.Image.Width);
            }
        }
    }
}
