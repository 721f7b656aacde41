/*
 * Opens a WCF client channel of contract T over unsecured net.tcp to host:port/KNmModalWCF and
 * exposes it as Channel.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmModalWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
