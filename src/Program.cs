using System;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Microsoft.Win32;
using System.IO;
using System.Configuration;
using Paytm;
using System.Text;
using System.Runtime.CompilerServices;

namespace PaytmPayments
{
    class Program
    {
        static internal string exe_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Read from the config file at startup; 1 turns on the file log and shows the window.
        /// </summary>
        static internal int debugMode = 0;

        #region WebRelated
        /// <summary>
        /// Name of the key under HKEY_CLASSES_ROOT; links starting with this scheme launch this
        /// executable.
        /// </summary>
        const string URI_SCHEME = "PaytmPayments";
        const string URI_KEY = "URL:PaytmPayments Protocol";
        #endregion

        #region WindowsFormRelated
        static internal MainForm MainForm { get; private set; }
        static internal bool IsIPCRegistered = false;
        #endregion

        #region PaytmRelated
        static internal string MerchantKey = string.Empty;
        #endregion

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string uriStr = string.Empty;
            try
            {
                // checking whether we got the URI through the command line, that means the application was called through browser
                if (args.Length > 0)
                {
                    uriStr = args[0].Trim();
                    if (MethodInvoker.sb == null)
                        MethodInvoker.sb = new System.Text.StringBuilder();

                    MethodInvoker.sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  Main() :: method just called with URI : " + uriStr);

                    // reading the applciation settings values 
                    System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    // A missing "Key" or "debugMode" setting throws a NullReferenceException here,
                    // which ends the run after the message box.
                    MerchantKey = configuration.AppSettings.Settings["Key"].Value;
                    debugMode = Convert.ToInt32(configuration.AppSettings.Settings["debugMode"].Value);
                }
                else
                {
                    string appPath = Path.GetFullPath(Assembly.GetEntryAssembly().Location);

                    try
                    {
                        // we need to register the application to tell the OS to open this application for the URI scheme, it generally get entered afresh in every PC
                        RegisterUriScheme(appPath);
                        MessageBox.Show("Registered the URI scheme successfully");
                        return;
                    }
                    catch (Exception exep)
                    {
                        MessageBox.Show("While Registering :: Exception Error:\n" + exep.Message + "\n\nStack Trace:\n" + exep.StackTrace);
                        return;
                    }
                }
            }
            catch (Exception exep)
            {
                string errorMsg = "Exception Error:\n" + exep.Message + "\n\nStack Trace:\n" + exep.StackTrace;
                MethodInvoker.sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  Main() :: " + errorMsg);
                MessageBox.Show(errorMsg);
                return;
            }
            finally
            {
                // Also runs on the early returns above, so the startup log is written in every
                // case.
                if (MethodInvoker.sb != null)
                    addLog("Main Function", MethodInvoker.sb.ToString(), debugMode);
            }

            // If an instance is already running, the URI is processed in that process and this one
            // ends once the remote call returns.
            IMethodInvoker methodInvokerHandle = MethodInvoker.GetHandler(debugMode);

            //if a single instance running, process the uri in it
            if (methodInvokerHandle != null)
            {
                methodInvokerHandle.HandleUri(uriStr);
            }
            else
            {
                // The form starts even when registration fails; HandleUri then exits the
                // application after this one request.
                IsIPCRegistered = MethodInvoker.Register(debugMode);
                MainForm = new MainForm();
                // The launch URI is handled locally, on the Load event raised by Application.Run,
                // not by the direct MainForm_Load call in the constructor.
                methodInvokerHandle = new MethodInvoker();

                //subscribe to Load event of the main form and Process the uri when the form has loaded by delegate
                MainForm.Load += (o, e) => methodInvokerHandle.HandleUri(uriStr);

                Application.Run(MainForm);
            }
        }

        /// <summary>
        /// Writes only when debugMode is 1, but always empties the calling thread's log buffer, so
        /// that buffer must already exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)] // one writer at a time: the log file is opened unshared
        static internal void addLog(string caption, string logmsg, int debugMode)
        {
            // only when DEBUG mode is on we write to file
            if (debugMode == 1)
            {
                FileStream fs = null;
                try
                {
                    // Appends to a file next to the executable and creates it if absent.
                    fs = File.Open(exe_path + @"\ApplicationLogger.txt", FileMode.Append, FileAccess.Write);
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        w.WriteLine("Caption : " + caption + Environment.NewLine + logmsg);
                    }
                    fs.Dispose();
                }
                catch (Exception exp)
                {
                    MessageBox.Show("Error: " + exp.Message + "\n\nStack Trace: " + exp.StackTrace);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                        fs = null;
                    }
                }
            }

            // clean the string builder to make it empty coz we don't want log value to keep accumulating
            MethodInvoker.sb.Length = 0;
        }

        /// <summary>
        /// Writes under HKEY_CLASSES_ROOT, which usually needs administrator rights; Main shows any
        /// failure.
        /// </summary>
        static void RegisterUriScheme(string appPath)
        {
            //registry access in .net
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(URI_SCHEME))
            {
                key.SetValue(null, URI_KEY);
                // The empty "URL Protocol" value is what marks this key as a URI scheme handler.
                key.SetValue("URL Protocol", string.Empty, RegistryValueKind.String);

                using (RegistryKey defIcon = key.CreateSubKey("DefaultIcon"))
                {
                    // passing the icon path
                    string iconValueStr = string.Format("\"{0}\",1", appPath);
                    defIcon.SetValue(null, iconValueStr);
                }

                //registry entries to pass the data through command line
                using (RegistryKey shellKey = key.CreateSubKey("shell"))
                using (RegistryKey openKey = shellKey.CreateSubKey("open"))
                using (RegistryKey cmdKey = openKey.CreateSubKey("command"))
                {
                    //only the URI is passed as an argument to this application
                    string valueStr = string.Format("\"{0}\" \"%1\"", appPath);
                    // "%1" is replaced by the whole URI; the quotes keep it as one argument, so
                    // Main reads it from args[0].
                    cmdKey.SetValue(null, valueStr);
                }
            }
        }
    }
}
