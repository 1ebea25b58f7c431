/*
 * Builds DeviceInfo results for a host id. Each method first finds the device, then reads tag
 * records from a short-lived SxsmpContext, decodes them with TagsDataHelper.AnalyzeTagsRecord and
 * puts the results in a new Properties dictionary. Every query method returns null when no device
 * matches the host id. The single-record methods also return null when their record is missing,
 * while GetProperties still returns the device, with empty Properties. Each call opens and
 * disposes its own context, and records are decoded only after that context is closed.
 */
using Garlatix.AmcWebService.Models.Sxsmp;
using Garlatix.AmcWebService.Models.Sxsmp.DAO;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.AmcWebService.Models
{
    public partial class SmpDataService
    {
        public SmpDataService()
        { }

        public DeviceInfo GetDeviceInfo(byte[] hostId)
        {
            var devList = GetDeviceInfoList(hostId);
            // Only the first device in the list is used, and a null list gives null.
            return devList?.FirstOrDefault();
        }

        public DeviceInfo GetProperties(byte[] hostId, List<(int tableId, int index)> tagsIdList)
        {
            var device = GetDeviceInfo(hostId);
            if (device == null)
            {
                return null;
            }

            List<TagsRecord> tagsList = new List<TagsRecord>();

            using (var db = SxsmpContext.Create())
            {
                // One lookup is made per (tableId, index) pair, and a null result is skipped, so
                // the result can hold fewer records than there are pairs.
                tagsIdList.ForEach((set) =>
                {
                    var tList = db.GetTagsDataList(hostId, set.tableId, set.index, 1);
                    if(tList != null)
                    {
                        tagsList.AddRange(tList);
                    }
                });
            }

            // Properties is replaced rather than merged, so any values already on the device are
            // discarded.
            device.Properties = new Dictionary<string, ITagsStatus>();
            if (tagsList.Count > 0)
            {
                tagsList.ForEach((table) =>
                {
                    var analysed = TagsDataHelper.AnalyzeTagsRecord(table);
                    device.Properties.Add(analysed);
                });
            }

            return device;
        }

        public DeviceInfo GetInterfaceInfo(byte[] hostId)
        {
            var device = GetDeviceInfo(hostId);
            if (device == null)
            {
                return null;
            }

            TagsRecord interfaceInfoRecord = null;
            using (var db = SxsmpContext.Create())
            {
                interfaceInfoRecord = db.GetInterfaceIndexInfo(hostId);
            }

            if (interfaceInfoRecord != null)
            {
                var interfaceInfo = TagsDataHelper.AnalyzeTagsRecord(interfaceInfoRecord);

                device.Properties = new Dictionary<string, ITagsStatus>();
                device.Properties.Add(interfaceInfo);
                return device;
            }

            return null;
        }

        public DeviceInfo GetServiceInfo(byte[] hostId)
        {
            var device = GetDeviceInfo(hostId);
            if (device == null)
            {
                return null;
            }

            TagsRecord serviceInfoRecord = null;
            using (var db = SxsmpContext.Create())
            {
                // The service record is read from index 0 of its table, and only the first
                // returned record is used.
                serviceInfoRecord = db.GetTagsDataList(hostId, Sxsmp.System.Info.ServiceInfo.TagsId, 0, 1)?.FirstOrDefault();
            }

            if (serviceInfoRecord != null)
            {
                var serviceInfo = TagsDataHelper.AnalyzeTagsRecord(serviceInfoRecord);

                device.Properties = new Dictionary<string, ITagsStatus>();
                device.Properties.Add(serviceInfo);
                return device;
            }

            return null;
        }

        public DeviceInfo GetUtilityInfo(byte[] hostId)
        {
            var device = GetDeviceInfo(hostId);
            if (device == null)
            {
                return null;
            }

            TagsRecord utilityInfoRecord = null;
            using (var db = SxsmpContext.Create())
            {
                // As with the service info, only the first record at index 0 is used.
                utilityInfoRecord = db.GetTagsDataList(hostId, Sxsmp.Utility.System.BasicInfo.TagsId, 0, 1)?.FirstOrDefault();
            }

            if (utilityInfoRecord != null)
            {
                var utilityInfo = TagsDataHelper.AnalyzeTagsRecord(utilityInfoRecord);

                device.Properties = new Dictionary<string, ITagsStatus>();
                device.Properties.Add(utilityInfo);
                return device;
            }

            return null;
        }

        /// <summary>
        /// 出力画像URLの一覧を返却する
        /// </summary>
        public List<string> CollectImagePathList()
        {
            using (var db = SxsmpContext.Create())
            {
                // ToList runs the query while the context is still open; a deferred query returned
                // from here would be run only after the using block had disposed the context.
                return db.LocationInfoTable.Select(local => local.ImagePath).ToList();
            }
        }
    }
}
