/*
 * Extension helpers that turn hex text, packed integers and byte arrays into bytes, strings or
 * enum values, and that merge entries into dictionaries without overwriting. The two dictionary
 * Add overloads chain together: the tuple overload builds a dictionary and hands it to the
 * dictionary overload, which adds each pair through TryAdd, so keys already present keep their
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Garlatix.AmcWebService.Models
{
    public static class GarlatixLinq
    {
        public static byte[] ToByteArrayFromHexString(this string hexString)
        {
            // Null or empty input returns null, and so does any string with a character outside
            // 0-9, a-f or A-F.
            if (string.IsNullOrEmpty(hexString)) return null;

            Regex checkStr = new Regex("^[0-9a-fA-F]+$");

            if (checkStr.IsMatch(hexString))
            {
                // Characters are read in pairs from the start, so an odd trailing character is
                // dropped: "ABC" gives the single byte 0xAB.
                byte[] retBytes = new byte[hexString.Length / 2];

                for (int i = 0; i < hexString.Length / 2; i++)
                {
                    string s = hexString.Substring(i * 2, 2);
                    retBytes[i] = byte.Parse(s, System.Globalization.NumberStyles.HexNumber);
                }

                return retBytes;
            }
            return null;
        }

        static public string ToIpAddressString(this Int32 ipAddress)
        {
            return string.Format("{0}.{1}.{2}.{3}",
                ((ipAddress >> 24) & 0xFF),
                ((ipAddress >> 16) & 0xFF),
                ((ipAddress >> 8) & 0xFF),
                (ipAddress & 0xFF));
        }

        static public void ForEachBit(this int value, Func<int, bool, bool> predicate)
        {
            if (predicate == null) return;

            // Bits are visited from bit 0 upward; the predicate gets the bit number and whether
            // that bit is set, and returning false stops the walk.
            for (int i = 0; i < 32; i++)
            {
                bool isBit = ((value >> i) & 0x01) > 0;
                if (!predicate(i, isBit)) break;
            }
        }

        static public TEnum ToEnum<TEnum>(this int value) where TEnum : struct
        {
            // Enum.ToObject does not check that the value is a defined member, and it throws if
            // TEnum is not an enum type.
            return (TEnum)Enum.ToObject(typeof(TEnum), value);
        }

        static public TEnum ToEnum<TEnum>(this byte value) where TEnum : struct
        {
            return ((int)value).ToEnum<TEnum>();
        }

        public static string ToString(this byte[] array, string format, string separator)
        {
            return string.Join(separator, array.Select(b => b.ToString(format)));
        }

        public static string ToEthernetString(this byte[] array)
        {
            // Each byte becomes two upper-case hex digits joined by colons: {0x00, 0x1A, 0x2B}
            // gives "00:1A:2B".
            return array.ToString("X2", ":");
        }

        public static bool TryAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // When the key already exists, its current value is kept and false is returned instead
            // of throwing.
            if (dictionary.ContainsKey(key))
            {
                return false;
            }

            dictionary.Add(key, value);
            return true;
        }

        public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
            IEnumerable<(TKey Key, TValue Value)> tupleList)
        {
            if (tupleList == null) return;

            // ToDictionary throws on a duplicate key inside the tuple list, before anything is
            // added to the target.
            dictionary.Add(
                tupleList.ToDictionary((tuple) => tuple.Key, (tuple) => tuple.Value)
                );
        }

        public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
            Dictionary<TKey, TValue> addDictionary)
        {
            if (addDictionary == null) return;

            foreach(var pair in addDictionary)
            {
                dictionary.TryAdd(pair.Key, pair.Value);
            }
        }

    }
}
