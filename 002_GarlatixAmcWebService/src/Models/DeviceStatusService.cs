/*
 * Reads and changes device detection state through DeviceManageContext, opening a new context for
 * each call so no state is kept between calls. Reading returns every status row's host id and
 * found flag. An update does not touch the status table; it queues a pending control row of type
 * Update. Removal deletes one status row, found by host id.
 */
namespace Garlatix.AmcWebService.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Device;
    using Event;

    public class DeviceStatusService
    {
        public DeviceStatusService()
        {
        }

        /// <summary>
        /// 発見済みフラグ 機器の状態を設定するべきコマンドを取得する
        /// </summary>
        /// <returns></returns>
        public List<(byte[] HostId, bool HasFlag)> GetDeviceDetectStatusList()
        {
            List<(byte[] HostId, bool HasFlag)> ret = null;
            using (var context = DeviceManageContext.Create())
            {
                // AsNoTracking, since the rows are only read and never saved back.
                var records = context.DeviceStatusTable.AsNoTracking().ToList();
                if (records != null)
                {
                    // Each row becomes (HostId, FoundFlag); with no rows the result is an empty
                    // list, because ToList never returns null.
                    ret = records.Select(dev => (dev.HostId, dev.FoundFlag)).ToList();
                }
            }

            return ret;
        }

        public void UpdateDeviceStatus(byte[] hostId, long? eventId)
        {
            using (var context = DeviceManageContext.Create())
            {
                // DoneControl false marks the row as not yet handled; eventId may be null.
                DeviceControlRecord control = new DeviceControlRecord()
                {
                    HostId = hostId,
                    DoneControl = false,
                    ControlType = (int)DeviceControlType.Update,
                    ControlData = null,
                    EventId = eventId,
                };
                context.DeviceControlTable.Add(control);
                context.SaveChanges();
            }
        }

        public void RemoveDeviceStatus(byte[] hostId)
        {
            using (var context = DeviceManageContext.Create())
            {
                // SingleOrDefault throws if more than one row has this host id. When no row
                // matches, nothing is removed.
                var record = context.DeviceStatusTable.SingleOrDefault(dev => dev.HostId == hostId);
                if (record != null)
                {
                    context.DeviceStatusTable.Remove(record);
                    context.SaveChanges();
                }
            }
        }
    }
}
