/*
 * Gives each test a components instance connected over loopback to a listener on a free port. The
 * accepted socket's stream is kept as Received so tests read the sent lines in order.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace UniExpComponents.Tests
{
    /// <summary>
    /// A master on 127.0.0.1 that receives what a UniExpComponents connected to it sends
    /// </summary>
    public class Master
    {
        protected UniExpComponents c = new UniExpComponents();
        protected StreamReader Received;

        public Master()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            c.GlobalVariables = new Dictionary<string, string>();
            c.netw = new UniExpCommon.UniExpNetwork("127.0.0.1", ((IPEndPoint)Listener.LocalEndpoint).Port, "C1");
            // The client connected in the constructor above waits in the listener's backlog, so
            // this blocking accept returns at once.
            Received = new StreamReader(Listener.AcceptTcpClient().GetStream());
            Listener.Stop();
        }
    }
}
