/*
 * Reads machines from the device database into DeviceInfo records. GetDeviceInfoList builds the
 * records, each with an empty Properties dictionary; GetDeviceBasicInfoList takes the full list
 * and hands each device's EthernetAddress with a fixed tag list to GetProperties, whose results
 * form its returned list.
 */
using Garlatix.AmcWebService.Models.Sxsmp;
using Garlatix.AmcWebService.Models.Sxsmp.DAO;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.AmcWebService.Models
{
    public partial class SmpDataService
    {
        /// <summary>
        /// Machines of Smpdevdb.db with their MachineInfoTable row and, where there is one, their
        /// location. hostId is matched against MachineTable's EthernetAddress; null lists every machine.
        /// </summary>
        public List<DeviceInfo> GetDeviceInfoList(byte[] hostId)
        {
            using (var db = SxsmpContext.Create())
            {
                // The byte array is compared inside the query, so the filter runs in the database
                // rather than in memory.
                var machines = (hostId != null) ? db.MachineTable.Where(m => m.EthernetAddress == hostId) : db.MachineTable;
                // The inner join drops machines with no MachineInfoTable row; the group join with
                // DefaultIfEmpty keeps machines without a location, giving a null location.
                var query = from machine in machines
                            join info in db.MachineInfoTable on machine.Id equals info.MachineId
                            join location in db.LocationInfoTable on machine.Id equals location.MachineId into locations
                            from location in locations.DefaultIfEmpty()
                            select new { machine, info, location };

                // ToList runs the query while the context is still open; the projection follows in
                // memory, where the null-conditional operators on location are allowed.
                return query.ToList().Select(row => new DeviceInfo()
                {
                    MachineId = row.machine.Id,
                    HostId = row.info.HostId,
                    EthernetAddress = row.machine.EthernetAddress,
                    IpAddress = row.info.IpAddress,
                    UpdatedTime = row.info.LastUpdateTime,
                    Location = row.location?.Location,
                    ImagePath = row.location?.ImagePath,
                    Properties = new Dictionary<string, ITagsStatus>(),
                }).ToList();
            }
        }

        /// <summary>
        /// Every machine with the system tags the device lists show loaded: InterfaceInfo,
        /// MachineInfo and InterfaceIndexInfo.
        /// </summary>
        public List<DeviceInfo> GetDeviceBasicInfoList()
        {
            // Each tag is paired with index 0.
            var tags = new List<(int tableId, int index)> {
                (Sxsmp.System.Info.InterfaceInfo.TagsId, 0),
                (Sxsmp.System.Info.MachineInfo.TagsId, 0),
                (Sxsmp.System.Info.InterfaceIndexInfo.TagsId, 0),
            };

            return GetDeviceInfoList(null).Select(device => GetProperties(device.EthernetAddress, tags)).ToList();
        }
    }
}
