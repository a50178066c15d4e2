// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the objects a query or an
// event gives (a class name and its named property values) and their collection.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>A WMI object: its class and its properties (names in any case, as in WMI).</summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            ClassPath = new ManagementPath(className);
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        public ManagementPath ClassPath { get; private set; }

        /// <summary>The property's value (null when the object has it but it is empty); a property the object
        /// lacks throws, as WMI's "Not found".</summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!_properties.TryGetValue(propertyName, out value))
                    throw new ArgumentException("Not found: " + ClassPath.ClassName + " has no property " + propertyName);
                return value;
            }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }

        internal bool HasProperty(string propertyName)
        {
            return _properties.ContainsKey(propertyName);
        }

        /// <summary>The values in property order, which tells one instance from another.</summary>
        internal string Identity
        {
            get { return string.Join("\u0001", _properties.Values); }
        }
    }

    /// <summary>A class instance, as a query gives it.</summary>
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> properties)
            : base(className, properties) { }
    }

    /// <summary>The path of an object; callers read its class name.</summary>
    public class ManagementPath
    {
        internal ManagementPath(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    /// <summary>The result of a query: ManagementObject items, enumerated as ManagementBaseObject.</summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
