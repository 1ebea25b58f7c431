/*
 * Looks up a location record for a host by its Ethernet address, or for any machine when hostId is
 * null.
 */
using Garlatix.AmcManager.Service.Entity;
using System.Data.Entity;
using System.Linq;

namespace Garlatix.AmcManager.Service
{
    public class SxsmpDataService
    {
        public LocationInfo GetLocationInfo(byte[] hostId)
        {
            using (SxsmpContext context = SxsmpContext.Create())
            {
                var machines = (hostId != null) ? context.MachineTable.Where(record => record.EthernetAddress == hostId) : context.MachineTable;

                // A left outer join: a machine with no location yields a null row, so the result
                // can be null even when a matching machine has a location. Without ordering, which
                // row comes first is up to the database.
                var query =
                    machines
                        .GroupJoin(
                        context.LocationInfoTable,
                        machine => machine.Id,
                        location => location.MachineId,
                        (machine, sub) => new { machine, sub })
                        .SelectMany(
                        pair => pair.sub.DefaultIfEmpty(),
                        (pair, subLocation) => subLocation);

                return query?.FirstOrDefault();
            }
        }

    }
}
