// Stand-in for Windows' WMI client (System.Management), which Mono only has as NotImplementedException.
// It evaluates the WQL it is given, SELECT <properties> FROM <class> [WHERE <property> LIKE '<pattern>' | = '<value>'],
// against the rows of <class>.tsv (tab-separated, first line the property names) in the folder named by
// the environment variable WMI_STUB_DIR. No folder or no file: no rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<class>\w+)(\s+WHERE\s+(?<prop>\w+)\s*(?<op>LIKE|=)\s*'(?<value>(?:[^'\\]|\\.)*)')?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(query);
            if (!m.Success)
            {
                // A query this pattern can't parse gives an ArgumentException here, unlike WMI,
                // which reports a ManagementException.
                throw new ArgumentException("Invalid query: " + query);
            }
            List<ManagementObject> found = new List<ManagementObject>();
            string dir = Environment.GetEnvironmentVariable("WMI_STUB_DIR");
            string file = string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, m.Groups["class"].Value + ".tsv");
            if (file == null || !File.Exists(file))
            {
                return new ManagementObjectCollection(found);
            }
            string[] lines = File.ReadAllLines(file);
            string[] names = lines.Length > 0 ? lines[0].Split('\t') : new string[0];
            string props = m.Groups["props"].Value.Trim();
            Regex where = m.Groups["prop"].Success ? Condition(m.Groups["op"].Value, Regex.Unescape(m.Groups["value"].Value)) : null;
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                {
                    continue;
                }
                string[] cells = lines[i].Split('\t');
                Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int c = 0; c < names.Length && c < cells.Length; c++)
                {
                    // Every value stays the string read from the file, unlike WMI, which returns
                    // typed values such as UInt32 or Boolean.
                    row[names[c]] = cells[c];
                }
                object value;
                if (where != null && !(row.TryGetValue(m.Groups["prop"].Value, out value) && where.IsMatch((string) value)))
                {
                    continue;
                }
                Dictionary<string, object> selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string p in props == "*" ? names : props.Split(','))
                {
                    selected[p.Trim()] = row.TryGetValue(p.Trim(), out value) ? value : null;
                }
                found.Add(new ManagementObject(selected));
            }
            return new ManagementObjectCollection(found);
        }

        // LIKE: % any run, _ any one character, [..] one of; =: the value itself. Both ignore case.
        private static Regex Condition(string op, string value)
        {
            if (op == "=")
            {
                return new Regex("^" + Regex.Escape(value) + "$", RegexOptions.IgnoreCase);
            }
            StringBuilder pattern = new StringBuilder("^");
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                int close = ch == '[' ? value.IndexOf(']', i + 1) : -1;
                if (ch == '%')
                {
                    pattern.Append(".*");
                }
                else if (ch == '_')
                {
                    pattern.Append('.');
                }
                else if (close > i)
                {
                    string set = value.Substring(i + 1, close - i - 1);
                    pattern.Append(set.StartsWith("^") ? "[^" + Regex.Escape(set.Substring(1)) + "]" : "[" + Regex.Escape(set).Replace(@"\-", "-") + "]");
                    i = close;
                }
                else
                {
                    pattern.Append(Regex.Escape(ch.ToString()));
                }
            }
            return new Regex(pattern.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    /// <summary>
    /// Only enumeration is offered here, unlike the real collection, which also has Count and
    /// Dispose.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    // A property that was not selected gives an ArgumentException here, unlike
                    // WMI, which throws a ManagementException with status NotFound.
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return value;
            }
        }
    }
}
