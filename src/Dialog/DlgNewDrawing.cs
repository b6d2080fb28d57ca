/*
 * Registers a new drawing under a PIMS volume and uploads its first file. The OK handler runs in a
 * fixed order: check the name and specialty code, save the drawing attributes to get a new ID,
 * look up the index code in reloaded data, copy the seed file to a local path named after that
 * code, save it as a document tied to the ID, then delete the local copy. Each failure shows a
 * message and keeps the dialog open. NewDoc is set only when every step succeeds.
 */
using System.IO;
using System.Windows.Forms;
using NorreNex.ViewModel.Model;
using NorreNex.WebInterface;
using PimsWebReference;

namespace NorreNex.Dialog
{
    /// <summary>
    /// 新建单个图纸：在PIMS图册下登记图纸，由种子文件建图纸文件"检索号◎.dgn"并作为文档上传到服务器
    /// </summary>
    class DlgNewDrawing : Form
    {
        public DlgNewDrawing(ProFolTreeModel volumeFolder)
        {
            TextBox txtName = DialogLayout.AddTextRow(this, "图纸名称", "");
            TextBox txtSpecCode = DialogLayout.AddTextRow(this, "专业代码", "");
            TextBox txtMiniCode = DialogLayout.AddTextRow(this, "小号", "");
            DialogLayout.AddButtons(this, "新建图纸 - " + volumeFolder.PimsDgnInfo.ItemText).Click += (s, e) =>
            {
                // Name and specialty code are required; the small number may be empty.
                if (txtName.Text.Trim() == "" || txtSpecCode.Text.Trim() == "")
                {
                    MessageBox.Show("请填写图纸名称和专业代码！", PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // 与批量新建相同：先在PIMS登记图纸，再上传文档并关联图纸ID，成功后删除本地文件
                string msg = "";
                ServiceXml.SaveDrawingAttrXml xml = PimsService.SaveDrawingAttrXml("", "", volumeFolder.PimsDgnInfo.ID, "", SysUtils.getUTF8Code(txtName.Text.Trim()), txtSpecCode.Text.Trim(), txtMiniCode.Text.Trim());
                if (!xml.ShowIsSuccess(ref msg))
                {
                    MessageBox.Show(msg, PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                string strId = xml.GetDrawingID();
                // The file name is the index code followed by "◎.dgn", so code K01 gives
                // "K01◎.dgn". ModifyFramePropTool strips these last five characters to get the
                // code back.
                string fileName = PimsService.GetAllDataXml(true).GetItemFromID(strId).IndexCode + "◎.dgn";
                string fullName = DocumentUtils.GetCombinePath(CurrUser.UserWksPath, volumeFolder.FolderIndex, 0, fileName);
                // Creates the target folder if it is missing; the copy then overwrites any file
                // already at that path.
                Directory.CreateDirectory(Path.GetDirectoryName(fullName));
                File.Copy(PIMSApp.GetSeedFileFullPath(), fullName, true);
                DocModel newDoc = new DocModel();
                if (!DocumentController.SaveDocAndDetail(fullName, volumeFolder, fileName, "", fileName, ref newDoc, strId))
                {
                    MessageBox.Show("新建图纸文档失败！", PIMSApp.MESSAGE_TYPE_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                SysUtils.DeleteFile(fullName);
                NewDoc = newDoc;
                DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// 新建的文档
        /// </summary>
        public DocModel NewDoc { get; private set; }
    }
}
