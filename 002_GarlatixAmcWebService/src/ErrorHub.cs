/*
 * Relays error-event changes to connected browsers over a SignalR hub that clients address as
 * "Error". Most methods take an event id as a string and parse it to a long. They load the event
 * record through EventDataService and then read the device's machine properties through
 * SmpDataService by the record's HostId. They broadcast the result to every client of this hub,
 * and use GlobalHost's connection manager to push error markers to clients of DeviceHub or
 * ControlHub. Removing an event also needs a base64 token from Utilities.GetTokenString whose user
 * holds the Administrator role. Adding an event also queues a notification mail.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Sxsmp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garlatix.AmcWebService
{
    /// <summary>
    /// Clients reach this hub by the name "Error", not by the class name ErrorHub.
    /// </summary>
    [HubName("Error")]
    public class ErrorHub : Hub
    {
        public void UpdateUserName(string eventId)
        {

        }

        /// <summary>
        /// Forwards the event id to ControlHub clients, with an empty string as the first argument.
        /// </summary>
        public void DeviceUpdate(string eventId)
        {
            // A hub context from the connection manager lets this hub call clients that are
            // connected to a different hub.
            var context = GlobalHost.ConnectionManager.GetHubContext<ControlHub>();
            context.Clients.All.DeviceUpdate("", eventId);
        }

        /// <summary>
        /// エラーイベントの状態更新（イベントの切り替え、復旧含む）
        /// </summary>
        /// <param name="eventId"></param>
        public void UpdateErrorStatus(string eventId)
        {
            var service = new EventDataService();

            long id;
            // A non-numeric id returns quietly, and no client is told anything.
            if (!long.TryParse(eventId, out id)) return;

            var record = service.GetEvent(id);

            var smp = new SmpDataService();
            // Only the MachineInfo tag group at index 0 is requested, and deviceInfo.HostId is
            // what the device list is keyed on below.
            var deviceInfo = smp.GetProperties(record.HostId, new List<(int id, int n)> { (Models.Sxsmp.System.Info.MachineInfo.TagsId, 0) });

            // クライアントにステータスの通知
            Clients.All.UpdateErrorStatus(eventId, record.Status);

            // デバイス一覧の更新（該当する場合）
            var ethernet = GarlatixLinq.ToEthernetString(deviceInfo.HostId);
            // Colons are stripped before the lookup, so an address written with colons, such as
            // 00:11:22:33:44:55, is searched as 001122334455.
            var errorList = new EventDataService().GetCurrentErrorEvents(ethernet.Replace(":", ""));
            var context = GlobalHost.ConnectionManager.GetHubContext<DeviceHub>();
            // The marker stays while any current error remains for the device and is removed
            // otherwise, so the recovery of the last error clears it; a null list also removes it.
            if (errorList != null && errorList.Count() > 0)
            {
                context.Clients.All.AddErrorMarker(ethernet.Replace(":", ""));
            }
            else
            {
                context.Clients.All.RemoveErrorMarker(ethernet.Replace(":", ""));
            }
        }

        /// <summary>
        /// エラーイベントの状態更新（イベントの切り替え、復旧含む）
        /// </summary>
        /// <param name="eventId"></param>
        public void UpdateErrorStatus(string eventId, int status, int level)
        {
            // クライアントにステータスの通知
            Clients.All.UpdateErrorStatus(eventId, status, level);

            var service = new EventDataService();

            long id;
            // All clients were already notified above, so even a non-numeric id is broadcast; only
            // the device-list update is skipped.
            if (!long.TryParse(eventId, out id)) return;

            var record = service.GetEvent(id);

            var smp = new SmpDataService();
            var deviceInfo = smp.GetProperties(record.HostId, new List<(int id, int n)> { (Models.Sxsmp.System.Info.MachineInfo.TagsId, 0) });

            // デバイス一覧の更新
            var context = GlobalHost.ConnectionManager.GetHubContext<DeviceHub>();
            // This passes the address with its colons, while AddErrorMarker and RemoveErrorMarker
            // elsewhere in this hub receive it without colons.
            context.Clients.All.AddNewError(GarlatixLinq.ToEthernetString(deviceInfo.HostId));
        }

        /// <summary>
        /// エラーイベントの消去要求
        /// </summary>
        /// <param name="eventId"></param>
        public void RemoveErrorItem(string eventId, string token)
        {
            string userId;
            string password;
            // The token decodes to "userId:password"; if it is not valid base64,
            // Convert.FromBase64String throws, and if it has no colon both values stay empty.
            Utilities.AnalyzeToken(token, out userId, out password);

            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password)) return;

            // With using var, both managers are disposed only when the method returns.
            using var userManager = new ApplicationUserManager(new UserStore(Models.Users.UserContext.Create()));
            ApplicationUser user = userManager?.FindById(userId);
            if (user == null) return;
            // The token carries the stored password hash (DeviceController, ErrorController).
            if (!SameSecret(user.Password, password)) return;

            // 権限情報の取り出し
            using var roleManager = new ApplicationRoleManager(new UserStore(Models.Users.UserContext.Create()));
            // The role is looked up by the user's RoleId, and only a role named exactly
            // "Administrator" passes, since string.Compare here is case-sensitive.
            var role = roleManager.FindById(user.RoleId);
            // アドミニストレーターであること
            if (string.Compare(role.Name, "Administrator") != 0) return;

            // Every check above must pass before this point; an id that fails to parse then ends
            // the call without completing anything or notifying clients.
            long id = -1;
            if (long.TryParse(eventId, out id))
            {
                var service = new EventDataService();
                var evt = service.GetEvent(id);
                // EventType has no JAM and EventStatus no SYSTEM, so they are matched by name and no stored event matches.
                if (Enum.GetName(typeof(Models.Event.EventDefines.EventType), evt.EventType) == "JAM")
                {
                    // A jam event that is not yet Complete also has its device status cleared
                    // before the event itself is completed.
                    if (evt.Status != (int)Models.Event.EventDefines.EventStatus.Complete && Enum.GetName(typeof(Models.Event.EventDefines.EventStatus), evt.Status) != "SYSTEM")
                    {
                        // ジャムのイベントは個別に消去する
                        var smp = new SmpDataService();
                        var statusService = new DeviceStatusService();
                        var deviceInfo = smp.GetProperties(evt.HostId, new List<(int id, int n)> { (Models.Sxsmp.System.Info.MachineInfo.TagsId, 0) });
                        statusService.RemoveDeviceStatus(deviceInfo.HostId);
                    }
                }

                // Every parsed event is completed here whatever its type, and all clients then
                // learn which user removed it.
                service.CompleteEvent(id);

                // クライアントにステータスの通知
                Clients.All.RemoveErrorItem(eventId, userId);
            }
        }
        /// <summary>Compares in a time that does not depend on where the two first differ.</summary>
        private static bool SameSecret(string stored, string given)
        {
            // Strings of unequal length return false before the loop starts.
            if (stored == null || stored.Length != given.Length) return false;
            int difference = 0;
            for (int i = 0; i < stored.Length; i++)
            {
                // XOR is zero only for equal characters, for example 'a' ^ 'b' is 97 ^ 98 = 3, and
                // OR keeps any nonzero bit, so one mismatch anywhere makes the result false
                // without ending the loop early.
                difference |= stored[i] ^ given[i];
            }
            return difference == 0;
        }

        /// <summary>
        /// Only the calling connection gets the selection change; other clients keep their own
        /// selection.
        /// </summary>
        public void ItemSelectionChange(string eventId)
        {
            // クライアントにステータスの通知(選択中のクライアントのみ)
            Clients.Caller.ItemSelectionChanged(eventId);
        }

        /// <summary>
        /// エラーアイテムを新規追加する
        /// </summary>
        /// <param name="eventId"></param>
        public void AddErrorItem(string eventId)
        {
            var service = new EventDataService();

            long id;
            if (!long.TryParse(eventId, out id)) return;

            var record = service.GetEvent(id);

            var smp = new SmpDataService();
            // Interface, machine and interface-index tag groups are all read here, because the
            // link list below is built from the whole property set.
            var deviceInfo = smp.GetProperties(record.HostId, new List<(int id, int n)> {
                (Models.Sxsmp.System.Info.InterfaceInfo.TagsId, 0),
                (Models.Sxsmp.System.Info.MachineInfo.TagsId, 0),
                (Models.Sxsmp.System.Info.InterfaceIndexInfo.TagsId, 0),
            });

            var mac = GarlatixLinq.ToEthernetString(deviceInfo.HostId).Replace(":", "");

            // Enum.ToObject turns the stored integer into an EventType even if it matches no
            // declared member.
            Models.Event.EventDefines.EventType eventType = (Models.Event.EventDefines.EventType)Enum.ToObject(typeof(Models.Event.EventDefines.EventType), record.EventType);
            var eventText = ErrorMenuItemViewModel.GetEventText(eventType);
            var eventHelp = ErrorMenuItemViewModel.GetHelpText(eventType);
            // Host name and product name come from the MachineInfo group; a missing property
            // yields null instead of throwing.
            var name = deviceInfo.GetProperty(Models.Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.HostName)?.ToString();
            var location = string.IsNullOrEmpty(deviceInfo.Location) ? Resources.StringResources.UnregisteredLocation : deviceInfo.Location;
            var deviceName = deviceInfo.GetProperty(Models.Sxsmp.System.Info.MachineInfo.TagsId, 0, (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.ProductName)?.ToString();
            // The 14-digit year-to-second stamp is sent next to the display text from GetTimeText.
            var date = record.Date.ToString("yyyyMMddHHmmss");
            var time = ErrorMenuItemViewModel.GetTimeText(record.Date);
            var link = ErrorMenuItemViewModel.GetLinkList(deviceInfo);

            // クライアントにステータスの通知
            Clients.All.AddErrorItem(eventId, record.Level, record.Status.ToString(), mac, eventText, eventHelp, name, location, deviceName, time, date, link.ToArray());

            // デバイス一覧の更新
            var context = GlobalHost.ConnectionManager.GetHubContext<DeviceHub>();
            // The marker key has its colons stripped, matching UpdateErrorStatus; a mail item with
            // the path Error/Main/{eventId} is then queued.
            context.Clients.All.AddErrorMarker(GarlatixLinq.ToEthernetString(deviceInfo.HostId).Replace(":", ""));

            // エラーメールの通知
            Garlatix.AmcWebService.Models.MailerService.Instance.PushMailItem($"Error/Main/{eventId}", name, deviceName, eventText, location, record.Date);
        }

        public void Dummy(string test)
        {

        }
    }
}
