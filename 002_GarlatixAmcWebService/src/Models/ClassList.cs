/*
 * Turns one event's level and status, together with a selection flag and an admin flag, into the
 * CSS class strings and optional delete-button markup for one event row. The constructor fills
 * every property once. Each getter is a pure lookup over the constants. Status overrides level: a
 * Done or Complete event is always drawn with the Clear classes, whatever its level. Two
 * properties are derived from other properties, so the constructor must set them in a fixed order.
 */
using System;
using System.Web;

namespace Garlatix.AmcWebService.Models
{
    /// <summary>
    /// HTMLのdiv要素のクラス属性を保持する。
    /// </summary>
    public class ClassList
    {
        private const string Amc = "";
        /// <summary>
        /// Icon markup for the dust button, used only while ErrorIndexViewModel.IsDebug returns
        /// true. The other branch builds the same tag with the image path under /Amc.
        /// </summary>
        private const string BUTTONINNER_DUST = "<img class=\"DustImage\" src=\"/Image/icon_003.svg\" />";
        private const string EVENT_CLEAR = "EventBlock Clear";
        private const string EVENT_CLEAR_SELECT = "EventBlock Select Clear";
        private const string EVENT_WARNING = "EventBlock Warning";
        private const string EVENT_WARNING_SELECT = "EventBlock Select Warning";
        private const string EVENT_ERROR = "EventBlock Error";
        private const string EVENT_ERROR_SELECT = "EventBlock Select Error";
        private const string DEV_CLEAR = "DeviceBlock Clear";
        private const string DEV_WARNING = "DeviceBlock Warning";
        private const string DEV_ERROR = "DeviceBlock Error";
        private const string STATUS_CLEAR = "StatusBlock Clear";
        private const string STATUS_WARNING = "StatusBlock Warning";
        private const string STATUS_ERROR = "StatusBlock Error";
        private const string TEXTCELL_NONE = "TextCell None";
        private const string TEXTCELL_DEFAULT = "TextCell Default";
        private const string TEXTCELL_DUST = "TextCell Dust";
        private const string TEXT_NONE = "Text None";
        private const string TEXT_DEFAULT = "Text Default";
        private const string TEXT_DUST = "Text Dust";
        private const string BUTTONCELL_NONE = "ButtonCell None";
        private const string BUTTONCELL_DEFAULT = "ButtonCell Default";
        private const string BUTTONCELL_DUST = "ButtonCell Dust";
        private const string BUTTON_NONE = "Button None";
        private const string BUTTON_DEFAULT = "Button Default";
        private const string BUTTON_DUST = "Button Dust";
        private const string BUTTONNAME_NONE = "button";
        private const string BUTTONNAME_ACT = "actbutton";
        private const string BUTTONNAME_UPDATE = "updatebutton";
        private const string BUTTONNAME_DUST = "dustbutton";

        /// <summary>
        /// Level codes compared against the event level. Error is 1 and warning is 2, so a higher
        /// number does not mean a worse level. Info (3) is styled like clear, and any value not
        /// listed falls into the error style through the switch defaults.
        /// </summary>
        private const int LEVEL_CLEAR = 0;
        private const int LEVEL_WARNING = 2;
        private const int LEVEL_ERROR = 1;
        private const int LEVEL_INFO = 3;

        /// <summary>
        /// Status codes. Only Done and Complete change the styling, and both force the Clear
        /// classes in the three status-aware getters.
        /// </summary>
        private const int NoOne = 0;     /* No one's in */
        private const int InTask = 1;     /* Someone in the middle of responding also modify discord，doing the problem（いいえ）*/
        private const int InConfirm = 2;     /* Someone do confirmation of restoration */
        private const int Done = 3;     /* Restoring_problem（済）*/
        private const int Complete = 4;     /* Automatic recovery */


        public string ButtonCell;
        public string EventClass { get; set; }
        public string DeviceInfoClass { get; set; }
        public string StatusClass { get; set; }
        public string TextCellClass { get; set; }
        public string TextClass { get; set; }
        public string ButtonCellClass { get; set; }
        public string ButtonCellInner { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eventLevel">イベントレベル</param>
        /// <param name="eventStatus">イベントステータス</param>
        public ClassList(int eventLevel, int eventStatus, string buttonID, bool isFirst, bool isAdmin)
        {
            // The order matters: TextClass is computed from TextCellClass and ButtonCellInner from
            // ButtonCellClass. Each of those lines must stay after the line that sets its source,
            // or it would read null.
            this.EventClass = this.GetEventClass(eventLevel, eventStatus, isFirst);
            this.DeviceInfoClass = this.GetDeviceInfoClass(eventLevel, eventStatus);
            this.StatusClass = this.GetStatusClass(eventLevel, eventStatus);
            this.TextCellClass = this.GetTextCellClass(isAdmin);
            this.TextClass = this.GetTextClass(this.TextCellClass);
            this.ButtonCellClass = this.GetButtonCellClass(isAdmin);
            this.ButtonCellInner = this.GetButtonCellInner(this.ButtonCellClass, buttonID);
        }


        /// <summary>
        /// The status check comes first, so it wins over the level. isFirst picks the "Select"
        /// variant. Example: level 2, status 1, isFirst true gives "EventBlock Select Warning"; the
        /// same event with status 3 gives "EventBlock Select Clear".
        /// </summary>
        private string GetEventClass(int eventLevel, int eventStatus, bool isFirst)
        {
            if (eventStatus == ClassList.Done || eventStatus == ClassList.Complete)
            {
                if (isFirst == false)
                {
                    return ClassList.EVENT_CLEAR;
                }
                else
                {
                    return ClassList.EVENT_CLEAR_SELECT;
                }
            }

            switch (eventLevel)
            {
                case ClassList.LEVEL_CLEAR:
                case ClassList.LEVEL_INFO:
                    if (isFirst == false)
                    {
                        return ClassList.EVENT_CLEAR;
                    }
                    else
                    {
                        return ClassList.EVENT_CLEAR_SELECT;
                    }
                case ClassList.LEVEL_WARNING:
                    if (isFirst == false)
                    {
                        return ClassList.EVENT_WARNING;
                    }
                    else
                    {
                        return ClassList.EVENT_WARNING_SELECT;
                    }
                case ClassList.LEVEL_ERROR:
                // Unknown levels share the error branch, so a level of 7 with status 0 and isFirst
                // false yields "EventBlock Error".
                default:
                    if (isFirst == false)
                    {
                        return ClassList.EVENT_ERROR;
                    }
                    else
                    {
                        return ClassList.EVENT_ERROR_SELECT;
                    }
            }
        }


        /// <summary>
        /// Same mapping as GetEventClass but with no selection variant. Done or Complete gives
        /// "DeviceBlock Clear"; otherwise levels 0 and 3 give clear, 2 gives warning, and anything
        /// else gives error.
        /// </summary>
        private string GetDeviceInfoClass(int eventLevel, int eventStatus)
        {
            if (eventStatus == ClassList.Done || eventStatus == ClassList.Complete)
            {
                return ClassList.DEV_CLEAR;
            }

            switch (eventLevel)
            {
                case ClassList.LEVEL_CLEAR:
                case ClassList.LEVEL_INFO:
                    return ClassList.DEV_CLEAR;
                case ClassList.LEVEL_WARNING:
                    return ClassList.DEV_WARNING;
                case ClassList.LEVEL_ERROR:
                default:
                    return ClassList.DEV_ERROR;
            }
        }


        /// <summary>
        /// Mirrors GetDeviceInfoClass for the status block: Done or Complete, or level 0 or 3, give
        /// "StatusBlock Clear"; level 2 gives warning; any other level gives error.
        /// </summary>
        private string GetStatusClass(int eventLevel, int eventStatus)
        {
            if (eventStatus == ClassList.Done || eventStatus == ClassList.Complete)
            {
                return ClassList.STATUS_CLEAR;
            }

            switch (eventLevel)
            {
                case ClassList.LEVEL_CLEAR:
                case ClassList.LEVEL_INFO:
                    return ClassList.STATUS_CLEAR;
                case ClassList.LEVEL_WARNING:
                    return ClassList.STATUS_WARNING;
                case ClassList.LEVEL_ERROR:
                default:
                    return ClassList.STATUS_ERROR;
            }
        }


        /// <summary>
        /// Admins get the Dust cell class and everyone else the None class.
        /// </summary>
        private string GetTextCellClass(bool isAdmin)
        {
            if (isAdmin)
            {
                return ClassList.TEXTCELL_DUST;
            }
            else
            {
                return ClassList.TEXTCELL_NONE;
            }
        }


        /// <summary>
        /// Matches the cell class by exact string equality. Any string other than the two known
        /// cell classes falls through to "Text Default".
        /// </summary>
        private string GetTextClass(string textCellClass)
        {
            if (textCellClass == ClassList.TEXTCELL_NONE)
            {
                return ClassList.TEXT_NONE;
            }
            else if (textCellClass == ClassList.TEXTCELL_DUST)
            {
                return ClassList.TEXT_DUST;
            }
            else
            {
                return ClassList.TEXT_DEFAULT;
            }
        }


        private string GetButtonCellClass(bool isAdmin)
        {
            if (isAdmin)
            {
                return ClassList.BUTTONCELL_DUST;
            }
            else
            {
                return ClassList.BUTTONCELL_NONE;
            }
        }


        /// <summary>
        /// Only the Dust cell gets a button. Its class and name are fixed and buttonID goes into
        /// the id attribute. Example: buttonID "Button_42" gives a button with class "Button Dust",
        /// name "dustbutton", id "Button_42", wrapping the icon. Any other cell class yields an
        /// empty string.
        /// </summary>
        private string GetButtonCellInner(string cellClass, string buttonID)
        {
            if (cellClass == ClassList.BUTTONCELL_DUST)
            {
                string img = "";
                // IsDebug always returns false, so the image path under /Amc is the one in use.
                if (ErrorIndexViewModel.IsDebug() == true)
                {
                    img = BUTTONINNER_DUST;
                }
                else
                {
                    img = "<img class=\"DustImage\" src=\"/Amc/Image/icon_003.svg\" />";
                }
                return String.Format("<button class=\"{0}\" name=\"{1}\" id=\"{2}\">{3}</button>", ClassList.BUTTON_DUST, ClassList.BUTTONNAME_DUST, buttonID, img);
            }
            else
            {
                return "";
            }
        }
    }
}
