/*
 * Defines the enums that event and notification rows store as integers, plus a table that gives
 * each event type its severity level. EventLevelMap has an entry for all thirteen EventType
 * members, so a lookup of any defined type succeeds. For example, HighCpuUtilization maps to
 * Error, which is stored as 1 in EventRecord.Level.
 */
using System.Collections.Generic;
using System.Web;

namespace Garlatix.AmcWebService.Models.Event
{
    public static class EventDefines
    {
        public enum EventType
        {
            UnknownEvent = 0,
            DeviceNotFound = 1,
            DeviceFirstDetected = 2,
            FirmwareChanged = 3,
            ConfigurationChanged = 4,
            ConfigurationInitialized = 5,
            HighCpuUtilization = 6,
            HighNoiseLevel = 7,
            ExcessiveStation = 8,
            FrequentlyCrcError = 9,
            ChannelMovedByDfsRader = 10,
            DetectOpenAuth = 11,
            HighTransferLoad = 12,
        };

        public enum EventStatus
        {
            NoOne = 0,
            InTask = 1,
            InConfirm = 2,
            Done = 3,
            Complete = 4,
        };

        public enum EventLevel
        {
            None = 0,
            Error = 1,
            Warn = 2,
            Info = 3,
        };

        /// <summary>
        /// HasRead is 1, the value that EventContext.CheckReadFlag writes into
        /// NotificationRecord.Status.
        /// </summary>
        public enum NotificationStatus
        {
            NotRead = 0,
            HasRead = 1,
        };

        /// <summary>
        /// A shared static dictionary that can be changed at run time; indexing it with a value
        /// outside the enum, such as a cast 13, throws KeyNotFoundException, while TryGetValue
        /// returns false.
        /// </summary>
        public static Dictionary<EventType, EventLevel> EventLevelMap = new Dictionary<EventType, EventLevel>()
        {
            { EventType.UnknownEvent, EventLevel.None },
            { EventType.DeviceNotFound, EventLevel.Error },
            { EventType.DeviceFirstDetected, EventLevel.Info },
            { EventType.FirmwareChanged, EventLevel.Warn },
            { EventType.ConfigurationChanged, EventLevel.Warn },
            { EventType.ConfigurationInitialized, EventLevel.Warn },
            { EventType.HighCpuUtilization, EventLevel.Error },
            { EventType.HighNoiseLevel, EventLevel.Error },
            { EventType.ExcessiveStation, EventLevel.Error },
            { EventType.FrequentlyCrcError, EventLevel.Error },
            { EventType.ChannelMovedByDfsRader, EventLevel.Warn },
            { EventType.DetectOpenAuth, EventLevel.Warn },
            { EventType.HighTransferLoad, EventLevel.Error },
        };
    }
}
