namespace Garlatix.AmcWebService.Models.Sxsmp
{
    /// <summary>
    /// System情報
    /// </summary>
    public static partial class System
    {
    }
}
