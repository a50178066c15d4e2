// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the searcher that runs a WQL
// SELECT (answered by Wmi.cs), and the scope the event watchers are given (root\CIMV2, where all the
// classes the product asks for live).
using System;

namespace System.Management
{
    /// <summary>Runs a WQL SELECT against root\CIMV2.</summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString)) { }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            _query = query;
        }

        /// <summary>The instances that match, read afresh at each call.</summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Wmi.Select(_query.QueryString));
        }

        public void Dispose() { }
    }

    /// <summary>A WMI namespace to connect to, with its connection options.</summary>
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Options = new ConnectionOptions();
        }

        public ConnectionOptions Options { get; private set; }
    }

    /// <summary>Connection options; privileges need no enabling here.</summary>
    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }
}
