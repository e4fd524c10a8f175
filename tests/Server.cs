using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AppServer;
using Xunit;

// Mono's configuration system is not thread-safe, and each test class opens hosts of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmAacumBD.Tests
{
    /// <summary>The stand-in application server on a free port of localhost, for one test class.</summary>
    public class Server : IDisposable
    {
        public readonly int Port;
        public ServiceHost Host;

        public Server()
        {
            Port = FreePort();
            Host = AppServerStandIn.Open(Port);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Drops every session: the host stops and a new one opens on the same port.</summary>
        public void Restart()
        {
            Host.Abort();
            Host = AppServerStandIn.Open(Port);
        }

        /// <summary>What a COM caller does first: create the class, point it at the server, log in.</summary>
        public KNmAacum Connect(string user)
        {
            KNmAacum client = new KNmAacum();
            client.Set_Appserver("localhost", Port.ToString());
            object data;
            string error;
            client.ProgramLogin(new object[] { user }, out data, out error);
            return client;
        }

        public void Dispose()
        {
            Host.Abort();
        }
    }
}
