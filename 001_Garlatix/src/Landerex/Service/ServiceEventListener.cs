using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;

namespace Garlatix.Landerex.Service
{
    public class ServiceEventListener
    {
        // Constatns

        private const string MulticastAddress = "239.99.97.180";

        // The group comes from the appSettings key "ListenerAddress" (the constant above when it is
        // absent); an address that is not multicast, such as 127.0.0.1, is listened on without a group.
        private static readonly IPAddress ListenerAddress = IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["ListenerAddress"] ?? MulticastAddress);

        private static readonly bool IsMulticastGroup = (ListenerAddress.GetAddressBytes()[0] & 0xF0) == 0xE0;

        private const int MulticastPort = 60010;

        private const int MaxReceiveDataSize = 524;

        // Local variables

        private static ServiceEventListener _instance;

        private UdpClient _udpClient;

        private CancellationTokenSource _cancelTokenSource;

        // Events

        public static ServiceEventListener Listener
        {
            // Created on first access; building it binds the socket and starts the receive loop.
            get { return _instance ?? (_instance = new ServiceEventListener()); }
        }

        public event DeviceFoundEventHandler DeviceFound;

        public event DeviceErrorEventHandler DeviceError;

        public event DeviceLocationUpdateEventHandler DeviceLocationUpdated;

        public event DeviceEventOccurredHandler DeviceEventOccurred;

        public event LinceseKeyChangedEventHandler LicenseKeyChanged;

        // Functions

        private ServiceEventListener()
        {
            try
            {
                _udpClient = new UdpClient();

                // Must be set before Bind; it lets other processes on this machine bind the same
                // port.
                _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                _udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, MulticastPort));

                // Joined on the loopback interface, so only notices multicast on this machine
                // arrive.
                if (IsMulticastGroup)
                {
                    _udpClient.JoinMulticastGroup(ListenerAddress, IPAddress.Loopback);
                }
            }
            catch (Exception e)
            {
                // Release the socket so the port is not held when construction fails.
                _udpClient?.Close();
                throw e;
            }

            _cancelTokenSource = new CancellationTokenSource();

             // Runs once the receive loop returns and releases the token source and socket; the
             // instance cannot receive after that. A socket that StopThread closed has left its
             // group already.
             Task.Factory.StartNew(() => MulticastListenThread(), _cancelTokenSource.Token).ContinueWith((Task t) =>
             {
                 var stopped = _cancelTokenSource.IsCancellationRequested;

                 _cancelTokenSource.Dispose();

                 _cancelTokenSource = null;

                 if (IsMulticastGroup && !stopped)
                 {
                     _udpClient.DropMulticastGroup(ListenerAddress);
                 }

                 _udpClient.Close();

                 _udpClient = null;
             });
        }

        /// <summary>
        /// Cancels and forgets the instance; the next Listener access builds a new one, which
        /// ReuseAddress lets bind the port again.
        /// </summary>
        public static void Dispose()
        {
            _instance?.StopThread();

            _instance = null;
        }

        private void StopThread()
        {
            _cancelTokenSource?.Cancel(true);

            // Receive does not watch the token: closing the socket ends it, and the loop then
            // stops on the cancelled token.
            _udpClient?.Close();
        }

        private void MulticastListenThread()
        {
            DebugLog.Output("Start Landerex Receiver");

            // A SocketException or StopThread ends the loop and so triggers the cleanup
            // continuation; any other exception, including one thrown by a handler, is logged and
            // receiving goes on.
            while (!_cancelTokenSource.IsCancellationRequested)
            {
                try
                {
                    IPEndPoint endpoint = null;

                    var serviceEvent = ServiceEvent.Create(_udpClient.Receive(ref endpoint));

                    if (serviceEvent != null)
                    {
                        OnReceiveServiceEvent(serviceEvent);
                    }
                }
                catch (SocketException e)
                {
                    DebugLog.Output("LanderexService Receive Error : " + e.Message);
                    break;
                }
                catch (Exception e)
                {
                    DebugLog.Output("LanderexService  Error : " + e.Message);
                    DebugLog.Output(e.StackTrace);
                }
            }
        }

        private void OnReceiveServiceEvent(ServiceEvent serviceEvent)
        {
            // Ids with no case here, Unknown included, are ignored.
            switch (serviceEvent.Id)
            {
                case ServiceEvent.EventId.GetReceived:
                    {
                        byte[] hostId;

                        byte slot;

                        if (serviceEvent.TryParseGetReceivedData(out hostId, out slot))
                        {
                            // Only slots 0 and 1 raise DeviceFound; other slots are dropped.
                            if (slot == 0 || slot == 1)
                            {
                                DeviceFound?.Invoke(hostId);
                            }
                        }

                        break;
                    }

                case ServiceEvent.EventId.ErrorReceived:
                    {
                        byte[] hostId;

                        int errorCode;

                        if( serviceEvent.TryParseErrorReceivedData(out hostId, out errorCode))
                        {
                            DeviceError?.Invoke(hostId, errorCode);
                        }
                    }
                    break;

                case ServiceEvent.EventId.DeviceLocationUpdated:
                    {
                        byte[] hostId;

                        bool isRegistered;

                        if (serviceEvent.TryParseDeviceLocationUpdateData(out hostId, out isRegistered))
                        {
                            DeviceLocationUpdated?.Invoke(hostId, isRegistered);
                        }
                    }
                    break;

                case ServiceEvent.EventId.DeviceEventOccurred:
                    {
                        byte[] hostId;

                        ServiceEvent.DeviceEventType eventType;

                        bool isOccurred;

                        if ( serviceEvent.TryParseDeviceEventOccurredData(out hostId, out eventType, out isOccurred) )
                        {
                            DeviceEventOccurred?.Invoke(hostId, (int)eventType, isOccurred);
                        }
                    }
                    break;

                case ServiceEvent.EventId.LicenseKeyChanged:
                    {
                        string registryPath;

                        if (serviceEvent.TryParseLicenseKeyChangedData(out registryPath))
                        {
                            LicenseKeyChanged?.Invoke(registryPath);
                        }
                    }
                    break;
            }
        }

        private class ServiceEvent
        {
            #region Consts
            public enum DeviceEventType : uint
            {
                Unknown = 0,
                Reserved = 1,
                DeviceFirstDetected = 2,
                FirmwareChanged = 3,
                ConfigurationChanged = 4,
                ConfigurationInitialized = 5,
                HighCpuUtilization = 6,
                HighNoiseLevel = 7,
                ExcessiveStation = 8,
                FrequentlyCrcError = 9,
                ChannelMovedByDfsRader = 10,
                DetectOpenAuth = 11,
                HighTransferLoad = 12
            };

            public enum EventId : byte
            {
                Unknown = 0xFF,

                AnnounceReceived = 1,

                GetReceived = 2,

                DevicesReceived = 3,

                ErrorReceived = 4,

                SurveyReceived = 5,

                MailSent = 6,

                LicenseKeyChanged = 7,

                DeviceLocationUpdated = 8,

                DeviceEventOccurred = 9,
            }

            #endregion

            #region Properties
            public ushort MagicId { get; private set; }

            public ushort Version { get; private set; }

            public EventId Id { get; private set; }

            public uint DataSize { get; private set; }

            private byte[] _data;

            public byte[] Data { get { return _data; } }
            #endregion

            #region Functions
            /// <summary>
            /// Header is 12 bytes: magic at 0, version at 2, event id at byte 4, payload size at 8,
            /// in machine byte order; bytes 5 to 7 are not read. Returns null when the datagram is
            /// shorter than the header or its size field exceeds what follows.
            /// </summary>
            public static ServiceEvent Create(byte[] buffer)
            {
                if (buffer.Length < 12)
                {
                    return null;
                }

                var notify = new ServiceEvent();

                notify.MagicId = BitConverter.ToUInt16(buffer, 0);

                notify.Version = BitConverter.ToUInt16(buffer, 2);

                if (!buffer[4].TryParseToEnum(out EventId id))
                {
                    id = EventId.Unknown;
                }

                notify.Id = id;

                notify.DataSize = BitConverter.ToUInt32(buffer, 8);

                // Bytes past DataSize are dropped: a 20-byte datagram declaring 6 gives a 6-byte
                // payload.
                if (notify.DataSize > (uint)(buffer.Length - 12))
                {
                    return null;
                }

                notify._data = ExtensionLibrary.SubArray(buffer, (int)notify.DataSize, 12);

                return notify;
            }

            /// <summary>
            /// Payload is a 6-byte host id, optionally followed by a slot byte; a 6-byte payload is
            /// accepted with slot 0.
            /// </summary>
            public bool TryParseGetReceivedData(out byte[] hostId, out byte slot)
            {
                hostId = null;

                slot = 0;

                if (Id != EventId.GetReceived || _data == null || _data.Length <= 5)
                {
                    return false;
                }
                else
                {
                    hostId = ExtensionLibrary.SubArray(_data, 6, 0);

                    if (_data.Length > 6)
                    {
                        slot = _data[6];
                    }

                    return true;
                }
            }

            public bool TryParseErrorReceivedData(out byte[] hostId, out int errorCode)
            {
                hostId = null;

                errorCode = 0;

                // Needs 10 bytes: the 6-byte host id, then a 4-byte error code at offset 6.
                if (Id != EventId.ErrorReceived || _data == null || _data.Length < 10)
                {
                    return false;
                }
                else
                {
                    hostId = ExtensionLibrary.SubArray(_data, 6, 0);

                    errorCode = BitConverter.ToInt32(_data, 6);

                    return true;
                }
            }

            public bool TryParseDeviceLocationUpdateData(out byte[] hostId, out bool isRegistered)
            {
                isRegistered = false;

                hostId = null;

                if (Id != EventId.DeviceLocationUpdated || _data == null || _data.Length < 7 )
                {
                    return false;
                }
                else
                {
                    hostId = ExtensionLibrary.SubArray(_data, 6, 0);

                    // Only the value 1 means registered; any other byte reads as false.
                    isRegistered = _data[6] == 0x01;

                    return true;
                }
            }

            public bool TryParseDeviceEventOccurredData(out byte[] hostId, out DeviceEventType eventType, out bool isOccurred)
            {
                isOccurred = false;

                hostId = null;

                eventType = DeviceEventType.Unknown;

                // Needs 11 bytes: host id, 4-byte event type at 6, flag byte at 10, where any
                // nonzero flag is true.
                if (Id != EventId.DeviceEventOccurred || _data == null || _data.Length < 11)
                {
                    return false;
                }
                else
                {
                    hostId = ExtensionLibrary.SubArray(_data, 6, 0);

                    // Enum.ToObject does not validate, so a number outside DeviceEventType passes
                    // through unchanged.
                    eventType = ( DeviceEventType )Enum.ToObject( typeof( DeviceEventType ), BitConverter.ToInt32(_data, 6) );

                    isOccurred = BitConverter.ToBoolean(_data, 10);

                    return true;
                }
            }

            public bool TryParseLicenseKeyChangedData(out string registryPath)
            {
                registryPath = null;

                if (Id != EventId.LicenseKeyChanged || _data == null || _data.Length < 1 )
                {
                    return false;
                }
                else
                {
                    // The whole payload is decoded, so trailing zero bytes stay in the string.
                    registryPath = System.Text.Encoding.ASCII.GetString(_data);

                    return true;
                }
            }
            #endregion
        }

    }
}
