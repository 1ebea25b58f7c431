/*
 * Holds a host identifier and an image path as two settable strings.
 */
namespace Garlatix.AmcWebService.Models
{
  public class PropertyImageViewModel
  {
    public string HostId { get; set; }
    public string ImagePath { get; set; }
  }
}
