/*
 * Defines MSP command codes, where a reply is its request code with ResponseBit set (Search 0x0001
 * becomes 0x8001), plus related callback and control types.
 */
using Garlatix.Landerex.Service;

namespace Garlatix.AmcManager.Service.Network
{
    public enum MspCommand : ushort
    {
        Unknown = 0,
        Search = 0x0001,
        ResponseBit = 0x8000,
        SearchResponse = Search | ResponseBit
    }

    public delegate void ReceiveMspRequestHandler(MspRequest request);
};

namespace Garlatix.AmcManager.Service.Entity
{
    public enum DeviceControlType : int
    {
        Update = 1
    }
};
