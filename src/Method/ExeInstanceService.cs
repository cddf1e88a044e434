using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace ELLANO.JST.Client.Method
{
    public static class ExeInstanceService
    {
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 获取正在运行的本程序的另一个实例（同名、同一文件、不同进程），没有则返回null
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p =>
                p.Id != current.Id && p.MainModule.FileName == current.MainModule.FileName);
        }

        /// <summary>
        /// 找到标题为title的窗口，正常显示并放到最前
        /// </summary>
        public static void HandleRunningInstance(Process instance, string title)
        {
            IntPtr handle = FindWindow(null, title);
            ShowWindowAsync(handle, SW_SHOWNORMAL);
            SetForegroundWindow(handle);
        }
    }
}
