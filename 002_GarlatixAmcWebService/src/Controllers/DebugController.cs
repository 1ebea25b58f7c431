/*
 * Provides debug pages that list detected devices and stored events, raise test events by hand,
 * and move an event through being taken, released, confirmed and completed. GET actions build view
 * models from SmpDataService, DeviceStatusService and EventDataService. POST actions first write
 * through EventDataService, then broadcast the change to every SignalR client on ErrorHub,
 * DeviceHub or ControlHub so open pages update without reloading. The nested constant classes give
 * the object id, instance and bit index that every GetProperty and GetProperties call uses to pick
 * product name and host name.
 */
using Garlatix.AmcWebService.Controllers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Event;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Garlatix.AmcWebService.Models.Sxsmp;

namespace Garlatix.AmcWebService.Controllers
{
	// What writes events or their statuses asks for sign-in; the pages themselves (GET) are open.
	[System.Web.Mvc.Authorize]
	public class DebugController : Controller
	{
		// GET: Debug
		[AllowAnonymous]
		public ActionResult Index()
		{
			// The model is filled only when both device sources answer; otherwise the view is
			// rendered with no model at all.
			DebugIndexViewModel model = new DebugIndexViewModel();

			// カミソリ情報から、機器のエラー状態を取り出す
			DeviceStatusService deviceService = new DeviceStatusService();
			var detectStatusList = deviceService.GetDeviceDetectStatusList();

			// SMPから機器の基本データを取り出す
			SmpDataService smpService = new SmpDataService();
			var deviceInfos = smpService.GetDeviceBasicInfoList();

			// データが取れなかったら、そのまま返す
			if (deviceInfos == null || detectStatusList == null)
				return View();

			// Join keeps only SMP devices whose host id, compared in Ethernet string form, appears
			// in the detect status list; a host listed twice there yields two rows.
			var devices = deviceInfos
				.Join(detectStatusList,
					device => device.HostId.ToEthernetString(),
					detect => detect.Item1.ToEthernetString(),
					(dev, det) => dev);

			// ビューデータに変換する
			model.DeviceList =
				devices
					.Select((DeviceInfo device) => new DebugDeviceItemViewModel()
					{
						HostId = device.HostId.ToString("X2", ""),
						DeviceName = device.GetProperty(CommonProperty.ObjectId, CommonProperty.Instance, CommonProperty.PName)?.ToString(),
						HostName = device.GetProperty(CommonProperty.ObjectId, CommonProperty.Instance, CommonProperty.HostName)?.ToString(),
						Location = device.Location,
						ImageSrc = DeviceImageService.GetImagePath(device.ImagePath),
					})
					?.ToList();

			// イベントタイプリストを作る
			var eventList = Enum.GetValues(typeof(EventDefines.EventType));
			// Only event types that have a short button label get a button.
			var eventButtonList = new List<KeyValuePair<EventDefines.EventType, string>>();
			foreach (EventDefines.EventType eventType in eventList)
			{
				var name = GetEventButtonName(eventType);
				// Types that fall to the default branch of GetEventButtonName, such as
				// UnknownEvent, return an empty label and are skipped here.
				if (!string.IsNullOrEmpty(name))
					eventButtonList.Add(new KeyValuePair<EventDefines.EventType, string>(eventType, name));
			}

			model.EventList = eventButtonList;

			return View(model);
		}

		private string GetEventButtonName(EventDefines.EventType eventType)
		{
			// Short labels for buttons; the full sentences shown to users come from GetEventText.
			switch (eventType)
			{
				case EventDefines.EventType.DeviceNotFound: return "通信エラー";
				case EventDefines.EventType.HighNoiseLevel: return "ノイズ発生";
				case EventDefines.EventType.ExcessiveStation: return "子機台数過剰";
				case EventDefines.EventType.FrequentlyCrcError: return "CRCエラー";
				case EventDefines.EventType.HighCpuUtilization: return "CPU使用率";
				case EventDefines.EventType.HighTransferLoad: return "通信負荷大";
				case EventDefines.EventType.ChannelMovedByDfsRader: return "DFS移動";
				case EventDefines.EventType.DetectOpenAuth: return "OPEN認証";
				case EventDefines.EventType.FirmwareChanged: return "F/W変更";
				case EventDefines.EventType.ConfigurationChanged: return "設定変更";
				case EventDefines.EventType.ConfigurationInitialized: return "設定初期化";
				case EventDefines.EventType.DeviceFirstDetected: return "初回検出";
				default: return "";
			}
		}

		/// <summary>
		/// Raises an event for one device, reads the stored record back, sends it to error and
		/// device listeners, queues a mail, and then shows the index page again.
		/// </summary>
		[HttpPost]
		public ActionResult Index(string id, EventDefines.EventType eventType)
		{
			EventDataService ds = new EventDataService();
			// id is the device address as a hex string; the returned event id is needed to read
			// back the record with its stored level, status and date.
			long eventId = ds.RegistNewEvent(eventType, id.ToByteArrayFromHexString());

			// An error with an empty key shows in the validation summary, so it serves as the
			// "issued" notice on the page re-rendered below.
			ModelState.AddModelError("", "発行しました。");

			// signalrで通知する
			EventDataService service = new EventDataService();
			EventRecord record = service.GetEvent(eventId);

			// SMP情報を取得
			SmpDataService smpService = new SmpDataService();
			// Interface, machine and interface-index info are fetched in one call; host id,
			// location and machine properties feed the hub message and the mail.
			DeviceInfo device = smpService.GetProperties(record.HostId,
				new List<(int objectId, int instance)>()
				{
					(DefaultInfo.ObjectId, DefaultInfo.Instance),
					(CommonProperty.ObjectId, CommonProperty.Instance),
					(WirelessProperty.ObjectId, WirelessProperty.Instance),
				});

			string eth = device.HostId.ToEthernetString().Replace(":", "");
			// The record keeps the type as a number; Enum.ToObject converts it without checking
			// that the value is defined.
			var storedEventType = (EventDefines.EventType)Enum.ToObject(typeof(EventDefines.EventType), record.EventType);
			var eventText = ErrorMenuItemViewModel.GetEventText(storedEventType);
			var helpText = ErrorMenuItemViewModel.GetHelpText(storedEventType);
			var name = device.GetProperty(CommonProperty.ObjectId, CommonProperty.Instance, CommonProperty.HostName)?.ToString();
			// A device with no location is shown with the resource text for an unregistered
			// location.
			string locationName = string.IsNullOrEmpty(device.Location) ? Resources.StringResources.UnregisteredLocation : device.Location;
			string pname = device.GetProperty(CommonProperty.ObjectId, CommonProperty.Instance, CommonProperty.PName)?.ToString();
			// A fixed 14-digit year-to-second string that sorts in time order.
			var dateText = record.Date.ToString("yyyyMMddHHmmss");
			var timeText = ErrorMenuItemViewModel.GetTimeText(record.Date);
			var link = ErrorMenuItemViewModel.GetLinkList(device);

			// Hub calls are dynamic, so AddErrorItem and its argument order must match the client
			// handler; every connected client receives the call.
			var hub = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
			hub.Clients.All.AddErrorItem(eventId.ToString(),
				record.Level, record.Status.ToString(), eth, eventText, helpText, name, locationName, pname, timeText, dateText, link.ToArray());

			var devHub = GlobalHost.ConnectionManager.GetHubContext<DeviceHub>();
			devHub.Clients.All.AddErrorMarker(device.HostId.ToEthernetString().Replace(":", ""));

			// メールを発行する
			MailerService.Instance.PushMailItem($"Error/Main/{eventId}", name, pname, eventText, locationName, record.Date);

			// Calling the GET action directly rebuilds the device and button lists while keeping
			// the notice added to ModelState in this request.
			return Index();
		}

		[AllowAnonymous]
		public ActionResult EventList()
		{
			DebugEventListViewModel model = new DebugEventListViewModel();

			// validな行を取り出す
			EventDataService service = new EventDataService();
			// The Select below runs when ToList is called, making one SMP property query and one
			// user lookup per record.
			var records = service.GetAllEvents(true);

			// Smpサービス
			var smpService = new SmpDataService();

			// ビューデータに変換する
			model.EventList = records
				.Select((EventRecord record) =>
				{
					// 機器情報も取り出しておく
					DeviceInfo device = smpService.GetProperties(record.HostId,
						new List<(int objectId, int instance)>()
						{
							(CommonProperty.ObjectId, CommonProperty.Instance),
						});

					// event type名前取得
					var type = (EventDefines.EventType)Enum.ToObject(typeof(EventDefines.EventType), record.EventType);
					var status = (EventDefines.EventStatus)Enum.ToObject(typeof(EventDefines.EventStatus), record.Status);
					// When no user manager is found, or no user matches ResponderId, the responder
					// name stays null.
					var manager = HttpContext.GetOwinContext().Get<ApplicationUserManager>();
					var user = manager?.FindById(record.ResponderId);
					var level = (EventDefines.EventLevel)Enum.ToObject(typeof(EventDefines.EventLevel), (record.Level));
					// The list is ordered after projection by the item's DateTime, newest first.
					return new DebugEventItemViewModel(record.Id, GetEventText(type), level, device, record.Date, user?.UserName, status);
				})
				.OrderByDescending(e => e.DateTime)
				.ToList();

			return View(model);
		}

		// 対応中
		[HttpPost]
		public ActionResult EventCharge(long id)
		{
			// 対応者限定の操作なのでユーザは必ずいる
			string userId = User.Identity.GetUserId();
			EventDataService ds = new EventDataService();
			// Records the signed-in user as the responder for the event.
			ds.SetCharge(id, userId);

			var hub = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
			// Clients show the login name, not the user id just stored.
			hub.Clients.All.UpdateUserName(id.ToString(), User.Identity.Name);

			// 遷移無し
			return RedirectToAction("EventList");
		}

		// キャンセル
		[HttpPost]
		public ActionResult EventCancel(long id)
		{
			// 対応者を消す
			EventDataService ds = new EventDataService();
			// A null user id clears the responder.
			ds.SetCharge(id, null);

			var hub = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
			// An empty name blanks the responder column on clients.
			hub.Clients.All.UpdateUserName(id.ToString(), "");

			// 遷移無し
			return RedirectToAction("EventList");
		}

		// 対応済
		[HttpPost]
		public ActionResult EventConfirm(long id)
		{
			// 回復済みにして
			EventDataService ds = new EventDataService();
			// The event must be confirmed before it is read back, so the record below already
			// carries the new status.
			ds.ConfirmEvent(id);

			var ev = ds.GetEvent(id);

			// デバイスのステータス更新
			var deviceService = new DeviceStatusService();
			// The host id stored on the event selects the device whose status is recomputed for
			// this event.
			deviceService.UpdateDeviceStatus(ev.HostId, id);

			var hub = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
			hub.Clients.All.UpdateErrorInfo(id.ToString());

			// device列更新
			var deviceHub = GlobalHost.ConnectionManager.GetHubContext<ControlHub>();
			// All clients are told that the device list needs refreshing for this event.
			deviceHub.Clients.All.DeviceUpdate("", id);

			return RedirectToAction("EventList");
		}

		// 完了
		[HttpPost]
		public ActionResult EventComplete(long id)
		{
			// 完了にして
			EventDataService ds = new EventDataService();
			// Unlike EventConfirm, no device status is recomputed here; clients are told to
			// refresh this event's info only.
			ds.CompleteEvent(id);

			var hub = GlobalHost.ConnectionManager.GetHubContext<ErrorHub>();
			hub.Clients.All.UpdateErrorInfo(id.ToString());

			// 遷移無し
			return RedirectToAction("EventList");
		}

		[AllowAnonymous]
		public ActionResult Event()
		{
			return View(CreateViewModel());
		}

		[HttpPost]
		public ActionResult Event(DebugEventViewModel model)
		{
			if (ModelState.IsValid)
			{
				EventDataService ds = new EventDataService();
				// EventName is an enum name, as supplied by the Value of the list built in
				// CreateViewModel; a name outside the enum makes Enum.Parse throw.
				EventDefines.EventType eventType = (EventDefines.EventType)Enum.Parse(typeof(EventDefines.EventType), model.EventName);
				byte[] id = GarlatixLinq.ToByteArrayFromHexString(model.DeviceAddress);
				ds.RegistNewEvent(eventType, id);

				ModelState.AddModelError("", "登録しました");

				// After a successful submit, a fresh view model is built, so the form's fields
				// come back empty.
				return View(CreateViewModel());
			}
			else
			{
				// When validation fails, the lists are rebuilt and the user's entries are copied
				// back into the form.
				var viewModel = CreateViewModel();
				viewModel.EventName = model.EventName;
				viewModel.DeviceAddress = model.DeviceAddress;
				return View(viewModel);
			}
		}

		/// <summary>
		/// イベントタイプから、ユーザ向けテキストを返す
		/// </summary>
		/// <param name="eventType">EventDefines.EventType</param>
		/// <returns>[EventDefines.EventType]の各値にあわせて、ユーザに通知する文言</returns>
		private string GetEventText(EventDefines.EventType eventType)
		{
			// Full sentences for users, shared by the event list and the event-type dropdown.
			switch (eventType)
			{
				case EventDefines.EventType.DeviceNotFound: return "機器の応答がありません";
				case EventDefines.EventType.HighNoiseLevel: return "ノイズが発生しています";
				case EventDefines.EventType.ExcessiveStation: return "子機の接続台数が過剰です";
				case EventDefines.EventType.FrequentlyCrcError: return "通信環境が不安定です";
				case EventDefines.EventType.HighCpuUtilization: return "CPU 使用率が異常です";
				case EventDefines.EventType.HighTransferLoad: return "通信負荷が高くなっています";
				case EventDefines.EventType.ChannelMovedByDfsRader: return "DFS によるチャネル移動が発生しました";
				case EventDefines.EventType.DetectOpenAuth: return "認証設定がない AP を検出しました";
				case EventDefines.EventType.FirmwareChanged: return "ファームウェアが変更されました";
				case EventDefines.EventType.ConfigurationChanged: return "設定が変更されました";
				case EventDefines.EventType.ConfigurationInitialized: return "設定が初期化されました";
				case EventDefines.EventType.DeviceFirstDetected: return "初めて検出された機器です";
				default: return "";
			}
		}

		private DebugEventViewModel CreateViewModel()
		{
			var viewModel = new DebugEventViewModel();

			var smpService = new SmpDataService();
			var devicesInfo = smpService.GetDeviceInfoList(null);
			// Each listed device gets a second query for its machine properties only; when the
			// list is null, no devices are queried.
			var devices = devicesInfo?.Select(dev => smpService.GetProperties(dev.EthernetAddress,
							new List<(int, int)>() { (CommonProperty.ObjectId, CommonProperty.Instance) }));

			// No device list gives an empty choice.
			viewModel.DeviceList = (devices ?? Enumerable.Empty<DeviceInfo>()).Select((DeviceInfo device) => new SelectListItem()
			{
				Text = $"{device.GetProperty(CommonProperty.ObjectId, CommonProperty.Instance, CommonProperty.PName)?.ToString()}({device.GetProperty(CommonProperty.ObjectId, CommonProperty.Instance, CommonProperty.HostName)?.ToString()})",
				Value = device.EthernetAddress.ToString("X2", "")
			});

			var eventNames = Enum.GetNames(typeof(EventDefines.EventType));
			// UnknownEvent is left out of the choices; each Value is the enum name that the POST
			// Event action parses back.
			viewModel.EventList = eventNames
							.Where(name => name != EventDefines.EventType.UnknownEvent.ToString())
							.Select(eventName =>
							{
								var eventType = (EventDefines.EventType)Enum.Parse(typeof(EventDefines.EventType), eventName);
								return new SelectListItem()
								{
									Text = GetEventText(eventType),
									Value = eventName,
								};
							});

			return viewModel;
		}

		/// <summary>System.Info.MachineInfo: product name and host name</summary>
		private static class CommonProperty
		{
			/// <summary>
			/// Instance 0 of the machine info object; PName and HostName are bit indexes within it
			/// that GetProperty reads.
			/// </summary>
			public const int ObjectId = Models.Sxsmp.System.Info.MachineInfo.TagsId;
			public const int Instance = 0;
			public const int PName = (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.ProductName;
			public const int HostName = (int)Models.Sxsmp.System.Info.MachineInfo.BitIndex.HostName;
		}

		/// <summary>System.Info.InterfaceInfo</summary>
		private static class DefaultInfo
		{
			/// <summary>
			/// Interface info, instance 0, requested only when an event is raised from the index
			/// page.
			/// </summary>
			public const int ObjectId = Models.Sxsmp.System.Info.InterfaceInfo.TagsId;
			public const int Instance = 0;
		}

		/// <summary>System.Info.InterfaceIndexInfo</summary>
		private static class WirelessProperty
		{
			/// <summary>
			/// Interface index info, instance 0, requested only when an event is raised from the
			/// index page.
			/// </summary>
			public const int ObjectId = Models.Sxsmp.System.Info.InterfaceIndexInfo.TagsId;
			public const int Instance = 0;
		}
	}
}
