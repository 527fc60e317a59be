/*
 * Routes a protocol URI to QR display operations, and lets a later launch hand its URI to the
 * instance already running over a local IPC channel. Register publishes this type on a server
 * channel, and GetHandler builds a client proxy and probes it, yielding null when no server
 * answers. HandleUri shows the URI on the main form, splits its query with ParseQueryString and
 * dispatches on the "method" value to QrDisplay. Each step appends timestamped lines to a
 * per-thread StringBuilder, which Program.addLog writes out and then empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Diagnostics;
using Paytm;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace PaytmPayments
{
    /// <summary>
    /// Both ends of the channel share this contract: the client proxy is cast to it, so a remote
    /// caller sees only HandleUri.
    /// </summary>
    interface IMethodInvoker
    {
        /// <summary>
        /// Returns false when any step throws, true otherwise, even if nothing was dispatched.
        /// </summary>
        bool HandleUri(string uri);
    }

    /// <summary>
    /// Deriving from MarshalByRefObject makes remoting return a proxy, and with SingleCall each
    /// incoming call gets a fresh instance, so instance state never survives between requests.
    /// </summary>
    class MethodInvoker : MarshalByRefObject, IMethodInvoker
    {
        #region InterProcessCommunicationRelated
        /// <summary>
        /// Server and client derive the same name from the entry executable, e.g. "PaytmPayments"
        /// for PaytmPayments.exe, so two launches meet only when run from an executable of the same
        /// name.
        /// </summary>
        static string IPC_CHANNEL_NAME = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        /// <summary>
        /// A [ThreadStatic] field starts null on every new thread, which is why each method creates
        /// it lazily before appending.
        /// </summary>
        [ThreadStatic] // IPC requests arrive on their own threads; each thread keeps its own log
        static internal StringBuilder sb;
        #endregion

        #region URIRelated
        /// <summary>
        /// Parameters are split on ';' rather than '&amp;', e.g.
        /// "?method=showHomeScreen;mid=M1;posid=P1".
        /// </summary>
        const char paramSeparator = ';';
        const char keyValueSeparator = '=';
        const string queryStringInitials = "?";
        #endregion


        /// <summary>
        /// Returns true once the channel and the service type are registered; Program keeps the
        /// result in IsIPCRegistered.
        /// </summary>
        static internal bool Register(int debugMode)
        {
            try
            {
                if (sb == null)
                    sb = new System.Text.StringBuilder();

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  Register() :: Registering the Method Invoker in the singular instance of the application");

                // Create IPC
                ChannelServices.RegisterChannel(new IpcServerChannel(IPC_CHANNEL_NAME), true);
                // The object URI "MethodInvoker" must match the path GetHandler builds, or clients
                // never reach this service.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(MethodInvoker), "MethodInvoker",
                    WellKnownObjectMode.SingleCall);

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  Register() :: Registered successfully, returning true from here");

                return true;
            }
            catch (Exception exep)
            {
                string errorMsg = "Exception Error:\n" + exep.Message + "\n\nStack Trace:\n" + exep.StackTrace;
                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  Register() :: " + errorMsg);
                MessageBox.Show(errorMsg);
            }
            finally
            {
                // addLog writes to file only when debugMode is 1, but always clears sb.
                if (sb != null)
                    Program.addLog("Register", sb.ToString(), debugMode);
            }

            // Reached only after the catch has reported the failure.
            return false;
        }


        /// <summary>
        /// Returns a live proxy when another instance has already registered, otherwise null, which
        /// tells Program to become the server itself.
        /// </summary>
        internal static IMethodInvoker GetHandler(int debugMode)
        {
            try
            {
                if (sb == null)
                    sb = new System.Text.StringBuilder();

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  GetHandler() :: Method just called");

                //trying to get a handle to the remote MethodInvoker
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                string remoteName = string.Format("ipc://{0}/MethodInvoker", IPC_CHANNEL_NAME);

                // Connect only builds a proxy and does not contact the server, so a missing server
                // is not detected here.
                IMethodInvoker handler = (IMethodInvoker)RemotingServices.Connect(typeof(IMethodInvoker), remoteName);

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  GetHandler() :: connecting to IPC channel to check for remote Method Invoker");

                // the call goes to the remote object: it throws when no instance is running
                handler.ToString();

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  GetHandler() :: returning remote Method Invoker object");

                return handler;
            }
            catch (Exception exep)
            {
                string errorMsg = "Exception Error:\n" + exep.Message + "\n\nStack Trace:\n" + exep.StackTrace;
                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  GetHandler() :: " + errorMsg);
            }
            finally
            {
                if (sb != null)
                    Program.addLog("GetHandler", sb.ToString(), debugMode);
            }

            return null;
        }

        //process the url request, required parameters contained in url are checked and the required method is called.
        public bool HandleUri(string uri)
        {
            // required parameters for ALL the requests
            string method = string.Empty;
            string requestId = string.Empty;
            string mid = string.Empty;
            string portName = string.Empty;
            string posid = string.Empty;
            int baudRate, parity, dataBits, stopBits;

            // This local is read from the query, but the log in finally uses Program.debugMode
            // from the config file.
            int debugMode = 0;
            try
            {
                if (sb == null)
                    sb = new System.Text.StringBuilder();

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  HandleUri() :: Method just called");

                IDictionary<string, string> parameters = new Dictionary<string, string>();

                // Remoting calls arrive on worker threads, so AddUri posts to the UI thread
                // through BeginInvoke.
                Program.MainForm.AddUri(uri);
                // An empty dictionary comes back when the URI has no usable '?'.
                parameters = ParseQueryString(uri);

                if (parameters != null)
                {
                    QrDisplay qrd = new QrDisplay();

                    // reading the method name to call the corresponding method from the class "QrDisplay"
                    method = parameters["method"];

                    // reading the parameters, provided in the URI query (appended as parameters)
                    requestId = parameters["requestId"];
                    mid = parameters["mid"];
                    portName = parameters["portName"];
                    // Values are strings, so "baudRate=9600" gives 9600, while an empty or
                    // non-numeric value throws FormatException.
                    baudRate = Convert.ToInt32(parameters["baudRate"]);
                    parity = Convert.ToInt32(parameters["parity"]);
                    dataBits = Convert.ToInt32(parameters["dataBits"]);
                    stopBits = Convert.ToInt32(parameters["stopBits"]);
                    posid = parameters["posid"];
                    debugMode = Convert.ToInt32(parameters["debugMode"]);

                    // check the method name and call the respective method
                    switch (method)
                    {
                        case "displayTxnQr":
                            qrd.displayTxnQr(mid, portName, baudRate, parity, dataBits, stopBits, parameters["order_id"], parameters["order_amount"],
                                        parameters["qrcode_id"], parameters["currencySign"],
                                        debugMode, posid);
                            sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  method called according to request :: displayTxnQr");
                            break;

                        case "showHomeScreen":
                            qrd.showHomeScreen(mid, portName, baudRate, parity, dataBits, stopBits, debugMode, posid);
                            sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  method called according to request :: showHomeScreen");
                            break;

                        case "downloadHomeScreen":
                            // Only this operation receives the merchant key that Main read from
                            // the configuration.
                            qrd.downloadHomeScreen(mid, portName, baudRate, parity, dataBits, stopBits, debugMode, posid, Program.MerchantKey);
                            sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  method called according to request :: downloadHomeScreen");
                            break;

                        case "showSuccessScreen":
                            qrd.showSuccessScreen(mid, portName, baudRate, parity, dataBits, stopBits, parameters["order_id"], parameters["order_amount"],
                                                    parameters["currencySign"], debugMode, posid);
                            sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  method called according to request :: showSucessScreen");
                            break;
                    }
                }
                return true;
            }
            catch (Exception exep)
            {
                string errorMsg = "Exception Error:\n" + exep.Message + "\n\nStack Trace:\n" + exep.StackTrace;
                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  HandleUri() :: " + errorMsg);
                MessageBox.Show(errorMsg);
                return false;
            }
            finally
            {
                if (sb != null)
                    Program.addLog("HandleUri", sb.ToString(), Program.debugMode);

                // In a process whose registration failed, no other launch can reach it, so it
                // exits after handling its one URI.
                if (!Program.IsIPCRegistered)
                    Application.Exit();
            }
        }


        // The query will be extracted from the URI and check whether both the key and value of the parameter is not empty, assigning them to the corresponding requestParams
        static IDictionary<string, string> ParseQueryString(string uristring)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            // A '?' at position 0 or no '?' at all fails the check and yields an empty dictionary.
            int startIndex = uristring.IndexOf(queryStringInitials);
            if (startIndex > 0)
            {
                int keyValueSeparatorIndex = 0;
                uristring = uristring.Substring(startIndex);

                sb.AppendLine(DateTime.Now.ToString("yyyyMMMddHHmmss") + " :  ParseQueryString() :: query string extracted from the URI is : " +
                                            uristring);

                uristring = uristring.Substring(1); //removing the '?'
                // A trailing ';' yields an empty element, which has no '=' and throws below.
                string[] paras = uristring.Split(paramSeparator);
                string key;
                string value = string.Empty;
                foreach (string str in paras)
                {
                    keyValueSeparatorIndex = str.IndexOf(keyValueSeparator);
                    // Only the first '=' splits, so "a=b=c" gives key "a" and value "b=c", and
                    // "mid=" gives an empty value.
                    if (keyValueSeparatorIndex > 0)
                    {
                        key = str.Substring(0, keyValueSeparatorIndex);
                        value = str.Substring(keyValueSeparatorIndex + 1);
                        if (string.IsNullOrEmpty(key))
                            throw new Exception("Either Key or value of this parameter is missing : " + str);

                        // Dictionary.Add throws ArgumentException on a repeated key, e.g.
                        // "mid=1;mid=2".
                        parameters.Add(key, value);
                    }
                    else
                    {
                        // A parameter with no '=' or with '=' first aborts the whole parse, so one
                        // bad pair fails the request.
                        throw new Exception("Either Key or value or both is missing : " + str);
                    }
                }
            }
            return parameters;
        }
    }
}
