/*
 * Asks the server whether the logged-in user holds a given authority on a document or on a folder.
 * Both checks follow one pattern. They return false when there is no server session, fetch a
 * comma-separated list of authority codes, and look for the enum's integer value in that list.
 * When the value is missing they show a warning box. SDK failures go to the shared exception
 * handler with a fetch-failed message instead of reaching the caller.
 */
using PitServer.SDK.Bean.Request.Base;
using System;
using System.Linq;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class AuthorityController : ServerController
    {
        #region 权限

        /// <summary>
        /// 文档权限
        /// </summary>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public static bool CheckLoginUserDocumentAuth(string documentId, Authority authority)
        {
            // Without a server session no request can be made, so this returns false quietly, with
            // no message box.
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.DDC.DocauthorityService service = new PitServer.SDK.Service.DDC.DocauthorityService();
                string authstr = service.GetLoginUserDocumentAuth(documentId);
                if (!string.IsNullOrEmpty(authstr))
                {
                    // The reply is split on commas with empty items dropped, so "1,,3" becomes [1,
                    // 3]. An authority whose enum value is 3 then passes, and one whose value is 2
                    // falls through to the warning.
                    if (authstr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList().IndexOf((int)authority) >= 0)
                    {
                        return true;
                    }
                }

                // Reached both for an empty reply and for a list that lacks the code, so the user
                // sees the same no-authority warning in either case.
                MessageBox.Show(SysMsg.DOC_NO_AUTHORITY(authority), SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.AUTHORITY_GET_FAIL);
                return false;
            }
        }
        /// <summary>
        /// 文件夹权限
        /// </summary>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public static bool CheckLoginUserFoldetAuth(string folderId, Authority authority)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }
            try
            {
                PitServer.SDK.Service.DDC.FolderauthorityService service = new PitServer.SDK.Service.DDC.FolderauthorityService();
                string authstr = service.GetLoginUserFolderAuth(folderId);
                if (!string.IsNullOrEmpty(authstr))
                {
                    // Same parsing as the document check: a folder reply of "2,5" grants only
                    // authorities whose enum value is 2 or 5.
                    if (authstr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => Convert.ToInt32(x)).ToList().IndexOf((int)authority) >= 0)
                    {
                        return true;
                    }
                }
                // The folder variant of the warning text is built from the same authority value
                // that was asked for.
                MessageBox.Show(SysMsg.FOL_NO_AUTHORITY(authority), SysMsg.TYPE_WARNING, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            catch (PitServer.SDK.Exceptions.PitServerSDKException ex)
            {
                DealWithException(ex, SysMsg.AUTHORITY_GET_FAIL);
                return false;
            }
        }
        #endregion
    }
}
