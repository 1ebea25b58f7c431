/*
 * Declares only an empty constructor; the class holds no data or behavior.
 */
namespace Garlatix.AmcWebService.Models
{
    using Event;

    public class ErrorInfoService
    {
        public ErrorInfoService()
        {
        }

    }
}
