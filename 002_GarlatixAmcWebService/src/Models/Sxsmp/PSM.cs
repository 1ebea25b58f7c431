namespace Garlatix.AmcWebService.Models.Sxsmp
{
    /// <summary>
    /// Power Save モード
    /// </summary>
    public static partial class PSM
    {
    }
}
