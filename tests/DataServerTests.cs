/*
 * Starts a DataServer on a fixed port and connects two TCP clients, each of which must first read
 * a cross-domain policy line. It then checks that a single sendData call reaches both clients as
 * the same two lines, in order. After closing the clients and shutting the server down, it starts
 * and stops a server on the same port again.
 */
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KinectCS.Tests {
    public class DataServerTests {
        const int Port = 50123;

        [Fact]
        public void ClientsGetPolicyThenEveryMessage() {
            DataServer server = DataServer.Startup(Port);
            TcpClient[] clients = { new TcpClient(), new TcpClient() };
            StreamReader[] readers = new StreamReader[clients.Length];
            for (int i = 0; i < clients.Length; i++) {
                // With a receive timeout, a line that never arrives makes ReadLine fail after five
                // seconds instead of blocking the test run.
                clients[i].ReceiveTimeout = 5000;
                clients[i].Connect(DataServer.GetIPAddress(), Port);
                readers[i] = new StreamReader(clients[i].GetStream());
                Assert.Equal("<cross-domain-policy><allow-access-from domain=\"*\" to-ports=\"*\" /></cross-domain-policy>", readers[i].ReadLine());
            }
            // The server adds a client to its list just after writing the policy line.
            Thread.Sleep(200);

            // A single call carries two newline-ended lines, and each reader must get both of them
            // in order. Without the earlier pause, a client not yet added to the server's list
            // would miss them.
            server.sendData("<Begin> 0\n<End>\n");
            foreach (StreamReader reader in readers) {
                Assert.Equal("<Begin> 0", reader.ReadLine());
                Assert.Equal("<End>", reader.ReadLine());
            }
            foreach (TcpClient client in clients) {
                client.Close();
            }
            server.shutdown();

            // This reuses the port straight after shutdown, so the test also covers starting up
            // again once the earlier server has stopped.
            DataServer.Startup(Port).shutdown();
        }
    }
}
