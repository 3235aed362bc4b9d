using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Simulator
{
    /// <summary>
    /// The link to the IDE: with a port set (-p) it listens on 127.0.0.1 and takes one client at a
    /// time. The protocol is line based (see the README): the IDE sends the files to run and
    /// start, stop and close requests; the program sends the run status and faults.
    /// Without a port it only holds the paths of the program to run.
    /// </summary>
    public class CommServer
    {
        public delegate void PMEventHandler(int type, int val);
        public event PMEventHandler OnPMEvent;
        public event EventHandler Close;
        /// <summary>
        /// Raised on the thread that called Start when a path changed.
        /// </summary>
        public event EventHandler FilesChanged;

        private int port = 0;
        private string rpcPath;
        private string vplAppPath;
        private string projectPath;
        private TcpListener listener;
        private StreamWriter client;
        private object clientLock = new object();
        private SynchronizationContext context;

        public int CommPort
        {
            set { port = value; }
        }

        // Each path is null when not set. A project, a program (VSX) and a container (RPC) exclude
        // each other, so setting one clears the other two.
        public string RPCPath
        {
            get { return rpcPath; }
            set { SetPaths(null, null, value); }
        }

        public string VplAppPath
        {
            get { return vplAppPath; }
            set { SetPaths(null, value, null); }
        }

        public string ProjectPath
        {
            get { return projectPath; }
            set { SetPaths(value, null, null); }
        }

        private void SetPaths(string project, string vsx, string rpc)
        {
            // An empty path clears nothing else.
            if (string.IsNullOrEmpty(project) && string.IsNullOrEmpty(vsx) && string.IsNullOrEmpty(rpc))
            {
                if (project != null) projectPath = null;
                if (vsx != null) vplAppPath = null;
                if (rpc != null) rpcPath = null;
            }
            else
            {
                projectPath = string.IsNullOrEmpty(project) ? null : project;
                vplAppPath = string.IsNullOrEmpty(vsx) ? null : vsx;
                rpcPath = string.IsNullOrEmpty(rpc) ? null : rpc;
            }
            if (FilesChanged != null)
            {
                if (context != null) context.Post(s => FilesChanged?.Invoke(this, EventArgs.Empty), null);
                else FilesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when any path was given.
        /// </summary>
        public bool PathIsSet()
        {
            return projectPath != null || vplAppPath != null || rpcPath != null;
        }

        public void Start()
        {
            context = SynchronizationContext.Current;
            if (port <= 0 || listener != null) return;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread th = new Thread(Listen);
            th.IsBackground = true;
            th.Name = "CommServer";
            th.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Stop();
            listener = null;
            lock (clientLock)
            {
                if (client != null) client.Close();
                client = null;
            }
        }

        private void Listen()
        {
            TcpListener l = listener;
            while (true)
            {
                TcpClient c;
                try
                {
                    c = l.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // The listener was stopped.
                    return;
                }
                try
                {
                    using (c)
                    using (StreamReader reader = new StreamReader(c.GetStream(), Encoding.UTF8))
                    {
                        lock (clientLock)
                        {
                            client = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                        }
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            Send(Command(line.Trim()) ? "OK" : "ERROR " + line.Trim());
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    // The connection of this client failed; the next one is served.
                }
                lock (clientLock)
                {
                    client = null;
                }
            }
        }

        /// <summary>
        /// Carries out one line from the IDE; false for an unknown command.
        /// </summary>
        private bool Command(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            int type, val;
            switch (parts[0].ToUpperInvariant())
            {
                case "PRJ":
                    ProjectPath = arg;
                    return true;
                case "VSX":
                    VplAppPath = arg;
                    return true;
                case "RPC":
                    RPCPath = arg;
                    return true;
                case "PM":
                    string[] pm = arg.Split(' ');
                    if (pm.Length != 2 || !int.TryParse(pm[0], out type) || !int.TryParse(pm[1], out val)) return false;
                    OnPMEvent?.Invoke(type, val);
                    return true;
                case "CLOSE":
                    Close?.Invoke(this, EventArgs.Empty);
                    return true;
            }
            return false;
        }

        private void Send(string line)
        {
            lock (clientLock)
            {
                try
                {
                    if (client != null) client.WriteLine(line);
                }
                catch (IOException)
                {
                    client = null;
                }
            }
        }

        /// <summary>
        /// 1 when the firmware starts running, 0 when it stopped.
        /// </summary>
        public void SendStatus(int s)
        {
            Send("STATUS " + s);
        }

        public void SendFault(SimulatorForm.FaultData d)
        {
            Send(string.Format("FAULT {0} {1} {2} {3} {4}", d.id, d.tid, d.file ?? "-", d.lineNo, d.errMsg));
        }
    }
}
