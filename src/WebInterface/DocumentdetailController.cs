/*
 * Fetches the detail rows of one document and appends them, numbered from 1, to a caller's
 * collection. It reports success only when the collection ends non-empty.
 */
using NorreNex.ViewModel.Model;
using System.Collections.ObjectModel;
using System.Windows;

namespace NorreNex.WebInterface
{
    class DocumentdetailController : ServerController
    {
        /// <summary>
        /// Replaced with a new service on every call, so it holds nothing across calls.
        /// </summary>
        private static PitServer.SDK.Service.DDC.DocumentdetailService documentdetailService;

        public static bool QueryBydocumentId(string docId, ref ObservableCollection<DocdetailModel> docInfos)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                documentdetailService = new PitServer.SDK.Service.DDC.DocumentdetailService();
                var docs = documentdetailService.QueryBydocumentId(docId);
                if (docs != null && docs.Count > 0)
                {
                    foreach (var doc in docs)
                    {
                        // Each row's ordinal is the IndexOf position in the server list plus one,
                        // so the third entry gets 3.
                        var docDetail = AutoMapping<PitServer.SDK.Bean.Response.DDC.DocumentdetailBean, DocdetailModel>(doc);
                        //赋值顺序号
                        docDetail.Ordinal = docs.IndexOf(doc) + 1;
                        docInfos.Add(docDetail);
                    }
                }
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.DOC_GETINFO_FAIL);
                return false;
            }
            // Items already in docInfos count toward success, just as in the dictionary loader.
            if (docInfos == null || docInfos.Count <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
