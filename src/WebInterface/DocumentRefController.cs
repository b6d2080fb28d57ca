/*
 * Turns server-side document reference data into view-model collections for the UI. GetRefInfoList
 * fetches the reference tree for a document id and maps each top-level bean to a DocRefModel with
 * an ordinal, a status and an image. It then passes each bean's children to RefModelRec, which
 * recurses depth-first and attaches every mapped node under its parent. GetMasterInfoList fetches
 * a flat list of master documents, maps each one to a DocModel and passes its version, status,
 * name and checkout fields to SetOtherProp. Both methods append to the caller's collection, report
 * SDK exceptions through ServerController.DealWithException, and return true only when that
 * collection ends up non-empty.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Constants;
using PitServer.SDK.Service.DDC;
using PitServer.SDK.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NorreNex.WebInterface
{
    public class DocumentRefController : CommonController
    {
        /// <summary>
        /// Maps one bean and recurses into all of its children before adding the mapped node to
        /// root.Children, so each subtree is complete when it is attached. Siblings keep the order
        /// of bean.children. Nodes below the top level get no Ordinal.
        /// </summary>
        private static void RefModelRec(DocumentRefBean bean, DocRefModel root)
        {
            DocRefModel current = new DocRefModel();
            current = ServerController.AutoMapping<DocumentRefBean, DocRefModel>(bean);
            // Published status takes precedence over checkout state: a published bean that is also
            // checked out still shows Locked. Any checkoutStatus other than true falls through to
            // CheckIn.
            current.DocStatus = bean.publishStatus == PublishStatus.Published ? StatusIndex.Locked : (bean.checkoutStatus == true ? StatusIndex.CheckOut : StatusIndex.CheckIn);
            current.DocImage = bean.publishStatus == PublishStatus.Published ? ImageIndex.masterFrameLockIndex : (bean.checkoutStatus == true ? ImageIndex.masterFrameCheckoutIndex : ImageIndex.masterFrame);

            if (bean.children != null && bean.children.Count > 0)
            {
                foreach (DocumentRefBean child in bean.children)
                {
                    RefModelRec(child, current);
                }
            }

            root.Children.Add(current);
        }

        #region 获取文档引用列表
        /// <summary>
        /// Returns false for an empty docId or missing ServerApiInfo without touching the list.
        /// Results are appended to whatever the list already holds.
        /// </summary>
        public static bool GetRefInfoList(string docId, ref ObservableCollection<DocRefModel> refInfoList)
        {
            if (string.IsNullOrEmpty(docId) || ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                IList<DocumentRefBean> docRefBeanList = new DocumentRefService().GetDocRefTree(docId);
                if (docRefBeanList != null && docRefBeanList.Count > 0)
                {
                    foreach (DocumentRefBean bean in docRefBeanList)
                    {
                        DocRefModel refModle = new DocRefModel();
                        refModle = ServerController.AutoMapping<DocumentRefBean, DocRefModel>(bean);
                        // Ordinal is the 1-based position in the server list, so the third bean
                        // gets 3.
                        refModle.Ordinal = docRefBeanList.IndexOf(bean) + 1;
                        refModle.DocStatus = bean.publishStatus == PublishStatus.Published ? StatusIndex.Locked : (bean.checkoutStatus == true ? StatusIndex.CheckOut : StatusIndex.CheckIn);
                        refModle.DocImage = bean.publishStatus == PublishStatus.Published ? ImageIndex.masterFrameLockIndex : (bean.checkoutStatus == true ? ImageIndex.masterFrameCheckoutIndex : ImageIndex.masterFrame);

                        if (bean.children != null)
                        {
                            foreach (DocumentRefBean subBean in bean.children)
                            {
                                RefModelRec(subBean, refModle);
                            }
                        }

                        refInfoList.Add(refModle);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.REFINFO_GET_FAIL);
                return false;
            }
            // The test covers the whole collection, so items already in the list make the call
            // return true even when the server returned none.
            if (refInfoList == null || refInfoList.Count <= 0)
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 获取母图列表
        /// <summary>
        /// Unlike GetRefInfoList, this builds a flat list with no recursion into children.
        /// </summary>
        public static bool GetMasterInfoList(string docId, ref ObservableCollection<DocModel> masterInfoList)
        {
            if (string.IsNullOrEmpty(docId) || ServerController.ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                IList<DocumentBean> docBeanList = new DocumentRefService().GetMasterDocTree(docId);
                if (docBeanList != null && docBeanList.Count > 0)
                {
                    foreach (DocumentBean bean in docBeanList)
                    {
                        DocModel docModle = ServerController.AutoMapping<DocumentBean, DocModel>(bean);
                        SetOtherProp(ref docModle, bean.newRefVersion, bean.publishStatus, bean.versionSeq, bean.docName, bean.checkoutStatus);
                        docModle.Ordinal = docBeanList.IndexOf(bean) + 1;
                        masterInfoList.Add(docModle);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.REFINFO_GET_FAIL);
                return false;
            }
            if (masterInfoList == null || masterInfoList.Count <= 0)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
