/*
 * Starts the WinForms client: it sets a debug flag from the command line, sends unhandled
 * exceptions from the UI thread and the app domain to an append-only text log, and allows one
 * running instance through a named mutex. The first instance shows the update dialog and runs the
 * main form only if that dialog returns OK. A later instance looks for the running process and
 * hands it to ExeInstanceService with a title string, or shows a stop message if none is found.
 * Exceptions thrown during startup are logged and also shown in a message box.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ELLANO.JST.Client.CefConfig;
using ELLANO.JST.Client.Method;

namespace ELLANO.JST.Client
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Debug mode is on only when the first argument is exactly "debug", compared
                // case-sensitively.
                CefConfigSettings.Debug=IsDebug(args);
                // WinForms requires this call before any window is created, so it has to come
                // before the update dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
              
                Application.ThreadException+=Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException+=CurrentDomain_UnhandledException;
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                bool newInstance;
                // With initiallyOwned true, newInstance is true only when this process created the
                // mutex and so owns it; if another process already holds the same name, it is
                // false.
                Mutex mutex=new Mutex(true,"ELLANO.JST.Client",out newInstance);
                if(newInstance)
                {
                    VersionUpdate verforms = new VersionUpdate();
                    if (verforms.ShowDialog() == DialogResult.OK)
                    {
                        Application.Run(new JstForm());
                    }
                    // Release comes only after the update dialog and any main form have closed, so
                    // the instance lock lasts the whole session.
                    mutex.ReleaseMutex();

                }
                else
                {
                    Process proExists=ExeInstanceService.RunningInstance();
                    if(proExists!=null)
                    {
                        // The version suffix has the form "(major.minor.build.revision)" and is
                        // appended to the fixed title text.
                        string str = "(" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";
                        ExeInstanceService.HandleRunningInstance(proExists, "建设通beta" + str);
                        return;
                    }
                    MessageBox.Show("已经启动了一个程序，请先退出！","系统提示",MessageBoxButtons.OK,MessageBoxIcon.Stop);
                    Application.Exit();
                }
            }
           catch(Exception ex)
           {
                string str = "出现应用程序未处理的异常：" + DateTime.Now.ToString() + "\r\n";              
   
                str += "异常类型：" + ex.GetType().Name + "\r\n异常消息：" + ex.Message + "\r\n异常信息：" + ex.StackTrace + "\r\n";
                Log(str);
                MessageBox.Show(str+ex.Message);
            }
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            string str = "出现应用程序未处理的异常：" + DateTime.Now.ToString() + "\r\n";
            Exception ex = e.Exception;
            if (ex != null)
            {
                str += string.Format("异常类型：{0}\r\n异常消息：{1}\r\n异常信息：{2}\r\n",ex.GetType().Name, ex.Message,ex.StackTrace);
            }
            else
            {
                // With no exception object the message is replaced, not appended to, so this entry
                // has no timestamp.
                str = string.Format("应用程序线程错误:{0}", e);
            }
            Log(str);
        }
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            string str = "出现应用程序未处理的异常：" + DateTime.Now.ToString() + "\r\n";
            // ExceptionObject may not be an Exception, in which case the event args themselves are
            // formatted.
            string msg = ex != null ?
              string.Format(str + "Application UnhandledException:{0};\n\r堆栈信息:{1}", ex.Message, ex.StackTrace) :
              string.Format("Application UnhandledError:{0}", e);
            Log( msg);
        }
        private static void Log(string str)
        {
            // "ErrLog" is a relative path, so it is resolved against the current working
            // directory.
            if (!System.IO.Directory.Exists("ErrLog")) System.IO.Directory.CreateDirectory("ErrLog");
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter("ErrLog\\ErrLog.txt", true))
            {
                sw.WriteLine(str);
                sw.WriteLine("---------------------------------------------------------");
                sw.Close();
            }
        }

        /// <summary>
        /// 是否进入调试模式
        /// </summary>
        private static bool IsDebug(string[] args)
        {
            // Null or empty args mean no debug mode.
            if (args == null || args.Length < 1)
                return false;
            else
                return args[0] == "debug";
        }
    }
}
