using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="host">host:port del servidor de aplicaciones</param>
        /// <param name="serviceName">nombre del servicio</param>
        public ServiceWrapper(string host, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + host + "/" + serviceName));
            Channel = factory.CreateChannel();
        }
    }
}
