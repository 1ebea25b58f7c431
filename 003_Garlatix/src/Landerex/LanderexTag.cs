// Tags and list items that ServicePipeController's parser builds, each holding what its constructor
// is given.
using System.Collections.Generic;

namespace Garlatix.Landerex
{
	public class LanderexTagSysStError : SxsmpTagBase
	{
		public ushort? DebugMessage { get; private set; }
		public ushort? ExceptionMessage { get; private set; }
		public byte? OemData { get; private set; }
		public LanderexTagSysStError(SxsmpTagsId tagsId, byte[] data, ushort? debugMessage, ushort? excMessage, byte? oemData)
			:base(tagsId, data)
		{
			DebugMessage = debugMessage;
			ExceptionMessage = excMessage;
			OemData = oemData;
		}
	}

	public class LanderexTagUtilSysInfo : SxsmpTagBase
	{
		public ulong? Product { get; private set; }
		public byte? Response { get; private set; }
		public LanderexTagUtilSysInfo(SxsmpTagsId tagsId, byte[] data, ulong? product, byte? response)
			:base(tagsId, data)
		{
			Product = product;
			Response = response;
		}
	}

	public class LanderexTagIfHalInfo : SxsmpTagBase
	{
		public bool? DualEnv { get; private set; }
		public byte[] MacAddress { get; private set; }
		public ushort? Model { get; private set; }
		public byte? HostRevId { get; private set; }
		public byte? RomRevId { get; private set; }
		public ushort? ActionInterval { get; private set; }
		public LanderexTagIfHalInfo(SxsmpTagsId tagsId, byte[] data, bool? dualEnv, byte[] macAddr, ushort? model, byte? hostRevid, byte? romRevid, ushort? actionInterval)
			:base(tagsId, data)
		{
			DualEnv = dualEnv;
			MacAddress = macAddr;
			Model = model;
			HostRevId = hostRevid;
			RomRevId = romRevid;
			ActionInterval = actionInterval;
		}
	}

	public class LanderexTagIfHalBasic : SxsmpTagBase
	{
		public sbyte? NumRetries24 { get; private set; }
		public sbyte? NumRetries5 { get; private set; }
		public sbyte? RssiMinimum { get; private set; }
		public ushort? FalseRate { get; private set; }
		public ushort? Primary { get; private set; }
		public LanderexTagIfHalBasic(SxsmpTagsId tagsId, byte[] data, sbyte? numRetries24, sbyte? numRetries5, sbyte? rssiMinimum, ushort? falseRate, ushort? primary)
			:base(tagsId, data)
		{
			NumRetries24 = numRetries24;
			NumRetries5 = numRetries5;
			RssiMinimum = rssiMinimum;
			FalseRate = falseRate;
			Primary = primary;
		}
	}

	public class LanderexTagIfHalError : SxsmpTagBase
	{
		public ulong? Rx { get; private set; }
		public ulong? Tx { get; private set; }
		public uint? CrcRx { get; private set; }
		public uint? TxQueue { get; private set; }
		public ushort? Discard { get; private set; }
		public ushort? NoiseFloor { get; private set; }
		public LanderexTagIfHalError(SxsmpTagsId tagsId, byte[] data, ulong? rx, ulong? tx, uint? crcRx, uint? txQueue, ushort? discard, ushort? noisefloor)
			:base(tagsId, data)
		{
			Rx = rx;
			Tx = tx;
			CrcRx = crcRx;
			TxQueue = txQueue;
			Discard = discard;
			NoiseFloor = noisefloor;
		}
	}

	public class LanderexTagIfVapInfo : SxsmpTagBase
	{
		public bool? Valid { get; private set; }
		public byte[] MacAddress { get; private set; }
		public uint? CheckCount { get; private set; }
		public byte? State { get; private set; }
		public byte? Type { get; private set; }
		public string Ssid { get; private set; }
		public bool? AppStatus { get; private set; }
		public ushort? Bandwidth { get; private set; }
		public ushort? Size { get; private set; }
		public byte? Reason { get; private set; }
		public LanderexTagIfVapInfo(SxsmpTagsId tagsId, byte[] data, bool? valid, byte[] macAddr, uint? checkCount, byte? state, byte? type, string ssid, bool? appStatus, ushort? bandwidth, ushort? size, byte? reason)
			:base(tagsId, data)
		{
			Valid = valid;
			MacAddress = macAddr;
			CheckCount = checkCount;
			State = state;
			Type = type;
			Ssid = ssid;
			AppStatus = appStatus;
			Bandwidth = bandwidth;
			Size = size;
			Reason = reason;
		}
	}

	public class LanderexTagIfVapBasic : SxsmpTagBase
	{
		public ushort? NumStation { get; private set; }
		public uint? LinkDown { get; private set; }
		public LanderexTagIfVapBasic(SxsmpTagsId tagsId, byte[] data, ushort? numStation, uint? linkDown)
			:base(tagsId, data)
		{
			NumStation = numStation;
			LinkDown = linkDown;
		}
	}

	public class LanderexTagIfVapError : SxsmpTagBase
	{
		public ushort? NumStation { get; private set; }
		public uint? DiscardRx { get; private set; }
		public uint? DiscardTx { get; private set; }
		public uint? DiscardMulticast { get; private set; }
		public LanderexTagIfVapError(SxsmpTagsId tagsId, byte[] data, ushort? numStation, uint? discardRx, uint? discardTx, uint? discardMul)
			:base(tagsId, data)
		{
			NumStation = numStation;
			DiscardRx = discardRx;
			DiscardTx = discardTx;
			DiscardMulticast = discardMul;
		}
	}

	public class LanderexStationInfo
	{
		public byte[] MacAddress { get; private set; }
		public sbyte? Rssi { get; private set; }
		public LanderexStationInfo(byte[] macAddr, sbyte? rssi)
		{
			MacAddress = macAddr;
			Rssi = rssi;
		}
	}

	public class LanderexTagIfVapStInfo : SxsmpTagBase
	{
		public List<LanderexStationInfo> StationList { get; private set; }
		public LanderexTagIfVapStInfo(SxsmpTagsId tagsId, byte[] data, List<LanderexStationInfo> stationList)
			:base(tagsId, data)
		{
			StationList = stationList;
		}
	}

	public class LanderexTagNetMeshInfo : SxsmpTagBase
	{
		public string FullName { get; private set; }
		public byte? Status { get; private set; }
		public LanderexTagNetMeshInfo(SxsmpTagsId tagsId, byte[] data, string fullName, byte? status)
			:base(tagsId, data)
		{
			FullName = fullName;
			Status = status;
		}
	}

	public class LanderexMeshConnection
	{
		public byte[] MacAddress { get; private set; }
		public sbyte? Rssi { get; private set; }
		public uint? PathTimeOut { get; private set; }
		public bool? IsMesh { get; private set; }
		public ushort? PlinkCount { get; private set; }
		public ulong? PlinkActiveTime { get; private set; }
		public ushort? TotalCount { get; private set; }
		public ulong? TotalTime { get; private set; }
		public LanderexMeshConnection(byte[] macAddr, sbyte? rssi, uint? pathTimeOut, bool? isMesh, ushort? plinkCount, ulong? plinkActTime, ushort? totalCount, ulong? totalTime)
		{
			MacAddress = macAddr;
			Rssi = rssi;
			PathTimeOut = pathTimeOut;
			IsMesh = isMesh;
			PlinkCount = plinkCount;
			PlinkActiveTime = plinkActTime;
			TotalCount = totalCount;
			TotalTime = totalTime;
		}
	}

	public class LanderexTagNetMeshConnect : SxsmpTagBase
	{
		public List<LanderexMeshConnection> PeerList { get; private set; }
		public uint Time { get; private set; }
		public LanderexTagNetMeshConnect(SxsmpTagsId tagsId, byte[] data, List<LanderexMeshConnection> peerList, uint time)
			:base(tagsId, data)
		{
			PeerList = peerList;
			Time = time;
		}
	}

	public class LanderexMeshRouteInfo
	{
		public byte[] DestinationMacAddress { get; private set; }
		public byte[] NextHopMacAddress { get; private set; }
		public uint? Expiration { get; private set; }
		public byte? SequenceNumber { get; private set; }
		public LanderexMeshRouteInfo(byte[] dstMacAddr, byte[] nextMacAddr, uint? expiration, byte? seqNumber)
		{
			DestinationMacAddress = dstMacAddr;
			NextHopMacAddress = nextMacAddr;
			Expiration = expiration;
			SequenceNumber = seqNumber;
		}
	}

	public class LanderexTagNetMeshRoute : SxsmpTagBase
	{
		public List<LanderexMeshRouteInfo> RouteList { get; private set; }
		public uint Time { get; private set; }
		public LanderexTagNetMeshRoute(SxsmpTagsId tagsId, byte[] data, List<LanderexMeshRouteInfo> routeList, uint time)
			:base(tagsId, data)
		{
			RouteList = routeList;
			Time = time;
		}
	}
}
