// Stand-in for the application server, which can't be had here: hosts KBpCapSSWCF on
// NetTcpBinding at net.tcp://localhost:{port}/KBpCapSSWCF, the port from the first argument,
// and works around two faults of Mono's host.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KBpCapSSBD.ServiceReference;

namespace KBpCapSSWCF
{
    /// <summary>
    /// Starts the host, prints one line once it listens, and runs until it is ended.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = "net.tcp://localhost:" + args[0] + "/KBpCapSSWCF";
            var host = new ServiceHost(typeof(KBpCapSSWCF));
            var endpoint = host.AddServiceEndpoint(typeof(IKBpCapSSWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultReplyBehavior());
            host.Open();
            Console.WriteLine("Listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono's formatter drops the operation's known types on synchronous operations: this hands
    /// them to the serializer.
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
    }

    /// <summary>
    /// Mono's host sends a fault reply with no RelatesTo and turns a FaultException into
    /// "internal error": this builds the fault from the exception's text and relates it to the
    /// request.
    /// </summary>
    public class FaultReplyBehavior : IServiceBehavior, IErrorHandler
    {
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var messageFault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("Fault", "http://kactus"), error.Message);
            fault = Message.CreateMessage(version, messageFault, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
