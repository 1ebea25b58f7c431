using System;

namespace Garlatix
{
    /// <summary>
    /// Ctrl Boxes
    /// </summary>
    [Flags]
    public enum ControlBoxes
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x00,
        
        /// <summary>
        /// Maximizable
        /// </summary>
        Maximize = 0x01,

        /// <summary>
        /// Minimizable
        /// </summary>
        Minimize = 0x02,

        /// <summary>
        /// Use Control Box
        /// </summary>
        Control = 0x04,

        /// <summary>
        /// Use Icon
        /// </summary>
        Icon = 0x08,
        
        /// <summary>
        /// Resizable
        /// </summary>
        Resize = 0x10,

        /// <summary>
        /// All
        /// </summary>
        All = Maximize | Minimize | Control | Icon | Resize
    }
}
