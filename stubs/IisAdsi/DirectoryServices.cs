/*
 * Stand-in for IIS's ADSI provider: System.DirectoryServices on IIS:// paths, which Mono's
 * System.DirectoryServices does not answer (it speaks LDAP only). Only the members that the library
 * and the cmd.exe stand-in call. The metabase is one XML file, %windir%\system32\inetsrv\MetaBase.xml:
 * one element for each key, named by its schema class, with a Location attribute (/LM/W3SVC/1/ROOT
 * for IIS://localhost/W3SVC/1/ROOT, matched ignoring case) and one attribute for each property. A
 * property with several values holds one a line; MimeMap values are "extension,type" and come back
 * as IISOle MimeMapClass, whole numbers come back as Int32, the rest as strings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using IISOle;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private readonly string path;
        private readonly string location;
        private PropertyCollection properties;

        public DirectoryEntry(string path)
        {
            this.path = path;
            int keyStart = path.IndexOf('/', path.IndexOf("://") + 3);
            location = "/LM" + (keyStart < 0 ? "" : path.Substring(keyStart).TrimEnd('/'));
        }

        public string Name
        {
            get { return location.Substring(location.LastIndexOf('/') + 1); }
        }

        public string SchemaClassName
        {
            get { return Find(Load()).Name; }
        }

        /// <summary>
        /// Read from the file at the first call; later calls hand back the same values, changed or
        /// not, until CommitChanges writes them.
        /// </summary>
        public PropertyCollection Properties
        {
            get { return properties ?? (properties = new PropertyCollection(Find(Load()))); }
        }

        public IEnumerable<DirectoryEntry> Children
        {
            get
            {
                foreach (XmlElement key in Load().SelectNodes("//*[@Location]"))
                {
                    string keyLocation = key.GetAttribute("Location");
                    int nameStart = keyLocation.LastIndexOf('/');
                    if (nameStart > 0 && string.Equals(keyLocation.Substring(0, nameStart), location, StringComparison.OrdinalIgnoreCase))
                        yield return new DirectoryEntry(path.TrimEnd('/') + keyLocation.Substring(nameStart));
                }
            }
        }

        /// <summary>
        /// Drops the cached values; the entry holds no handle to release.
        /// </summary>
        public void Dispose()
        {
            properties = null;
        }

        public void CommitChanges()
        {
            if (properties == null)
                return;
            XmlDocument metabase = Load();
            XmlElement key = Find(metabase);
            foreach (KeyValuePair<string, PropertyValueCollection> property in properties.Read)
            {
                List<string> lines = new List<string>();
                foreach (object value in property.Value)
                {
                    IISMimeType mime = value as IISMimeType;
                    lines.Add(mime != null ? mime.Extension + "," + mime.MimeType : Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                if (lines.Count == 0)
                    key.RemoveAttribute(property.Key);
                else
                    key.SetAttribute(property.Key, string.Join("\n", lines));
            }
            metabase.Save(MetabaseFile());
        }

        private static string MetabaseFile()
        {
            return Path.Combine(Environment.GetEnvironmentVariable("windir") ?? "", "system32", "inetsrv", "MetaBase.xml");
        }

        private static XmlDocument Load()
        {
            XmlDocument metabase = new XmlDocument();
            metabase.Load(MetabaseFile());
            return metabase;
        }

        private XmlElement Find(XmlDocument metabase)
        {
            foreach (XmlElement key in metabase.SelectNodes("//*[@Location]"))
            {
                if (string.Equals(key.GetAttribute("Location"), location, StringComparison.OrdinalIgnoreCase))
                    return key;
            }
            throw new COMException("The system cannot find the path specified: " + path, unchecked((int)0x80070003));
        }
    }

    public class PropertyCollection
    {
        private readonly XmlElement key;
        internal readonly Dictionary<string, PropertyValueCollection> Read = new Dictionary<string, PropertyValueCollection>();

        internal PropertyCollection(XmlElement key)
        {
            this.key = key;
        }

        /// <summary>A property that is not set is an empty collection.</summary>
        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection values;
                if (!Read.TryGetValue(propertyName, out values))
                {
                    values = new PropertyValueCollection();
                    foreach (string line in key.GetAttribute(propertyName).Split('\n'))
                    {
                        string text = line.Trim();
                        if (text.Length == 0)
                            continue;
                        int number;
                        int comma = text.IndexOf(',');
                        if (propertyName == "MimeMap" && comma > 0)
                            values.Add(new MimeMapClass { Extension = text.Substring(0, comma), MimeType = text.Substring(comma + 1) });
                        else if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                            values.Add(number);
                        else
                            values.Add(text);
                    }
                    Read[propertyName] = values;
                }
                return values;
            }
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly List<object> values = new List<object>();

        /// <summary>Null when empty, the value itself when there is one, else an array of them.</summary>
        public object Value
        {
            get { return values.Count == 0 ? null : values.Count == 1 ? values[0] : values.ToArray(); }
        }

        public object this[int index]
        {
            get { return values[index]; }
        }

        public int Add(object value)
        {
            values.Add(value);
            return values.Count - 1;
        }

        public void Remove(object value)
        {
            values.Remove(value);
        }

        public IEnumerator GetEnumerator()
        {
            return values.GetEnumerator();
        }
    }
}
