/*
 * Runs a TCP broadcast server on the local host's first non-IPv6 address. Startup opens the
 * listener and starts two threads. The listen thread accepts each client, writes a cross-domain
 * policy line to it, and adds it to a shared list. The sender thread waits on an auto-reset event,
 * and each time sendData signals it, writes the newest message as UTF-8 to every listed client,
 * then drops those no longer connected. Both threads touch the client list only while holding
 * sender_monitor. shutdown depends on the running flag and the listener stop to let both loops
 * end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KinectCS {
    public class DataServer {

        /// <summary>
        /// The constructor has already started the listener, so clients can connect before either
        /// thread runs. The flag, event, lock object and list must all be set before the threads
        /// start, because both thread loops read them at once.
        /// </summary>
        public static DataServer Startup(int port) {
            DataServer server = new DataServer(GetIPAddress(), port);
            server.running = true;
            server.sender_event = new AutoResetEvent(false);
            server.sender_monitor = new Object();
            server.clients = new List<TcpClient>();
            server.listen_thread = new Thread(server.listenThread);
            server.listen_thread.Name = "ListenThread";
            server.listen_thread.Priority = ThreadPriority.Normal;
            server.listen_thread.Start();
            server.sender_thread = new Thread(server.senderThread);
            server.sender_thread.Name = "SenderThread";
            server.sender_thread.Priority = ThreadPriority.Normal;
            server.sender_thread.Start();

            return server;
        }

        /// <summary>
        /// Order matters here. Stopping the listener makes the blocking accept throw, which ends
        /// the listen thread so Join can return. Setting the event wakes the sender thread, which
        /// finishes one pass and then sees running is false.
        /// </summary>
        public void shutdown() {
            running = false;
            listener.Stop();
            listen_thread.Join();
            sender_event.Set();
            sender_thread.Join();
            foreach (TcpClient c in clients) {
                c.Close();
            }
        }

        /// <summary>
        /// Only the latest message is kept. Because the event auto-resets, several calls made
        /// before the sender thread wakes collapse into one send of the last string.
        /// </summary>
        public void sendData(string data) {
            sender_message = string.Copy(data);
            sender_event.Set();
        }

        private Thread listen_thread;
        private Thread sender_thread;

        private AutoResetEvent sender_event;
        private Object sender_monitor;
        
        private TcpListener listener;
        private List<TcpClient> clients;

        private bool running;

        private String sender_message;

        private DataServer(IPAddress ipaddr, int port) {
            listener = new TcpListener(ipaddr, port);
            listener.Start();
        }

        private void listenThread() {
            while (running) {
                TcpClient client = null;
                try {
                    // A SocketException here, such as the one Stop causes, ends the listen loop
                    // for good.
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException) {
                    break;
                }
                NetworkStream stream = client.GetStream();
                try {
                    // Each new client gets this policy line before any data. If the write fails,
                    // the client is closed and never joins the list.
                    Byte[] data = System.Text.Encoding.UTF8.GetBytes("<cross-domain-policy><allow-access-from domain=\"*\" to-ports=\"*\" /></cross-domain-policy>\n");
                    stream.Write(data, 0, data.Length);
                } catch (Exception) {
                    client.Close();
                    continue;
                }
                Monitor.Enter(sender_monitor);
                clients.Add(client);
                Monitor.Exit(sender_monitor);
            }
        }

        private void senderThread() {
            while (running) {
                sender_event.WaitOne();
                Monitor.Enter(sender_monitor);
                foreach (TcpClient c in clients) {
                    NetworkStream stream = c.GetStream();
                    try {
                        Byte[] data = System.Text.Encoding.UTF8.GetBytes(sender_message);
                        stream.Write(data, 0, data.Length);
                    } catch (Exception) {
                        c.Close();
                    }
                }
                // Keeps only clients whose Connected is still true, so a client that stops
                // accepting writes leaves the list after this pass.
                clients.RemoveAll(delegate(TcpClient s) { return !s.Connected; });
                Monitor.Exit(sender_monitor);
            }
        }

        /// <summary>
        /// Takes the first address that is not IPv6, such as IPv4. If every address is IPv6 it
        /// falls back to the first one, and an empty list makes ad[0] throw.
        /// </summary>
        public static IPAddress GetIPAddress() {
            IPAddress[] ad = Dns.GetHostEntry("").AddressList;
            foreach (IPAddress a in ad) {
                if (a.AddressFamily != AddressFamily.InterNetworkV6) {
                    return a;
                }
            }
            return ad[0];
        }
    }
}
