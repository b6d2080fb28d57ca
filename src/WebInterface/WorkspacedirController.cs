/*
 * Builds the directory tree of one workspace for display. QueryTree makes each directory the
 * server returns at the top level an expanded root node, and QueryTreeRec recursively adds
 * subdirectories, selecting the one whose id is selWorkdirId and expanding its ancestors. Nodes
 * are appended to the caller's collection, and server SDK exceptions are reported through
 * DealWithException and return false.
 */
using NorreNex.ViewModel.Model;
using PitServer.SDK.Bean.Response.DDC;
using PitServer.SDK.Configuation;
using PitServer.SDK.Exceptions;
using PitServer.SDK.Service.DDC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace NorreNex.WebInterface
{
    public class WorkspacedirController : ServerController
    {
        /// <summary>
        /// Parent is set before the selection check, which reads ParentsInHierarch on the new node
        /// to expand its ancestors; the node joins root only after its subtree is built. With
        /// selWorkdirId null, only a directory whose id is also null is selected.
        /// </summary>
        private static void QueryTreeRec(WorkDirBean workDirBean, WorkDirModel root, String selWorkdirId = null)
        {
            WorkDirModel newWorkdir = new WorkDirModel();
            newWorkdir.DirImage = ImageIndex.Folder;
            newWorkdir.WorkdirId = workDirBean.workdirId;
            newWorkdir.UpWorkdirId = workDirBean.upWorkdirId;
            newWorkdir.WorkdirName = workDirBean.workdirName;
            newWorkdir.RelativePath = workDirBean.relativePath;
            newWorkdir.WorkdirDesc = workDirBean.workdirDesc;
            newWorkdir.Parent = root;
            if (selWorkdirId == workDirBean.workdirId)
            {
                newWorkdir.IsSelected = true;
                newWorkdir.IsExpanded = true;
                foreach (WorkDirModel item in newWorkdir.ParentsInHierarch)
                {
                    item.IsExpanded = true;
                }
            }
            else
            {
                newWorkdir.IsSelected = false;
                newWorkdir.IsExpanded = false;
            }


            if (workDirBean.children != null && workDirBean.children.Count > 0)
            {
                foreach (WorkDirBean item in workDirBean.children)
                {
                    QueryTreeRec(item, newWorkdir, selWorkdirId);
                }
            }
            root.Children.Add(newWorkdir);
        }

        /// <summary>
        /// 查询工作空间目录树
        /// </summary>
        /// <returns></returns>
        public static bool QueryTree(string workspaceId, ref ObservableCollection<WorkDirModel> treeList, string selWorkdirId = null)
        {
            if (ServerApiInfo == null)
            {
                return false;
            }

            try
            {
                WorkspacedirService workDirSrv = new WorkspacedirService(ServerController.ServerApiInfo);
                IList<WorkDirBean> workDirBeans = workDirSrv.QueryTree(workspaceId);
                // Each top-level entry becomes a root node with a null Parent, so expanding from a
                // deeper selected node stops at this level.
                foreach (var item in workDirBeans)
                {
                    WorkDirModel workDir = new WorkDirModel();
                    workDir.DirImage = ImageIndex.Folder;
                    workDir.WorkdirId = item.workdirId;
                    workDir.UpWorkdirId = item.upWorkdirId;
                    workDir.WorkdirName = item.workdirName;
                    workDir.RelativePath = item.relativePath;
                    workDir.WorkdirDesc = item.workdirDesc;
                    // Top-level nodes are always expanded, whether or not the selection lies
                    // beneath them.
                    workDir.IsExpanded = true;
                    workDir.Parent = null;
                    if (selWorkdirId == item.workdirId)
                    {
                        workDir.IsSelected = true;
                    }
                    else
                    {
                        workDir.IsSelected = false;
                    }

                    // A directory with no subdirectories comes back with null children and is
                    // shown without them, as in QueryTreeRec.
                    if (item.children != null)
                    {
                        foreach (WorkDirBean workDirBean in item.children)
                        {
                            QueryTreeRec(workDirBean, workDir, selWorkdirId);
                        }
                    }
                    treeList.Add(workDir);
                }
            }
            catch (PitServerSDKException ex)
            {
                ServerController.DealWithException(ex, SysMsg.WORKSPACEDIR_GET_FAIL, ShowMsgType.Show);
                return false;
            }

            // Returns true only when the collection holds at least one node, counting nodes the
            // caller already had.
            if (treeList == null || treeList.Count <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
