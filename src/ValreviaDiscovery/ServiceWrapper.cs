using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ValreviaDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T over net.tcp to the application server at host and port;
    /// the endpoint's path is the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = (T)new SessionChannel<T>(factory).GetTransparentProxy();
        }
    }

    /// <summary>
    /// Gives Mono's net.tcp channel the failure behaviour of WCF's, which the callers' reconnect rests
    /// on. Mono connects when the channel is created, reports a session that the server dropped as a
    /// TimeoutException at once, then fails each send with an IOException, and never faults. WCF
    /// connects at the first call and raises a CommunicationException for each of these, after which
    /// the channel is Faulted. A TimeoutException that took the whole operation timeout stays one.
    /// </summary>
    internal class SessionChannel<T> : RealProxy, IRemotingTypeInfo
    {
        private readonly ChannelFactory<T> factory;
        private T channel;
        private bool faulted;

        public SessionChannel(ChannelFactory<T> factory) : base(typeof(T))
        {
            this.factory = factory;
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType == typeof(T) || fromType.IsAssignableFrom(typeof(IClientChannel));
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            DateTime start = DateTime.UtcNow;
            try
            {
                if (faulted && call.MethodName == "get_State")
                    return new ReturnMessage(CommunicationState.Faulted, null, 0, call.LogicalCallContext, call);
                if (faulted && call.MethodName != "Abort")
                    throw new CommunicationObjectFaultedException("The channel has faulted");
                if (channel == null) channel = factory.CreateChannel();
                return new ReturnMessage(call.MethodBase.Invoke(channel, args), args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                Exception e = ex is TargetInvocationException ? ex.InnerException : ex;
                if (e is SocketException || e is IOException
                    || e is TimeoutException && DateTime.UtcNow - start < ((IContextChannel)channel).OperationTimeout)
                {
                    faulted = true;
                    if (channel != null) ((ICommunicationObject)channel).Abort();
                    e = new CommunicationException(e.Message, e);
                }
                return new ReturnMessage(e, call);
            }
        }
    }

    /// <summary>
    /// Mono builds the serializers of a synchronous operation without the operation's known types, so
    /// an object[] passed as object (ServiceKnownType(typeof(object[]))) can't be sent. This behavior
    /// hands the operation's known types to its serializers; client and server both need it.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
