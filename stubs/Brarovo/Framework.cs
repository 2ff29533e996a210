// Stand-in for the host back office's framework assemblies (Brarovo.Framework.*): logging, the
// host's exception, XML settings helpers, the plug-in interfaces and the extension methods the
// plug-in calls. Not the host's code: written from the plug-in's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using log4net;

namespace Brarovo.Framework.Common
{
    /// <summary>Hands every log call on to log4net.</summary>
    public class LogWrapper
    {
        public LogWrapper(Type type)
        {
            Log = LogManager.GetLogger(type);
        }

        public ILog Log { get; private set; }
    }

    [Serializable]
    public class BrarovoException : Exception
    {
        public BrarovoException(string message) : base(message)
        {
        }
    }

    public interface IPlugin
    {
    }

    public interface IPluginControl
    {
        IPlugin Plugin { get; set; }
    }

    public static class Extensions
    {
        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        public static string JoinWithComma(this IEnumerable<string> values)
        {
            return values.Join(", ");
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        public static void Remove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            foreach (var kvp in dictionary.Where(predicate).ToList())
                dictionary.Remove(kvp.Key);
        }

        public static string AsString<T>(this IEnumerable<T> values)
        {
            return values.Select(v => v.ToString()).JoinWithComma();
        }

        public static DateTime TruncateTime(this DateTime value)
        {
            return value.Date;
        }

        public static DateTime ToDateTime(this DateTime? value)
        {
            return value.GetValueOrDefault();
        }

        /// <summary>Groups the items into lists by the key the selector gives.</summary>
        public static Dictionary<TKey, List<T>> Convert<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            return items.GroupBy(keySelector).ToDictionary(g => g.Key, g => g.ToList());
        }
    }
}

namespace Brarovo.Framework.Xml
{
    public static class XmlHelper
    {
        public static string GetAttrValue(XmlNode node, string name, string defaultValue)
        {
            var attr = node.Attributes?[name];
            return attr == null ? defaultValue : attr.Value;
        }

        public static int GetAttrValue(XmlNode node, string name, int defaultValue)
        {
            var value = GetAttrValue(node, name, (string)null);
            return string.IsNullOrEmpty(value) ? defaultValue : int.Parse(value);
        }

        public static void SetAttribute(XmlNode node, string name, string value)
        {
            var attr = node.Attributes[name] ?? node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
            attr.Value = value ?? string.Empty;
        }

        /// <summary>Adds a child element with one attribute per name/value pair.</summary>
        public static XmlNode AddChildNode(XmlNode parent, string name, string[][] attributes)
        {
            var child = parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            foreach (var pair in attributes)
                SetAttribute(child, pair[0], pair[1]);
            return child;
        }
    }
}
