/*
 * Defines the WCF contract for reading LEDM pages from a printer chosen by IPv4 address or print
 * port name. Also builds the local named-pipe address for a service instance identified by a guid
 * string.
 */
using System;
using System.ServiceModel;

namespace IdfSoftware.Contracts
{
    public enum UnifiedLedmSource
    {
        Ipv4Address,
        PortName
    }

    [ServiceContract]
    public interface IUnifiedIoContract
    {
        [OperationContract]
        void Initialize(UnifiedLedmSource source, string host);

        [OperationContract]
        bool VerifyAddress();

        [OperationContract]
        string GetLedmData(string ledmFilePath);
    }

    public static class UnifiedIoEndpoint
    {
        public static string GetServiceEndpoint(string guid)
        {
            return String.Format("net.pipe://localhost/UnifiedIo/{0}", guid);
        }
    }
}
