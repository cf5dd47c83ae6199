using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server for the contract T, on NetTcpBinding
    /// without security, at net.tcp://{host}:{port}/{the contract's name without its leading I}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// The channel proxy. It is also an IClientChannel, which the caller closes or aborts.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Creates the channel to the server on host at port.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
