using System.IO;
using System.Net.Sockets;
using System.Text;

namespace UniExpCommon
{
    /// <summary>
    /// The client's link to the experiment's master: one TCP connection, one line a message.
    /// </summary>
    public class UniExpNetwork
    {
        public string LocalClientName;
        private TcpClient Client;
        private StreamWriter Writer;

        public UniExpNetwork(string MasterHost, int MasterPort, string ClientName)
        {
            LocalClientName = ClientName;
            Client = new TcpClient(MasterHost, MasterPort);
            Writer = new StreamWriter(Client.GetStream(), new UTF8Encoding(false));
        }

        public void SendMessage(string Message)
        {
            lock (Writer)
            {
                Writer.Write(Message + "\n");
                Writer.Flush();
            }
        }
    }
}
