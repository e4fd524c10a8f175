using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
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
        public readonly SlowReplies Replies = new SlowReplies();

        public Server()
        {
            Port = FreePort();
            Host = AppServerStandIn.Open(Port, Replies);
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
            Host = AppServerStandIn.Open(Port, Replies);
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

    /// <summary>
    /// Counts the requests for the operation Action and holds back their replies for a second after
    /// the server has run them, so that a client which waits less times out. After such a call the
    /// host needs a Restart: Mono's listener can lose the next connection.
    /// </summary>
    public class SlowReplies : IServiceBehavior, IDispatchMessageInspector
    {
        public string Action;
        public int Requests;

        /// <summary>Lets the next calls of client to the operation time out after half a second.</summary>
        public void Delay(KNmAacum client, string operation)
        {
            Action = "http://valrevia/IKNmAacumWCF/" + operation;
            Requests = 0;
            ((IContextChannel)typeof(KNmAacum).GetField("com", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            if (request.Headers.Action != Action) return null;
            Interlocked.Increment(ref Requests);
            return Action;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (correlationState != null) Thread.Sleep(1000);
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                    endpoint.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
    }
}
