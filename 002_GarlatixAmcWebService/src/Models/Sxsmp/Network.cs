namespace Garlatix.AmcWebService.Models.Sxsmp
{
    /// <summary>
    /// Network
    /// </summary>
    public static partial class Network
    {
    }
}
