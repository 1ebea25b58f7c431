/*
 * One row of a TagsID table, filled by SxsmpContext's raw SQL queries, plus an interface index
 * that the table does not store.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Garlatix.AmcWebService.Models.Sxsmp.DAO
{
    public class TagsRecord
    {
        [Column("id"), global::System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }

        [Column("MachineID")]
        public long MachineId { get; set; }

        [Column("TagsID")]
        public int TagsId { get; set; }

        [Column("UniqueID")]
        public byte[] UniqueId { get; set; }

        [Column("Capabilities")]
        public int Capabilities { get; set; }

        [Column("DataSize")]
        public int DataSize { get; set; }

        [Column("Data")]
        public byte[] Data { get; set; }

        [Column("GetTime")]
        public DateTime GetTime { get; set; }


        /// <summary>
        /// Stays 0 until SxsmpContext sets it after loading. It is a field rather than a property,
        /// so Entity Framework never maps it.
        /// </summary>
        [NotMapped]
        private int _ifIndex = 0;

        public void SetInterfaceIndex(int index)
        {
            this._ifIndex = index;
        }

        public int GetInterfaceIndex()
        {
            return this._ifIndex;
        }
    }
}
