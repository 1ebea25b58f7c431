/*
 * Holds one device's identity fields and a dictionary of typed tag values. Each value is wrapped
 * in TagsStatus, which records what kind of value it is. TagsDataHelper builds and parses the
 * property keys from a tags id, an interface index and a bit index. GetProperty looks up one key,
 * while GetProperties gathers every interface's value for a tags id and bit index. TagsStatus
 * turns its value into text with a custom function when one is set, and otherwise according to its
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Garlatix.AmcWebService.Models.Sxsmp
{
    public class DeviceInfo
    {
        public long MachineId { get; set; }
        public byte[] HostId { get; set; }
        public byte[] EthernetAddress { get; set; }
        public DateTime UpdatedTime { get; set; }
        public int IpAddress { get; set; }
        public string Location { get; set; }
        public string ImagePath { get; set; }

        public Dictionary<string, ITagsStatus> Properties { get; set; }

        public DeviceInfo()
        {
        }

        public ITagsStatus GetProperty(int tagsId, int interfaceIndex, int bitIndex)
        {
            string key = TagsDataHelper.CreatePropertyKey(tagsId, interfaceIndex, bitIndex);

            // Properties must be assigned first; a missing key gives null rather than an
            // exception.
            if (!Properties.TryGetValue(key, out ITagsStatus value)) {
                return null;
            }

            return value;
        }

        public IEnumerable<(int, ITagsStatus)> GetProperties(int tagsId, int bitIndex)
        {
            // A null Properties passes a null key list to FindKeys instead of failing here.
            var keys = TagsDataHelper.FindKeys(tagsId, bitIndex, this.Properties?.Keys.ToList());
            if (keys != null) {
                List<(int, ITagsStatus)> list = new List<(int, ITagsStatus)>();

                foreach (var key in keys) {
                    // A key whose parse gives no interface index is skipped rather than stopping
                    // the loop.
                    int? interfaceIndex = TagsDataHelper.ParseKey(key)?.Item2;
                    if (interfaceIndex.HasValue) {
                        list.Add((interfaceIndex.Value, this.Properties[key]));
                    }
                }

                return list;
            }

            // Null rather than an empty list when FindKeys returns null.
            return null;
        }
    }

    public class TagsStatus<T> : ITagsStatus
    {
        public TagsStatusType Type { get => this._type; }

        private TagsStatusType _type;
        private T _value;
        private Func<T, string> _toString;

        public TagsStatus(T value, bool isEthernet = false)
        {
            this._value = value;

            // The runtime type decides the kind, so a TagsStatus<object> holding an int is typed
            // Signed; a null value matches no type pattern and becomes Unknown.
            switch (value) {
            case string val:
                this._type = TagsStatusType.String;
                break;
            case byte val:
                this._type = TagsStatusType.Unsigned8;
                break;
            case sbyte val:
                this._type = TagsStatusType.Signed8;
                break;
            case bool val:
                this._type = TagsStatusType.Boolean;
                break;
            case int val:
                this._type = TagsStatusType.Signed;
                break;
            case uint val:
                this._type = TagsStatusType.Unsigned;
                break;
            case short val:
                this._type = TagsStatusType.Signed16;
                break;
            case ushort val:
                this._type = TagsStatusType.Unsigned16;
                break;
            case long val:
                this._type = TagsStatusType.Signed64;
                break;
            case ulong val:
                this._type = TagsStatusType.Unsigned64;
                break;
            case IEnumerable<ITagsStatus> val:
                this._type = TagsStatusType.List;
                break;
            case byte[] val:
                // Only a six-byte array flagged as Ethernet is typed Ethernet. Any other length
                // becomes Bytes even when isEthernet is true.
                this._type = (isEthernet && val?.Length == 6) ? TagsStatusType.Ethernet : TagsStatusType.Bytes;
                break;
            default:
                this._type = TagsStatusType.Unknown;
                break;
            }
        }

        public void SetToStringFunc(Func<T, string> toString)
        {
            this._toString = toString;
        }

        /// <summary>
        /// Checks in this order: the custom function, a string value, the address's
        /// ToEthernetString text, then the value's own ToString. Without a custom function, a null
        /// value gives null.
        /// </summary>
        public override string ToString()
        {
            if (this._toString != null) {
                return this._toString(this._value);
            }

            if (_type == TagsStatusType.String) {
                return this._value as string;
            }

            if (_type == TagsStatusType.Ethernet) {
                if (!(this._value is byte[] address)) {
                    return null;
                }

                return address.ToEthernetString();
            }

            return this._value?.ToString();
        }

        public object GetValue()
        {
            return this._value;
        }

        /// <summary>
        /// Copies the wrapped sequence into a new array; any type other than List gives null.
        /// </summary>
        public IList<ITagsStatus> ToArray()
        {
            if (_type == TagsStatusType.List) {
                return ((IEnumerable<ITagsStatus>)_value).ToArray();
            }
            return null;
        }
    }
}
