/*
 * Wraps the UsrCtrFolder panel in a dockable window attached to Program.Addin, sized to its
 * content and set to open automatically.
 */
using Bentley.MstnPlatformNET.WPF;
using NorreNex.Views.UserXaml;
using System.Drawing;
using System.Windows;

namespace NorreNex.Views
{
    internal class WinFolderList: DockableWindow
    {
		public WinFolderList()
		{
			UsrCtrFolder uc=new UsrCtrFolder();
            Content = uc;
            SizeToContent = SizeToContent.WidthAndHeight;
            Title = "协同设计";
			// The attach size is the panel's minimum size plus 20 extra in height.
			Attach(Program.Addin, "WinFolderList", new System.Drawing.Size((int)uc.MinWidth, (int)uc.MinHeight+20));
            AutoOpen= true;
            AutoOpenKeyin = "NorreNex OpenFolderList";
        }
	}
}
