namespace Garlatix.AmcWebService.Models
{
    using Event;
    using Sxsmp.NetInfo;

    public class ErrorInfoService
    {
        public ErrorInfoService()
        {
        }

    }
}
