/*
 * Serves the status pages for one host, which is named by a hex string id. Index builds the host's
 * link list: the basic status link, then one link per wired or wireless port through
 * CreateStatusLink and CreateLink, then NAS and utility links taken from the service and utility
 * records. Each page action converts the id to bytes and asks its view model for the (tag,
 * interface index) pairs to fetch. It then queries a fresh SmpDataService and renders the shared
 * "Status" view, or that view with no model when no device record comes back. Wired and Wireless
 * add the port's 1-based position to the title, and Wireless and Serial add child entries whose
 * page byte matches. An empty id, or a page action's page of 0, redirects to the main index.
 */
using Resources;
using Garlatix.AmcWebService.Models;
using Garlatix.AmcWebService.Models.Sxsmp;
using static Garlatix.AmcWebService.Models.Sxsmp.System.Info;
using static Garlatix.AmcWebService.Models.Sxsmp.Utility.System.BasicInfo;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Garlatix.AmcWebService.Controllers
{
    /// <summary>
    /// Holds no fields, so nothing is shared between requests; each action builds its own
    /// SmpDataService and reads the host afresh.
    /// </summary>
    public class PropertyController : Controller
    {
        /// <summary>
        /// Always starts with the basic status link, then adds the wired links and then the
        /// wireless links in table order. For example, a device with two wired ports and no
        /// wireless ports yields the basic link plus the wired link text numbered (1) and (2).
        /// Index appends more links to the returned list afterwards.
        /// </summary>
        public static List<PropertyLinkViewModel> CreateStatusLink(DeviceInfo device)
        {
            List<PropertyLinkViewModel> ret = new List<PropertyLinkViewModel>
            {
                new PropertyLinkViewModel("基本ステータス", "Basic")
            };

            // With no device record there are no port counts to read, so only the basic link is
            // returned.
            if (device == null)
            {
                return ret;
            }

            // Each bit index is the bit passed to CreateLink for the port count and page list.
            // The action names use nameof so they follow any rename of the action methods.
            List<(int bitIndex, string linkText, string actionName)> infoTable = new List<(int bitIndex, string linkText, string actionName)>
            {
                (0, "有線 LAN ステータス", nameof(Wired)),
                (1, "無線 LAN ステータス", nameof(Wireless))
            };
            
            infoTable.ForEach(act =>
            {
                // CreateLink returns null when the port count is zero or the index list is absent,
                // and that interface then adds nothing.
                List<PropertyLinkViewModel> links = CreateLink(device, act.bitIndex, act.linkText, act.actionName);
                if (links != null) ret.AddRange(links);
            });
            return ret;
        }
        public ActionResult Index(string id)
        {
            byte[] hostId = null;
            // The assignment inside the condition runs only for a non-empty id, because ||
            // short-circuits. A conversion that returns null redirects the same way an empty id
            // does.
            if (string.IsNullOrEmpty(id) || (hostId = id.ToByteArrayFromHexString()) == null)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            SmpDataService dataService = new SmpDataService();

            // Only the interface count tag and the interface index tag at interface index 0 are
            // fetched, and these are the two tags CreateLink reads for each bit.
            DeviceInfo device_Image = dataService.GetProperties(hostId, new List<(int, int)>() { (InterfaceInfo.TagsId, 0), (InterfaceIndexInfo.TagsId, 0) });
            PropertyIndexViewModel model = new PropertyIndexViewModel()
            {
                HostId = id,
                // An unknown host has no device info: no image, and the basic link alone.
                ImagePath = DeviceImageService.GetImagePath(device_Image?.ImagePath),
                LinkList = CreateStatusLink(device_Image)
            };

            // A separate service-info query. Its NAS link lands after the port links, so the final
            // order is basic, ports, NAS, standard utilities, then OEM utilities.
            DeviceInfo device_ServiceFunc = dataService.GetServiceInfo(hostId);
            if (device_ServiceFunc != null)
            {
                // A record without the field counts as no special function.
                uint specialFunctionValue = (uint)(device_ServiceFunc.GetProperty(ServiceInfo.TagsId, 0, (int)ServiceInfo.BitIndex.SpecialFunction)?.GetValue() ?? 0u);
                ServiceInfo.SpecialFunction specialFunction = GarlatixLinq.ToEnum<ServiceInfo.SpecialFunction>((int)specialFunctionValue);
                // A masked compare, so a value that also carries other flags still matches as long
                // as the NAS bit is set.
                if ((specialFunction & ServiceInfo.SpecialFunction.NAS) == ServiceInfo.SpecialFunction.NAS)
                {
                    model.LinkList.Add(new PropertyLinkViewModel(
                        "NAS",
                        "Index"));
                }
            }

            DeviceInfo device_Basic = dataService.GetUtilityInfo(hostId);
            if (device_Basic != null)
            {
                // Uses the property's string form. Enum.TryParse accepts member names and numeric
                // strings, so "3" would parse to the combination of the flags valued 1 and 2. A
                // failed parse skips all standard utility links.
                string vutFunctions = device_Basic.GetProperty(Utility.System.BasicInfo.TagsId, 0, (int)Utility.System.BasicInfo.BitIndex.UtilityInfo)?.ToString();
                if (vutFunctions != null)
                {
                    if (System.Enum.TryParse(vutFunctions, out UtilityInfo vut))
                    {
                        // Enum.GetValues returns the members in ascending numeric order, and the
                        // links are added in that order. A set flag with no case in the switch
                        // adds nothing.
                        foreach (var utility in System.Enum.GetValues(typeof(UtilityInfo)).Cast<UtilityInfo>())
                        {
                            if (vut.HasFlag(utility))
                            {
                                switch (utility)
                                {
                                    case UtilityInfo.SXUPTPDriver:
                                        model.LinkList.Add(new PropertyLinkViewModel(
                                            "Driver",
                                            "Index"));
                                        break;
                                    case UtilityInfo.SXVirtualLink:
                                        model.LinkList.Add(new PropertyLinkViewModel(
                                            "SX Virtual Link",
                                            "Index"));
                                        break;
                                    case UtilityInfo.SXVirtualLinkForSDS:
                                        model.LinkList.Add(new PropertyLinkViewModel(
                                            "SX Virtual Link for SDS",
                                            "Index"));
                                        break;
                                    case UtilityInfo.SXVirtualLinkDisplay:
                                        model.LinkList.Add(new PropertyLinkViewModel(
                                            "SX Virtual Link Display",
                                            "Index"));
                                        break;
                                    case UtilityInfo.SXVirtualLinkDisplayForEdu:
                                        model.LinkList.Add(new PropertyLinkViewModel(
                                            "SX Virtual Link Display for Education",
                                            "Index"));
                                        break;
                                }
                            }
                        }
                    }
                }
                // This is the same tag as the standard utilities at bit 0. The OEM flags are read
                // from bit 2 and parsed against a separate enum.
                string oemFunctions = device_Basic.GetProperty(Utility.System.BasicInfo.TagsId, 0, (int)Utility.System.BasicInfo.BitIndex.OEMUtilityInfo)?.ToString();
                if (oemFunctions != null)
                {
                    // Follows the same parse-then-scan pattern as the standard utilities. Only one
                    // OEM member maps to a link here.
                    if (System.Enum.TryParse(oemFunctions, out OemUtilityInfo oem))
                    {
                        foreach (var utility in System.Enum.GetValues(typeof(OemUtilityInfo)).Cast<OemUtilityInfo>())
                        {
                            if (oem.HasFlag(utility))
                            {
                                switch (utility)
                                {
                                    case OemUtilityInfo.SXVirtualLinkForBelvovia:
                                        model.LinkList.Add(new PropertyLinkViewModel(
                                           "SX Virtual Link for Belvovia",
                                           "Index"));
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            return View(model);
        }
        /// <summary>
        /// Takes no page, because the view model supplies a fixed tag list. Only an empty id
        /// redirects, and the converted id goes straight to the service.
        /// </summary>
        public ActionResult Basic(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            ViewBag.Message = string.Format("Basic Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            // These are (tag, interface index) pairs. The view model built from the returned
            // record reads the same pairs.
            List<(int tag, int ifIndex)> tags = PropertyBasicViewModel.GetDisplayTagsList();
            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                var model = new PropertyBasicViewModel(device);
                model.Title = StringResources.PropertyTitle_Basic;
                return View("Status", model);
            }
            else
            {
                // GetProperties returned null, so the view is rendered without a model.
                return View("Status");
            }
        }
        /// <summary>
        /// page is the interface index byte that CreateLink placed in the wired link. That same
        /// byte is searched for in the wired index list to number the title.
        /// </summary>
        public ActionResult Wired(string id, int page)
        {
            if (string.IsNullOrEmpty(id) || page == 0)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            ViewBag.Message = string.Format("Wired Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            List<(int tag, int ifIndex)> tags = PropertyWiredViewModel.GetDisplayTagsList(page);

            // This interface record is used only to work out the title suffix. The displayed data
            // comes from the later GetProperties call.
            DeviceInfo device_Scenario = dataService.GetInterfaceInfo(hostId);
            string title = StringResources.PropertyTitle_Wired;


            byte[] value = null;
            value = device_Scenario?.GetProperty(InterfaceIndexInfo.TagsId, 0, (int)InterfaceIndexInfo.BitIndex.WiredIfInfo)?.GetValue() as byte[];
            // Length > 1 mirrors CreateLink, so a single port gets no number. For example, value
            // {3,5} with page 5 gives IndexOf 1 and then " (2)". A page missing from the list
            // gives IndexOf -1, which becomes " (0)".
            if (value != null && value.Length > 1)
            {
                List<byte> valueList = value.ToList();
                int pagePosition = valueList.IndexOf((byte)page) + 1;
                title += $" ({pagePosition})";
            }

            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                var model = new PropertyWiredViewModel(device, page);
                model.Title = title;
                return View("Status", model);
            }
            else
            {
                return View("Status");
            }
        }
        /// <summary>
        /// Numbers the title from the wireless module list, as Wired does. It then adds child tags
        /// for the virtual access point entries that belong to this page.
        /// </summary>
        public ActionResult Wireless(string id, int page)
        {
            if (string.IsNullOrEmpty(id) || page == 0)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }
            ViewBag.Message = string.Format("Wireless Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            List<(int tag, int ifIndex)> tags = PropertyWirelessViewModel.GetDisplayTagsList(page);

            string title = StringResources.PropertyTitle_Wireless;
            DeviceInfo device_Scenario = dataService.GetInterfaceInfo(hostId);
            byte[] value = null;
            List<int> targetChildNodeIndex = null;

            value = device_Scenario?.GetProperty(InterfaceIndexInfo.TagsId, 0, (int)InterfaceIndexInfo.BitIndex.WirelessModuleIfInfo)?.GetValue() as byte[];
            if (value != null && value.Length > 1)
            {
                List<byte> valueList = value.ToList();
                int pagePosition = valueList.IndexOf((byte)page) + 1;
                title += $" ({pagePosition})";
            }

            // value is reused here for the virtual access point list, whose bytes are (child
            // index, page) pairs.
            if ((value = device_Scenario?.GetProperty(InterfaceIndexInfo.TagsId, 0, (int)InterfaceIndexInfo.BitIndex.WirelessVapIfInfo)?.GetValue() as byte[]) != null)
            {
                // Integer division drops a trailing odd byte. For example, {4,1,7,2,9,1} with page
                // 1 gives three pairs and selects children 4 and 9.
                int propertyCount = value.Length / 2;
                // The list stays null when the field is missing and is empty when no pair matches
                // the page. The view model receives whichever applies.
                targetChildNodeIndex = new List<int>();
                for (int index = 0; index < propertyCount; index++)
                {
                    // Masking with 0xFF keeps the byte as an unsigned 0–255 value before the
                    // compare with page.
                    int wirelessPage = 0xFF & value[(index * 2) + 1];
                    if (wirelessPage == page)
                    {
                        int wirelessChildIndex = 0xFF & value[(index * 2) + 0];
                        tags.AddRange(PropertyWirelessViewModel.GetDisplayChildTagsList(wirelessChildIndex));
                        targetChildNodeIndex.Add(wirelessChildIndex);
                    }
                }
            }

            // The fetch uses the base tags plus the child tags added for matching pairs, all in
            // one call.
            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                var model = new PropertyWirelessViewModel(device, page, targetChildNodeIndex);
                model.Title = title;
                return View("Status", model);
            }
            else
            {
                return View("Status");
            }
        }
        /// <summary>
        /// Follows the plain pattern: fetch the view model's tags for the page and render Status.
        /// No title is assigned here.
        /// </summary>
        public ActionResult USB(string id, int page)
        {
            if (string.IsNullOrEmpty(id) || page == 0)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }
            ViewBag.Message = string.Format("USB Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            List<(int tag, int ifIndex)> tags = PropertyUsbViewModel.GetDisplayTagsList(page);

            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                var model = new PropertyUsbViewModel(device, page);
                return View("Status", model);
            }
            else
            {
                return View("Status");
            }
        }
        /// <summary>
        /// Follows the same plain pattern as USB, with the VLAN view model choosing the tags for
        /// the page.
        /// </summary>
        public ActionResult VLAN(string id, int page)
        {
            if (string.IsNullOrEmpty(id) || page == 0)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            ViewBag.Message = string.Format("VLAN Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            List<(int tag, int ifIndex)> tags = PropertyVlanViewModel.GetDisplayTagsList(page);

            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                var model = new PropertyVlanViewModel(device, page);
                return View("Status", model);
            }
            else
            {
                return View("Status");
            }
        }
        /// <summary>
        /// Combines the plain pattern with child selection. Children whose page byte equals page
        /// add their tags, and their indexes go to the view model.
        /// </summary>
        public ActionResult Serial(string id, int page)
        {
            if (string.IsNullOrEmpty(id) || page == 0)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            ViewBag.Message = string.Format("Serial Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            List<(int tag, int ifIndex)> tags = PropertySerialViewModel.GetDisplayTagsList(page);

            DeviceInfo device_Scenario = dataService.GetInterfaceInfo(hostId);
            byte[] value = null;
            List<int> targetChildNodeIndex = null;
            // The pairs use the same (child index, page) layout as the wireless ones, read from
            // bit 9.
            if ((value = device_Scenario?.GetProperty(InterfaceIndexInfo.TagsId, 0, (int)InterfaceIndexInfo.BitIndex.VirtualSerialPortIfInfo)?.GetValue() as byte[]) != null)
            {
                // As with wireless, an odd trailing byte is ignored. The index list stays null
                // when the field is absent and is empty when nothing matches.
                int propertyCount = value.Length / 2;
                targetChildNodeIndex = new List<int>();
                for (int index = 0; index < propertyCount; index++)
                {
                    int serialPage = 0xFF & value[(index * 2) + 1];
                    if (serialPage == page)
                    {
                        int serialChildIndex = 0xFF & value[(index * 2) + 0];
                        tags.AddRange(PropertySerialViewModel.GetDisplayChildTagsList(serialChildIndex));
                        targetChildNodeIndex.Add(serialChildIndex);
                    }
                }
            }

            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                // No title is set here, unlike Wired and Wireless.
                var model = new PropertySerialViewModel(device, page, targetChildNodeIndex);
                return View("Status", model);
            }
            else
            {
                return View("Status");
            }
        }
        /// <summary>
        /// Follows the plain pattern with the printer port view model's tag list for the page.
        /// </summary>
        public ActionResult Printer(string id, int page)
        {
            if (string.IsNullOrEmpty(id) || page == 0)
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            ViewBag.Message = string.Format("Printer Port Status");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();


            List<(int tag, int ifIndex)> tags = PropertyPrinterViewModel.GetDisplayTagsList(page);

            DeviceInfo device = dataService.GetProperties(hostId, tags);
            if (device != null)
            {
                var model = new PropertyPrinterViewModel(device, page);
                return View("Status", model);
            }
            else
            {
                return View("Status");
            }
        }
        /// <summary>
        /// Reads the full device record through GetDeviceInfo rather than the two interface tags
        /// Index fetches. Its image path is then passed through DeviceImageService.
        /// </summary>
        public ActionResult Image(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return RedirectToAction(nameof(MainController.Index), "Main");
            }

            ViewBag.Message = string.Format("Image");

            SmpDataService dataService = new SmpDataService();
            byte[] hostId = id.ToByteArrayFromHexString();

            DeviceInfo device = dataService.GetDeviceInfo(hostId);
            var model = new PropertyImageViewModel()
            {
                HostId = id,
                ImagePath = DeviceImageService.GetImagePath(device.ImagePath)
            };
            return View(model);
        }
        /// <summary>
        /// Reads the port count and the index list at the same bit. One index gives one unnumbered
        /// link; several give links numbered from 1 in list order. For example, bytes {2,6} give
        /// "link (1)" carrying 2 and "link (2)" carrying 6. dev must be non-null, which
        /// CreateStatusLink checks first.
        /// </summary>
        internal static List<PropertyLinkViewModel> CreateLink(DeviceInfo dev, int bit, string link, string action)
        {
            object value = dev.GetProperty(InterfaceInfo.TagsId, 0, bit)?.GetValue();
            // Unboxing requires the stored value to be a boxed byte, so any other type throws
            // InvalidCastException here.
            byte count = value != null ? (byte)value : (byte)0;
            if (count == 0)
            {
                // No Port
                return null;
            }

            // A nonzero count with no index list falls through and returns null, so the interface
            // adds no links.
            byte[] bytes = dev.GetProperty(InterfaceIndexInfo.TagsId, 0, bit)?.GetValue() as byte[];
            if (bytes != null)
            {
                // An empty array is not length 1, so it reaches the else branch and returns an
                // empty list.
                if (bytes.Length == 1)
                {
                    return new List<PropertyLinkViewModel>()
                    {
                        new PropertyLinkViewModel(link, action, bytes[0])
                    };
                }
                else
                {
                    var vms = new List<PropertyLinkViewModel>();
                    for (int idx = 0; idx < bytes.Length; idx++)
                    {
                        string str = $"{link} ({idx + 1})";
                        vms.Add(new PropertyLinkViewModel(str, action, bytes[idx]));
                    }
                    return vms;
                }
            }
            return null;
        }
    }
}
