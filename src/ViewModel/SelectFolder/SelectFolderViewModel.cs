/*
 * Dialog view model for picking a target folder. The tree loads at construction, and a tree
 * selection sets SelectedFolder. The OK and Cancel commands close the dialog by setting
 * DialogResult, which WindowManager turns into the window's result.
 */
using NorreNex.ViewModel.Base;
using NorreNex.ViewModel.Common;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;

namespace NorreNex.ViewModel.SelectFolder
{
    /// <summary>
    /// 选择新建文档的目标文件夹
    /// </summary>
    class SelectFolderViewModel : DocumentOperation
    {
        public SelectFolderViewModel()
        {
            InitProFolTree(ProJShowType.OnlyExpandedSelProject);
        }

        private BaseCommand folderListSelected;
        /// <summary>
        /// 项目树选择文件夹
        /// </summary>
        public BaseCommand tlvFolderList_Selected
        {
            get
            {
                if (folderListSelected == null)
                {
                    // Each command is created once and reused; a parameter that is not a
                    // ProFolTreeModel becomes null and clears the selection.
                    folderListSelected = new BaseCommand(o =>
                    {
                        SelectedFolder = o as ProFolTreeModel;
                    });
                }
                return folderListSelected;
            }
        }

        private BaseCommand sureClick;
        /// <summary>
        /// 确定:必须选中一个文件夹(项目节点没有文件夹ID)
        /// </summary>
        public BaseCommand btnSure_Click
        {
            get
            {
                if (sureClick == null)
                {
                    sureClick = new BaseCommand(o =>
                    {
                        // With no folder selected, or a node without a FolderId, the click does
                        // nothing and the dialog stays open.
                        if (SelectedFolder != null && SelectedFolder.FolderId != null)
                        {
                            DialogResult = true;
                        }
                    });
                }
                return sureClick;
            }
        }

        private BaseCommand closeClick;
        public BaseCommand btnCancel_Click
        {
            get
            {
                if (closeClick == null)
                {
                    closeClick = new BaseCommand(o =>
                    {
                        // False rather than null, so WindowManager treats it as a result and
                        // closes the window.
                        DialogResult = false;
                    });
                }
                return closeClick;
            }
        }
    }
}
