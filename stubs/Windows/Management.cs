/*
 * Stand-in for WMI at the System.Management surface MonitorBrightness calls. In root\WMI it
 * answers WmiMonitorBrightness (InstanceName, Active, CurrentBrightness) and
 * WmiMonitorBrightnessMethods (InstanceName, Active, method WmiSetBrightness) from the monitors in
 * Machine; each object is a snapshot taken when the query runs, as WMI's are.
 */
namespace System.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using WindowsStandIn;

    public class ManagementScope
    {
        public ManagementScope(String path) => this.Path = path;

        internal String Path { get; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(String queryString) => this.QueryString = queryString;

        internal String QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>
        /// Runs "SELECT * FROM Class": only the two monitor classes of root\WMI are known.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // A wrong namespace throws ArgumentException here, and so does an unknown class below;
            // System.Management reports both as ManagementException.
            if (!String.Equals(this.scope.Path, "root\\WMI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"Invalid namespace '{this.scope.Path}'");
            }

            // Only the last word of the query is taken as the class name, so a WHERE clause or a
            // property list is not evaluated as WQL would be.
            var className = this.query.QueryString.Split(' ', StringSplitOptions.RemoveEmptyEntries).Last();
            var withMethods = className switch
            {
                "WmiMonitorBrightness" => false,
                "WmiMonitorBrightnessMethods" => true,
                _ => throw new ArgumentException($"Invalid class '{className}'"),
            };

            lock (Machine.SyncRoot)
            {
                return new ManagementObjectCollection(Machine.State.Monitors.Select(m => new ManagementObject(m, withMethods)).ToList());
            }
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects) => this.objects = objects;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => this.objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        protected readonly Dictionary<String, Object> Properties = new Dictionary<String, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A property the object lacks, such as CurrentBrightness on the methods class, throws
        /// KeyNotFoundException in this stub, where System.Management throws ManagementException.
        /// </summary>
        public Object this[String propertyName] => this.Properties[propertyName];

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly MonitorState monitor;
        private readonly Boolean withMethods;

        internal ManagementObject(MonitorState monitor, Boolean withMethods)
        {
            this.monitor = monitor;
            this.withMethods = withMethods;
            this.Properties["InstanceName"] = monitor.InstanceName;
            this.Properties["Active"] = monitor.Active;
            if (!withMethods)
            {
                this.Properties["CurrentBrightness"] = monitor.Brightness;
            }
        }

        /// <summary>
        /// WmiSetBrightness(Timeout, Brightness) sets the monitor's level; WMI converts the
        /// arguments to the method's types, so a level outside a byte fails.
        /// </summary>
        public Object InvokeMethod(String methodName, Object[] args)
        {
            if (!this.withMethods || methodName != "WmiSetBrightness")
            {
                throw new InvalidOperationException($"Method '{methodName}' not found");
            }

            var level = Convert.ToByte(args[1]);
            lock (Machine.SyncRoot)
            {
                this.monitor.Brightness = level;
            }

            Machine.Print($"monitor {this.monitor.InstanceName} brightness {level}");
            return null;
        }
    }
}
