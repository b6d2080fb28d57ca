/*
 * Lists the .dgn files in the given folder whose names start with the header, all checked at
 * first, and returns the full paths that are still checked when OK is pressed. OutputPaths stays
 * null on cancel. On OK with nothing checked it is an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NorreNex.Dialog
{
    /// <summary>
    /// 批量新建：在图册目录中勾选要新建图纸的源文件（文件名以"工程代号-图册号"开头的*.dgn）
    /// </summary>
    class DlgNewBatchFiles : Form
    {
        public DlgNewBatchFiles(string outputPath, string header)
        {
            CheckedListBox lstFiles = new CheckedListBox { Height = 200, CheckOnClick = true };
            foreach (FileInfo file in new DirectoryInfo(outputPath).GetFiles("*.dgn"))
            {
                // This StartsWith overload is case-sensitive and uses the current culture.
                if (file.Name.StartsWith(header))
                {
                    lstFiles.Items.Add(file.FullName, true);
                }
            }
            DialogLayout.AddRow(this, new Label { Text = outputPath });
            DialogLayout.AddRow(this, lstFiles);
            DialogLayout.AddButtons(this, "批量新建").Click += (s, e) =>
            {
                OutputPaths = lstFiles.CheckedItems.Cast<string>().ToList();
                DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// 要新建的源文件；取消时为null
        /// </summary>
        public IList<string> OutputPaths { get; private set; }
    }
}
