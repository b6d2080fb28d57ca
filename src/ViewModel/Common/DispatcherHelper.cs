/*
 * Runs pending dispatcher work in a nested frame and then returns to the caller.
 */
using System.Windows.Threading;

namespace NorreNex.ViewModel.Common
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// 处理界面线程上等待的消息,使窗体在长任务的各步之间重绘;其他线程上不做任何事
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null)
            {
                return;
            }
            DispatcherFrame frame = new DispatcherFrame();
            // The Background-priority callback ends the nested frame, so work queued at higher
            // priority, such as input and rendering, runs first; only then does PushFrame return.
            dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
