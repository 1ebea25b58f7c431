/*
 * Declares the type codes for SXSMP tag status values and the interface through which a status
 * value is read. A caller checks Type first, then reads the raw object with GetValue, or calls
 * ToArray to walk the elements of a List value.
 */
using System;
using System.Collections.Generic;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    /// <summary>
    /// SXSMP Tagsステータスの型情報定義
    /// </summary>
    public enum TagsStatusType
    {
        /// <summary>未定義</summary>
        Unknown,

        /// <summary>bool</summary>
        Boolean,

        /// <summary>char*</summary>
        String,

        /// <summary>int32</summary>
        Signed,

        /// <summary>uint32</summary>
        Unsigned,

        /// <summary>short16</summary>
        Signed16,

        /// <summary>ushort16</summary>
        Unsigned16,

        /// <summary>charl8</summary>
        Signed8,

        /// <summary>uchar8</summary>
        Unsigned8,

        /// <summary>int64</summary>
        Signed64,

        /// <summary>uint64</summary>
        Unsigned64,

        /// <summary>各型のlist</summary>
        List,

        /// <summary>Ethernet Address</summary>
        Ethernet,

        /// <summary>Bytes</summary>
        Bytes,
    }

    /// <summary>
    /// Type names which TagsStatusType the object from GetValue holds; Unknown is the enum's
    /// default value, 0.
    /// </summary>
    public interface ITagsStatus
    {
        /// <summary>ステータスの型</summary>
        TagsStatusType Type { get; }

        /// <summary>実際の内容</summary>
        object GetValue();

        /// <summary>リスト型なら展開/複数形式の場合はIListで展開</summary>
        IList<ITagsStatus> ToArray();
    }
}
