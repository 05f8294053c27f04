using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel to the application server; the contract requires a session, so
    /// the binding is net.tcp, which carries one.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// servidor is the server's host:port and servicio the service name, for example KNmDefSPWCF.
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var factory = new ChannelFactory<T>(binding,
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Channel created by the factory; AppServerProxy casts it to IClientChannel to close or abort it.
        /// </summary>
        public T Channel { get; private set; }
    }
}
