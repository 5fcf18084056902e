using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace Check4Trick.Tests
{
    /// <summary>Plays the user's mouse and keys into shown controls, as the window system would.</summary>
    internal static class WinFormsInput
    {
        public static void Call(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] {e.GetType()}, null)
                   .Invoke(control, new object[] {e});
            Application.DoEvents();
        }

        public static void Click(GridControlBase grid, int row, int col, int clicks = 1)
        {
            Point p = CellPoint(grid, row, col);
            Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            Call(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            if (clicks == 2)
                Call(grid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0));
        }

        public static void PressKey(Control control, Keys key)
        {
            Call(control, "OnKeyDown", new KeyEventArgs(key));
        }

        /// <summary>A point inside the grid's cell, found the way the grid itself hit-tests.</summary>
        private static Point CellPoint(GridControlBase grid, int row, int col)
        {
            for (int y = 0; y < grid.ClientSize.Height; y += 2)
                for (int x = 0; x < grid.ClientSize.Width; x += 2)
                {
                    int r, c;
                    if (grid.PointToRowCol(new Point(x, y), out r, out c) && r == row && c == col)
                        return new Point(x + 6, y + 3);
                }
            throw new ArgumentException("cell " + row + "," + col + " is not shown");
        }

        /// <summary>
        /// Runs the action while a timer answers each modal form that it shows, as the user would: a
        /// form other than a message box is worked by <paramref name="work"/> if it is given, the rest
        /// get <paramref name="reply"/>, and their captions are returned.
        /// </summary>
        public static List<string> Answering(Action action, DialogResult reply = DialogResult.Cancel, Action<Form> work = null)
        {
            var shown = new HashSet<Form>();
            var captions = new List<string>();
            using (var timer = new Timer {Interval = 50})
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal && shown.Add(f)).ToList())
                        if (work != null && form.GetType().Name != "MessageBoxForm")
                            work(form);
                        else
                        {
                            captions.Add(form.Text);
                            form.DialogResult = reply;
                        }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        public static void WaitFor(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end;)
                Application.DoEvents();
        }
    }
}
