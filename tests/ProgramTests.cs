/*
 * Tests the payment program's URI handling, partly by reflection on its non-public static members.
 * Tests set the static state they rely on, such as the main form, the IPC flag or
 * MethodInvoker.sb, before calling in. HandleUri is checked end to end: the URI lands in the
 * form's text box, and the display stub's console line, captured by redirecting Console.Out, shows
 * the port settings and values parsed from the URI. Other tests cover registering the URI scheme
 * in the registry, how the query string parser splits parts, its error message, and the debug-mode
 * log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace PaytmPayments.Tests
{
    // One class, so that the tests of the program's static state run one at a time.
    public class ProgramTests
    {
        const BindingFlags NonPublicStatic = BindingFlags.NonPublic | BindingFlags.Static;

        static object InvokeParseQueryString(string uri)
        {
            // Gives MethodInvoker.sb a fresh StringBuilder before each parse, so every call starts
            // from an empty buffer.
            MethodInvoker.sb = new StringBuilder();
            try
            {
                return typeof(MethodInvoker).GetMethod("ParseQueryString", NonPublicStatic).Invoke(null, new object[] { uri });
            }
            catch (TargetInvocationException e)
            {
                // Reflection wraps whatever the method throws in a TargetInvocationException;
                // rethrowing the inner one lets Assert.Throws<Exception> match the parser's own
                // exception type and message.
                throw e.InnerException;
            }
        }

        [Fact]
        public void RegisterUriSchemeHandsTheUriToTheExe()
        {
            string appPath = typeof(Program).Assembly.Location;
            typeof(Program).GetMethod("RegisterUriScheme", NonPublicStatic).Invoke(null, new object[] { appPath });

            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("PaytmPayments"))
            using (RegistryKey command = key.OpenSubKey(@"shell\open\command"))
            {
                Assert.Equal(string.Empty, key.GetValue("URL Protocol"));
                Assert.Equal("\"" + appPath + "\" \"%1\"", command.GetValue(null));
            }
        }

        [Theory]
        [InlineData("displayTxnQr;order_id=O-1;order_amount=12.50;qrcode_id=QR9;currencySign=INR",
            "transaction QR: mid=M1 posid=P1 order_id=O-1 order_amount=12.50 qrcode_id=QR9 currencySign=INR")]
        [InlineData("showHomeScreen", "home screen: mid=M1 posid=P1")]
        [InlineData("downloadHomeScreen", "download home screen: mid=M1 posid=P1")]
        [InlineData("showSuccessScreen;order_id=O-2;order_amount=3.00;currencySign=USD",
            "success screen: mid=M1 posid=P1 order_id=O-2 order_amount=3.00 currencySign=USD")]
        public void HandleUriListsTheUriAndCallsTheDisplay(string method, string shown)
        {
            // Every case shares these settings, so each expected line begins with the same COM3
            // values; only the method part adds its own keys.
            string uri = "PaytmPayments:?method=" + method +
                ";requestId=R1;mid=M1;portName=COM3;baudRate=9600;parity=2;dataBits=7;stopBits=1;posid=P1;debugMode=0";
            MainForm form = new MainForm();
            typeof(Program).GetProperty("MainForm", NonPublicStatic).SetValue(null, form);
            Program.IsIPCRegistered = true; // as in the running instance, which stays open
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            // Captures the stub's Console.WriteLine output; the finally block restores the real
            // writer even if HandleUri throws.
            Console.SetOut(output);
            try
            {
                Assert.True(new MethodInvoker().HandleUri(uri));
            }
            finally
            {
                Console.SetOut(stdout);
            }

            Assert.Equal(uri + Environment.NewLine, form.Controls["txtOutput"].Text);
            Assert.Equal("QrDisplay COM3 (baudRate=9600 parity=2 dataBits=7 stopBits=1): " + shown, output.ToString().Trim());
        }

        [Fact]
        public void ParseQueryStringSplitsPartsOnSemicolonsAndTheFirstEquals()
        {
            // qrcode_id=a=b keeps a=b because only the first equals sign splits, and mid= gives an
            // empty value; the second call, which has no question mark, yields no parameters.
            var parameters = (IDictionary<string, string>)InvokeParseQueryString("PaytmPayments:?method=showHomeScreen;qrcode_id=a=b;mid=");

            Assert.Equal(3, parameters.Count);
            Assert.Equal("showHomeScreen", parameters["method"]);
            Assert.Equal("a=b", parameters["qrcode_id"]);
            Assert.Equal(string.Empty, parameters["mid"]);
            Assert.Empty((IDictionary<string, string>)InvokeParseQueryString("PaytmPayments:method=showHomeScreen"));
        }

        [Fact]
        public void ParseQueryStringRefusesAPartWithoutEquals()
        {
            Exception e = Assert.Throws<Exception>(() => InvokeParseQueryString("PaytmPayments:?method=showHomeScreen;=P1;mid"));
            // Parsing fails at the first bad part, =P1 with its empty key, so the message never
            // mentions mid.
            Assert.Equal("Either Key or value or both is missing : =P1", e.Message);
        }

        [Fact]
        public void AddLogWritesBesideTheExeOnlyInDebugMode()
        {
            string log = Path.Combine(Program.exe_path, "ApplicationLogger.txt");
            // Deleting first makes the File.Exists check below depend only on the debugMode 0
            // call.
            File.Delete(log);
            MethodInvoker.sb = new StringBuilder();

            Program.addLog("Off", "not written", 0);
            Assert.False(File.Exists(log));

            Program.addLog("On", "written", 1);
            Assert.Equal("Caption : On" + Environment.NewLine + "written" + Environment.NewLine, File.ReadAllText(log));
        }
    }
}
