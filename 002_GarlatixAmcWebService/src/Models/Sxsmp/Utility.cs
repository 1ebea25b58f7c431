namespace Garlatix.AmcWebService.Models.Sxsmp
{
    /// <summary>
    /// AMC ユーティリティ
    /// </summary>
    public static partial class Utility
    {

    }
}
