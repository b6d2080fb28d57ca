// Stand-in for the CAD host's .NET API (Bentley.MstnPlatformNET.WPF): the dockable WPF window base of the
// add-in's panel. Plain: a WPF window that keeps its attach id, default size and auto-open settings.
using Bentley.MstnPlatformNET;

namespace Bentley.MstnPlatformNET.WPF
{
    public class DockableWindow : System.Windows.Window
    {
        public AddIn AttachedAddIn { get; private set; }

        public string UniqueId { get; private set; }

        /// <summary>
        /// 下次启动时是否自动打开（由宿主重发 AutoOpenKeyin）
        /// </summary>
        public bool AutoOpen { get; set; }

        public string AutoOpenKeyin { get; set; }

        public void Attach(AddIn addIn, string uniqueId, System.Drawing.Size defaultSize)
        {
            AttachedAddIn = addIn;
            UniqueId = uniqueId;
            Width = defaultSize.Width;
            Height = defaultSize.Height;
        }
    }
}
