/*
 * Collects the options for inserting a drawing frame: a scale, a cell library path picked through
 * a file dialog, and a checkbox for the stage text. The public fields are both defaults and
 * results. The constructor reads them to fill the controls, and the OK handler writes them back
 * only after both inputs pass validation. Read them only when ShowDialog returns OK.
 */
using System.IO;
using System.Windows.Forms;
using Bentley.MstnPlatformNET.WinForms;

namespace NorreNex.Dialog
{
    /// <summary>
    /// 插入图框：选择比例、图框单元库和阶段语言
    /// </summary>
    class DlgInsertPicFrame : Adapter
    {
        /// <summary>
        /// 图框比例
        /// </summary>
        public double m_dScale = 1;

        /// <summary>
        /// 图框单元库（*.cel）路径
        /// </summary>
        public string m_strSelectFile;

        /// <summary>
        /// 为true时阶段标签填写"施工图"
        /// </summary>
        public bool englishOrChinese = true;

        public DlgInsertPicFrame()
        {
            TextBox txtScale = DialogLayout.AddTextRow(this, "比例 1:", m_dScale.ToString());
            TextBox txtFile = DialogLayout.AddTextRow(this, "图框单元库", "");
            // Shrinks the path box from 260 to 225, so it ends at 340. The 30-wide browse button
            // then starts at 345 and ends at 375, the same right edge as the other rows.
            txtFile.Width -= 35;
            Button btnBrowse = new Button { Text = "...", Left = txtFile.Right + 5, Top = txtFile.Top, Width = 30 };
            btnBrowse.Click += (s, e) =>
            {
                OpenFileDialog dlg = new OpenFileDialog { Filter = "单元库(*.cel)|*.cel" };
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    txtFile.Text = dlg.FileName;
                }
            };
            Controls.Add(btnBrowse);
            CheckBox chkStage = new CheckBox { Text = "阶段填写\"施工图\"", Checked = englishOrChinese };
            DialogLayout.AddRow(this, chkStage);
            DialogLayout.AddButtons(this, "插入图框").Click += (s, e) =>
            {
                double scale;
                // Text that is not a number, zero and negative values are rejected, for example
                // "abc", "0" or "-2". The warning is shown and the dialog stays open.
                if (!double.TryParse(txtScale.Text, out scale) || scale <= 0)
                {
                    MessageBox.Show("请输入正确的比例！", PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // A path that does not exist, including an empty box, also keeps the dialog open.
                if (!File.Exists(txtFile.Text))
                {
                    MessageBox.Show("请选择图框单元库！", PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                m_dScale = scale;
                m_strSelectFile = txtFile.Text;
                englishOrChinese = chkStage.Checked;
                DialogResult = DialogResult.OK;
            };
        }
    }
}
