/*
 * Locate command that lets the user pick a frame cell and opens the property dialog for it. Start
 * sets the command name and prompt. Accept rejects anything other than a cell with tags, derives
 * the index code from the active file name and finds the matching PIMS record. It returns the host
 * to its default command before showing the dialog or a warning.
 */
using Bentley.Interop.MicroStationDGN;
using PimsWebReference;
using PimsWebReference.ServiceXml;

namespace NorreNex
{
    /// <summary>
    /// 修改图框属性：选择图纸中带标签的图框单元，编辑其标签和PIMS图纸属性
    /// </summary>
    class ModifyFramePropTool : ILocateCommandEvents
    {
        private Application app = Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;

        public void Start()
        {
            app.ShowCommand("修改图框属性");
            app.ShowPrompt("请选择图框。");
        }

        public void Accept(Element element, ref Point3d point, View view)
        {
            // 与选择图框单元时（Program.CellEle_DoubleClick）相同：只处理带标签的单元
            if (!element.IsCellElement() || !element.HasAnyTags)
            {
                app.ShowPrompt("请选择带标签的图框。");
                return;
            }
            string fileName = app.ActiveDesignFile.Name;
            // 文件名去掉末尾5个字符（"◎.dgn"）即为检索号
            fileName = fileName.Remove(fileName.Length - 5, 5);
            PimsXmlModel docModel = PimsService.GetAllDataXml(false).GetItemFromIndexCode(fileName);
            app.CommandState.StartDefaultCommand();
            if (docModel != null)
            {
                new Dialog.DlgModifyProperty(element, docModel).ShowDialog();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("未找到当前图纸对应的节点！", SysMsg.TYPE_WARNING, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        public void Cleanup()
        {
        }
    }
}
