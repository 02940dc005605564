/*
 * Contract for sending ARS queries, typed messages and acknowledgements over a connection opened
 * by Connect and closed by Disconnect.
 */
namespace Garlevik.Ars.Controller
{
    using System.Net;

    public interface IArsController
    {
        void SendQuery(int radioID, byte caiNetworkID);
        void Send(IPAddress address, ArsPduTypeEnum type);
        void SendAck(ArsMessage message);
        void Connect(string localIPAddress, int port);
        void Disconnect();
    }
}
