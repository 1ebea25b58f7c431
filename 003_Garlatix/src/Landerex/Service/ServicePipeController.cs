/*
 * Talks to a local service over named pipes and turns the service's binary replies into device and
 * wireless records. Each public call goes through PipeSequence, which takes the instance lock,
 * opens a fresh client pipe and runs a callback that writes one ServiceRequest and reads one
 * ServiceResponse through PipeHandle. Once connected, it sends a Disconnect header before closing.
 * Every message is a 12-byte header followed by a payload whose length the header carries. Reply
 * payloads are parsed by the Analyze methods, which share one convention: each takes a level,
 * reads fields at a running offset with ServiceHelper, keeps the bytes it consumed as raw data and
 * moves the caller's offset past them, so the calls must follow wire order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Diagnostics;
using System.Security.Principal;

namespace Garlatix.Landerex.Service
{
    /// <summary>
    /// One instance owns one lock, so pipe calls on that instance run one at a time; separate
    /// instances are not serialized against each other.
    /// </summary>
    public class ServicePipeController
    {
        #region NamedPipe Name

        /// <summary>
        /// Five Getdev pipe names; GetDeviceInfo uses the entry at index 1. Names are relative to
        /// the local machine, which PipeSequence selects with ".".
        /// </summary>
        private static readonly string[] GetDevPipeName = new string[5] 
        {
            "Garlatix\\SmpService\\Getdev01",
            "Garlatix\\SmpService\\Getdev02",
            "Garlatix\\SmpService\\Getdev03",
            "Garlatix\\SmpService\\Getdev04",
            "Garlatix\\SmpService\\Getdev05",
        };

        private const string OptionPipeName = @"Garlatix\SmpService\Option";
        private const string SetDevPipeName = @"Garlatix\SmpService\Setdev";
        private const string NotifyPipeName = @"Garlatix\SmpService\Utility";

        #endregion

        #region Service data type definitions

        /// <summary>
        /// Outgoing message. The header fields are fixed at construction from the class constants,
        /// and the payload is copied, so later changes to the caller's array do not reach the pipe.
        /// </summary>
        private class ServiceRequest
        {
            public ushort MagicId { get; private set; }
            public ushort Version { get; private set; }
            public CommandId Command { get; private set; }
            public uint DataSize { get; private set; }

            private byte[] _data;
            public byte[] Data { get { return _data; } }

            /// <summary>
            /// A null srcData gives DataSize 0 and a null Data, and an empty array gives DataSize 0
            /// and an empty Data; either way GetBytes emits a header-only 12-byte message.
            /// </summary>
            public ServiceRequest(CommandId command, byte[] srcData)
            {
                this.MagicId = ServicePipeController.MagicId;
                this.Version = ServicePipeController.ProtocolVersion;
                this.Command = command;
                if (srcData != null)
                    this.DataSize = (uint)srcData.Length;
                else
                    this.DataSize = 0;

                if (srcData != null)
                {
                    this._data = new byte[this.DataSize];
                    Buffer.BlockCopy(srcData, 0, this._data, 0, (int)this.DataSize);
                }
                else
                    this._data = null;
            }

            private ServiceRequest()
            {
            }

            /// <summary>
            /// Layout: bytes 0-1 MagicId, 2-3 Version, 4 Command, 5-7 zero, 8-11 DataSize, then the
            /// payload from byte 12. For example, a 6-byte payload gives an 18-byte array with 6 at
            /// offset 8. BitConverter writes in the host's byte order, so the service must read the
            /// same order.
            /// </summary>
            public byte[] GetBytes()
            {
                var bufferData = new byte[ServicePipeController.ProtocolHeaderSize + this.DataSize];

                // A new array is already zeroed; this restates that bytes 5 to 7, which no field
                // fills, go out as zero.
                Array.Clear(bufferData, 0, bufferData.Length);

                Buffer.BlockCopy(BitConverter.GetBytes(MagicId), 0, bufferData, 0, 2);
                Buffer.BlockCopy(BitConverter.GetBytes(Version), 0, bufferData, 2, 2);
                bufferData[4] = (byte)Command;
                Buffer.BlockCopy(BitConverter.GetBytes(DataSize), 0, bufferData, 8, 4);
                if (DataSize > 0 && Data != null)
                    Buffer.BlockCopy(Data, 0, bufferData, ServicePipeController.ProtocolHeaderSize, (int)DataSize);

                return bufferData;
            }
        }

        /// <summary>
        /// Incoming message, parsed from a complete buffer that PipeHandle.Read has assembled: the
        /// header followed by exactly DataSize payload bytes. Byte 5, which requests leave zero,
        /// carries the result.
        /// </summary>
        private class ServiceResponse
        {
            public ushort MagicId { get; private set; }
            public ushort Version { get; private set; }
            public CommandId Command { get; private set; }
            public ResponseResult Result { get; private set; }
            public uint DataSize { get; private set; }

            private byte[] data;
            public byte[] Data { get { return data; } }

            /// <summary>
            /// Bytes 4 and 5 become enums through their decimal text: byte 1 becomes "1" and then
            /// Success. Text that does not parse falls back to Unknown or Failed. The payload is
            /// copied from offset 12, and a buffer shorter than 12 + DataSize makes BlockCopy
            /// throw.
            /// </summary>
            public ServiceResponse(byte[] buffer)
            {
                this.MagicId = BitConverter.ToUInt16(buffer, 0);
                this.Version = BitConverter.ToUInt16(buffer, 2);
                CommandId command;
                if (!Enum.TryParse(buffer[4].ToString(), out command))
                    command = CommandId.Unknown;
                this.Command = command;
                ResponseResult result;
                if (!Enum.TryParse(buffer[5].ToString(), out result))
                    result = ResponseResult.Failed;
                this.Result = result;
                this.DataSize = BitConverter.ToUInt32(buffer, 8);

                this.data = new byte[this.DataSize];
                Buffer.BlockCopy(buffer, ServicePipeController.ProtocolHeaderSize, data, 0, (int)this.DataSize);
            }

            private ServiceResponse()
            {
            }
        }
        #endregion

        const ushort ProtocolVersion = 0x0001;
        const ushort EventMagicId = 0x4D53;

        /// <summary>
        /// Written into every request and compared with the first two bytes of every reply; a
        /// mismatch makes PipeHandle.Read return null.
        /// </summary>
        const ushort MagicId = 0x4D53;
        /// <summary>
        /// Header length in bytes: magic 2, version 2, command 1, result 1, two zero bytes, size 4.
        /// </summary>
        const int ProtocolHeaderSize = 12;

        /// <summary>
        /// Each is a single-bit value, so several can be combined with | and tested with &amp;.
        /// </summary>
        public const UInt32 QueryVersion2    = 0x00000001;
        public const UInt32 SurveyFunction   = 0x00000002;
        public const UInt32 SetCommand       = 0x00000004;
        public const UInt32 GetSyslog        = 0x00000008;
        public const UInt32 HostIdEnc        = 0x00000010;
        public const UInt32 NXDFS            = 0x00000020;
        public const UInt32 ControlFlag      = 0x10000000;
        public const UInt32 ControlReboot    = 0x20000000;
        public const UInt32 ControlDefault   = 0x40000000;
        public const UInt32 ControlFirmUp    = 0x80000000;
        public const UInt32 OemComTest       = 0x00000001;

        /// <summary>
        /// Stored in header byte 4 of both requests and replies.
        /// </summary>
        enum CommandId : byte
        {
            Unknown = 0xff,
            Disconnect		 = 0,
            GetOption		 = 1,
            SetOption		 = 2,
            GetDeviceList    = 3,
            GetDeviceInfo    = 4,
            Update			 = 5,
            Observe			 = 6,
            RequestSurvey    = 7,
            GetSurveyData    = 8,
            SetLicenseKey	 = 9,
            ExportDatabase	 = 10,
            GetHostId		 = 11,
            NotifyOperation	 = 12,
            SetGetRequest    = 13,
            GetHistory	     = 14,

            SetDebugMode     = 0xff,
        }

        #region Service data type definitions

        /// <summary>
        /// The GetBlockSize methods are static, and each subclass hides its parent's method with
        /// new, so there is no virtual dispatch: the type named in the call picks the method.
        /// AnalyzeDeviceInfoList calls DeviceInfo.GetBlockSize, which delegates down the chain
        /// while the level is below each class's own level.
        /// </summary>
        public abstract class BaseStruct
        {
            /// <summary>
            /// This 0 is not reached through the DeviceInfo chain, because DeviceInfoLv1 returns
            /// without calling it.
            /// </summary>
            public static int GetBlockSize(int level)
            {
                return 0;
            }
        }

        /// <summary>
        /// Level-1 device record; each higher level subclasses it and adds fields or only a larger
        /// block size. AnalyzeDeviceInfo always builds the most derived DeviceInfo, whatever the
        /// level, and leaves the fields that level lacks null or 0.
        /// </summary>
        public class DeviceInfoLv1 : BaseStruct
        {
            public byte[] HostId { get; private set; }
            public uint IpAddress { get; private set; }
            public ushort Vid { get; private set; }
            public ushort ConfigHash { get; private set; }
            public bool IsMonitored { get; private set; }
            public DateTime LastUpdate { get; private set; }
            public SxsmpTagSysInfoIf InfoIf { get; private set; }
            public SxsmpTagSysInfoMac InfoMac { get; private set; }
            public SxsmpTagSysStBasic StatBasic { get; private set; }
            public LanderexTagSysStError StatError { get; private set; }

            public DeviceInfoLv1(byte[] hostId, uint dwIp, ushort vid, ushort confHash, bool bMonitored,
                uint lastUpdate, SxsmpTagSysInfoIf smpSysIf, SxsmpTagSysInfoMac smpSysMac, 
                SxsmpTagSysStBasic smpSysBasic, LanderexTagSysStError smpSysError)
            {
                this.HostId = hostId;
                this.IpAddress = dwIp;
                this.Vid = vid;
                this.ConfigHash = confHash;
                this.IsMonitored = bMonitored;
                // lastUpdate counts seconds from the Unix epoch in UTC; for example, 3600 is one
                // hour after the epoch. The result is then shown in the machine's local time zone.
                DateTime baseTime = new DateTime(1970,1,1,0,0,0,0, System.DateTimeKind.Utc);
                baseTime = baseTime.AddSeconds(lastUpdate);
                this.LastUpdate = baseTime.ToLocalTime();
                this.InfoIf = smpSysIf;
                this.InfoMac = smpSysMac;
                this.StatBasic = smpSysBasic;
                this.StatError = smpSysError;
            }

            /// <summary>
            /// Returns 657 at every level, ending the chain. That is the byte count
            /// AnalyzeDeviceInfo consumes at level 1: 22 fixed bytes, 534 for the Mac tag, 16 for
            /// If, 75 for StBasic and 10 for StError.
            /// </summary>
            public new static int GetBlockSize(int level)
            {
                return 657;
            }
        }

        public class DeviceInfoLv2 : DeviceInfoLv1
        {
            public uint Properties { get; private set; }

            public DeviceInfoLv2(byte[] hostId, uint dwIp, ushort vid, ushort confHash, bool bMonitored,
                uint lastUpdate, uint properties, SxsmpTagSysInfoIf smpSysIf,
                SxsmpTagSysInfoMac smpSysMac, SxsmpTagSysStBasic smpSysBasic, LanderexTagSysStError smpSysError)
                    : base(hostId, dwIp, vid, confHash, bMonitored, lastUpdate, smpSysIf, smpSysMac, smpSysBasic, smpSysError)
            {
                this.Properties = properties;
            }

            /// <summary>
            /// Level 2 adds the 4-byte properties word and the 6-byte country code: 657 + 10 = 667.
            /// </summary>
            public new static int GetBlockSize(int level)
            {
                if (level < 2)
                    return DeviceInfoLv1.GetBlockSize(level);

                return 667;
            }
        }

        public class DeviceInfoLv3 : DeviceInfoLv2
        {
            public DeviceInfoLv3(byte[] hostId, uint dwIp, ushort vid, ushort confHash, bool bMonitored,
                uint lastUpdate, uint properties, SxsmpTagSysInfoIf smpSysIf,
                SxsmpTagSysInfoMac smpSysMac, SxsmpTagSysStBasic smpSysBasic, LanderexTagSysStError smpSysError)
                    : base(hostId, dwIp, vid, confHash, bMonitored, lastUpdate, properties, smpSysIf, smpSysMac, smpSysBasic, smpSysError)
            {
            }

            /// <summary>
            /// Level 3 adds the 2-byte OEM field of the error tag: 667 + 2 = 669.
            /// </summary>
            public new static int GetBlockSize(int level)
            {
                if (level < 3)
                    return DeviceInfoLv2.GetBlockSize(level);

                return 669;
            }
        }

        public class DeviceInfoLv4 : DeviceInfoLv3
        {
            public DeviceInfoLv4(byte[] hostId, uint dwIp, ushort vid, ushort confHash, bool bMonitored,
                uint lastUpdate, uint properties, SxsmpTagSysInfoIf smpSysIf,
                SxsmpTagSysInfoMac smpSysMac, SxsmpTagSysStBasic smpSysBasic, LanderexTagSysStError smpSysError)
                    : base(hostId, dwIp, vid, confHash, bMonitored, lastUpdate, properties, smpSysIf, smpSysMac, smpSysBasic, smpSysError)
            {
            }

            /// <summary>
            /// Level 4 adds the 258-byte status text and 8 bytes of interface counts: 669 + 266 =
            /// 935.
            /// </summary>
            public new static int GetBlockSize(int level)
            {
                if (level < 4)
                    return DeviceInfoLv3.GetBlockSize(level);

                return 935;
            }
        }

        public class DeviceInfoLv5 : DeviceInfoLv4
        {
            public uint OemProperties { get; private set; }
            public LanderexTagUtilSysInfo UtilityInfo { get; private set; }

            public DeviceInfoLv5(byte[] hostId, uint dwIp, ushort vid, ushort confHash, bool bMonitored,
                uint lastUpdate, uint properties, uint oem, SxsmpTagSysInfoIf smpSysIf,
                SxsmpTagSysInfoMac smpSysMac, SxsmpTagSysStBasic smpSysBasic, LanderexTagSysStError smpSysError, LanderexTagUtilSysInfo smpUtilInfo)
                    : base(hostId, dwIp, vid, confHash, bMonitored, lastUpdate, properties, smpSysIf, smpSysMac, smpSysBasic, smpSysError)
            {
                this.OemProperties = oem;
                this.UtilityInfo = smpUtilInfo;
            }

            /// <summary>
            /// Level 5 adds the 4-byte OEM properties word and the 15-byte util tag: 935 + 19 =
            /// 954.
            /// </summary>
            public new static int GetBlockSize(int level)
            {
                if (level < 5)
                    return DeviceInfoLv4.GetBlockSize(level);
                return 954;
            }
        }

        public class DeviceInfo : DeviceInfoLv5
        {
            public SxsmpTagSysInfoService InfoService { get; private set; }

            public DeviceInfo(byte[] hostId, uint dwIp, ushort vid, ushort confHash, bool bMonitored,
                uint lastUpdate, uint properties, uint oem, SxsmpTagSysInfoIf smpSysIf,
                SxsmpTagSysInfoMac smpSysMac, SxsmpTagSysStBasic smpSysBasic, LanderexTagSysStError smpSysError,
                LanderexTagUtilSysInfo smpUtilInfo, SxsmpTagSysInfoService smpSysService)
                    : base(hostId, dwIp, vid, confHash, bMonitored, lastUpdate, properties, oem, smpSysIf, smpSysMac, smpSysBasic, smpSysError, smpUtilInfo)
            {
                this.InfoService = smpSysService;
            }

            /// <summary>
            /// Level 6 and above add the 2-byte printer count and the 9-byte service tag: 954 + 11
            /// = 965. For example, level 3 passes through DeviceInfo, Lv5 and Lv4, which all
            /// delegate, and stops at Lv3 with 669.
            /// </summary>
            public new static int GetBlockSize(int level)
            {
                if (level < 6)
                    return DeviceInfoLv5.GetBlockSize(level);
                return 965;
            }
        }

        /// <summary>
        /// Holds the three HAL tags that AnalyzeWirelessModuleInfo reads for each module, in info,
        /// status, error order.
        /// </summary>
        public class WirelessModuleInfoLv1
        {
            public LanderexTagIfHalInfo HalInfo { get; private set; }
            public LanderexTagIfHalBasic HalStatus { get; private set; }
            public LanderexTagIfHalError HalError { get; private set; }

            public WirelessModuleInfoLv1(LanderexTagIfHalInfo info, LanderexTagIfHalBasic basic, LanderexTagIfHalError error)
            {
                this.HalInfo = info;
                this.HalStatus = basic;
                this.HalError = error;
            }

        }

        public class WirelessModuleInfo : WirelessModuleInfoLv1
        {
            public WirelessModuleInfo(LanderexTagIfHalInfo info, LanderexTagIfHalBasic basic, LanderexTagIfHalError error)
                : base(info, basic, error)
            {
            }
        }

        /// <summary>
        /// Holds the three VAP tags read first in each AnalyzeWirelessLanInfo record. MeshInfo and
        /// StationInfo are added by subclasses and are null at levels that lack them.
        /// </summary>
        public class WirelessLanInfoLv1
        {
            public LanderexTagIfVapInfo VapInfo { get; private set; }
            public LanderexTagIfVapBasic VapStatus { get; private set; }
            public LanderexTagIfVapError VapError { get; private set; }

            public WirelessLanInfoLv1(LanderexTagIfVapInfo vapInfo, LanderexTagIfVapBasic vapBasic, LanderexTagIfVapError vapError)
            {
                this.VapInfo = vapInfo;
                this.VapStatus = vapBasic;
                this.VapError = vapError;
            }
        }

        public class WirelessLanInfoLv2 : WirelessLanInfoLv1
        {
            public WirelessLanInfoLv2(LanderexTagIfVapInfo vapInfo, LanderexTagIfVapBasic vapBasic, LanderexTagIfVapError vapError)
                : base(vapInfo, vapBasic, vapError)
            {
            }
        }

        public class WirelessLanInfoLv3 : WirelessLanInfoLv2
        {
            public LanderexTagNetMeshInfo MeshInfo { get; private set; }

            public WirelessLanInfoLv3(LanderexTagIfVapInfo vapInfo, LanderexTagIfVapBasic vapBasic, LanderexTagIfVapError vapError, LanderexTagNetMeshInfo meshInfo) 
                : base(vapInfo, vapBasic, vapError)
            {
                this.MeshInfo = meshInfo;
            }
        }

        public class WirelessLanInfo : WirelessLanInfoLv3
        {
            public LanderexTagIfVapStInfo StationInfo { get; private set; }
            public DateTime? GetTime { get; private set; }

            /// <summary>
            /// time is null below level 4, which leaves GetTime null; otherwise it is converted
            /// from Unix seconds to local time, as in DeviceInfoLv1.
            /// </summary>
            public WirelessLanInfo(LanderexTagIfVapInfo vapInfo, LanderexTagIfVapBasic vapBasic, LanderexTagIfVapError vapError, LanderexTagNetMeshInfo meshInfo, 
                LanderexTagIfVapStInfo stInfo, uint? time) : base(vapInfo, vapBasic, vapError, meshInfo)
            {
                this.StationInfo = stInfo;
                if (time != null)
                {                
                    DateTime baseTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                    baseTime = baseTime.AddSeconds(time.Value);
                    GetTime = baseTime.ToLocalTime();
                }
                else
                    GetTime = null;
            }
        }

        enum PipeRequestType : byte
        {
            System                   = 0x01,
            Wired                    = 0x02,
            WHAL                     = 0x03,
            WLAN                     = 0x04,
            Bridge                   = 0x05,
            VLAN                     = 0x06,
            Network                  = 0x07,
            USB                      = 0x08,
            Serial                   = 0x09,
            VSP                      = 0x0A,
            Util                     = 0x0B,
            Driver                   = 0x0C,
            SVL                      = 0x0D,
            SDS                      = 0x0E,
            PS                       = 0x0F,
            NAS                      = 0x10,
            MeshConnect              = 0x11,
            MeshRoute                = 0x12,
        }

        /// <summary>
        /// Header byte 5 of a reply; callers treat only Success as a good outcome.
        /// </summary>
        enum ResponseResult : byte
        {
            Failed                  = 0x00,
            Success                 = 0x01,
        }

        #endregion

        #region Service communication function

        /// <summary>
        /// Wraps one client stream for one PipeSequence run. isConnected gates reads, writes and
        /// closes, so after a failed Connect, Write returns false, Read returns null and Close does
        /// nothing.
        /// </summary>
        private class PipeHandle
        {
            private NamedPipeClientStream pipe;
            private bool isConnected;

            public PipeHandle(NamedPipeClientStream namedPipe)
            {
                this.isConnected = false;
                this.pipe = namedPipe;
            }

            private PipeHandle()
            {
            }

            /// <summary>
            /// Connect failures are caught and logged, so Open returns false instead of throwing. A
            /// call after a successful connect returns true without reconnecting.
            /// </summary>
            public bool Open(int timeout)
            {
                if (!this.isConnected)
                {
                    try
                    {
                        this.pipe.Connect(timeout);
                        this.isConnected = true;
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Output("Failed to Connect to Service pipe : {0}", ex.Message);
                        Console.WriteLine(ex);
                    }
                }

                return this.isConnected;
            }

            /// <summary>
            /// Sends a header-only Disconnect so the service sees an orderly end, then closes the
            /// stream even if that write fails. The flag is cleared afterwards, so a repeated Close
            /// does nothing.
            /// </summary>
            public void Close()
            {
                if (this.isConnected)
                {
                    try
                    {
                        // Forced close
                        var request = new ServiceRequest(CommandId.Disconnect, null);
                        // Only the 12 header bytes are written, since a Disconnect carries no
                        // payload.
                        pipe.Write(request.GetBytes(), 0, ServicePipeController.ProtocolHeaderSize);
                        pipe.Flush();
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Output("Failed to disconnect Service pipe : {0}", ex.Message);
                    }
                    finally
                    {
                        pipe.Close();
                    }

                    this.isConnected = false;
                }
            }

            /// <summary>
            /// Returns false without touching the pipe when not connected. Write errors are not
            /// caught here; they reach PipeSequence, which logs them and yields false.
            /// </summary>
            public bool Write(ServiceRequest request)
            {
                if (!this.isConnected)
                {
                    DebugLog.Output("Pipe not opened");
                    return false;
                }

                this.pipe.Write(request.GetBytes(), 0, ServicePipeController.ProtocolHeaderSize + (int)request.DataSize);
                this.pipe.Flush();
                // Blocks until the service has read every byte written. Windows only: other
                // platforms' pipes have no drain wait (PlatformNotSupportedException).
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    this.pipe.WaitForPipeDrain();

                return true;
            }

            /// <summary>
            /// Reads exactly one message. The magic comes first, so a stream that does not start
            /// with it is rejected after only 2 bytes; then come the rest of the header and the
            /// body whose length the header gives. For example, a size of 40 leads to a 52-byte
            /// buffer filled to the end.
            /// </summary>
            public ServiceResponse Read()
            {
                if (!this.isConnected)
                {
                    DebugLog.Output("Pipe not opened");
                    return null;
                }

                var headerBuffer = new byte[ServicePipeController.ProtocolHeaderSize];
                this.ReadFully(headerBuffer, 0, 2);
                var magic = BitConverter.ToUInt16(headerBuffer, 0);
                if (magic != ServicePipeController.MagicId)
                {
                    Console.WriteLine("Wrong magic : {0:x}", magic);
                    return null;
                }

                this.ReadFully(headerBuffer, 2, ServicePipeController.ProtocolHeaderSize - 2);
                var bodySize = BitConverter.ToInt32(headerBuffer, 8);
                var buff = new byte[ServicePipeController.ProtocolHeaderSize + bodySize];

                // The header is copied to the front so ServiceResponse can parse one contiguous
                // buffer.
                Buffer.BlockCopy(headerBuffer, 0, buff, 0, headerBuffer.Length);

                if (bodySize > 0)
                    this.ReadFully(buff, headerBuffer.Length, bodySize);

                return new ServiceResponse(buff);
            }

            /// <summary>
            /// The pipe may deliver a large reply in several pieces, so reading goes on until count
            /// bytes have come; a pipe that ends before then throws.
            /// </summary>
            private void ReadFully(byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    var read = this.pipe.Read(buffer, offset, count);
                    if (read == 0)
                        throw new EndOfStreamException();
                    offset += read;
                    count -= read;
                }
            }
        }

        /// <summary>
        /// Runs one exchange on a new connection to the named pipe. process receives an open
        /// handle, and the bool it returns becomes the result. A failed connect, or any exception
        /// from process, yields false after logging. The handle is closed in finally, before the
        /// using block disposes the stream, so the Disconnect header is attempted on every path
        /// that connected.
        /// </summary>
        private bool PipeSequence(string pipeName, Func<PipeHandle, bool> process)
        {
            var result = true;

            // The lock is held for the whole connect, exchange and close, so calls on one instance
            // cannot interleave on the wire. A waiting call can be delayed by up to the 5-second
            // connect timeout plus the exchange.
            lock (_pipeLock)
            {
                // The Impersonation level lets the service act as the calling user when it handles
                // the request.
                using (var namedPipe =
                    new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation))
                {
                    PipeHandle pipe = null;
                    try
                    {
                        pipe = new PipeHandle(namedPipe);
                        // Waits at most 5000 ms for the service to accept the connection.
                        result = pipe.Open(5000);

                        if (result == true)
                        {
                            result = process(pipe);
                        }
                        else
                        {
                            Console.WriteLine("Pipe cannnot get handle");
                        }
                    }
                    catch (IOException ioe)
                    {
                        DebugLog.Output("Pipe Sequence Error: {0}", ioe.ToString());
                        result = false;
                    }
                    catch (Exception e)
                    {
                        DebugLog.Output("Pipe Sequence Error: {0}", e.ToString());
                        result = false;
                    }
                    finally
                    {
                        if (pipe != null)
                        {
                            pipe.Close();
                        }
                    }
                }
            }

            return result;
        }
        #endregion


        /// <summary>
        /// The lock object is created here and assigned nowhere else, so every call on this
        /// instance shares it.
        /// </summary>
        public ServicePipeController()
        {
            this._pipeLock = new object();
        }

        /// <summary>
        /// Sends Update on the Setdev pipe with the address as raw bytes, and returns true only
        /// when a reply arrives with Success.
        /// </summary>
        public bool UpdateDevice(string ether)
        {
            return this.PipeSequence(SetDevPipeName, (pipe) =>
            {
                var result = true;

                // Ethernet address string -> byte[]
                var rawEther = ether.Split(':').Select((eth) =>
                    {
                        // Each colon-separated part is parsed as hex: "0a:ff" becomes the bytes
                        // 0x0A and 0xFF, so the payload has as many bytes as there are parts. A
                        // part that is not hex, an empty string or a null ether throws inside the
                        // callback, and PipeSequence turns that into false.
                        return Byte.Parse(eth, System.Globalization.NumberStyles.HexNumber);
                    }
                ).ToArray();

                var request = new ServiceRequest(CommandId.Update, rawEther);
                result = pipe.Write(request);
                if (result == true)
                {
                    // A null reply (wrong magic) and a Failed result both give false.
                    var response = pipe.Read();
                    result = response != null && response.Result == ResponseResult.Success;
                }

                return result;
            });
        }

        /// <summary>
        /// Asks the Getdev pipe at index 1 for one device by its 6-byte address and parses the
        /// reply at level 6. Returns false on a pipe failure, a parse exception or a missing reply.
        /// A reply with Failed, or a payload under 6 bytes, still returns true but leaves device
        /// null, so callers must check device as well.
        /// </summary>
        public bool GetDeviceInfo(byte[] ether, out DeviceInfo device)
        {
            DeviceInfo devInfo = null;

            bool ret = this.PipeSequence(GetDevPipeName[1], (pipe) =>
            {
                var result = true;

                // Payload: byte 0 is the level, byte 1 is the value 1, and bytes 2-7 are the
                // address. An ether shorter than 6 bytes makes BlockCopy throw, which becomes
                // false; bytes beyond the sixth are ignored.
                var payload = new byte[8];
                payload[0] = 6;
                payload[1] = 1;
                Buffer.BlockCopy(ether, 0, payload, 2, 6);
                var request = new ServiceRequest(CommandId.GetDeviceInfo, payload);
                result = pipe.Write(request);
                if (result == true)
                {
                    var response = pipe.Read();
                    if (response == null)
                        return false;

                    if (response.Result == ResponseResult.Success)
                    {
                        int offset = 0;
                        // payload[0] is both the level sent to the service and the level used to
                        // parse the reply, so the two cannot drift apart. 6 selects the full
                        // DeviceInfo layout.
                        devInfo = this.AnalyzeDeviceInfo(payload[0], response.Data, ref offset);
                    }
                }

                return result;
            });

            // devInfo is set inside the callback, which runs synchronously under PipeSequence, so
            // its value is final here.
            device = devInfo;
            return ret;
        }

        #region Parse Data

        #region parse information data

        /// <summary>
        /// Like the other tag parsers below, this reads from a local copy of start and writes the
        /// new position back only at the end, so an exception leaves the caller's offset unchanged.
        /// The bytes consumed are kept as the tag's raw data.
        /// </summary>
        private SxsmpTagSysInfoIf AnalyzeSysInfoIf(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var wired = ServiceHelper.ToByte(buffer, ref offset);
            var hal = ServiceHelper.ToByte(buffer, ref offset);
            var vap = ServiceHelper.ToByte(buffer, ref offset);
            var bridge = ServiceHelper.ToByte(buffer, ref offset);
            var vlan = ServiceHelper.ToByte(buffer, ref offset);
            var usb = ServiceHelper.ToByte(buffer, ref offset);

            byte? push = null;
            byte? dip = null;
            byte? serial = null;
            byte? vsp = null;
            // Level 4 adds four counts (8 bytes) and level 6 one more (2 bytes). The tag is
            // 16 bytes at levels 1 to 3, 24 at 4 and 5, and 26 at 6.
            if (level >= 4)
            {
                push = ServiceHelper.ToByte(buffer, ref offset);
                dip = ServiceHelper.ToByte(buffer, ref offset);
                serial = ServiceHelper.ToByte(buffer, ref offset);
                vsp = ServiceHelper.ToByte(buffer, ref offset);
            }

            byte? printer = null;
            if (level >= 6)
            {
                printer = ServiceHelper.ToByte(buffer, ref offset);
            }

            // Skip and Take copy exactly the bytes this tag consumed, from start up to offset.
            var data = new SxsmpTagSysInfoIf(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                wired, hal, vap, bridge, vlan, usb, push, dip, serial, vsp, printer);

            start = offset;
            return data;
        }

        private SxsmpTagSysInfoMac AnalyzeSysInfoMac(int level, byte[] buffer, ref int start)
        {
            // String widths are counted in UTF-16 units. TagsDataNameMax takes 130 bytes,
            // TagsDataCodeMax 6 bytes and TagsDataInfoSize 258. The country code is present from
            // level 2 and the status info from level 4.
            var offset = start;

            // Byte count at level 1: tag 4, category 5, name 130, version 5 and three more
            // 130-byte strings, for 534. The country code raises this to 540, and the status text
            // to 798.
            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var category = ServiceHelper.ToUInt32(buffer, ref offset);
            var name = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataNameMax);
            var version = ServiceHelper.ToUInt32(buffer, ref offset);
            var versionString = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataNameMax);
            var company = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataNameMax);
            var hostName = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataNameMax);
            string countryCode = null;
            if (level >= 2)
            {
                countryCode = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataCodeMax);
            }
            string statusInfo = null;
            if (level >= 4)
            {
                statusInfo = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataInfoSize);
            }

            var data = new SxsmpTagSysInfoMac(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                category, name, version, versionString, company, hostName, countryCode, statusInfo);

            start = offset;
            return data;
        }

        private SxsmpTagSysStBasic AnalyzeSysStBasic(int level, byte[] buffer, ref int start)
        {
            // Fixed width of the load area in bytes, independent of cpuCnt.
            const int CpuLoadAreaSize = 64;

            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            // A null count, from a zero presence byte, leaves loads null, but the area is still
            // skipped below.
            var cpuCnt = ServiceHelper.ToByte(buffer, ref offset);
            List<float> loads = null;
            if (cpuCnt != null)
            {
                var index = offset;
                loads = new List<float>();
                for (int i = 0; i < cpuCnt.Value; ++i)
                {
                    var whole = buffer[index];
                    var hundredths = buffer[index + 1];
                    // Each load is two bytes, whole part then hundredths: bytes 12 and 34 give
                    // 12.34.
                    var value = whole + (0.01f * hundredths);

                    index += 2;
                    loads.Add(value);
                }
            }
            // The CPU load area is a fixed 64 bytes whatever the CPU count. Loads are read with a
            // separate index, so offset jumps straight past the area to the tick count. 64 bytes hold 32
            // two-byte loads.
            offset += CpuLoadAreaSize;
            var tickCount = ServiceHelper.ToUInt32(buffer, ref offset);

            // Total consumed: tag 4 + count 2 + area 64 + tick count 5 = 75 bytes at every level.
            var data = new SxsmpTagSysStBasic(tagId, buffer.Skip(start).Take(offset - start).ToArray(), loads, tickCount);

            start = offset;
            return data;
        }

        /// <summary>
        /// 10 bytes below level 3 (tag 4 and two 3-byte counters); level 3 and up add a 2-byte OEM
        /// field, for 12.
        /// </summary>
        private LanderexTagSysStError AnalyzeSysStError(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var debugMessage = ServiceHelper.ToUInt16(buffer, ref offset);
            var excMessage = ServiceHelper.ToUInt16(buffer, ref offset);
            byte? oemData = null;
            if (level >= 3)
            {
                oemData = ServiceHelper.ToByte(buffer, ref offset);
            }

            var data = new LanderexTagSysStError(tagId, buffer.Skip(start).Take(offset - start).ToArray(), debugMessage, excMessage, oemData);

            start = offset;
            return data;
        }

        /// <summary>
        /// Below level 6, returns null without moving start, so the next parser reads from the same
        /// place. At level 6 it consumes 9 bytes: the tag and a 5-byte flags word.
        /// </summary>
        private SxsmpTagSysInfoService AnalyzeSysInfoService(int level, byte[] buffer, ref int start)
        {
            SxsmpTagSysInfoService data = null;

            if (level < 6)
                return data;

            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var flags = ServiceHelper.ToUInt32(buffer, ref offset);
            data = new SxsmpTagSysInfoService(tagId, buffer.Skip(start).Take(offset - start).ToArray(), flags);

            start = offset;
            return data;
        }

        /// <summary>
        /// Below level 5, returns null and leaves start alone. Otherwise it reads 15 bytes: tag 4,
        /// a 9-byte 64-bit value and a 2-byte byte field.
        /// </summary>
        private LanderexTagUtilSysInfo AnalyzeUtilSysInfo(int level, byte[] buffer, ref int start)
        {
            LanderexTagUtilSysInfo data = null;

            if (level < 5)
                return data;

            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var product = ServiceHelper.ToUInt64(buffer, ref offset);
            var response = ServiceHelper.ToByte(buffer, ref offset);
            data = new LanderexTagUtilSysInfo(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                product, response);

            start = offset;
            return data;
        }

        /// <summary>
        /// Parses one device record starting at start. The fixed prefix has no presence bytes: a
        /// 6-byte host id, a 32-bit address in network order, two 16-bit values, a 32-bit flag and
        /// a 32-bit Unix time, 22 bytes in all. Properties follow at level 2 and up and OEM
        /// properties at level 5 and up, 4 bytes each. The tag parsers then follow in wire order:
        /// Mac, If, StBasic, StError, Util, Service.
        /// </summary>
        private DeviceInfo AnalyzeDeviceInfo(int level, byte[] buffer, ref int start)
        {
            var offset = start;
            DeviceInfo info = null;

            // This guards only against fewer than 6 bytes. A buffer that ends later makes
            // BitConverter or ServiceHelper throw, and the callers catch that.
            if (buffer.Length < 6)
                return info;

            byte[] hostId = new byte[6];
            Array.Copy(buffer, offset, hostId, 0, 6);
            offset += 6;

            // The address arrives big-endian; NetworkToHostOrder swaps it on a little-endian host,
            // so IpAddress holds the numeric value in host order.
            uint ipAddr = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, offset));
            offset += 4;
            ushort vid = BitConverter.ToUInt16(buffer, offset);
            offset += 2;
            ushort confHash = BitConverter.ToUInt16(buffer, offset);
            offset += 2;
            // Any nonzero 32-bit value counts as monitored.
            bool isMonitored = BitConverter.ToInt32(buffer, offset) != 0;
            offset += 4;
            uint timestamp = BitConverter.ToUInt32(buffer, offset);
            offset += 4;
            uint property = 0;
            if (level >= 2)
            {
                property = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
            }
            uint oemProperty = 0;
            if (level >= 5)
            {
                oemProperty = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
            }
            // Parse order is fixed by the wire: Mac comes before If, although the DeviceInfo
            // constructor takes If first, so the arguments below are passed by role, not by read
            // order.
            var infoMac = this.AnalyzeSysInfoMac(level, buffer, ref offset);
            var infoIf = this.AnalyzeSysInfoIf(level, buffer, ref offset);
            var statBasic = this.AnalyzeSysStBasic(level, buffer, ref offset);
            var statError = this.AnalyzeSysStError(level, buffer, ref offset);
            var utilInfo = this.AnalyzeUtilSysInfo(level, buffer, ref offset);
            var serviceInfo = this.AnalyzeSysInfoService(level, buffer, ref offset);

            info = new DeviceInfo(hostId, ipAddr, vid, confHash, isMonitored, timestamp, property, oemProperty,
                    infoIf, infoMac, statBasic, statError, utilInfo, serviceInfo);

            start = offset;
            return info;
        }

        /// <summary>
        /// Splits a buffer of back-to-back device records of equal stride, taken from
        /// DeviceInfo.GetBlockSize, and parses them in parallel.
        /// </summary>
        private List<DeviceInfo> AnalyzeDeviceInfoList(int level, byte[] buffer)
        {
            DeviceInfo[] results = null;
            List<DeviceInfo> ret = null;

            // Integer division drops any trailing partial record: 2000 bytes at level 6 (stride
            // 965) give 2 records and 70 unused bytes. A buffer shorter than one stride gives
            // null.
            int infoCount = buffer.Length / DeviceInfo.GetBlockSize(level);

            if (infoCount <= 0)
                return null;

            results = new DeviceInfo[infoCount];
            bool isSuccess = true;

            // Each iteration has its own startIndex and writes only results[i], so the list keeps
            // wire order whatever the thread scheduling.
            Parallel.For(0, infoCount, i =>
             {
                 try
                 {
                     var startIndex = i * DeviceInfo.GetBlockSize(level);
                     results[i] = AnalyzeDeviceInfo(level, buffer, ref startIndex);
                 }
                 catch (Exception ex)
                 {
                     DebugLog.Output("AnalyzeDeviceInfoList Error : {0}", ex.Message);
                     DebugLog.Output(ex.StackTrace);
                     isSuccess = false;
                 }
             });

            // A single failing record discards the whole list: the method returns null, not a
            // partial list.
            if (isSuccess)
            {
                ret = results.ToList();
            }

            return ret;
        }

        #endregion

        #region parse wlan data

        /// <summary>
        /// 23 bytes: tag 4, bool 2, MAC 7, a 16-bit model 3, two byte fields of 2 each and a 16-bit
        /// interval 3.
        /// </summary>
        private LanderexTagIfHalInfo AnalyzeHalInfo(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var dualEnv = ServiceHelper.ToBool(buffer, ref offset);
            var macAddr = ServiceHelper.ToEthernet(buffer, ref offset);
            var model = ServiceHelper.ToUInt16(buffer, ref offset);
            var hostRevid = ServiceHelper.ToByte(buffer, ref offset);
            var romRevid = ServiceHelper.ToByte(buffer, ref offset);
            var actionInterval = ServiceHelper.ToUInt16(buffer, ref offset);

            var data = new LanderexTagIfHalInfo(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                dualEnv, macAddr, model, hostRevid, romRevid, actionInterval);

            start = offset;
            return data;
        }

        /// <summary>
        /// 13 bytes at level 1; above level 1, a 16-bit field adds 3, for 16.
        /// </summary>
        private LanderexTagIfHalBasic AnalyzeHalBasic(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var numRetries24 = ServiceHelper.ToSbyte(buffer, ref offset);
            var numRetries5 = ServiceHelper.ToSbyte(buffer, ref offset);
            var rssiMinimum = ServiceHelper.ToSbyte(buffer, ref offset);
            var falseRate = ServiceHelper.ToUInt16(buffer, ref offset);
            ushort? primary = null;
            if (level > 1)
            {
                primary = ServiceHelper.ToUInt16(buffer, ref offset);
            }

            var data = new LanderexTagIfHalBasic(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                numRetries24, numRetries5, rssiMinimum, falseRate, primary);

            start = offset;
            return data;
        }

        /// <summary>
        /// 35 bytes at level 1 (tag, two 64-bit counters, two 32-bit counters and one 16-bit
        /// counter), and 38 above level 1.
        /// </summary>
        private LanderexTagIfHalError AnalyzeHalError(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var rx = ServiceHelper.ToUInt64(buffer, ref offset);
            var tx = ServiceHelper.ToUInt64(buffer, ref offset);
            var crcRx = ServiceHelper.ToUInt32(buffer, ref offset);
            var txQueue = ServiceHelper.ToUInt32(buffer, ref offset);
            var discard = ServiceHelper.ToUInt16(buffer, ref offset);
            ushort? noisefloor = null;
            if (level > 1)
            {
                noisefloor = ServiceHelper.ToUInt16(buffer, ref offset);
            }

            var data = new LanderexTagIfHalError(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                rx, tx, crcRx, txQueue, discard, noisefloor);

            start = offset;
            return data;
        }

        /// <summary>
        /// 32 bytes plus the SSID, which takes TagsDataSsidMax * 2 bytes: tag 4, bool 2, MAC 7,
        /// 32-bit 5, two byte fields 4, then the SSID, bool 2, two 16-bit fields 6 and a byte field
        /// 2.
        /// </summary>
        private LanderexTagIfVapInfo AnalyzeVapInfo(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var valid = ServiceHelper.ToBool(buffer, ref offset);
            var macAddr = ServiceHelper.ToEthernet(buffer, ref offset);
            var checkCount = ServiceHelper.ToUInt32(buffer, ref offset);
            var state = ServiceHelper.ToByte(buffer, ref offset);
            var type = ServiceHelper.ToByte(buffer, ref offset);
            var ssid = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataSsidMax);
            var appStatus = ServiceHelper.ToBool(buffer, ref offset);
            var bandwidth = ServiceHelper.ToUInt16(buffer, ref offset);
            var size = ServiceHelper.ToUInt16(buffer, ref offset);
            var reason = ServiceHelper.ToByte(buffer, ref offset);

            var data = new LanderexTagIfVapInfo(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                valid, macAddr, checkCount, state, type, ssid, appStatus, bandwidth, size, reason);

            start = offset;
            return data;
        }

        /// <summary>
        /// 12 bytes at every level.
        /// </summary>
        private LanderexTagIfVapBasic AnalyzeVapBasic(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var numStation = ServiceHelper.ToUInt16(buffer, ref offset);
            var linkDown = ServiceHelper.ToUInt32(buffer, ref offset);

            var data = new LanderexTagIfVapBasic(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                numStation, linkDown);

            start = offset;
            return data;
        }

        /// <summary>
        /// 17 bytes at level 1, and 22 from level 2 with the extra 32-bit counter.
        /// </summary>
        private LanderexTagIfVapError AnalyzeVapError(int level, byte[] buffer, ref int start)
        {
            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var numStation = ServiceHelper.ToUInt16(buffer, ref offset);
            var discardRx = ServiceHelper.ToUInt32(buffer, ref offset);
            var discardTx = ServiceHelper.ToUInt32(buffer, ref offset);
            uint? discardMul = null;
            if (level >= 2)
            {
                discardMul = ServiceHelper.ToUInt32(buffer, ref offset);
            }

            var data = new LanderexTagIfVapError(tagId, buffer.Skip(start).Take(offset - start).ToArray(),
                numStation, discardRx, discardTx, discardMul);

            start = offset;
            return data;
        }

        /// <summary>
        /// Below level 4, returns null without moving start. Otherwise it consumes only an 11-byte
        /// header here (tag 4, count 3, 4 skipped bytes) and reads the station list out of place;
        /// AnalyzeWirelessLanInfo later steps over those station bytes itself.
        /// </summary>
        private LanderexTagIfVapStInfo AnalyzeVapStInfo(int level, byte[] buffer, ref int start)
        {
            LanderexTagIfVapStInfo data = null;
            int offset = start;
            int offsetList = 0;
            int stationStart = 0;

            if (level < 4)
            {
                return data;
            }

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var numStation = ServiceHelper.ToUInt16(buffer, ref offset);
            offset += 4; //for balancing in modified tag offsets
            List<LanderexStationInfo> stationInfoList = null;

            // Stations start 76 bytes after the header ends. AnalyzeWirelessLanInfo reads the mesh
            // tag and a 4-byte time between the header and the stations, so the two line up only
            // when the mesh tag is 72 bytes long.
            stationStart = offset + 72 + 4;
            offsetList = stationStart;

            byte[] attached = null;
            if (numStation != null)
            {
                stationInfoList = new List<LanderexStationInfo>();
                // Each station is 9 bytes: a 7-byte MAC field and a 2-byte signed RSSI. A count of
                // 3 reads bytes stationStart to stationStart + 27.
                for (ushort i = 0; i < numStation.Value; i++)
                {
                    byte[] macAddr = ServiceHelper.ToEthernet(buffer, ref offsetList);
                    sbyte? rssi = ServiceHelper.ToSbyte(buffer, ref offsetList);

                    var stationInfo = new LanderexStationInfo(macAddr, rssi);
                    stationInfoList.Add(stationInfo);
                }

                attached = buffer.Skip(stationStart).Take(offsetList - stationStart).ToArray();
            }
            // Raw data is the 11-byte header plus the station bytes, joined even though they are
            // not adjacent in the buffer.
            var rawData = buffer.Skip(start).Take(offset - start).ToArray();
            if (attached != null)
            {
                rawData = rawData.Concat(attached).ToArray();
            }
            // Any other tag id yields null, but start still moves past the header.
            if (tagId.TagsId == TagsId.IF.VAP.Station)
            {
                data = new LanderexTagIfVapStInfo(tagId, rawData, stationInfoList);
            }
            // start is set to the end of the header, not to the end of the station list.
            start = offset;
            return data;
        }

        /// <summary>
        /// Below level 3, returns null and leaves start unchanged. Otherwise it consumes the 4-byte
        /// tag, TagsDataMeshIdMax * 2 bytes of text and a 2-byte status.
        /// </summary>
        private LanderexTagNetMeshInfo AnalyzeMeshInfo(int level, byte[] buffer, ref int start)
        {
            LanderexTagNetMeshInfo data = null;

            if (level < 3)
            {
                return data;
            }

            var offset = start;

            var tagId = ServiceHelper.ToTagsId(buffer, ref offset);
            var fullName = ServiceHelper.ToString(buffer, ref offset, SxsmpDefines.TagsDataMeshIdMax);
            var status = ServiceHelper.ToByte(buffer, ref offset);

            data = new LanderexTagNetMeshInfo(tagId, buffer.Skip(start).Take(offset - start).ToArray(), fullName, status);

            start = offset;
            return data;
        }

        /// <summary>
        /// Reads module records back to back until the buffer is used up; each record is HalInfo,
        /// HalBasic and HalError in that order. An exception stops the loop but keeps the records
        /// read so far, and an empty buffer returns null rather than an empty list.
        /// </summary>
        private List<WirelessModuleInfo> AnalyzeWirelessModuleInfo(int level, byte[] buffer)
        {
            List<WirelessModuleInfo> ret = null;
            int offset = 0;

            try
            {
                // A record that ends exactly at the buffer end stops the loop; one that runs past
                // it throws from the readers.
                while (offset < buffer.Length)
                {
                    var info = this.AnalyzeHalInfo(level, buffer, ref offset);
                    var basic = this.AnalyzeHalBasic(level, buffer, ref offset);
                    var error = this.AnalyzeHalError(level, buffer, ref offset);

                    var data = new WirelessModuleInfo(info, basic, error);

                    if (ret == null)
                    {
                        ret = new List<WirelessModuleInfo>();
                    }

                    ret.Add(data);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Output("Analyze AnalyzeWirelessModuleInfo Error : {0}", ex.Message);
                DebugLog.Output(ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Reads VAP records back to back: info, basic, error, station header and mesh, then at
        /// level 4 and up a 4-byte time and the station bytes. As in AnalyzeWirelessModuleInfo, an
        /// exception keeps the earlier records, and an empty buffer gives null.
        /// </summary>
        private List<WirelessLanInfo> AnalyzeWirelessLanInfo(int level, byte[] buffer)
        {
            List<WirelessLanInfo> ret = null;
            int offset = 0;

            try
            {
                while (offset < buffer.Length)
                {
                    uint? time = null;

                    var vapInfo = this.AnalyzeVapInfo(level, buffer, ref offset);
                    var vapBasic = this.AnalyzeVapBasic(level, buffer, ref offset);
                    var vapError = this.AnalyzeVapError(level, buffer, ref offset);
                    var stInfo = this.AnalyzeVapStInfo(level, buffer, ref offset);
                    var mesh = this.AnalyzeMeshInfo(level, buffer, ref offset);

                    if (level >= 4)
                    {
                        // The time has no presence byte, so it is read with BitConverter rather
                        // than ServiceHelper.
                        time = BitConverter.ToUInt32(buffer, offset);
                        offset += 4;

                        if (stInfo != null && stInfo.StationList != null && stInfo.StationList.Count > 0)
                        {
                            // Skips the station entries that AnalyzeVapStInfo read out of place, 9
                            // bytes each, so 4 stations move offset 36 bytes. When stInfo is null
                            // or has no stations, nothing is skipped.
                            offset += (stInfo.StationList.Count * 9);
                        }
                    }

                    var data = new WirelessLanInfo(vapInfo, vapBasic, vapError, mesh, stInfo, time);

                    if (ret == null)
                    {
                        ret = new List<WirelessLanInfo>();
                    }
                    ret.Add(data);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Output("Analyze WirelessLanInfo Error : {0}", ex.Message);
                DebugLog.Output(ex.StackTrace);
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Reads mesh connection records until the buffer ends or one fails. time receives each
        /// record's timestamp in turn but is not returned.
        /// </summary>
        private List<LanderexTagNetMeshConnect> AnalyzeMeshConnectList(int level, byte[] buffer)
        {
            List<LanderexTagNetMeshConnect> ret = null;

            int offset = 0;
            uint time = 0;

            while (offset < buffer.Length)
            {
                var connect = this.AnalyzeMeshConnect(level, buffer, ref time, ref offset);
                if (connect != null)
                {
                    if (ret == null)
                        ret = new List<LanderexTagNetMeshConnect>();

                    ret.Add(connect);
                }
                else
                {
                    // A record that cannot be read leaves the offset where it was: the rest is dropped.
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// The header is 14 bytes: tag 4, peer count 2, 4 skipped bytes and a 32-bit time with no
        /// presence byte. Each peer then takes 40 bytes (MAC 7, RSSI 2, timeout 5, bool 2, count 3,
        /// time 9, count 3, time 9), so 2 peers make a 94-byte record. An error is logged and gives
        /// null with start unchanged.
        /// </summary>
        private LanderexTagNetMeshConnect AnalyzeMeshConnect(int level, byte[] buffer, ref uint time, ref int start)
        {
            LanderexTagNetMeshConnect data = null;

            try
            {
                int offset = start;

                // Mesh tagid
                var tagId = ServiceHelper.ToTagsId(buffer, ref offset);

                // Mesh peer station number
                var numOfPeer = ServiceHelper.ToByte(buffer, ref offset);
                // These 4 bytes are stepped over without being read.
                offset += 4;

                // time stamp
                time = BitConverter.ToUInt32(buffer, offset);
                offset += 4;

                List<LanderexMeshConnection> peerList = null;
                if (numOfPeer != null)
                {
                    peerList = new List<LanderexMeshConnection>();
                    // The peer count is a byte, so a record lists at most 255 peers. A null count
                    // leaves peerList null, but the record still parses.
                    for (byte i = 0; i < numOfPeer.Value; i++)
                    {
                        // Peer Station MAC Address
                        var macAddr = ServiceHelper.ToEthernet(buffer, ref offset);

                        // Peer RSSI ( -128 ~ 127 )
                        var rssi = ServiceHelper.ToSbyte(buffer, ref offset);

                        // Station path time
                        var pathTimeOut = ServiceHelper.ToUInt32(buffer, ref offset);

                        var isMesh = ServiceHelper.ToBool(buffer, ref offset);
                        var plinkCount = ServiceHelper.ToUInt16(buffer, ref offset);
                        var plinkActTime = ServiceHelper.ToUInt64(buffer, ref offset);
                        var totalCount = ServiceHelper.ToUInt16(buffer, ref offset);
                        var totalTime = ServiceHelper.ToUInt64(buffer, ref offset);

                        peerList.Add(new LanderexMeshConnection(macAddr, rssi, pathTimeOut,
                                        isMesh, plinkCount, plinkActTime,
                                        totalCount, totalTime));
                    }
                }

                // Unlike the tag parsers, this passes the whole buffer as raw data, not the
                // record's slice.
                data = new LanderexTagNetMeshConnect(tagId, buffer, peerList, time);
                start = offset;
            }
            catch (Exception ex)
            {
                DebugLog.Output("Analyze Mesh Connection Error : {0}", ex.Message);
            }
            return data;
        }
        /// <summary>
        /// Same loop as AnalyzeMeshConnectList, over route records.
        /// </summary>
        private List<LanderexTagNetMeshRoute> AnalyzeMeshRouteList(int level, byte[] buffer)
        {
            List<LanderexTagNetMeshRoute> ret = null;
            int offset = 0;
            uint time = 0;

            while (offset < buffer.Length)
            {
                var route = AnalyzeMeshRoute(level, buffer, ref time, ref offset);

                if (route != null)
                {
                    if (ret == null)
                        ret = new List<LanderexTagNetMeshRoute>();

                    ret.Add(route);
                }
                else
                {
                    // A record that cannot be read leaves the offset where it was: the rest is dropped.
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same 14-byte header as AnalyzeMeshConnect. Each route then takes 21 bytes (two 7-byte
        /// MACs, a 5-byte timeout and a 2-byte sequence), so 3 routes make a 77-byte record. A
        /// failure returns null and leaves start unchanged.
        /// </summary>
        private LanderexTagNetMeshRoute AnalyzeMeshRoute(int level, byte[] buffer, ref uint time, ref int start)
        {
            LanderexTagNetMeshRoute data = null;

            try
            {
                int offset = start;

                // Mesh tagid
                var tagId = ServiceHelper.ToTagsId(buffer, ref offset);

                // Mesh route number
                var numOfRoute = ServiceHelper.ToByte(buffer, ref offset);
                offset += 4;

                // time stamp
                time = BitConverter.ToUInt32(buffer, offset);
                offset += 4;

                List<LanderexMeshRouteInfo> routeList = null;
                if (numOfRoute != null)
                {
                    routeList = new List<LanderexMeshRouteInfo>();
                    // At most 255 routes, since the count is a byte; a null count leaves routeList
                    // null.
                    for (byte i = 0; i < numOfRoute.Value; i++)
                    {
                        // Route Destination MAC Address
                        var dstMacAddr = ServiceHelper.ToEthernet(buffer, ref offset);

                        // Route Next Hop MAC Address
                        var nextMacAddr = ServiceHelper.ToEthernet(buffer, ref offset);

                        // Route Expiration Timeout
                        var expiration = ServiceHelper.ToUInt32(buffer, ref offset);

                        // Route Sequence Number
                        var seqNumber = ServiceHelper.ToByte(buffer, ref offset);

                        routeList.Add(new LanderexMeshRouteInfo(dstMacAddr, nextMacAddr, expiration, seqNumber));
                    }
                }

                // As in AnalyzeMeshConnect, the whole buffer is passed as raw data.
                data = new LanderexTagNetMeshRoute(tagId, buffer, routeList, time);
                start = offset;
            }
            catch (Exception ex)
            {
                DebugLog.Output("Analyze Mesh Route Error : {0}", ex.Message);
            }
            return data;
        }
        #endregion

        #region NumericTools

        /// <summary>
        /// Wire readers shared by every parser. Most fields are a value followed by one presence
        /// byte. A zero presence byte gives null, but the offset advances by the full width either
        /// way, so a missing field does not shift later fields. Tag ids and strings have no
        /// presence byte.
        /// </summary>
        private static class ServiceHelper
        {
            /// <summary>
            /// A 4-byte tag id with no presence byte, read in host byte order.
            /// </summary>
            public static SxsmpTagsId ToTagsId(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 4;
                return new SxsmpTagsId(BitConverter.ToUInt32(buffer, offset));
            }

            /// <summary>
            /// 2 bytes: the value, then presence. Only the value 1 reads as true; 0 or any other
            /// value reads as false.
            /// </summary>
            public static bool? ToBool(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 2;
                if (buffer[offset + 1] == 0)
                {
                    return null;
                }
                return buffer[offset] == 1;
            }

            public static byte? ToByte(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 2;
                if (buffer[offset + 1] == 0)
                {
                    return null;
                }
                return buffer[offset];
            }

            public static sbyte? ToSbyte(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 2;
                if (buffer[offset + 1] == 0)
                {
                    return null;
                }
                return (sbyte)buffer[offset];
            }

            /// <summary>
            /// 7 bytes: six address bytes, then presence at offset 6. The result is a new 6-byte
            /// array.
            /// </summary>
            public static byte[] ToEthernet(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 7;
                if (buffer[offset + 6] == 0)
                {
                    return null;
                }
                byte[] addr = new byte[6];
                Array.Copy(buffer, offset, addr, 0, 6);
                return addr;
            }

            /// <summary>
            /// The same pattern, widened: a 16-bit value plus presence is 3 bytes, 32-bit is 5 and
            /// 64-bit is 9.
            /// </summary>
            public static ushort? ToUInt16(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 3;
                if (buffer[offset + 2] == 0)
                {
                    return null;
                }
                return BitConverter.ToUInt16(buffer, offset);
            }

            public static uint? ToUInt32(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 5;
                if (buffer[offset + 4] == 0)
                {
                    return null;
                }
                return BitConverter.ToUInt32(buffer, offset);
            }

            public static ulong? ToUInt64(byte[] buffer, ref int start)
            {
                var offset = start;
                start += 9;
                if (buffer[offset + 8] == 0)
                {
                    return null;
                }
                return BitConverter.ToUInt64(buffer, offset);
            }

            /// <summary>
            /// Reads a fixed field of max UTF-16 units, 2 * max bytes, and advances by that width
            /// even when it returns null.
            /// </summary>
            public static string ToString(byte[] buffer, ref int start, int max)
            {
                int offset = start;
                start += max * 2;

                const Char NULLChar = '\0';

                // A first unit of 0xFFFF marks an absent string and gives null.
                if (BitConverter.ToChar(buffer, offset) == 0xFFFF)
                {
                    return null;
                }
                char[] chars = new char[max];

                // Each iteration writes its own slot in chars.
                Parallel.For(0, max, i =>
                 {
                     chars[i] = BitConverter.ToChar(buffer, offset + i * 2);
                 });

                // The text ends at the first NUL; the rest of the fixed width is padding. A text
                // that fills the width has no NUL.
                int length = Array.FindIndex(chars, ch => ch == NULLChar);
                if (length < 0)
                {
                    length = max;
                }

                return new String(chars, 0, length);
            }
        }
        #endregion

        /// <summary>
        /// Serializes PipeSequence calls on this instance.
        /// </summary>
        private object _pipeLock;
    }
}
