// Stand-in for the CAD host's COM object model (Bentley.Interop.MicroStationDGN): the application with its
// active design file, workspace configuration variables, key-in queue, command state, cell library and the
// modal-dialog hooks. Plain: it keeps this state in memory, works on real files where the add-in expects
// files (creating a design file copies the seed), and raises the add-in's open/close events as the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bentley.MstnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    public class Application
    {
        private readonly List<IModalDialogEvents> _modalDialogHandlers = new List<IModalDialogEvents>();
        private readonly List<CellElement> _cells = new List<CellElement>();

        public Workspace ActiveWorkspace { get; } = new Workspace();

        /// <summary>
        /// 活动设计文件；宿主一侧先用 OpenDesignFile/CreateDesignFile 打开一个
        /// </summary>
        public DesignFile ActiveDesignFile { get; private set; }

        public ModelReference ActiveModelReference => ActiveDesignFile?.DefaultModelReference;

        public CommandState CommandState { get; } = new CommandState();

        public CadInputQueue CadInputQueue { get; } = new CadInputQueue();

        public Settings ActiveSettings { get; } = new Settings();

        public MessageCenter MessageCenter { get; } = new MessageCenter();

        /// <summary>
        /// 最近一次 ShowCommand / ShowPrompt 的文字
        /// </summary>
        public string CommandText { get; private set; }

        public string PromptText { get; private set; }

        /// <summary>
        /// SetCExpressionValue 设置的值，键为 "任务:表达式"
        /// </summary>
        public IDictionary<string, object> CExpressionValues { get; } = new Dictionary<string, object>();

        public bool IsCellLibraryAttached { get; private set; }

        public void AddModalDialogEventsHandler(IModalDialogEvents handler)
        {
            _modalDialogHandlers.Add(handler);
        }

        /// <summary>
        /// 宿主一侧：一个宿主模态对话框将要打开。依次交给各处理者，返回它们给出的结果；
        /// 返回 default(MsdDialogBoxResult) 表示无人接管，宿主显示自己的对话框。
        /// 打开/新建对话框答以确定时，打开文件列表键入所设的文件
        /// </summary>
        public MsdDialogBoxResult OpenModalDialog(string dialogBoxName)
        {
            MsdDialogBoxResult result = default(MsdDialogBoxResult);
            foreach (IModalDialogEvents handler in _modalDialogHandlers.ToArray())
            {
                handler.OnDialogOpened(dialogBoxName, ref result);
            }
            foreach (IModalDialogEvents handler in _modalDialogHandlers.ToArray())
            {
                handler.OnDialogClosed(dialogBoxName, result);
            }
            if (result == MsdDialogBoxResult.msdDialogBoxResultOK && new[] { "Open", "File Open", "打开", "打开的文件", "New", "新建" }.Contains(dialogBoxName)
                && !string.IsNullOrEmpty(CadInputQueue.DialogFileName))
            {
                string fileName = CadInputQueue.DialogDirectory + CadInputQueue.DialogFileName;
                CadInputQueue.DialogFileName = null;
                OpenDesignFile(fileName, false);
            }
            return result;
        }

        /// <summary>
        /// 打开设计文件并设为活动文件，按宿主的顺序发出新文件/关闭/打开事件
        /// </summary>
        public DesignFile OpenDesignFile(string fileName, bool readOnly, MsdV7Action v7Action = MsdV7Action.msdV7ActionAskUser)
        {
            // v7Action is ignored here, while MicroStation uses it to decide how a V7 design file
            // is opened.
            DesignFile file = DesignFile.Open(fileName);
            MakeActive(file, readOnly);
            return file;
        }

        /// <summary>
        /// 供程序读写的打开：不改变活动文件，不发事件
        /// </summary>
        public DesignFile OpenDesignFileForProgram(string fileName, bool readOnly)
        {
            DesignFile file = DesignFile.Open(fileName);
            file.DefaultModelReference.IsReadOnly = readOnly;
            return file;
        }

        /// <summary>
        /// 复制种子文件为新设计文件；open 为真时设为活动文件
        /// </summary>
        public DesignFile CreateDesignFile(string seedFile, string newFile, bool open)
        {
            File.Copy(seedFile, newFile, true);
            DesignFile file = DesignFile.Create(newFile);
            if (open)
            {
                MakeActive(file, false);
            }
            return file;
        }

        private void MakeActive(DesignFile file, bool readOnly)
        {
            AddIn.RaiseAll(a => a.RaiseBeforeNewDesignFile(new AddIn.BeforeNewDesignFileEventArgs()));
            if (ActiveDesignFile != null)
            {
                CloseActive();
            }
            file.DefaultModelReference.IsReadOnly = readOnly;
            ActiveDesignFile = file;
            AddIn.RaiseAll(a => a.RaiseNewDesignFile(new AddIn.NewDesignFileEventArgs(AddIn.NewDesignFileEventArgs.When.AfterDesignFileOpen)));
        }

        internal void CloseActive()
        {
            AddIn.RaiseAll(a => a.RaiseNewDesignFile(new AddIn.NewDesignFileEventArgs(AddIn.NewDesignFileEventArgs.When.BeforeDesignFileClose)));
            ActiveDesignFile = null;
        }

        public void ShowPrompt(string prompt)
        {
            // This stub only stores the text; MicroStation shows it in the prompt field of the
            // status bar.
            PromptText = prompt;
        }

        public void ShowCommand(string command)
        {
            CommandText = command;
        }

        public Matrix3d Matrix3dIdentity()
        {
            return new Matrix3d();
        }

        /// <summary>
        /// 放置单元库中单元的副本（连同子元素和标记），按比例缩放后移到 origin
        /// </summary>
        public CellElement CreateCellElement2(string cellName, ref Point3d origin, ref Point3d scale, bool trueScale, ref Matrix3d rotation)
        {
            CellElement cell = _cells.FirstOrDefault(c => c.Name == cellName);
            if (cell == null)
            {
                throw new ArgumentException("Cell not found in the attached library: " + cellName);
            }
            // trueScale and rotation are ignored here, while MicroStation applies the rotation
            // matrix and the true-scale setting to the placed cell.
            return cell.Place(origin, scale);
        }

        public void DetachCellLibrary()
        {
            _cells.Clear();
            IsCellLibraryAttached = false;
        }

        /// <summary>
        /// 附着单元库：单元库是设计文件，库中的单元即其模型中的单元
        /// </summary>
        public void AttachCellLibrary(string fileName, MsdConversionMode mode)
        {
            DetachCellLibrary();
            if (File.Exists(fileName))
            {
                _cells.AddRange(DesignFile.Open(fileName).DefaultModelReference.Elements.OfType<CellElement>());
                IsCellLibraryAttached = true;
            }
        }

        public CellInformationEnumerator GetCellInformationEnumerator(bool includePointCells, bool includeGraphicCells)
        {
            // Both flags are ignored and every cell name is listed, while MicroStation uses them
            // to include or leave out point and graphic cells.
            return new CellInformationEnumerator(_cells.Select(c => c.Name));
        }

        public void SetCExpressionValue(string cExpression, object value, string taskId)
        {
            CExpressionValues[taskId + ":" + cExpression] = value;
        }
    }

    /// <summary>
    /// 活动工作空间：配置变量
    /// </summary>
    public class Workspace
    {
        private readonly HashSet<string> _locked = new HashSet<string>();

        /// <summary>
        /// 配置变量（宿主一侧可直接设置，如 _ENGINENAME）
        /// </summary>
        public IDictionary<string, string> ConfigurationVariables { get; } = new Dictionary<string, string>();

        /// <summary>
        /// 变量值；未定义时为空串
        /// </summary>
        public string ConfigurationVariableValue(string name, bool expand)
        {
            string value;
            // expand is ignored and the stored text comes back unexpanded, while MicroStation
            // expands references to other variables when it is true. An undefined name gives an
            // empty string here, where MicroStation raises an error.
            return ConfigurationVariables.TryGetValue(name, out value) ? value : "";
        }

        /// <summary>
        /// 定义变量；已锁定的变量不再被改写
        /// </summary>
        public void AddConfigurationVariable(string name, string value, bool locked)
        {
            if (_locked.Contains(name))
            {
                return;
            }
            ConfigurationVariables[name] = value;
            if (locked)
            {
                _locked.Add(name);
            }
        }

        public void RemoveConfigurationVariable(string name)
        {
            ConfigurationVariables.Remove(name);
            _locked.Remove(name);
        }

        /// <summary>
        /// 展开以 "变量名:" 开头的文件名，如 PITCMS:a\b.dgn
        /// </summary>
        internal string ExpandFileName(string name)
        {
            int colon = name.IndexOf(':');
            string value;
            if (colon > 1 && ConfigurationVariables.TryGetValue(name.Substring(0, colon), out value))
            {
                return value + name.Substring(colon + 1);
            }
            return name;
        }
    }

    /// <summary>
    /// 命令状态：保存当前命令
    /// </summary>
    public class CommandState
    {
        /// <summary>
        /// 当前命令（IPrimitiveCommandEvents 或 ILocateCommandEvents）；null 为默认命令
        /// </summary>
        public object CurrentCommand { get; private set; }

        public bool DynamicsStarted { get; private set; }

        public bool AccuSnapEnabled { get; private set; }

        public void StartPrimitive(IPrimitiveCommandEvents handler, bool useElementLocate)
        {
            EndCurrent();
            CurrentCommand = handler;
            handler.Start();
        }

        public void StartLocate(ILocateCommandEvents handler)
        {
            EndCurrent();
            CurrentCommand = handler;
            handler.Start();
        }

        public void StartDefaultCommand()
        {
            EndCurrent();
        }

        public void StartDynamics()
        {
            DynamicsStarted = true;
        }

        public void StopDynamics()
        {
            DynamicsStarted = false;
        }

        public void EnableAccuSnap()
        {
            AccuSnapEnabled = true;
        }

        private void EndCurrent()
        {
            object current = CurrentCommand;
            CurrentCommand = null;
            DynamicsStarted = false;
            (current as IPrimitiveCommandEvents)?.Cleanup();
            (current as ILocateCommandEvents)?.Cleanup();
        }
    }

    /// <summary>
    /// 键入队列：保存发出的键入命令；打印管理器的键入照宿主执行，每个加入的文件在输出目录得一个
    /// 以其命名的 PDF（占位内容）
    /// </summary>
    public class CadInputQueue
    {
        private readonly List<string> _printFiles = new List<string>();
        private string _printDestination;

        public IList<string> SentKeyins { get; } = new List<string>();

        /// <summary>
        /// 文件对话框的目录与文件名（MGDSHOOK 的 fileList 键入所设）
        /// </summary>
        internal string DialogDirectory { get; private set; }

        internal string DialogFileName { get; set; }

        public void SendKeyin(string keyin)
        {
            // Key-ins not matched below are only recorded, whereas MicroStation executes every
            // key-in it is sent.
            SentKeyins.Add(keyin);
            string command = keyin.ToUpperInvariant();
            if (command.StartsWith("MDL COMMAND MGDSHOOK,FILELIST_SETDIRECTORYCMD "))
            {
                DialogDirectory = keyin.Substring(46);
            }
            else if (command.StartsWith("MDL COMMAND MGDSHOOK,FILELIST_SETFILENAMECMD "))
            {
                DialogFileName = keyin.Substring(45);
            }
            else if (command == "PRINTORGANIZER NEW")
            {
                _printFiles.Clear();
            }
            else if (command.StartsWith("PRINTORGANIZER ADD FILE "))
            {
                // 文件名之后是图幅
                _printFiles.Add(keyin.Substring(24, keyin.LastIndexOf(' ') - 24));
            }
            else if (command.StartsWith("PRINTORGANIZER PRINTDESTINATION "))
            {
                _printDestination = keyin.Substring(32);
            }
            else if (command == "PRINTORGANIZER PRINT ALL")
            {
                foreach (string file in _printFiles)
                {
                    string name = file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                    File.WriteAllText(Path.Combine(_printDestination, Path.ChangeExtension(name, ".pdf")), "%PDF-1.4\n% " + name + "\n%%EOF\n");
                }
            }
        }
    }

    public class Settings
    {
        public bool AnnotationScaleEnabled { get; set; } = true;
    }

    public class MessageCenter
    {
        public string StatusMessage { get; set; }
    }

    public enum MsdDrawingMode
    {
        Normal,
        Temporary,
    }

    public enum MsdConversionMode
    {
        Prompt,
    }

    public enum MsdV7Action
    {
        msdV7ActionAskUser,
        msdV7ActionAsk = msdV7ActionAskUser,
    }

    public enum MsdDialogBoxResult
    {
        msdDialogBoxResultOK = 1,
        msdDialogBoxResultCancel = 2,
    }

    public interface IModalDialogEvents
    {
        void OnDialogOpened(string dialogBoxName, ref MsdDialogBoxResult dialogResult);

        void OnDialogClosed(string dialogBoxName, MsdDialogBoxResult dialogResult);
    }

    public interface IPrimitiveCommandEvents
    {
        void Start();

        void DataPoint(ref Point3d point, View view);

        void Dynamics(ref Point3d point, View view, MsdDrawingMode drawMode);

        void Keyin(string keyin);

        void Reset();

        void Cleanup();
    }

    public interface ILocateCommandEvents
    {
        void Start();

        void Accept(Element element, ref Point3d point, View view);

        void Cleanup();
    }
}
