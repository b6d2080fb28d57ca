/*
 * Shows the folder names in a single-select list. OK closes the dialog only when an item is
 * selected; with nothing selected the click does nothing. SelectedFolderPath reads back the chosen
 * name, or null when nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.MstnPlatformNET.WinForms;

namespace NorreNex.Dialog
{
    /// <summary>
    /// 有多个匹配的项目文件夹时，选择其一
    /// </summary>
    class DlgChooseFolder : Adapter
    {
        private readonly ListBox lstFolders = new ListBox { Height = 160 };

        public DlgChooseFolder(IList<string> folderNames)
        {
            lstFolders.Items.AddRange(folderNames.ToArray<object>());
            DialogLayout.AddRow(this, new Label { Text = "请选择项目文件夹：" });
            DialogLayout.AddRow(this, lstFolders);
            DialogLayout.AddButtons(this, "选择文件夹").Click += (s, e) =>
            {
                if (lstFolders.SelectedItem != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        /// <summary>
        /// 选中的文件夹名
        /// </summary>
        public string SelectedFolderPath
        {
            // The items are the strings passed in, so the cast returns the name unchanged.
            get { return lstFolders.SelectedItem as string; }
        }
    }
}
