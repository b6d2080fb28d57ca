/*
 * Builds the project and folder trees shown in the UI from the server's folder service.
 * QueryProFolTree makes one project node per returned entry and hangs folder subtrees built by
 * ProFolTreeRec under it, marking the folder that matches CurrDocument.SelectedFolderId and
 * handing it back through selectedFol. QueryProFolDocTree builds a single project's tree with its
 * documents, fills proInfo from ProjectService, and uses ProFolDocTreeRec to attach only DGN
 * documents (or BIM source files when rebuilding from BIM is configured), linking them to PIMS
 * data when a PIMS session exists. QueryVolumeInfo stores a folder's server volume id. Server SDK
 * exceptions go to ServerController.DealWithException and make the method return false.
 */
using NorreNex.ViewModel.Model;
using NorreNex.XmlHelper;
using PimsWebReference.ServiceXml;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Service.DDC;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class FolderController : CommonController
    {
        /// <summary>
        /// Recursively turns one folder bean and its subfolders into a ProFolTreeModel under root.
        /// Parent is assigned before the selection check, which reads ParentsInHierarch on the new
        /// node to expand its ancestors. The node is added to root only after its own children are
        /// built, so every subtree is complete before it joins its parent. If several folders match
        /// the selected id, selectedFol ends as the last one visited.
        /// </summary>
        private static void ProFolTreeRec(FolderBeanEx proFolBean, ProFolTreeModel root, ref ProFolTreeModel selectedFol)
        {
            ProFolTreeModel newProFolTree = new ProFolTreeModel();
            newProFolTree.Parent = root;
            newProFolTree.FolderName = proFolBean.name;
            newProFolTree.Type = ImageIndex.Folder;
            newProFolTree.FolderId = proFolBean.folderId;
            newProFolTree.ProjectId = proFolBean.projectId;
            newProFolTree.FolderIndex = proFolBean.folderIndex;
            newProFolTree.ModelVolumeCode = proFolBean.modelVolumeCode;
            newProFolTree.SpecialtyCode = proFolBean.specialtyCode;
            // Only the folder whose id equals CurrDocument.SelectedFolderId is selected and
            // expanded; every other folder starts collapsed and unselected here.
            if (proFolBean.folderId == CurrDocument.SelectedFolderId)
            {
                newProFolTree.IsExpanded = true;
                newProFolTree.IsSelected = true;
                foreach (ProFolTreeModel item in newProFolTree.ParentsInHierarch)
                {
                    item.IsExpanded = true;
                }
                selectedFol = newProFolTree;
            }
            else
            {
                newProFolTree.IsExpanded = false;
            }
            newProFolTree.Highlight = false;
            if (proFolBean.children != null && proFolBean.children.Count > 0)
            {
                foreach (FolderBeanEx foldEx in proFolBean.children)
                {
                    ProFolTreeRec(foldEx, newProFolTree, ref selectedFol);
                }
            }
            // Appending after the recursion means siblings keep the order in which the server
            // listed them.
            root.FolChildren.Add(newProFolTree);
        }

        /// <summary>
        /// 查询文件夹信息
        /// </summary>
        /// <returns></returns>
        public static bool QueryProFolTree(ref ObservableCollection<ProFolTreeModel> treeList,
            ref ProFolTreeModel selectedFol,
            ProJShowType showType)
        {
            // Without a server session nothing is queried, treeList is left untouched and false is
            // returned.
            if (ServerApiInfo == null)
            {
                return false;
            }

            IList<FolderBeanEx> treeEx = null;
            try
            {
                // With OnlyShowSelProject only the selected project is requested; otherwise a null
                // project id is passed. Each returned entry is treated as a project root whose
                // children are its top-level folders.
                treeEx = new FolderService().QueryProFolTree("1", showType == ProJShowType.OnlyShowSelProject ? CurrDocument.SelectedProjectId : null);
                if (treeEx != null)
                {
                    foreach (FolderBeanEx item in treeEx)
                    {
                        ProFolTreeModel proFolder = new ProFolTreeModel();
                        proFolder.FolderName = item.folderName;
                        proFolder.Type = ImageIndex.Project;
                        proFolder.ProjectId = item.projectId;

                        proFolder.IsExpanded = false;
                        // Only the currently selected project starts expanded; all other project
                        // nodes are collapsed.
                        if (CurrDocument.SelectedProjectId == proFolder.ProjectId)
                        {
                            proFolder.IsExpanded = true;
                        }
                        else
                        {
                            proFolder.IsExpanded = false;
                        }

                        proFolder.Highlight = false;
                        // A project with no folders comes back with null children and is listed
                        // without folders.
                        if (item.children != null)
                        {
                            foreach (FolderBeanEx foldEx in item.children)
                            {
                                // selectedFol is passed by ref so a match at any depth can set it;
                                // it is never reset here, so it keeps the caller's value when no
                                // folder matches.
                                ProFolTreeRec(foldEx, proFolder, ref selectedFol);
                            }
                        }

                        // Project nodes are appended to the caller's collection, which is not
                        // cleared first, so calling again adds another set.
                        treeList.Add(proFolder);
                    }
                }
            }
            catch (PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.PROJECT_GET_FAIL, ShowMsgType.Show);
                return false;
            }
            // Returns true only when treeList holds at least one node, which also counts nodes the
            // caller had already put in it.
            if (treeList == null || treeList.Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one folder node with its documents and subfolders. Unlike ProFolTreeRec it does
        /// not select a node or return one; the default folder is only marked with CurrDocHLight
        /// and revealed by expanding its ancestors.
        /// </summary>
        private static void ProFolDocTreeRec(FolderBeanEx folBean, ProFolTreeModel root, string defFolderId, AllDataXml allDataXml)
        {
            ProFolTreeModel newProFol = new ProFolTreeModel();
            newProFol.FolderName = folBean.folderName;
            newProFol.Type = ImageIndex.Folder;
            newProFol.FolderId = folBean.folderId;
            newProFol.ProjectId = folBean.projectId;
            newProFol.FolderIndex = folBean.folderIndex;
            newProFol.SpecialtyCode = folBean.specialtyCode;
            // An empty volume code or original volume id is inherited from the parent node, and an
            // empty value there becomes null. Example: a folder with an empty modelVolumeCode
            // under a parent whose code is "A1" gets "A1"; if the parent's is also empty, it gets
            // null.
            newProFol.ModelVolumeCode = string.IsNullOrEmpty(folBean.modelVolumeCode) ? (string.IsNullOrEmpty(root.ModelVolumeCode) ? null : root.ModelVolumeCode) : folBean.modelVolumeCode;
            newProFol.OriginalVolumeId = string.IsNullOrEmpty(folBean.originalVolumeId) ? (string.IsNullOrEmpty(root.OriginalVolumeId) ? null : root.OriginalVolumeId) : folBean.originalVolumeId;
            // The PIMS lookup runs only when the folder has an original volume id (its own or
            // inherited) and PIMS data was loaded; the check box is shown only when that lookup
            // finds an item.
            if (!string.IsNullOrEmpty(newProFol.OriginalVolumeId))
            {
                if (null != allDataXml)
                {
                    newProFol.PimsDgnInfo = allDataXml.GetItemFromID(newProFol.OriginalVolumeId);
                }
            }
            newProFol.ShowCheckBox = newProFol.PimsDgnInfo == null ? Visibility.Collapsed : Visibility.Visible;
            newProFol.IsExpanded = false;
            newProFol.Parent = root;
            newProFol.Highlight = false;
            if (defFolderId == folBean.folderId)
            {
                newProFol.CurrDocHLight = true;
                newProFol.IsExpanded = true;
                foreach (ProFolTreeModel item in newProFol.ParentsInHierarch)
                {
                    item.IsExpanded = true;
                }
            }
            if (folBean.documents != null && folBean.documents.Count > 0)
            {
                foreach (DocumentBeanEx docEx in folBean.documents)
                {
                    // && binds tighter than ||, so a document is kept when its fileName is a DGN
                    // file, or when BIM rebuilding is enabled and its pfileName is a BIM file.
                    if (!string.IsNullOrEmpty(docEx.fileName) && SysUtils.IsDgnFile(docEx.fileName) ||
                        (SysCfgXml.Instance().IsReBuildFromBIMFile() && !string.IsNullOrEmpty(docEx.pfileName) && SysUtils.IsBimFile(docEx.pfileName)))
                    {
                        DocModel docTr = new DocModel();
                        // The freshly created DocModel is replaced by the AutoMapping result;
                        // SetOtherProp then fills the fields that come from version, publish and
                        // checkout values.
                        docTr = AutoMapping<DocumentBeanEx, DocModel>(docEx);
                        SetOtherProp(ref docTr, docEx.newRefVersion, docEx.publishStatus, docEx.versionSeq, docEx.docName, docEx.checkoutStatus);
                        // The document takes the folder bean's own modelVolumeCode, not the
                        // inherited value computed for the folder node, so it can be empty even
                        // when the node's code is not.
                        docTr.ModelVolumeCode = folBean.modelVolumeCode;
                        docTr.Highlight = false;
                        docTr.FolderIndex = folBean.folderIndex;
                        docTr.ProjectId = folBean.projectId;
                        docTr.ParentFolder = newProFol;
                        // A document carrying a PIMS code is added only when PIMS data is loaded
                        // and the code is found there, and it then shows a check box; a document
                        // without a code is always added, without a check box.
                        if (!string.IsNullOrEmpty(docEx.pimsDocCode))
                        {
                            if (null != allDataXml)
                            {
                                docTr.PimsDgnInfo = allDataXml.GetItemFromID(docEx.pimsDocCode);
                                if (null != docTr.PimsDgnInfo)
                                {
                                    docTr.ShowCheckBox = Visibility.Visible;
                                    newProFol.DocChildren.Add(docTr);
                                }

                            }
                        }
                        else
                        {
                            docTr.ShowCheckBox = Visibility.Collapsed;
                            newProFol.DocChildren.Add(docTr);
                        }
                    }
                }
            }
            if (folBean.children != null && folBean.children.Count > 0)
            {
                foreach (FolderBeanEx foldEx in folBean.children)
                {
                    ProFolDocTreeRec(foldEx, newProFol, defFolderId, allDataXml);
                }
            }
            // As in ProFolTreeRec, the folder joins its parent only after its documents and
            // subfolders are attached.
            root.FolChildren.Add(newProFol);
        }

        /// <summary>
        /// 查询项目文件树
        /// </summary>
        /// <returns></returns>
        public static bool QueryProFolDocTree(string projectId, string defFolderId, ref ProFolTreeModel proFolTree, ref ProjectInfoModel proInfo, bool refreshPimsData = false)
        {
            // Needs both a server session and a non-empty projectId; otherwise the ref arguments
            // are left unchanged.
            if (ServerApiInfo == null || string.IsNullOrEmpty(projectId))
            {
                return false;
            }

            try
            {
                // Only the first returned entry is used as the project root. A null or empty
                // result leaves proFolTree and proInfo unchanged and still returns true.
                IList<FolderBeanEx> treeEx = new FolderService().QueryProFolDocTree("1", projectId);
                if (treeEx != null && treeEx.Count > 0)
                {
                    AllDataXml allDataXml = null;
                    // PIMS data is fetched only when a PIMS session exists, with refreshPimsData
                    // passed through; otherwise allDataXml stays null and documents that carry a
                    // PIMS code are left out of the tree.
                    if (PimsWebReference.PimsService.Logined)
                    {
                        allDataXml = PimsWebReference.PimsService.GetAllDataXml(refreshPimsData);
                    }
                    ProjectService proSrv = new ProjectService();
                    // Project details are fetched by the id on the returned tree entry, not the
                    // projectId argument; if the service returns null, proInfo keeps its previous
                    // values.
                    PitServer.SDK.Bean.Response.DDC.ProjectBean proBean = proSrv.Info(treeEx[0].projectId);
                    if (null != proBean)
                    {
                        proInfo.ProjectId = proBean.projectId;
                        proInfo.UpprojectId = proBean.upprojectId;
                        proInfo.ProjectType = proBean.projectType;
                        proInfo.ProjectName = proBean.projectName;
                        proInfo.ProjectCode = proBean.projectCode;
                        proInfo.ProjectDesc = proBean.projectDesc;
                        proInfo.DesignPhaseName = proBean.designPhaseName;
                        proInfo.DesignBasisName = proBean.designBasisName;
                        proInfo.FinishedVersionRuleName = proBean.finishedVersionRuleName;
                        proInfo.ConstructionUnit = proBean.constructionUnit;
                        proInfo.DesignUnit = proBean.designUnit;
                        proInfo.CreateTime = proBean.createTime;
                        proInfo.CreateUserId = proBean.createUserId;
                        proInfo.DesignunitLeader = proBean.designunitLeader;
                        proInfo.DesignTechnicaldirector = proBean.designTechnicaldirector;
                        proInfo.ProjectLongitude = proBean.projectLongitude;
                        proInfo.ProjectLatitude = proBean.projectLatitude;
                        proInfo.OriginalProjectId = proBean.originalProjectId;
                        proInfo.OrderId = proBean.orderId;
                    }

                    // The caller's proFolTree object is filled in place and folders are appended
                    // to it without clearing what it already holds.
                    proFolTree.FolderName = treeEx[0].folderName;
                    proFolTree.Type = ImageIndex.Project;
                    proFolTree.ProjectId = treeEx[0].projectId;
                    proFolTree.IsExpanded = true;
                    proFolTree.Highlight = false;
                    // A project with no folders comes back with null children and gives an
                    // empty tree.
                    if (treeEx[0].children != null)
                    {
                        foreach (FolderBeanEx folEx in treeEx[0].children)
                        {
                            ProFolDocTreeRec(folEx, proFolTree, defFolderId, allDataXml);
                        }
                    }
                }
            }
            catch (PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.PROJECT_GET_FAIL, ShowMsgType.Show);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires folModel.PimsDgnInfo to be set, since its ProjectInfo.ID is read in the guard;
        /// the volume is looked up by project id, specialty code and the PIMS item code.
        /// </summary>
        public static bool QueryVolumeInfo(ref ProFolTreeModel folModel, bool showMessage = true)
        {
            if (ServerApiInfo == null || string.IsNullOrEmpty(folModel.PimsDgnInfo.ProjectInfo.ID))
            {
                return false;
            }

            try
            {
                FolderVolumeService volSrv = new FolderVolumeService();
                VolumeBean volBean = volSrv.GetInfo(folModel.ProjectId, folModel.SpecialtyCode, folModel.PimsDgnInfo.Code);
                // A null bean leaves OriginalVolumeId unchanged while the method still returns
                // true.
                if (null != volBean)
                {
                    folModel.OriginalVolumeId = volBean.originalVolumeId;
                }

            }
            catch (PitServerSDKException ex)
            {
                // showMessage only controls whether the error is shown; the result is false either
                // way.
                ServerController.DealWithException(ex, SysMsg.VOLUME_GET_FAIL, showMessage ? ShowMsgType.Show : ShowMsgType.NotShow);
                return false;
            }
            return true;
        }
    }
}
