/*
 * One validated discovery datagram: the sender's address and port for the reply, the opcode, and
 * the body, which is null when empty.
 */
using System.Net;

namespace Garlatix.AmcManager.Service.Network
{
    public class MspRequest
    {
        public IPAddress SourceIp { get; set; }
        public int SourcePort { get; set; }
        public MspCommand Command { get; set; }
        public byte[] Data { get; set; }
    }
}
