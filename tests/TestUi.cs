using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// One X display and one Windows Forms message queue: the forms are tested one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PaperCutter
{
    /// <summary>
    /// Drives Form1 as the program builds it: its private controls and handlers are reached by
    /// name, since the tests may open no dialog that nobody is there to close.
    /// </summary>
    internal static class TestUi
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static |
            BindingFlags.Public | BindingFlags.NonPublic;

        public static Form1 ShowForm()
        {
            var form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Members).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, Members, null,
                    Array.ConvertAll(args, a => a.GetType()), null);
                if (m != null) return m.Invoke(target, args);
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        /// <summary>
        /// Writes an opaque image of the given size, in the format its extension names, to a new
        /// temp folder.
        /// </summary>
        public static string WriteImage(string name, int width, int height)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(path, name.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
            }
            return path;
        }

        public static Form1 ShowWithImage(string name = "a.png", int width = 200, int height = 100)
        {
            Form1 form = ShowForm();
            Call(form, "LoadImageFile", WriteImage(name, width, height));
            return form;
        }

        public static ImageCanvas Canvas(Form1 form)
        {
            return Get<ImageCanvas>(form, "canvas");
        }

        public static string Status(Form1 form, string label)
        {
            return Get<ToolStripStatusLabel>(form, label).Text;
        }

        /// <summary>
        /// A left-button drag through the canvas's own handlers, in client coordinates.
        /// </summary>
        public static void Drag(ImageCanvas canvas, Point from, Point to)
        {
            Call(canvas, "OnMouseDown", Mouse(from));
            Call(canvas, "OnMouseMove", Mouse(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2)));
            Call(canvas, "OnMouseMove", Mouse(to));
            Call(canvas, "OnMouseUp", Mouse(to));
        }

        public static MouseEventArgs Mouse(Point p)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
        }

        public static Point Centre(ImageCanvas canvas)
        {
            return new Point(canvas.ClientSize.Width / 2, canvas.ClientSize.Height / 2);
        }

        public static Point Offset(Point p, int dx, int dy)
        {
            return new Point(p.X + dx, p.Y + dy);
        }

        public static void PressKey(Form1 form, Keys key)
        {
            Call(form, "OnFormKeyDown", form, new KeyEventArgs(key));
        }
    }
}
