/*
 * Defines marker and key attributes and a reflection-based converter that turns a marked object's
 * keyed properties into a JSON object string or a key-to-text dictionary. A type must carry
 * JsonObjectAttribute, and only properties with JsonPropertyAttribute are read, under the key
 * given there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garlatix.AmcManager.Service
{
    /// <summary>
    /// Marker only; both converter methods return null for a type without it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct)]
    public class JsonObjectAttribute : System.Attribute
    {
        public JsonObjectAttribute()
        {

        }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class JsonPropertyAttribute : System.Attribute
    {
        private string _key;

        /// <summary>
        /// The key becomes the JSON name or dictionary key in place of the property name.
        /// </summary>
        public JsonPropertyAttribute(string key)
        {
            _key = key;
        }

        public string Key { get { return _key; } }
    }

    public static class JsonConverter
    {
        /// <summary>
        /// Each value is written as JSON: a string quoted with its quotes, backslashes and control
        /// characters escaped, a bool as true/false, null as null. For example, FileName "a.png"
        /// gives "FileName" : "a.png".
        /// </summary>
        public static string SerializeJson(object data)
        {
            List<string> values = new List<string>();
            var type = data.GetType();

            var att = Attribute.GetCustomAttribute(type, typeof(JsonObjectAttribute));
            if (att == null)
            {
                return null;
            }

            // GetProperties does not promise declaration order, so the field order in the output
            // is not fixed.
            var properties = type.GetProperties();
            foreach ( var property in properties)
            {
                var jsonProperty = Attribute.GetCustomAttribute(property, typeof(JsonPropertyAttribute)) as JsonPropertyAttribute;
                if (jsonProperty != null)
                {
                    var value = property.GetValue(data);
                    values.Add(string.Format(@"""{0}"" : {1}", jsonProperty.Key, Newtonsoft.Json.JsonConvert.SerializeObject(value)));
                }
            }

            // Values are joined with a bare comma, so FileName "a.png" and null ImageData give {
            // "FileName" : "a.png","ImageData" : null } when properties come in that order.
            return string.Format(@"{{ {0} }}", string.Join(",", values));
        }

        public static Dictionary<string, string> SerializeKeyValues(object data)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            var type = data.GetType();

            var att = Attribute.GetCustomAttribute(type, typeof(JsonObjectAttribute));
            if (att == null)
            {
                return null;
            }

            var properties = type.GetProperties();
            foreach (var property in properties)
            {
                var jsonProperty = Attribute.GetCustomAttribute(property, typeof(JsonPropertyAttribute)) as JsonPropertyAttribute;
                if (jsonProperty != null)
                {
                    var value = property.GetValue(data);
                    // Null becomes the text NULL, other values their ToString; two properties with
                    // the same key make Add throw.
                    values.Add(jsonProperty.Key, value?.ToString() ?? "NULL");
                }
            }

            return values;
        }
    }
}
