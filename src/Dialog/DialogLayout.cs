/*
 * Stacks WinForms controls in rows from top to bottom and finishes the dialog with OK/Cancel
 * buttons. Each call finds the next free row through NextTop, so rows must be added in display
 * order and the button row must come last, because AddButtons sizes the client area from its own
 * top. Widths assume a 387-pixel client area: a 12-pixel left margin and a 363-pixel row.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorreNex.Dialog
{
    /// <summary>
    /// 对话框布局：控件自上而下逐行排列，底部为确定/取消
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>
        /// 加一行"标签 + 文本框"，返回文本框
        /// </summary>
        public static TextBox AddTextRow(Form form, string label, string text)
        {
            int top = NextTop(form);
            // The label sits 3 pixels lower so its text lines up with the text box. The 100-wide
            // label ends before the box starts at 115.
            form.Controls.Add(new Label { Text = label, Left = 12, Top = top + 3, Width = 100 });
            TextBox box = new TextBox { Text = text, Left = 115, Top = top, Width = 260 };
            form.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// 加一个占满一行的控件
        /// </summary>
        public static void AddRow(Form form, Control control)
        {
            control.Left = 12;
            control.Top = NextTop(form);
            control.Width = 363;
            form.Controls.Add(control);
        }

        /// <summary>
        /// 加确定/取消按钮并设定窗体；确定按钮的Click由调用者处理（校验后设DialogResult.OK）
        /// </summary>
        public static Button AddButtons(Form form, string caption)
        {
            // An extra 6 pixels separate the buttons from the last row. ClientSize below adds 35
            // to this top to leave room for the buttons.
            int top = NextTop(form) + 6;
            Button ok = new Button { Text = "确定", Left = 219, Top = top, Width = 75 };
            Button cancel = new Button { Text = "取消", Left = 300, Top = top, Width = 75, DialogResult = DialogResult.Cancel };
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.Text = caption;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ClientSize = new Size(387, top + 35);
            return ok;
        }

        private static int NextTop(Form form)
        {
            // With no controls the result is 12; if the lowest control ends at 40, the next row
            // starts at 46. Controls added directly to Controls, such as a browse button, are
            // counted too.
            return form.Controls.Cast<Control>().Select(c => c.Bottom + 6).DefaultIfEmpty(12).Max();
        }
    }
}
