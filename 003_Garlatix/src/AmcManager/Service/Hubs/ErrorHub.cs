/*
 * Sends error-list changes to the server's Error hub and registers no handlers. AddErrorItem
 * announces a newly registered event and UpdateErrorStatus a resolved one, each passing the event
 * id as a decimal string, so 42 is sent as "42".
 */
using Microsoft.AspNet.SignalR.Client;
using System;

namespace Garlatix.AmcManager.Service.Hubs
{
    public class ErrorHub : BaseHubClient, IDisposable
    {
        public ErrorHub() : base("Error") { }

        public static ErrorHub CreateHub(string url)
        {
            ErrorHub hub = new ErrorHub();
            hub.Connect(url);
            return hub;
        }

        public void Dispose()
        {
            Disconnect();
        }

        protected override void SetupCallback(IHubProxy proxy)
        {
        }

        public void UpdateErrorStatus(long eventId)
        {
            Invoke("UpdateErrorStatus", eventId.ToString());
        }

        public void AddErrorItem(long eventId)
        {
            Invoke("AddErrorItem", eventId.ToString());
        }
    }
}
