// Stand-in for the framework's System.Management, for Linux under Mono: WMI is a Windows
// service, and Mono's own System.Management throws NotImplementedException. It holds only
// the members that Form1.identifier() calls, and answers from what Linux shows of this
// machine. A property that Linux does not show is null.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            // A class name not matched below yields an empty collection here, whereas WMI reports
            // an unknown class with a ManagementException when the instances are enumerated.
            switch (path)
            {
                case "Win32_Processor":
                    // One instance for the processor, named by the first "model name" line.
                    string name = File.ReadLines("/proc/cpuinfo").Where(l => l.StartsWith("model name"))
                        .Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
                    instances.Add(new ManagementObject { ["Name"] = name });
                    break;
                case "Win32_BaseBoard":
                    instances.Add(new ManagementObject
                    {
                        ["Manufacturer"] = ReadLine("/sys/class/dmi/id/board_vendor"),
                        ["Product"] = ReadLine("/sys/class/dmi/id/board_name")
                    });
                    break;
                case "Win32_DiskDrive":
                    foreach (string disk in Directories("/sys/block").Where(d => Directory.Exists(Path.Combine(d, "device"))))
                        instances.Add(new ManagementObject { ["Model"] = ReadLine(Path.Combine(disk, "device", "model")) });
                    break;
                case "Win32_NetworkAdapterConfiguration":
                    foreach (string adapter in Directories("/sys/class/net"))
                        instances.Add(new ManagementObject
                        {
                            ["MACAddress"] = ReadLine(Path.Combine(adapter, "address")),
                            ["IPEnabled"] = ReadLine(Path.Combine(adapter, "operstate")) == "up"
                        });
                    break;
            }
            return new ManagementObjectCollection(instances);
        }

        private static IEnumerable<string> Directories(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(d => d) : Enumerable.Empty<string>();
        }

        private static string ReadLine(string file)
        {
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
    }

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
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // A property the instance was never given reads as null in this stub, whereas
            // System.Management's indexer throws a ManagementException for a property name it
            // cannot find.
            get { return properties.TryGetValue(propertyName, out object value) ? value : null; }
            set { properties[propertyName] = value; }
        }
    }
}
