// Stand-in for the framework's System.Management (WMI, a Windows service this system lacks; Mono's
// own System.Management throws NotImplementedException from every query). It holds only the
// members the program and Utils call, and answers a WQL query "SELECT * FROM <class>
// [WHERE <property> = '<value>']" with the rows of that class that match:
//   Win32_USBHub - the stand-in USB unit while it is plugged in, read from the same state file as
//                  stubs/mpusbapi (path in MPUSB_DEVICE, default device.txt in the working folder);
//   Win32_Group  - the groups of /etc/group, gid 0 and 100 with the built-in Administrators and
//                  Users SIDs, the others with the SID Unix groups get in a Windows domain.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
            internal set { _properties[propertyName] = value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectSearcher(SelectQuery query)
        {
            _query = query.QueryString;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(_query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new ArgumentException("Invalid query: " + _query);

            ManagementObjectCollection result = new ManagementObjectCollection();
            foreach (ManagementObject row in Rows(match.Groups[1].Value))
            {
                if (!match.Groups[2].Success || string.Equals(Convert.ToString(row[match.Groups[2].Value]), match.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                    result.Add(row);
            }
            return result;
        }

        private static IEnumerable<ManagementObject> Rows(string className)
        {
            if (string.Equals(className, "Win32_USBHub", StringComparison.OrdinalIgnoreCase))
            {
                string stateFile = Environment.GetEnvironmentVariable("MPUSB_DEVICE");
                stateFile = string.IsNullOrEmpty(stateFile) ? "device.txt" : stateFile;
                if (!File.Exists(stateFile))
                    yield break;
                Dictionary<string, string> unit = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(stateFile))
                {
                    string[] pair = line.Split(new[] { ' ' }, 2);
                    if (pair.Length == 2)
                        unit[pair[0]] = pair[1].Trim();
                }
                ManagementObject hub = new ManagementObject();
                hub["Name"] = unit["name"];
                hub["DeviceID"] = string.Format(@"USB\VID_{0}&PID_{1}\{2}", unit["vid"], unit["pid"], unit["serial"]);
                hub["Status"] = "OK";
                yield return hub;
            }
            else if (string.Equals(className, "Win32_Group", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string line in File.ReadAllLines("/etc/group"))
                {
                    string[] fields = line.Split(':');
                    if (fields.Length < 3)
                        continue;
                    ManagementObject group = new ManagementObject();
                    group["Name"] = fields[0];
                    group["SID"] = fields[2] == "0" ? "S-1-5-32-544" : fields[2] == "100" ? "S-1-5-32-545" : "S-1-22-2-" + fields[2];
                    yield return group;
                }
            }
            else
            {
                throw new ArgumentException("Invalid class: " + className);
            }
        }
    }
}
