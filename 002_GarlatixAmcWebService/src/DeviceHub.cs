/*
 * Pushes device and error-marker state to every connected client of the Device hub. DeviceFound
 * gathers one device's properties, checks them against open error events and broadcasts the
 * result. AddErrorMarker and UpdateErrorStatus toggle a per-device marker, with colons stripped
 * from every address so markers and device entries share one key form.
 */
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
            // Requests only the interface, machine and interface-index tag groups, each at index
            // 0; the host name and product name below are read from the machine group.
            DeviceInfo dev = smp.GetProperties(hostId,
                    new List<(int Code, int Type)>
                {
                    (Models.Sxsmp.System.Info.InterfaceInfo.TagsId, 0),
                    (Models.Sxsmp.System.Info.MachineInfo.TagsId, 0),
                    (Models.Sxsmp.System.Info.InterfaceIndexInfo.TagsId, 0)
                });

            // Builds a set of hosts with unresolved errors: error-level events whose status is
            // neither Done nor Complete, grouped by formatted host ID so each host appears once;
            // only the keys are read, not the stored level.
            var errors = new EventDataService()
                .GetAllEvents(false)
                .Where(a=>a.Level == (int)Models.Event.EventDefines.EventLevel.Error && a.Status != (int)Models.Event.EventDefines.EventStatus.Done && a.Status != (int)Models.Event.EventDefines.EventStatus.Complete)
                .GroupBy(a=>a.HostId.ToEthernetString())
                .ToList()
                .ToDictionary(item=>item.First().HostId.ToEthernetString(), item=>item.First().Level);

            string mac = hostId.ToEthernetString().Replace(":", "");
            // Null when the property is absent, because of the null-conditional call.
            string hostName = dev.GetProperty(Models.Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.HostName)?.ToString();

            string deviceName = dev.GetProperty(Models.Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString();

            string location = string.IsNullOrEmpty(dev.Location)
                ? Resources.StringResources.UnregisteredLocation
                : dev.Location;

            // Looks up the unstripped formatted ID, matching how the dictionary keys were built.
            bool isError = errors.ContainsKey(hostId.ToEthernetString());

            List<string> linkList = ErrorMenuItemViewModel.GetLinkList(dev);

            Clients.All.DeviceFound(mac, hostName, location, deviceName, isError, linkList);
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
            // Broadcasts through the error hub's context, so the call reaches that hub's clients
            // instead of this hub's.
            var hubClient = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
            hubClient.Clients.All.UpdateErrorStatusv(eventID);
        }

        public void UpdateErrorStatus(string macAddress)
        {

            var events = new EventDataService().GetCurrentErrorEvents(macAddress);

            // Any current error event adds the marker; a null or empty result removes it, so
            // repeated calls simply resync clients.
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
