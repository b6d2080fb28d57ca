/*
 * Builds one text row for each tag on the chosen frame cell, plus a row for the drawing name held
 * in PIMS. On OK, a changed name is saved to the PIMS service first and the service data is
 * reloaded. Changed tag values are written back to the active model only after that, so a failed
 * save leaves the tags unchanged and the dialog open.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using NorreNex.Models;
using PimsWebReference;
using PimsWebReference.ServiceXml;

namespace NorreNex.Dialog
{
    /// <summary>
    /// 修改图框属性：编辑图框单元的标签和PIMS图纸的名称
    /// </summary>
    class DlgModifyProperty : Form
    {
        public DlgModifyProperty(Element frameCell, PimsXmlModel docModel)
        {
            // Each tag is kept together with its box, so the OK handler can compare the edited
            // text with the tag's current value.
            IDictionary<TagElement, TextBox> tagBoxes = new Dictionary<TagElement, TextBox>();
            foreach (TagElement tag in frameCell.GetTags())
            {
                string desc;
                // The tag definition name is upper-cased before the lookup in TagName.KeyValue. An
                // unknown tag uses its own definition name as the label.
                if (!TagName.KeyValue.TryGetValue(tag.TagDefinitionName.ToUpper(), out desc))
                {
                    desc = tag.TagDefinitionName;
                }
                tagBoxes.Add(tag, DialogLayout.AddTextRow(this, desc, tag.Value.ToString()));
            }
            TextBox txtName = DialogLayout.AddTextRow(this, "图纸名称", docModel.Name);
            DialogLayout.AddButtons(this, "图框属性 - " + docModel.IndexCode).Click += (s, e) =>
            {
                // 名称有改动时先保存到PIMS，失败则不关闭
                if (txtName.Text != docModel.Name)
                {
                    string msg = "";
                    ServiceXml.SaveDrawingAttrXml xml = PimsService.SaveDrawingAttrXml("", "", docModel.VolumeInfo.ID, docModel.ID, SysUtils.getUTF8Code(txtName.Text), docModel.Code, docModel.MiniCode);
                    if (!xml.ShowIsSuccess(ref msg))
                    {
                        MessageBox.Show(msg, PIMSApp.MESSAGE_TYPE_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    PimsService.GetAllDataXml(true);
                }
                foreach (KeyValuePair<TagElement, TextBox> item in tagBoxes)
                {
                    // Only tags whose text differs are written, so unchanged tags cause no element
                    // rewrite.
                    if (item.Key.Value.ToString() != item.Value.Text)
                    {
                        item.Key.Value = item.Value.Text;
                        Utilities.ComApp.ActiveModelReference.ReplaceElement(item.Key, item.Key);
                    }
                }
                DialogResult = DialogResult.OK;
            };
        }
    }
}
