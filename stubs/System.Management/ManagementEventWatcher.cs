// Stand-in for System.Management (WMI), which Mono leaves unimplemented: the event watcher for
// "__InstanceCreationEvent / __InstanceDeletionEvent WITHIN n WHERE TargetInstance ISA 'class'". Like WMI's
// WITHIN polling it reads the class's instances every n seconds (1 s when n is 0) on a background thread
// and raises EventArrived once for each instance that came (creation) or went (deletion): adding or
// removing a line of $UTCEKACI_DIR/usbdevices plugs or unplugs a USB device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        /// <summary>The event object: its class is the event class, its "TargetInstance" the instance.</summary>
        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementEventWatcher : IDisposable
    {
        private static readonly Regex EventWql = new Regex(
            @"^\s*select\s+\*\s+from\s+(?<event>__Instance(Creation|Deletion)Event)(\s+within\s+(?<within>[0-9.]+))?\s+where\s+TargetInstance\s+isa\s+'(?<class>\w+)'\s*$",
            RegexOptions.IgnoreCase);

        private readonly string _eventClass;
        private readonly string _targetClass;
        private readonly TimeSpan _interval;
        private Thread _thread;
        private ManualResetEvent _stop;

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            Match m = EventWql.Match(query.QueryString);
            if (!m.Success)
                throw new NotSupportedException("Event query not answered by the WMI stand-in: " + query.QueryString);
            _eventClass = m.Groups["event"].Value.StartsWith("__InstanceCreation", StringComparison.OrdinalIgnoreCase)
                ? "__InstanceCreationEvent" : "__InstanceDeletionEvent";
            _targetClass = m.Groups["class"].Value;
            double seconds = m.Groups["within"].Success ? double.Parse(m.Groups["within"].Value, CultureInfo.InvariantCulture) : 0;
            _interval = TimeSpan.FromSeconds(seconds > 0 ? seconds : 1);
        }

        public event EventArrivedEventHandler EventArrived;

        /// <summary>Takes the present instances as the starting point and starts polling.</summary>
        public void Start()
        {
            if (_thread != null)
                return;
            Dictionary<string, ManagementObject> before = Snapshot();
            _stop = new ManualResetEvent(false);
            ManualResetEvent stop = _stop;
            _thread = new Thread(() => Poll(before, stop)) { IsBackground = true, Name = "WMI stand-in " + _eventClass };
            _thread.Start();
        }

        public void Stop()
        {
            Thread thread = _thread;
            if (thread == null)
                return;
            _thread = null;
            _stop.Set();
            if (thread != Thread.CurrentThread)
                thread.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Poll(Dictionary<string, ManagementObject> before, ManualResetEvent stop)
        {
            while (!stop.WaitOne(_interval))
            {
                Dictionary<string, ManagementObject> now;
                try { now = Snapshot(); }
                catch (Exception ex) { Trace.WriteLine("WMI stand-in: " + ex.Message); continue; }

                bool creation = _eventClass == "__InstanceCreationEvent";
                Dictionary<string, ManagementObject> from = creation ? before : now, to = creation ? now : before;
                foreach (KeyValuePair<string, ManagementObject> instance in to)
                {
                    if (from.ContainsKey(instance.Key) || stop.WaitOne(0))
                        continue;
                    var properties = new Dictionary<string, object>
                    {
                        { "TargetInstance", instance.Value },
                        { "TIME_CREATED", (ulong)DateTime.UtcNow.ToFileTimeUtc() },
                    };
                    Raise(new EventArrivedEventArgs(new ManagementBaseObject(_eventClass, properties)));
                }
                before = now;
            }
            stop.Close();
        }

        private void Raise(EventArrivedEventArgs e)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (handler == null)
                return;
            // As with WMI's event sink, a handler's exception does not end the watching.
            try { handler(this, e); }
            catch (Exception ex) { Trace.WriteLine("WMI stand-in: EventArrived handler threw " + ex); }
        }

        private Dictionary<string, ManagementObject> Snapshot()
        {
            var instances = new Dictionary<string, ManagementObject>();
            foreach (ManagementObject instance in Wmi.Instances(_targetClass))
                instances[instance.Identity] = instance;
            return instances;
        }
    }
}
