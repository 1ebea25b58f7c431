using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Sxsmp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Garlatix.AmcWebService
{
    [HubName("Device")]
    public class DeviceHub : Hub
    {
        /// <summary>
        /// Notifies the calling client that an item was selected on the web page.
        /// </summary>
        /// <param name="eventId"></param>
        public void ItemSelectionChange(string eventId)
        {
            Clients.Caller.ItemSelectionChanged(eventId);
        }

        public void DeviceFound(byte[] hostId)
        {
            SmpDataService smp = new SmpDataService();
            DeviceInfo dev = smp.GetProperties(hostId,
                    new List<(int Code, int Type)>
                {
                    (0x101201, 0),
                    (0x101202, 0),
                    (0x101204, 0)
                });

            var errors = new EventDataService()
                .GetAllEvents(false)
                .Where(a=>a.Level == 1 && a.Status != 3 && a.Status != 4)
                .GroupBy(a=>a.HostId.ToEthernetString())
                .ToList()
                .ToDictionary(item=>item.First().HostId.ToEthernetString(), item=>item.First().Level);

            string mac = hostId.ToEthernetString().Replace(":", "");
            string deviceType = dev.GetProperty(0x101202, 0, 4)?.ToString();

            string deviceId = dev.GetProperty(0x101202, 0, 1)?.ToString();

            string location = string.IsNullOrEmpty(dev.Location)
                ? Resources.StringResources.UnregisteredLocation
                : dev.Location;

            bool isError = errors.ContainsKey(hostId.ToEthernetString());

            List<string> linkList = ErrorMenuItemViewModel.GetLinkList(dev);

            Clients.All.DeviceFound(mac, deviceType, location, deviceId, isError, linkList);
        }

        public void AddErrorMarker(string macAddress)
        {
            Clients.All.AddErrorMarker(macAddress.Replace(":", ""));
        }

        /// <summary>
        /// this is debug codes
        /// Asks the clients of the error hub to update the status of the given event.
        /// </summary>
        /// <param name="eventID"></param>
        public void Test(string eventID)
        {
            var hubClient = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
            hubClient.Clients.All.UpdateErrorStatusv(eventID);
        }

        public void UpdateErrorStatus(string macAddress)
        {

            var events = new EventDataService().GetCurrentErrorEvents(macAddress);

            if (events !=  null && events.Count() > 0)
            {
                Clients.All.AddErrorMarker(macAddress.Replace(":", ""));
            }
            else
            {
                Clients.All.RemoveErrorMarker(macAddress.Replace(":", ""));
            }
        }
    }
}
