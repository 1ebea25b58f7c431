/*
 * Keeps a table of device status records keyed by host ID, plus a list of pending device controls,
 * each call opening and disposing its own DeviceManageContext. SetDeviceStatus records whether a
 * host is seen and clears its read flag. CleanUp later deletes hosts that are gone, already read
 * and stale, and GetDeviceList returns those currently found. Results are turned into lists before
 * the context closes, so callers get detached records.
 */
using Garlatix.AmcManager.Service.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.AmcManager.Service
{
    public class DeviceStatusService
    {
        /// <summary>
        /// Calls CreateTable on a short-lived context, so building the service prepares storage
        /// before any query runs.
        /// </summary>
        public DeviceStatusService()
        {
            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                context.CreateTable();
            }
        }

        public void DropStatusTable()
        {
            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                // Every row matches, so the whole table is emptied while the table itself stays.
                var records = context.DeviceStatusTable.Where(r => true);
                context.DeviceStatusTable.RemoveRange(records);
                context.SaveChanges();
            }
        }

        public DeviceStatusRecord GetDeviceStatus(byte[] hostId)
        {
            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                return context.DeviceStatusTable.FirstOrDefault(dev => dev.HostId == hostId);
            }
        }

        public void SetDeviceStatus(byte[] hostId, bool found, out bool isNewRecord)
        {
            isNewRecord = false;

            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                // SingleOrDefault throws if two rows share the host ID, whereas GetDeviceStatus
                // simply takes the first.
                var record = context.DeviceStatusTable.SingleOrDefault(dev => dev.HostId == hostId);
                if (record != null)
                {
                    record.FoundFlag = found;
                    record.UpdateTime = DateTime.UtcNow;
                    // Any status change clears the read flag, so the record counts as unread
                    // again.
                    record.ReadFlag = false;

                    context.SaveChanges();
                }
                else
                {
                    // A host reported missing with no record is not stored, and isNewRecord stays
                    // false.
                    if (found)
                    {
                        record = new DeviceStatusRecord
                        {
                            HostId = hostId,
                            UpdateTime = DateTime.UtcNow,
                            FoundFlag = found,
                            ReadFlag = false
                        };
                        context.DeviceStatusTable.Add(record);
                        context.SaveChanges();

                        isNewRecord = true;
                    }
                }
            }
        }

        /// <summary>
        /// 不要な検出情報レコードを消去
        /// </summary>
        /// <param name="intervalSeconds"></param>
        public void CleanUp(uint intervalSeconds)
        {
            // The uint is multiplied by the int -1 as a long, so 600 gives now minus 600 seconds
            // without wrapping.
            var expired = DateTime.UtcNow.AddSeconds(-1 * intervalSeconds);

            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                // Only lost, read and older-than-cutoff records go; with a 600-second interval, a
                // host lost and read 11 minutes ago is removed, while one lost 5 minutes ago
                // stays.
                var records = context.DeviceStatusTable.Where(dev => dev.FoundFlag == false && dev.ReadFlag == true && dev.UpdateTime < expired);
                if (records != null)
                {
                    foreach (var record in records)
                    {
                        context.DeviceStatusTable.Remove(record);
                    }
                    context.SaveChanges();
                }
            }
        }

        public List<DeviceControlRecord> GetControlList()
        {
            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                return context.DeviceControlTable.Where(record => record.DoneControl == false)?.ToList();
            }
        }

        public void DoneControl(long id)
        {
            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                // An unknown ID leaves everything unchanged.
                var record = context.DeviceControlTable.SingleOrDefault(r => r.Id == id);
                if (record != null)
                {
                    record.DoneControl = true;
                    context.SaveChanges();
                }
            }
        }

        public List<DeviceStatusRecord> GetDeviceList()
        {
            using (DeviceManageContext context = DeviceManageContext.Create())
            {
                return context.DeviceStatusTable.Where(dev => dev.FoundFlag == true).ToList();
            }
        }
    }
}
