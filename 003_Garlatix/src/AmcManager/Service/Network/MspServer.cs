/*
 * Answers UDP discovery requests on port 60002. The lazily created singleton binds the port on all
 * interfaces with address reuse and starts a background task. That task loops on Receive, checks
 * each datagram's 8-byte header, and raises RequestReceived on its own thread. Replies echo the
 * opcode with the top bit set, and SearchResponse packs the capabilities, the local address that
 * routes to the requester, the HTTP port and a name. Dispose closes the socket, which ends the
 * loop, and clears the singleton so the next Server access binds again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Garlatix.AmcManager.Service.Network
{
    public class MspServer
    {
        const int PortNumber = 60002;

        /// <summary>
        /// The header layout is the same both ways: magic (2 bytes), protocol version (1), a zero
        /// byte (1), opcode (2), body length (2), then the body. The version is written on replies
        /// but not checked on requests.
        /// </summary>
        const UInt16 MagicNumber = 0xD1F0;
        const byte ProtocolVersion = 1;
        /// <summary>
        /// Added to the request opcode to form the reply opcode; for example, 0x0001 becomes
        /// 0x8001.
        /// </summary>
        const UInt16 ResponseBit = 0x8000;
        const UInt16 HeaderLen = 0x0008;

        private static MspServer _server;

        private UdpClient _socket;
        private CancellationTokenSource _cancelTokenSource;

        public static MspServer Server => _server ?? (_server = new MspServer());

        public event ReceiveMspRequestHandler RequestReceived;

        private MspServer()
        {
            // create UDP port
            try
            {
                _socket = new UdpClient();
                // ReuseAddress lets the bind succeed while another socket holds the same port.
                _socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _socket.Client.Bind(new IPEndPoint(IPAddress.Any, PortNumber));
            }
            catch(Exception e)
            {
                _socket?.Close();
                throw e;
            }

            _cancelTokenSource = new CancellationTokenSource();
            // The token given to StartNew only prevents the task from starting if it is cancelled
            // first; once running, the loop ends when the socket closes. The continuation then
            // runs and releases the token source and the socket.
            Task.Factory.StartNew(() =>
            {
                ReceiveThread();
            }
            , _cancelTokenSource.Token
            ).ContinueWith(t =>
            {
                _cancelTokenSource.Dispose();
                _cancelTokenSource = null;

                _socket.Close();
                _socket = null;
            });
        }

        /// <summary>
        /// Static, and tears down only the current instance; a later Server access creates and
        /// binds a new one.
        /// </summary>
        public static void Dispose()
        {
            _server?.Close();
            _server = null;
        }

        /// <summary>
        /// Receive does not watch the token: closing the socket ends it, and with it the loop.
        /// </summary>
        private void Close()
        {
            _cancelTokenSource?.Cancel(true);
            _socket?.Close();
        }

        [Flags]
        public enum Capabilities
        {
            UseHttp = 0x01,
            UseHttps = 0x02,
        }

        /// <summary>
        /// Returns null for anything that should not be handled: fewer than 8 bytes, a wrong magic
        /// number, an opcode that is not an MspCommand, or a body length larger than the bytes
        /// after the header. Example: a 10-byte datagram declaring a body length of 3 is rejected,
        /// since 3 &gt; 2. A length of 2 is accepted, and trailing bytes beyond the declared length
        /// do not cause rejection.
        /// </summary>
        private MspRequest AnalyzeResult(byte[] buffer, IPEndPoint remote)
        {
            if(buffer == null || buffer.Length < HeaderLen)
                return null;

            // Magic number
            if(MagicNumber != buffer.ToUInt16(0, true))
                return null;

            // OpCode
            if(!buffer.ToUInt16(4, true).TryParseToEnum<ushort, MspCommand>(out var command))
                return null;
            var bodyLen = buffer.ToUInt16(6, true);
            if(bodyLen > buffer.Length - HeaderLen)
                return null;

            return new MspRequest
            {
                SourceIp = remote.Address,
                SourcePort = remote.Port,
                Command = command,
                Data = bodyLen == 0 ? null : buffer.SubArray(bodyLen, HeaderLen),
            };
        }

        /// <summary>
        /// Loops until Receive throws, which happens once Close closes the socket; the exception is
        /// logged and the task ends. Handlers run inline here, so a slow handler delays the next
        /// datagram.
        /// </summary>
        private void ReceiveThread()
        {
            try
            {
                DebugLog.Output("ReceiveThread");

                while(true)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] buffer = _socket.Receive(ref remote);
                    DebugLog.Output($"MSP Recieve from {remote.Address.ToString()}");
                    MspRequest request = AnalyzeResult(buffer, remote);

                    if(request != null)
                    {
                        RequestReceived?.Invoke(request);
                    }
                }
            }
            catch(Exception e)
            {
                DebugLog.Output($"ReceiveThread Error : {e.Message}");
            }
        }

        private void SendResponse(MspRequest request, byte[] data)
        {
            // The sum is an int; Convert.ToUInt16 throws OverflowException when the request opcode
            // already has the top bit set.
            ushort commandId = Convert.ToUInt16((ushort)request.Command + ResponseBit);
            // Built with the same flag as the header parsing. A null body gives a length field of
            // 0.
            byte[] sendData = new ByteArrayBuilder(true)
                                  .SetValue<UInt16>(MagicNumber)
                                  .SetValue<byte>(ProtocolVersion)
                                  .SetValue<byte>(0x00)
                                  .SetValue<UInt16>(commandId)
                                  .SetValue<UInt16>((UInt16)(data != null ? data.Length : 0))
                                  .SetValue<byte[]>(data)
                                  .Bytes;

            _socket.Send(sendData, sendData.Length, new IPEndPoint(request.SourceIp, request.SourcePort));
            DebugLog.Output($"SendResponse to {request.SourceIp.ToString()}:{request.SourcePort}");
        }

        /// <summary>
        /// Connecting a UDP socket sends nothing; it only makes the system pick the local address
        /// on the route to targetIp, which is then read back. On a host with several networks, this
        /// is the address the requester can reach.
        /// </summary>
        private IPAddress GetIpAddress(IPAddress targetIp, int port)
        {
            using(var client = new UdpClient())
            {
                client.Connect(targetIp, port);
                return (client.Client.LocalEndPoint as IPEndPoint)?.Address;
            }
        }

        /// <summary>
        /// The body holds the capability (4 bytes), the local address from GetAddress (4), the HTTP
        /// port (2), and the name as written by ByteArrayBuilder. Convert.ToUInt16 throws for a
        /// port outside 0 to 65535.
        /// </summary>
        public void SearchResponse(MspRequest request, uint capability, int httpPort, string name)
        {
            IPAddress sourceAddress = GetIpAddress(request.SourceIp, request.SourcePort);
            byte[] serverInfo = new ByteArrayBuilder(true)
                                    .SetValue<UInt32>(capability)
                                    .SetValue<UInt32>(sourceAddress.GetAddress())
                                    .SetValue<UInt16>(Convert.ToUInt16(httpPort))
                                    .SetValue<string>(name)
                                    .Bytes;

            SendResponse(request, serverInfo);
        }
    }
}
