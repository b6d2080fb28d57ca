// Stand-in for the CAD host's .NET API (Bentley.MstnPlatformNET): the add-in base class with the events
// the host raises, the session, and the entry point to the COM object model. Plain: it keeps the host's
// state in memory; the host's part (an example program, tests) raises the events through the Raise* methods.
using System;
using System.Collections.Generic;
using Bentley.DgnPlatformNET;

namespace Bentley.MstnPlatformNET
{
    /// <summary>
    /// 标记宿主加载的插件类
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    /// <summary>
    /// 插件基类：宿主经 IntPtr 构造函数创建插件并调用 Run，之后向它发出事件
    /// </summary>
    public abstract class AddIn
    {
        /// <summary>
        /// 已加载的插件，宿主向它们全部发出事件
        /// </summary>
        internal static readonly List<AddIn> Loaded = new List<AddIn>();

        protected AddIn(IntPtr mdlDesc)
        {
            Loaded.Add(this);
        }

        protected abstract int Run(string[] commandLine);

        internal static void RaiseAll(Action<AddIn> raise)
        {
            foreach (AddIn addIn in Loaded.ToArray())
            {
                raise(addIn);
            }
        }

        public delegate void UnloadedEventHandler(AddIn sender, EventArgs eventArgs);
        public delegate void BeforeNewDesignFileEventHandler(AddIn sender, BeforeNewDesignFileEventArgs eventArgs);
        public delegate void NewDesignFileEventHandler(AddIn sender, NewDesignFileEventArgs eventArgs);
        public delegate void ReferenceAttachedEventHandler(AddIn sender, ReferenceAttachedEventArgs eventArgs);
        public delegate void ReferenceDetachedEventHandler(AddIn sender, ReferenceDetachedEventArgs eventArgs);
        public delegate void ReferenceModifiedEventHandler(AddIn sender, ReferenceModifiedEventArgs eventArgs);
        public delegate void SelectionChangedEventHandler(AddIn sender, SelectionChangedEventArgs eventArgs);

        public event UnloadedEventHandler UnloadedEvent;
        public event BeforeNewDesignFileEventHandler BeforeNewDesignFileEvent;
        public event NewDesignFileEventHandler NewDesignFileEvent;
        public event ReferenceAttachedEventHandler ReferenceAttachedEvent;
        public event ReferenceDetachedEventHandler ReferenceDetachedEvent;
        public event ReferenceModifiedEventHandler ReferenceModifiedEvent;
        public event SelectionChangedEventHandler SelectionChangedEvent;

        #region 宿主一侧：发出事件

        /// <summary>
        /// 卸载插件：发出 UnloadedEvent，之后不再向它发事件
        /// </summary>
        public void RaiseUnloaded()
        {
            UnloadedEvent?.Invoke(this, EventArgs.Empty);
            Loaded.Remove(this);
        }

        public void RaiseBeforeNewDesignFile(BeforeNewDesignFileEventArgs eventArgs)
        {
            BeforeNewDesignFileEvent?.Invoke(this, eventArgs);
        }

        public void RaiseNewDesignFile(NewDesignFileEventArgs eventArgs)
        {
            NewDesignFileEvent?.Invoke(this, eventArgs);
        }

        public void RaiseReferenceAttached(ReferenceAttachedEventArgs eventArgs)
        {
            ReferenceAttachedEvent?.Invoke(this, eventArgs);
        }

        public void RaiseReferenceDetached(ReferenceDetachedEventArgs eventArgs)
        {
            ReferenceDetachedEvent?.Invoke(this, eventArgs);
        }

        public void RaiseReferenceModified(ReferenceModifiedEventArgs eventArgs)
        {
            ReferenceModifiedEvent?.Invoke(this, eventArgs);
        }

        public void RaiseSelectionChanged(SelectionChangedEventArgs eventArgs)
        {
            SelectionChangedEvent?.Invoke(this, eventArgs);
        }

        #endregion

        public class BeforeNewDesignFileEventArgs : EventArgs
        {
        }

        public class NewDesignFileEventArgs : EventArgs
        {
            public enum When
            {
                AfterDesignFileOpen,
                BeforeDesignFileClose,
            }

            public NewDesignFileEventArgs(When whenCode)
            {
                WhenCode = whenCode;
            }

            public When WhenCode { get; }
        }

        public class ReferenceAttachedEventArgs : EventArgs
        {
            public enum AttachCause
            {
                Attach,
                Reload,
            }

            public ReferenceAttachedEventArgs(DgnAttachment dgnAttachment, AttachCause cause)
            {
                DgnAttachment = dgnAttachment;
                Cause = cause;
            }

            public AttachCause Cause { get; }
            public DgnAttachment DgnAttachment { get; }
        }

        public class ReferenceDetachedEventArgs : EventArgs
        {
            public enum DetachCause
            {
                Detach,
                Unload,
            }

            public ReferenceDetachedEventArgs(DgnAttachment dgnAttachment, DetachCause cause)
            {
                DgnAttachment = dgnAttachment;
                Cause = cause;
            }

            public DetachCause Cause { get; }
            public DgnAttachment DgnAttachment { get; }
        }

        public class ReferenceModifiedEventArgs : EventArgs
        {
            public ReferenceModifiedEventArgs(DgnAttachment dgnAttachment, bool changesWritten)
            {
                DgnAttachment = dgnAttachment;
                ChangesWritten = changesWritten;
            }

            public DgnAttachment DgnAttachment { get; }
            public bool ChangesWritten { get; }
        }

        public class SelectionChangedEventArgs : EventArgs
        {
            public enum ActionKind
            {
                New,
                Modify,
            }

            public SelectionChangedEventArgs(ActionKind action)
            {
                Action = action;
            }

            public ActionKind Action { get; }
        }
    }

    /// <summary>
    /// 当前会话：活动模型取自 COM 一侧的活动模型
    /// </summary>
    public class Session
    {
        public static Session Instance { get; } = new Session();

        private Session()
        {
        }

        public DgnModel GetActiveDgnModel()
        {
            var model = InteropServices.Utilities.ComApp.ActiveModelReference;
            return model == null ? null : new DgnModel(model.ModelId, model.Name);
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        /// <summary>
        /// COM 对象模型的唯一入口
        /// </summary>
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.Application();
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    /// <summary>
    /// 宿主的 WinForms 窗体适配器
    /// </summary>
    public class Adapter : System.Windows.Forms.Form
    {
        /// <summary>
        /// 作为宿主的顶层窗体所属的插件
        /// </summary>
        public AddIn AttachedAddIn { get; private set; }

        /// <summary>
        /// This only records the add-in and ignores persist, unlike MicroStation, which attaches
        /// the form to its own main window.
        /// </summary>
        public void AttachAsTopLevelForm(AddIn addIn, bool persist)
        {
            AttachedAddIn = addIn;
        }
    }
}

namespace Bentley.MstnPlatformNET.Internal
{
    public enum CreateWorkItemStatus
    {
        SUCCESS,
        ALREADY_EXISTS,
        ERROR,
    }

    /// <summary>
    /// 工作空间/工作集：工作空间是根目录，工作集是其 WorkSets 目录下的 &lt;name&gt;.cfg
    /// </summary>
    public static class WorkSpaceManager
    {
        private static readonly List<DgnWorkSpace> WorkSpaces = new List<DgnWorkSpace>();

        public static CreateWorkItemStatus CreateWorkSpace(ref DgnWorkSpace workSpace, string name, string description, string rootDir, object a, object b, object c)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(rootDir))
            {
                return CreateWorkItemStatus.ERROR;
            }
            if (WorkSpaces.Exists(ws => ws.Name == name))
            {
                return CreateWorkItemStatus.ALREADY_EXISTS;
            }
            System.IO.Directory.CreateDirectory(rootDir);
            workSpace = new DgnWorkSpace(name, rootDir);
            WorkSpaces.Add(workSpace);
            return CreateWorkItemStatus.SUCCESS;
        }

        public static CreateWorkItemStatus CreateWorkSet(ref DgnWorkSet workSet, DgnWorkSpace workSpace, string name, string description, object a, object b, object c, object d)
        {
            if (workSpace == null || string.IsNullOrEmpty(name))
            {
                return CreateWorkItemStatus.ERROR;
            }
            string dir = System.IO.Path.Combine(workSpace.RootDir, "WorkSets");
            string cfgFile = System.IO.Path.Combine(dir, name + ".cfg");
            if (System.IO.File.Exists(cfgFile))
            {
                return CreateWorkItemStatus.ALREADY_EXISTS;
            }
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(cfgFile, "");
            workSet = new DgnWorkSet();
            return CreateWorkItemStatus.SUCCESS;
        }

        public static IEnumerable<DgnWorkSpace> FetchWorkSpaces()
        {
            return WorkSpaces.ToArray();
        }
    }
}
