/*
 * Runs a two-sided TCP test form. One side connects out as a client; the other listens for and
 * accepts one peer. Each side sends the text typed in its combo box and lists what it sends and
 * receives. On load, four threads start: for each side, a poll thread that starts a
 * BackgroundWorker once a second while that side's flag is set, and a reader thread that waits for
 * the side's stream and reads it. The worker connects, listens, accepts or drops the link, and the
 * kill methods null the shared fields so readers and workers see the link as down. Outgoing text
 * turns tags such as <STX> into control bytes and <LRC> into a checksum, and all output reaches
 * the list boxes through WriteLB_Invoker on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net;
using System.IO;
using System.Windows.Forms;


namespace TcpTest
{
    public partial class TcpTest : Form
    {
        // 會使用到 Invoker 的過程必須要有 Delegate
        public delegate void WriteLB_Invoker_Delegate(string sTarget, string sMessage);
        /// <summary>
        /// Set once by ExitAction and polled by all four loop threads and by WriteLB_Invoker.
        /// Nothing clears it, so once it is set the loops end and list output stops.
        /// </summary>
        private bool bExitApp = false;

        public static TcpTest instTcpTest;

        /// <summary>
        /// Only the controls are built here. Threads and key handlers are attached on Load, so no
        /// network thread runs before the window loads.
        /// </summary>
        public TcpTest()
        {
            InitializeComponent();
        }

        private void TcpTest_Load(object sender, EventArgs e)
        {
            // The threads start here but only poll until Connect or Listen sets a flag, so their
            // start before the handler wiring below does not matter.
            InitializeClient();
            InitializeListener();
            this.FormClosing += new FormClosingEventHandler(TcpTest_FormClosing);
            instTcpTest = this;
            // Enter in either the IP box or the port box triggers Connect, because both boxes
            // share one handler.
            ClientIP.KeyDown += new KeyEventHandler(ClientIP_KeyDown);
            ClientPort.KeyDown += new KeyEventHandler(ClientIP_KeyDown);
            ClientMessage.KeyDown += new KeyEventHandler(ClientMessage_KeyDown);
            ListenerPort.KeyDown += new KeyEventHandler(ListenerPort_KeyDown);
            ListenerMessage.KeyDown += new KeyEventHandler(ListenerMessage_KeyDown);
            ClientLB.KeyDown += new KeyEventHandler(ClientLB_KeyDown);
            ClientLB.KeyPress += new KeyPressEventHandler(ClientLB_KeyPress);
            ListenerLB.KeyDown += new KeyEventHandler(ListenerLB_KeyDown);
            ListenerLB.KeyPress += new KeyPressEventHandler(ListenerLB_KeyPress);
        }

        void TcpTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            ExitAction();
        }
        /// <summary>
        /// Runs on the UI thread from FormClosing. The flag is raised first so every loop returns
        /// on its next pass. Threads made with new Thread are foreground, so the process stays
        /// alive until each loop sees the flag.
        /// </summary>
        public void ExitAction()
        {
            bExitApp = true;
            // Each Join waits up to 3000 ms, so closing can take up to 12 s in total. A reader
            // blocked in Read wakes only when data arrives or its stream is closed below.
            tdTcpClient.Join(1000 * 3);
            tdTcpClientReadStream.Join(1000 * 3);
            tdTcpListener.Join(1000 * 3);
            tdTcpListenerReadStream.Join(1000 * 3);
            // Closing the streams after the joins ends any Read still blocked. That reader's catch
            // then logs nothing, because bExitApp is set, and the loop returns on its next check.
            TcpClientKillNetwork();
            TcpListenerKillNetwork();
        }
        /// <summary>
        /// Callable from any thread. Calls from background threads are marshalled to the UI thread
        /// with Invoke, which blocks the caller until WriteLB has run. Any exception, such as one
        /// from a form whose handle is already gone, is swallowed, so logging never ends a worker
        /// or reader.
        /// </summary>
        public void WriteLB_Invoker(string sTarget, string sMessage)
        {
            if (bExitApp)
            {
                return;
            }
            try
            {
                if (this.InvokeRequired)
                {
                    // 0.建立具有資料更新功能的Delegate
                    WriteLB_Invoker_Delegate Delegate = new WriteLB_Invoker_Delegate(WriteLB);
                    // 1.透過Delegate執行資料更新
                    this.Invoke(Delegate, new object[] { sTarget, sMessage });
                }
                else
                {
                    WriteLB(sTarget, sMessage);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Must run on the UI thread. The target is matched ignoring case, so "Client" and "CLIENT"
        /// both reach ClientLB; any other target is dropped.
        /// </summary>
        private void WriteLB(string sTarget, string sMessage)
        {
            if (sTarget.ToUpper() == "CLIENT")
            {
                ClientLB.Items.Add(sMessage);
            }
            else if (sTarget.ToUpper() == "LISTENER")
            {
                ListenerLB.Items.Add(sMessage);
            }
        }

        /// <summary>
        /// Only raises the flag; TcpClientThread starts the actual attempt within about a second.
        /// Send is enabled before a link exists, and TcpClientSendStream returns quietly while the
        /// stream is null.
        /// </summary>
        private void ClientConnect_Click(object sender, EventArgs e)
        {
            bClientTryToConnect = true;
            this.WriteLB_Invoker("Client", "Start trying to connect");
            ClientConnect.Enabled = false;
            ClientKill.Enabled = true;
            ClientSend.Enabled = true;
        }

        private void ClientKill_Click(object sender, EventArgs e)
        {
            // The flag is cleared before the kill so the poll thread stops launching new attempts.
            bClientTryToConnect = false;
            TcpClientKillNetwork();
            // Called directly rather than through WriteLB_Invoker, since this handler already runs
            // on the UI thread.
            WriteLB("Client", "Stop reconnecting");

            ClientConnect.Enabled = true;
            ClientKill.Enabled = false;
            ClientSend.Enabled = false;
        }

        private void ClientSend_Click(object sender, EventArgs e)
        {
            // Sending happens first, and the history check below runs even when nothing was sent
            // because no link existed.
            TcpClientSendStream();

            #region Add to AutoComplete
            // Add to AutoComplete
            foreach (object s in ClientMessage.Items)
            {
                if (ClientMessage.Text == s.ToString())
                {
                    return;
                }
            }
            ClientMessage.Items.Add(ClientMessage.Text);
            #endregion
        }

        void ClientIP_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // This can fire while already connecting. ClientConnect_Click only sets the flag
                // again, so repeated Enter presses do not start extra attempts.
                ClientConnect_Click(this, e);
            }
        }
        void ClientMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ClientSend_Click(this, e);
            }
        }

        void ClientLB_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C copies only the selected line as shown, with its tags and timestamp.
            if (e.KeyCode == Keys.C && e.Control && ClientLB.SelectedItem != null)
            {
                Clipboard.SetText(ClientLB.SelectedItem.ToString());
            }
        }
        void ClientLB_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marks every typed character as handled so it never reaches the list box's own key
            // handling; KeyDown still sees Ctrl+C.
            e.Handled = true;
        }

        #region TcpClient
        /// <summary>
        /// Shared by the UI, worker and reader threads, with null meaning no link. The worker sets
        /// it before nsTcpClient, and the reader only waits on nsTcpClient.
        /// </summary>
        private TcpClient instTcpClient = null;
        private NetworkStream nsTcpClient;

        /// <summary>
        /// The poll loop and the read loop for the client side; both end only by seeing bExitApp.
        /// </summary>
        private Thread tdTcpClient;          
        private Thread tdTcpClientReadStream; 

        /// <summary>
        /// Runs one connect attempt or one link check per pass, and TcpClientThread is its only
        /// starter.
        /// </summary>
        private BackgroundWorker bgwTcpClient;

        /// <summary>
        /// Set by Connect and cleared by Kill. While it is true, the worker is started each second.
        /// </summary>
        private bool bClientTryToConnect = false;
        /// <summary>
        /// Snapshot of the IP and port boxes taken on each connect attempt. The CloseWait check
        /// matches on iClientPort.
        /// </summary>
        private string sClientIP;
        private int iClientPort;

        /// <summary>
        /// Reused for both threads. Each Thread keeps the delegate it was given, so reassigning
        /// after the first Start does not affect the first thread.
        /// </summary>
        private ThreadStart tsClient;

        private void InitializeClient()
        {
            bgwTcpClient = new BackgroundWorker();
            bgwTcpClient.DoWork += new DoWorkEventHandler(bgwTcpClient_DoWork);
            tsClient = () => TcpClientThread();
            tdTcpClient = new Thread(tsClient);
            tdTcpClient.Start();
            tsClient = () => TcpClientReadStream();
            tdTcpClientReadStream = new Thread(tsClient);
            tdTcpClientReadStream.Start();
        }
        private void TcpClientThread()
        {
            while (true)
            {
                if (bExitApp)
                {
                    return;
                }

                // IsBusy keeps one pass from overlapping another, since RunWorkerAsync throws if
                // called while busy. Only this thread starts the worker, so the check and the
                // start are not interleaved with another starter.
                if (bClientTryToConnect && !bgwTcpClient.IsBusy)
                {
                    bgwTcpClient.RunWorkerAsync();
                }
                // One pass per second sets both the reconnect rate and the link-check rate.
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Either checks an existing link or makes one connect attempt, never both in one pass. The
        /// handler takes EventArgs, which DoWorkEventHandler accepts through parameter
        /// contravariance.
        /// </summary>
        void bgwTcpClient_DoWork(object sender, EventArgs e)
        {
            IPGlobalProperties gpIpGlobalProperties = null;
            TcpConnectionInformation[] tciTcpConnectionInformations = null;
            try
            {
                if (instTcpClient != null)
                {
                    // Scans every active TCP connection on the machine, and any connection whose
                    // remote port equals iClientPort counts. CloseWait means the far end has
                    // closed while this side still holds the socket; TcpState.CloseWait prints as
                    // "CloseWait", hence "CLOSEWAIT" after ToUpper.
                    gpIpGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                    tciTcpConnectionInformations = gpIpGlobalProperties.GetActiveTcpConnections();
                    foreach (TcpConnectionInformation tciTmp in tciTcpConnectionInformations)
                    {
                        if (tciTmp.RemoteEndPoint.Port == iClientPort && tciTmp.State.ToString().ToUpper() == "CLOSEWAIT")
                        {
                            this.WriteLB_Invoker("Client", "Close Connection Request from Server");
                            // Several matches call the kill again; after the first call, the
                            // Exchange calls find null and do nothing.
                            TcpClientKillNetwork();
                        }
                    }
                    // A live link ends the pass here, so only a null client reaches the connect
                    // attempt below.
                    return;
                }

                // The text boxes belong to the UI thread, so they are read there on each attempt.
                // int.Parse throws on a non-numeric port. The catch reports the error, and the
                // attempt repeats on the next tick.
                sClientIP = (string)this.Invoke(new Func<string>(() => ClientIP.Text.Trim()));
                iClientPort = int.Parse((string)this.Invoke(new Func<string>(() => ClientPort.Text)));
                this.WriteLB_Invoker("Client", "TcpClient Reconnect");
                // This constructor resolves and connects before returning, so the worker blocks
                // for the whole attempt and IsBusy stays true. On failure instTcpClient stays
                // null, and the next tick tries again.
                instTcpClient = new TcpClient(sClientIP, iClientPort);
                // nsTcpClient is set last, and the reader starts reading once it is non-null.
                nsTcpClient = instTcpClient.GetStream();
                this.WriteLB_Invoker("Client", "TcpClient Connected");
            }
            catch (Exception E)
            {
                this.WriteLB_Invoker("Client", E.Message);
                // Resets both fields. When no client was made, nothing is closed and no "Killed"
                // line is written.
                TcpClientKillNetwork();
            }
        }

        /// <summary>
        /// Runs on the UI thread from Send or Enter. It expands the tags, writes the bytes in one
        /// Write, and lists the text with control characters shown as tags again.
        /// </summary>
        private void TcpClientSendStream()
        {
            if (nsTcpClient == null)
            {
                return;
            }

            byte[] WriteBuffer;
            string sMessage = ClientMessage.Text;
            // Tags become control characters before <LRC> is replaced, so the checksum covers
            // the bytes actually sent, without the "<LRC>" placeholder itself.
            sMessage = sMessage.Replace("<ACK>", Encoding.ASCII.GetString(new byte[] { 0x06 }));
            sMessage = sMessage.Replace("<NAK>", Encoding.ASCII.GetString(new byte[] { 0x15 }));
            sMessage = sMessage.Replace("<STX>", Encoding.ASCII.GetString(new byte[] { 0x02 }));
            sMessage = sMessage.Replace("<ETX>", Encoding.ASCII.GetString(new byte[] { 0x03 }));
            sMessage = sMessage.Replace("<ENQ>", Encoding.ASCII.GetString(new byte[] { 0x05 }));
            sMessage = sMessage.Replace("<CR>", Encoding.ASCII.GetString(new byte[] { 0x0d }));
            sMessage = sMessage.Replace("<LF>", Encoding.ASCII.GetString(new byte[] { 0x0a }));
            // Every <LRC> placeholder gets the same char, computed over the message with all
            // placeholders removed. Example: "<STX>A<ETX><LRC>" becomes 0x02 'A' 0x03. The LRC
            // skips 0x02 and is 0x41 ^ 0x03 = 0x42, so "B" takes the tag's place.
            sMessage = sMessage.Replace("<LRC>", GenerateLRC(sMessage.Replace("<LRC>", "")).ToString());

            try
            {

                // Encoding.ASCII turns any char above 0x7F into '?', so non-ASCII text from the
                // box is sent as that byte.
                WriteBuffer = Encoding.ASCII.GetBytes(sMessage);
                // A write failure drops the link. The worker reconnects on a later tick while the
                // flag stays set.
                nsTcpClient.Write(WriteBuffer, 0, WriteBuffer.Length);

                // foreach walks the string sMessage held when the loop began, so reassigning
                // sMessage inside does not disturb the walk. The first hit of a char replaces all
                // its copies, and later hits find nothing. An LRC char equal to one of these
                // values is also shown as a tag.
                foreach (char cTmp in sMessage)
                {
                    if (cTmp == 0x06) { sMessage = sMessage.Replace(cTmp.ToString(), "<ACK>"); }
                    else if (cTmp == 0x15) { sMessage = sMessage.Replace(cTmp.ToString(), "<NAK>"); }
                    else if (cTmp == 0x05) { sMessage = sMessage.Replace(cTmp.ToString(), "<ENQ>"); }
                    else if (cTmp == 0x02) { sMessage = sMessage.Replace(cTmp.ToString(), "<STX>"); }
                    else if (cTmp == 0x03) { sMessage = sMessage.Replace(cTmp.ToString(), "<ETX>"); }
                    else if (cTmp == 0x0d) { sMessage = sMessage.Replace(cTmp.ToString(), "<CR>"); }
                    else if (cTmp == 0x0a) { sMessage = sMessage.Replace(cTmp.ToString(), "<LF>"); }
                }
                this.WriteLB_Invoker("Client", "Sent      " + DateTime.Now.ToString("HH:mm:ss") + " ==>" + sMessage);
            }
            catch (Exception E)
            {
                TcpClientKillNetwork();
                this.WriteLB_Invoker("Client", E.Message);
            }
        }

        /// <summary>
        /// Reader loop for the client link. It idles in 1 s steps while there is no stream, then
        /// blocks in Read until data arrives or the stream fails.
        /// </summary>
        private void TcpClientReadStream()
        {
            byte[] ReadBuffer = new byte[255];
            int iBytes = 0;
            string sMessage = null;

            while (true)
            {
                if (bExitApp)
                {
                    return;
                }
                if (nsTcpClient == null)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                try
                {
                    ReadBuffer.Initialize();
                    // A single read returns at most 255 bytes. Longer or split messages therefore
                    // appear as several list lines and several log entries.
                    // Read returns 0 once the server has closed. Such a read is skipped, and the
                    // loop continues until the CloseWait check kills the link.
                    iBytes = nsTcpClient.Read(ReadBuffer, 0, 255);
                    if (iBytes == 0) { Thread.Sleep(50); continue; }
                    // Only the iBytes bytes just read are decoded, so older bytes left in the
                    // buffer are never shown.
                    sMessage = Encoding.ASCII.GetString(ReadBuffer, 0, iBytes);
                    // logRaw.txt gets the raw bytes. log.txt below gets the same read with control
                    // characters shown as tags. Both paths are relative to the working directory.
                    using (StreamWriter w = File.AppendText("logRaw.txt")) { Log(sMessage, w); }

                    foreach (char cTmp in sMessage)
                    {
                        if (cTmp == 0x06) { sMessage = sMessage.Replace(cTmp.ToString(), "<ACK>"); }
                        else if (cTmp == 0x15) { sMessage = sMessage.Replace(cTmp.ToString(), "<NAK>"); }
                        else if (cTmp == 0x05) { sMessage = sMessage.Replace(cTmp.ToString(), "<ENQ>"); }
                        else if (cTmp == 0x02) { sMessage = sMessage.Replace(cTmp.ToString(), "<STX>"); }
                        else if (cTmp == 0x03) { sMessage = sMessage.Replace(cTmp.ToString(), "<ETX>"); }
                        else if (cTmp == 0x0d) { sMessage = sMessage.Replace(cTmp.ToString(), "<CR>"); }
                        else if (cTmp == 0x0a) { sMessage = sMessage.Replace(cTmp.ToString(), "<LF>"); }
                    }
                    using (StreamWriter w = File.AppendText("log.txt")) { Log(sMessage, w); }
                    this.WriteLB_Invoker("Client", "Receive" + DateTime.Now.ToString("HH:mm:ss") + " <==" + sMessage);

                }
                catch (Exception E)
                {
                    this.WriteLB_Invoker("Client", E.Message);
                    // Any read or log-file error drops the link. The worker reconnects on its next
                    // pass while the flag is set.
                    TcpClientKillNetwork();
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The stream is closed before its client. Fields are set to null so the reader and worker
        /// threads treat the link as down. "TcpClient Killed" is logged only when a client existed.
        /// The UI, worker and reader threads may kill at the same moment, so each field is taken
        /// and nulled in one Interlocked.Exchange, and only the caller that took it closes it.
        /// </summary>
        private void TcpClientKillNetwork()
        {
            NetworkStream nsTmp = Interlocked.Exchange(ref nsTcpClient, null);
            if (nsTmp != null)
            {
                nsTmp.Close();
            }
            TcpClient instTmp = Interlocked.Exchange(ref instTcpClient, null);
            if (instTmp != null)
            {
                instTmp.Close();
                this.WriteLB_Invoker("Client", "TcpClient Killed");
            }
        }
        #endregion


        /// <summary>
        /// Only sets the flag. The worker starts listening on the next poll and accepts a client on
        /// a later pass.
        /// </summary>
        private void ListenerListen_Click(object sender, EventArgs e)
        {
            bListenerTryToListen = true;
            ListenerListen.Enabled = false;
            ListenerKill.Enabled = true;
            ListenerSend.Enabled = true;
        }

        private void ListenerSend_Click(object sender, EventArgs e)
        {
            TcpListenerSendStream();
            #region Add to AutoComplete
            // Add to AutoComplete
            foreach (object s in ListenerMessage.Items)
            {
                if (ListenerMessage.Text == s.ToString())
                {
                    return;
                }
            }
            ListenerMessage.Items.Add(ListenerMessage.Text);
            #endregion
        }

        /// <summary>
        /// Kill stops the listener too, so Listen must be pressed again before any new client is
        /// accepted.
        /// </summary>
        private void ListenerKill_Click(object sender, EventArgs e)
        {
            bListenerTryToListen = false;
            TcpListenerKillNetwork();

            ListenerListen.Enabled = true;
            ListenerKill.Enabled = false;
            ListenerSend.Enabled = false;
        }

        void ListenerPort_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ListenerListen_Click(this, e);
            }
        }

        void ListenerLB_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;   // Ban all keypress events
        }
        void ListenerMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ListenerSend_Click(this, e);
            }
        }

        void ListenerLB_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C && e.Control && ListenerLB.SelectedItem != null)
            {
                Clipboard.SetText(ListenerLB.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Integer division by zero throws DivideByZeroException here, inside the click handler on
        /// the UI thread, and nothing in this method catches it.
        /// </summary>
        private void ExceptionNow_Click(object sender, EventArgs e)
        {
            int x = 1;
            int y = 0;
            x = x / y;
        }

        /// <summary>
        /// XORs every char except STX (0x02) into one char, wherever STX occurs; an empty string
        /// gives 0x00. ETX and any other expanded tags are included in the checksum.
        /// </summary>
        private char GenerateLRC(string sMessage)
        {
            char cLRC = (char)(0x00);
            foreach (char c in sMessage)
            {
                if (c == 0x02) { continue; }
                cLRC = Convert.ToChar(cLRC ^ c);
            }
            return cLRC;
        }

        #region TcpListener
        /// <summary>
        /// Non-null from the start of listening until a kill, even after the Stop that follows an
        /// accept. The worker's branches depend on that.
        /// </summary>
        private TcpListener instTcpListener = null;
        /// <summary>
        /// The one accepted peer and its stream, shared with the reader and UI threads; null means
        /// no peer.
        /// </summary>
        private TcpClient instTcpListenerPeer = null;
        private NetworkStream nsTcpListenerPeer;

        private Thread tdTcpListener;
        private Thread tdTcpListenerReadStream;

        private BackgroundWorker bgwTcpListener;

        private bool bListenerTryToListen = false;
        /// <summary>
        /// Read from the port box each time listening starts, and reused by the CloseWait check.
        /// </summary>
        private int iListenerPort;

        private ThreadStart tsListener;

        private void InitializeListener()
        {
            bgwTcpListener = new BackgroundWorker();
            bgwTcpListener.DoWork += new DoWorkEventHandler(bgwTcpListener_DoWork);
            tsListener = () => TcpListenerThread();
            tdTcpListener = new Thread(tsListener);
            tdTcpListener.Start();
            tsListener = () => TcpListenerReadStream();
            tdTcpListenerReadStream = new Thread(tsListener);
            tdTcpListenerReadStream.Start();
        }
        private void TcpListenerThread()
        {
            while (true)
            {
                if (bExitApp)
                {
                    return;
                }

                if (bListenerTryToListen && !bgwTcpListener.IsBusy)
                {
                    bgwTcpListener.RunWorkerAsync();
                }

                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Moves one step per pass. It starts listening when there is no listener, checks the link
        /// when a peer stream exists, and otherwise accepts a waiting client. So the first client
        /// is accepted at the earliest on the pass after listening starts.
        /// </summary>
        void bgwTcpListener_DoWork(object sender, EventArgs e)
        {
            IPGlobalProperties gpIpGlobalProperties = null;
            TcpConnectionInformation[] tciTcpConnectionInformations = null;
            try
            {
                if (instTcpListener == null)
                {
                    iListenerPort = int.Parse((string)this.Invoke(new Func<string>(() => ListenerPort.Text)));
                    // IPAddress.Any binds all local interfaces. If Start throws, for example when
                    // the port is taken, instTcpListener is already set, and the kill in the catch
                    // nulls it so the next pass retries.
                    instTcpListener = new TcpListener(IPAddress.Any, iListenerPort);
                    instTcpListener.Start();
                    this.WriteLB_Invoker("Listener", "Listener starts Listening");
                }
                else if (nsTcpListenerPeer != null)
                {
                    gpIpGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                    tciTcpConnectionInformations = gpIpGlobalProperties.GetActiveTcpConnections();
                    foreach (TcpConnectionInformation tciTmp in tciTcpConnectionInformations)
                    {
                        // Accepted connections keep the listening port as their local port, so
                        // matching on the local port finds the peer's link. Here too, every
                        // connection on the machine is checked.
                        if (tciTmp.LocalEndPoint.Port == iListenerPort && tciTmp.State.ToString().ToUpper() == "CLOSEWAIT")
                        {
                            this.WriteLB_Invoker("Listener", "Close Connection Request from Client");
                            TcpListenerKillNetwork();
                        }
                    }
                }
                else if (instTcpListener.Pending())
                {
                    // Pending returned true, so AcceptTcpClient below returns without waiting.
                    this.WriteLB_Invoker("Listener", "A client is pending to be accepted");
                    instTcpListenerPeer = instTcpListener.AcceptTcpClient();
                    nsTcpListenerPeer = instTcpListenerPeer.GetStream();
                    // Stopping the listener leaves the accepted client open and refuses further
                    // clients, so only one peer is served until a kill restarts listening.
                    instTcpListener.Stop();

                    this.WriteLB_Invoker("Listener", "Listener accepted a client");
                }
                return;
            }
            catch (Exception E)
            {
                this.WriteLB_Invoker("Listener", E.Message);
                TcpListenerKillNetwork();
            }
        }

        /// <summary>
        /// Same tag expansion, LRC and display as TcpClientSendStream, but aimed at the accepted
        /// peer.
        /// </summary>
        private void TcpListenerSendStream()
        {
            if (nsTcpListenerPeer == null)
            {
                return;
            }

            byte[] WriteBuffer;
            string sMessage = ListenerMessage.Text;
            sMessage = sMessage.Replace("<ACK>", Encoding.ASCII.GetString(new byte[] { 0x06 }));
            sMessage = sMessage.Replace("<NAK>", Encoding.ASCII.GetString(new byte[] { 0x15 }));
            sMessage = sMessage.Replace("<STX>", Encoding.ASCII.GetString(new byte[] { 0x02 }));
            sMessage = sMessage.Replace("<ETX>", Encoding.ASCII.GetString(new byte[] { 0x03 }));
            sMessage = sMessage.Replace("<ENQ>", Encoding.ASCII.GetString(new byte[] { 0x05 }));
            sMessage = sMessage.Replace("<CR>", Encoding.ASCII.GetString(new byte[] { 0x0d }));
            sMessage = sMessage.Replace("<LF>", Encoding.ASCII.GetString(new byte[] { 0x0a }));
            sMessage = sMessage.Replace("<LRC>", GenerateLRC(sMessage.Replace("<LRC>", "")).ToString());
            try
            {

                WriteBuffer = Encoding.ASCII.GetBytes(sMessage);
                // A failure here kills the whole listener, so a new listen begins on the next pass
                // while the flag is set.
                nsTcpListenerPeer.Write(WriteBuffer, 0, WriteBuffer.Length);
                foreach (char cTmp in sMessage)
                {
                    if (cTmp == 0x06) { sMessage = sMessage.Replace(cTmp.ToString(), "<ACK>"); }
                    else if (cTmp == 0x15) { sMessage = sMessage.Replace(cTmp.ToString(), "<NAK>"); }
                    else if (cTmp == 0x05) { sMessage = sMessage.Replace(cTmp.ToString(), "<ENQ>"); }
                    else if (cTmp == 0x02) { sMessage = sMessage.Replace(cTmp.ToString(), "<STX>"); }
                    else if (cTmp == 0x03) { sMessage = sMessage.Replace(cTmp.ToString(), "<ETX>"); }
                    else if (cTmp == 0x0d) { sMessage = sMessage.Replace(cTmp.ToString(), "<CR>"); }
                    else if (cTmp == 0x0a) { sMessage = sMessage.Replace(cTmp.ToString(), "<LF>"); }
                }
                this.WriteLB_Invoker("Listener", "Sent      " + DateTime.Now.ToString("HH:mm:ss") + " ==>" + sMessage);
            }
            catch (Exception E)
            {
                this.WriteLB_Invoker("Listener", E.Message);
                TcpListenerKillNetwork();
            }
        }

        /// <summary>
        /// Reader for the accepted peer. It follows the same pattern as TcpClientReadStream,
        /// waiting while nsTcpListenerPeer is null.
        /// </summary>
        private void TcpListenerReadStream()
        {
            byte[] ReadBuffer = new byte[255];
            int iBytes = 0;
            string sMessage = null;

            while (true)
            {
                if (bExitApp)
                {
                    return;
                }
                if (nsTcpListenerPeer == null)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                try
                {
                    ReadBuffer.Initialize();
                    sMessage = null;
                    iBytes = 0;
                    // Read returns 0 once the peer has closed. Such a read is skipped, and the loop
                    // continues until the CloseWait check kills the link.
                    iBytes = nsTcpListenerPeer.Read(ReadBuffer, 0, 255);
                    if (iBytes == 0) { Thread.Sleep(50); continue; }
                    sMessage = Encoding.ASCII.GetString(ReadBuffer, 0, iBytes);
                    // Shares logRaw.txt and log.txt with the client reader, so both sides' traffic
                    // lands in the same files.
                    using (StreamWriter w = File.AppendText("logRaw.txt")) { Log(sMessage, w); }

                    foreach (char cTmp in sMessage)
                    {
                        if (cTmp == 0x06) { sMessage = sMessage.Replace(cTmp.ToString(), "<ACK>"); }
                        else if (cTmp == 0x15) { sMessage = sMessage.Replace(cTmp.ToString(), "<NAK>"); }
                        else if (cTmp == 0x05) { sMessage = sMessage.Replace(cTmp.ToString(), "<ENQ>"); }
                        else if (cTmp == 0x02) { sMessage = sMessage.Replace(cTmp.ToString(), "<STX>"); }
                        else if (cTmp == 0x03) { sMessage = sMessage.Replace(cTmp.ToString(), "<ETX>"); }
                        else if (cTmp == 0x0d) { sMessage = sMessage.Replace(cTmp.ToString(), "<CR>"); }
                        else if (cTmp == 0x0a) { sMessage = sMessage.Replace(cTmp.ToString(), "<LF>"); }
                    }
                    using (StreamWriter w = File.AppendText("log.txt")) { Log(sMessage, w); }
                    this.WriteLB_Invoker("Listener", "Receive" + DateTime.Now.ToString("HH:mm:ss") + " <==" + sMessage);
                }
                catch (Exception E)
                {
                    this.WriteLB_Invoker("Listener", E.Message);
                    // Kills the listener as well as the peer, so after a read error the worker
                    // starts listening again.
                    TcpListenerKillNetwork();
                }
                Thread.Sleep(50);
            }
        }
        /// <summary>
        /// Writes one line, the current culture's long time followed by the message in parentheses,
        /// and flushes at once. Callers open and close the file around each call.
        /// </summary>
        public static void Log(string logMessage, TextWriter w)
        {
            w.WriteLine("{0} ({1})", DateTime.Now.ToLongTimeString(), logMessage );
            w.Flush();
        }

        /// <summary>
        /// Peer stream, then peer client, then listener. Nulling instTcpListener makes the next
        /// worker pass start listening again while bListenerTryToListen is set. As in
        /// TcpClientKillNetwork, each field is taken by one caller only through Interlocked.Exchange.
        /// </summary>
        private void TcpListenerKillNetwork()
        {
            NetworkStream nsTmp = Interlocked.Exchange(ref nsTcpListenerPeer, null);
            if (nsTmp != null)
            {
                nsTmp.Close();
            }
            TcpClient instPeerTmp = Interlocked.Exchange(ref instTcpListenerPeer, null);
            if (instPeerTmp != null)
            {
                instPeerTmp.Close();
            }
            TcpListener instListenerTmp = Interlocked.Exchange(ref instTcpListener, null);
            if (instListenerTmp != null)
            {
                instListenerTmp.Stop();
                this.WriteLB_Invoker("Listener", "TcpListener Killed");
            }
        }
        #endregion
    }


}
