/*
 * Sets the display state of one document model from its reference-update flag, publish status,
 * version number, name and checkout flag. Derived controllers call it when they build document
 * lists.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.DDC;

namespace NorreNex.WebInterface
{
    public class CommonController : ServerController
    {

        //设置文档的状态
        protected static void SetOtherProp(ref DocModel doc, bool?newRefVersion,int?publishStatus, long?versionSeq, 
            string docName,bool? checkoutStatus)
        {
            // Highlighting only ever turns on. A match with the active or the selected document
            // sets it, but a non-match never clears an earlier true.
            if ((CurrDocument.ActiveDoc != null && CurrDocument.ActiveDoc.DocumentId == doc.DocumentId) ||
                (TmpDocument.SelectDoc != null && TmpDocument.SelectDoc.DocumentId == doc.DocumentId))
            {
                doc.CurrDocHLight = true;
            }
            // Example: newRefVersion true, published, versionSeq 4 and name "A" give the update
            // tag, the published tag, then "[4] A". A null versionSeq leaves empty brackets.
            doc.DisplayDocName = (newRefVersion==true ? "[参考有更新]":"") +
                                ((publishStatus != null && publishStatus==PublishStatus.Published)? "[发布]" : "[工作]") + string.Format("[{0}] ", versionSeq) + docName;
            // Published wins over checkout: a published document reports published even when
            // checkoutStatus is true. A null checkout flag counts as checked in.
            doc.DocStatus = (publishStatus != null && publishStatus==PublishStatus.Published) ? StatusIndex.Published : 
                ((checkoutStatus!=null && checkoutStatus==true) ? StatusIndex.CheckOut : StatusIndex.CheckIn);
            doc.HaveUpdate = newRefVersion == true;
            doc.Tooltip = (publishStatus != null && publishStatus == PublishStatus.Published) ? "发布状态" : ((checkoutStatus != null && checkoutStatus == true) ? "检出状态" : "检入状态");
            doc.DocImage = (publishStatus != null && publishStatus==PublishStatus.Published) ? ImageIndex.Publish : 
                ((checkoutStatus != null && checkoutStatus == true) ? ImageIndex.CheckOut : ImageIndex.CheckIn);
            doc.HavePublished = (publishStatus != null && publishStatus==PublishStatus.Published) ? true : false;
            doc.PublishedString = (publishStatus != null && publishStatus==PublishStatus.Published) ? "已发布" : "未发布";
        }
    }
}
