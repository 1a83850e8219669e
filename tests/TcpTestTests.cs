/*
 * Each test runs the real form on its own STA thread and reaches it only through OnUi, which
 * blocks until the action has run on that thread. Controls are driven by name: text is set,
 * buttons are clicked, and KeyDown is raised through reflection. Loopback sockets owned by the
 * test act as the remote side. Results are read back by polling the form's list boxes and log
 * files with WaitFor. Every socket a helper opens is recorded, so TearDown can close it even after
 * a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using TcpTestForm = global::TcpTest.TcpTest;

namespace TcpTest.Tests
{
    /// <summary>
    /// Drives the real TcpTest window, opened on its own STA thread for each test, through its
    /// controls, with the test's own sockets on 127.0.0.1 as peers. The peers are closed before
    /// the window, so that no reader thread is left blocked in ExitAction's joins.
    /// </summary>
    [TestFixture]
    public class TcpTestTests
    {
        /// <summary>
        /// Created on tdUi, so its controls may only be touched on that thread; every access below
        /// goes through OnUi.
        /// </summary>
        private TcpTestForm instForm;
        private Thread tdUi;
        /// <summary>
        /// Filled by StartServer, Connect and Accept, then emptied by CloseForm after each test.
        /// </summary>
        private readonly List<TcpClient> lstPeers = new List<TcpClient>();
        private readonly List<TcpListener> lstServers = new List<TcpListener>();

        [SetUp]
        public void OpenForm()
        {
            // SetUp blocks on this so that no test calls Invoke before the form's handle exists.
            ManualResetEvent mreShown = new ManualResetEvent(false);
            tdUi = new Thread(() =>
            {
                instForm = new TcpTestForm();
                instForm.Shown += (sender, e) => mreShown.Set();
                Application.Run(instForm);
            });
            // STA is required by WinForms and by the Clipboard call in
            // Lists_CtrlCCopiesSelectedLine.
            tdUi.SetApartmentState(ApartmentState.STA);
            // A form that never closes then cannot keep the test process alive.
            tdUi.IsBackground = true;
            tdUi.Start();
            Assert.IsTrue(mreShown.WaitOne(1000 * 10), "The window did not open");
        }

        [TearDown]
        public void CloseForm()
        {
            lstPeers.ForEach(p => p.Close());
            lstPeers.Clear();
            lstServers.ForEach(l => l.Stop());
            lstServers.Clear();
            // Close_StopsWorkerThreads closes the form itself, and Invoke on a disposed form would
            // throw.
            if (!instForm.IsDisposed)
            {
                OnUi(instForm.Close);
            }
            // The result is not asserted; if the thread is still running after 20 s, it is left as
            // a background thread.
            tdUi.Join(1000 * 20);
        }

        #region Helpers
        private T Find<T>(string sName) where T : Control
        {
            // Searches nested controls as well. Indexing [0] throws if no control has the name,
            // and takes the first one if several do.
            return (T)instForm.Controls.Find(sName, true)[0];
        }

        private void OnUi(Action actDo)
        {
            // Invoke is synchronous, so values captured inside the action are set on return, and
            // an exception thrown on the UI thread surfaces here.
            instForm.Invoke(actDo);
        }

        private void SetText(string sName, string sText)
        {
            OnUi(() => Find<Control>(sName).Text = sText);
        }

        private void Click(string sName)
        {
            OnUi(() => Find<Button>(sName).PerformClick());
        }

        /// <summary>
        /// Raises KeyDown on the control as a key press would, through the handlers the form registered.
        /// </summary>
        private void PressKey(string sName, Keys kKeys)
        {
            // OnKeyDown is protected, so reflection is used. Only KeyDown handlers run; no key
            // message is sent, so no KeyPress follows.
            MethodInfo miOnKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            OnUi(() => miOnKeyDown.Invoke(Find<Control>(sName), new object[] { new KeyEventArgs(kKeys) }));
        }

        private string[] Lines(string sList)
        {
            string[] asLines = null;
            OnUi(() => asLines = Find<ListBox>(sList).Items.Cast<object>().Select(o => o.ToString()).ToArray());
            return asLines;
        }

        /// <summary>
        /// Waits until the list holds iCount lines that match, and returns the last of them.
        /// </summary>
        private string WaitFor(string sList, Func<string, bool> fnMatch, int iCount = 1)
        {
            // Polls every 100 ms for up to 10 s.
            DateTime dtEnd = DateTime.Now.AddSeconds(10);
            while (true)
            {
                string[] asLines = Lines(sList);
                string[] asHits = asLines.Where(fnMatch).ToArray();
                if (asHits.Length >= iCount)
                {
                    // With iCount 2 the second matching line is returned, which lets a test wait
                    // for a message to repeat, such as a second "TcpClient Connected" after a
                    // reconnect.
                    return asHits[iCount - 1];
                }
                if (DateTime.Now > dtEnd)
                {
                    // Assert.Fail throws and ends the loop; the message lists the whole list for
                    // diagnosis.
                    Assert.Fail(sList + " has no such line:\n" + string.Join("\n", asLines));
                }
                Thread.Sleep(100);
            }
        }

        private string WaitFor(string sList, string sLine, int iCount = 1)
        {
            return WaitFor(sList, s => s == sLine, iCount);
        }

        private TcpListener StartServer()
        {
            // Port 0 lets the OS choose; callers read the chosen port from LocalEndpoint after
            // Start.
            return StartServer(0);
        }

        private TcpListener StartServer(int iPort)
        {
            TcpListener instServer = new TcpListener(IPAddress.Loopback, iPort);
            instServer.Start();
            lstServers.Add(instServer);
            return instServer;
        }

        /// <summary>
        /// The port is released again, so nothing listens on it: connects to it are refused until
        /// the form or StartServer binds it.
        /// </summary>
        private int FreePort()
        {
            TcpListener instServer = new TcpListener(IPAddress.Loopback, 0);
            instServer.Start();
            int iPort = ((IPEndPoint)instServer.LocalEndpoint).Port;
            instServer.Stop();
            return iPort;
        }

        private TcpClient Accept(TcpListener instServer)
        {
            // The 10 s wait makes a form that never connects fail instead of hanging the run.
            var tAccept = instServer.AcceptTcpClientAsync();
            Assert.IsTrue(tAccept.Wait(1000 * 10), "The client did not connect");
            // Bounds each Read in ReadBytes and the tests, so a silent form fails the test rather
            // than blocking it.
            tAccept.Result.ReceiveTimeout = 1000 * 10;
            lstPeers.Add(tAccept.Result);
            return tAccept.Result;
        }

        private TcpClient Connect(int iPort)
        {
            TcpClient instPeer = new TcpClient("127.0.0.1", iPort);
            instPeer.ReceiveTimeout = 1000 * 10;
            lstPeers.Add(instPeer);
            return instPeer;
        }

        /// <summary>
        /// Connects the form's client to the test's server and returns the accepted peer.
        /// </summary>
        private TcpClient ConnectClient(TcpListener instServer)
        {
            SetText("ClientPort", ((IPEndPoint)instServer.LocalEndpoint).Port.ToString());
            Click("ClientConnect");
            TcpClient instPeer = Accept(instServer);
            WaitFor("ClientLB", "TcpClient Connected");
            return instPeer;
        }

        /// <summary>
        /// Starts the form's listener on a free port and connects the test's own client to it.
        /// </summary>
        private TcpClient ConnectListener(out int iPort)
        {
            iPort = FreePort();
            SetText("ListenerPort", iPort.ToString());
            Click("ListenerListen");
            // Connecting before this line could be refused because the form may not be bound yet.
            WaitFor("ListenerLB", "Listener starts Listening");
            TcpClient instPeer = Connect(iPort);
            WaitFor("ListenerLB", "Listener accepted a client");
            return instPeer;
        }

        private byte[] ReadBytes(TcpClient instPeer, int iCount)
        {
            byte[] abRead = new byte[iCount];
            int iDone = 0;
            while (iDone < iCount)
            {
                // Read can return fewer bytes than requested, so the loop continues until iCount
                // bytes arrive; 0 means the form closed the connection.
                int iBytes = instPeer.GetStream().Read(abRead, iDone, iCount - iDone);
                Assert.AreNotEqual(0, iBytes, "The connection closed");
                iDone += iBytes;
            }
            return abRead;
        }

        private string ReadLog(string sPath)
        {
            // FileShare.ReadWrite lets the open succeed while another handle holds the file for
            // writing.
            using (StreamReader srLog = new StreamReader(new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return srLog.ReadToEnd();
            }
        }

        /// <summary>
        /// Sends a tagged message twice, once by the Send button and once by Enter, and checks the
        /// bytes, the "Sent" line and that the drop-down holds the text once.
        /// </summary>
        private void AssertSends(string sPanel, TcpClient instPeer)
        {
            string sTagged = "<STX>A<ACK><NAK><ENQ><CR><LF><ETX>";
            // The frame the tags should produce: STX 0x02, 'A' 0x41, ACK 0x06, NAK 0x15, ENQ 0x05,
            // CR 0x0d, LF 0x0a, ETX 0x03.
            byte[] abFrame = { 0x02, 0x41, 0x06, 0x15, 0x05, 0x0d, 0x0a, 0x03 };
            SetText(sPanel + "Message", sTagged);
            Click(sPanel + "Send");
            // Enter in the message box sends the same text a second time, so the peer must see the
            // frame twice.
            PressKey(sPanel + "Message", Keys.Return);

            CollectionAssert.AreEqual(abFrame.Concat(abFrame).ToArray(), ReadBytes(instPeer, abFrame.Length * 2));
            string sSent = WaitFor(sPanel + "LB", s => s.StartsWith("Sent"), 2);
            // Expects "Sent", one or more spaces, an hh:mm:ss time, "==>" and then the tagged text
            // unchanged.
            StringAssert.IsMatch(@"^Sent +\d\d:\d\d:\d\d ==>" + sTagged + "$", sSent);
            int iItems = 0;
            OnUi(() => iItems = Find<ComboBox>(sPanel + "Message").Items.Count);
            // After two sends of the same text, the drop-down must hold it only once.
            Assert.AreEqual(1, iItems);
        }

        /// <summary>
        /// Has the peer send control bytes and checks the "Receive" line and both log files.
        /// </summary>
        private void AssertReceives(string sPanel, TcpClient instPeer)
        {
            // The hex GUID makes the token unique, so the checks on the appended logs cannot match
            // an earlier run's entry.
            string sToken = sPanel + Guid.NewGuid().ToString("N");
            // ETX comes before CR LF here, the reverse of the order AssertSends uses.
            string sRaw = "\x02" + sToken + "\x06\x15\x05\x03\r\n";
            string sTagged = "<STX>" + sToken + "<ACK><NAK><ENQ><ETX><CR><LF>";
            byte[] abRaw = Encoding.ASCII.GetBytes(sRaw);
            instPeer.GetStream().Write(abRaw, 0, abRaw.Length);

            string sReceived = WaitFor(sPanel + "LB", s => s.Contains(sToken));
            StringAssert.IsMatch(@"^Receive\d\d:\d\d:\d\d <==" + sTagged + "$", sReceived);
            // log.txt should hold the tagged form and logRaw.txt the raw bytes, each in
            // parentheses. The relative paths resolve against the working directory.
            StringAssert.Contains("(" + sTagged + ")", ReadLog("log.txt"));
            StringAssert.Contains("(" + sRaw + ")", ReadLog("logRaw.txt"));
        }
        #endregion

        [Test]
        public void ClientConnect_ReportsErrorsRetriesAndConnects()
        {
            string sFormatError = null;
            // The expected message is taken from the runtime, so the check does not depend on the
            // UI language.
            try { int.Parse("x"); } catch (FormatException E) { sFormatError = E.Message; }

            SetText("ClientPort", "x");
            PressKey("ClientPort", Keys.Return);
            // Waiting for a second copy of the error shows that the client keeps retrying after a
            // failure.
            WaitFor("ClientLB", sFormatError, 2);
            Assert.AreEqual("Start trying to connect", Lines("ClientLB")[0]);

            int iPort = FreePort();
            string sRefused = null;
            // Nothing is listening on iPort, so this yields the runtime's "refused" message.
            try { new TcpClient("127.0.0.1", iPort); } catch (SocketException E) { sRefused = E.Message; }
            SetText("ClientPort", iPort.ToString());
            // There is no click here: the test expects the retrying client to use the new port
            // text on its next attempt.
            WaitFor("ClientLB", sRefused, 2);

            Accept(StartServer(iPort));
            WaitFor("ClientLB", "TcpClient Connected");
            string[] asLines = Lines("ClientLB");
            // The line just before "Connected" must be the reconnect notice.
            Assert.AreEqual("TcpClient Reconnect", asLines[Array.IndexOf(asLines, "TcpClient Connected") - 1]);
        }

        [Test]
        public void ClientSend_SendsControlBytesAndShowsTags()
        {
            TcpClient instPeer = ConnectClient(StartServer());
            AssertSends("Client", instPeer);
        }

        [Test]
        public void ClientReceive_ShowsTagsAndAppendsLogs()
        {
            TcpClient instPeer = ConnectClient(StartServer());
            AssertReceives("Client", instPeer);
        }

        [Test]
        public void Client_ServerCloseReconnectsAndKillStops()
        {
            TcpListener instServer = StartServer();
            // Closing the accepted peer simulates the server dropping the connection.
            ConnectClient(instServer).Close();

            WaitFor("ClientLB", "Close Connection Request from Server");
            TcpClient instPeer = Accept(instServer);
            WaitFor("ClientLB", "TcpClient Connected", 2);

            Click("ClientKill");
            WaitFor("ClientLB", "Stop reconnecting");
            // A Read returning 0 means the form closed its end of the connection.
            Assert.AreEqual(0, instPeer.GetStream().Read(new byte[1], 0, 1), "The client was not closed");
            // Allows 2.5 s for any further connection attempt to appear as pending on the
            // listener.
            Thread.Sleep(2500);
            Assert.IsFalse(instServer.Pending(), "The client connected again after Kill");
        }

        [Test]
        public void ListenerListen_AcceptsOneClient()
        {
            int iPort = FreePort();
            SetText("ListenerPort", iPort.ToString());
            PressKey("ListenerPort", Keys.Return);
            WaitFor("ListenerLB", "Listener starts Listening");

            Connect(iPort);
            WaitFor("ListenerLB", "A client is pending to be accepted");
            WaitFor("ListenerLB", "Listener accepted a client");
            // A second client is refused, so the form stops listening once it has accepted one
            // client.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", iPort));
        }

        [Test]
        public void Listener_SendsAndReceives()
        {
            int iPort;
            TcpClient instPeer = ConnectListener(out iPort);
            AssertSends("Listener", instPeer);
            AssertReceives("Listener", instPeer);
        }

        [Test]
        public void Listener_ClientCloseListensAgainAndKillStops()
        {
            int iPort;
            ConnectListener(out iPort).Close();

            WaitFor("ListenerLB", "Close Connection Request from Client");
            WaitFor("ListenerLB", "TcpListener Killed");
            // The second "starts Listening" line shows that the form listens again after a client
            // closes.
            WaitFor("ListenerLB", "Listener starts Listening", 2);
            TcpClient instPeer = Connect(iPort);
            WaitFor("ListenerLB", "Listener accepted a client", 2);

            Click("ListenerKill");
            Assert.AreEqual(0, instPeer.GetStream().Read(new byte[1], 0, 1), "The peer was not closed");
            Thread.Sleep(1500);
            // After Kill, the port must refuse connections again.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", iPort));
        }

        [Test]
        public void Lists_CtrlCCopiesSelectedLine()
        {
            Click("ClientConnect");
            SetText("ListenerPort", FreePort().ToString());
            Click("ListenerListen");
            foreach (string sList in new[] { "ClientLB", "ListenerLB" })
            {
                // Any line will do; the first line of each list is selected and copied.
                string sLine = WaitFor(sList, s => true);
                string sCopied = null;
                OnUi(() => Find<ListBox>(sList).SelectedIndex = 0);
                PressKey(sList, Keys.Control | Keys.C);
                // Read on the STA UI thread, where Clipboard access is allowed.
                OnUi(() => sCopied = Clipboard.GetText());
                Assert.AreEqual(sLine, sCopied);
            }
        }

        [Test]
        public void ExceptionNow_ThrowsDivideByZeroOnUiThread()
        {
            // The DivideByZeroException from the Click handler comes back through Invoke and may
            // be wrapped in TargetInvocationException, which the loop strips away.
            Exception E = Assert.Catch(() => Click("ExceptionNow"));
            while (E is TargetInvocationException)
            {
                E = E.InnerException;
            }
            Assert.IsInstanceOf<DivideByZeroException>(E);
        }

        [Test]
        public void Close_StopsWorkerThreads()
        {
            ConnectClient(StartServer());
            OnUi(instForm.Close);
            foreach (string sThread in new[] { "tdTcpClient", "tdTcpClientReadStream", "tdTcpListener", "tdTcpListenerReadStream" })
            {
                // Reads private thread fields by name; if a field is renamed, GetField returns
                // null and this line throws.
                Thread tdWorker = (Thread)typeof(TcpTestForm).GetField(sThread, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instForm);
                Assert.IsTrue(tdWorker.Join(1000 * 5), sThread + " still runs");
            }
        }

        [Test]
        public void Lrc_FramesCarryChecksumOfSentBytes()
        {
            TcpClient instClientPeer = ConnectClient(StartServer());
            SetText("ClientMessage", "<STX>AB<ETX><LRC>");
            Click("ClientSend");
            // The last byte is the XOR of the bytes after STX up to and including ETX:
            // 0x41^0x42^0x03 = 0x00.
            CollectionAssert.AreEqual(new byte[] { 0x02, 0x41, 0x42, 0x03, 0x00 }, ReadBytes(instClientPeer, 5));

            int iPort;
            TcpClient instListenerPeer = ConnectListener(out iPort);
            SetText("ListenerMessage", "<STX>A<ETX><LRC>");
            Click("ListenerSend");
            // Same rule: 0x41^0x03 = 0x42.
            CollectionAssert.AreEqual(new byte[] { 0x02, 0x41, 0x03, 0x42 }, ReadBytes(instListenerPeer, 4));
        }
    }
}
