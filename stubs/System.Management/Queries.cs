// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the WQL query classes the
// product builds (ObjectQuery, SelectQuery, WqlEventQuery). They only hold the query text; Wmi.cs answers it.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>A WQL query, as text.</summary>
    public abstract class ManagementQuery
    {
        protected ManagementQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; private set; }
    }

    /// <summary>A data query ("SELECT ... FROM class [WHERE ...]").</summary>
    public class ObjectQuery : ManagementQuery
    {
        public ObjectQuery(string query) : base(query) { }
    }

    /// <summary>A SELECT query; a bare class name stands for "select * from" that class.</summary>
    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryOrClassName)
            : base(Regex.IsMatch(queryOrClassName, @"^\s*\w+\s*$") ? "select * from " + queryOrClassName.Trim() : queryOrClassName) { }
    }

    /// <summary>An event query ("SELECT * FROM event WITHIN seconds WHERE TargetInstance ISA 'class'").</summary>
    public class EventQuery : ManagementQuery
    {
        public EventQuery(string query) : base(query) { }
    }

    /// <summary>An event query built from its parts, worded as WMI words it.</summary>
    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
            : base("select * from " + eventClassName
                   + " within " + withinInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture)
                   + " where " + condition) { }
    }
}
