// Stand-in for Windows' service manager behind WMI Win32_Service. The service table is
// services.txt beside the running program, one service a line: Name;DisplayName;State, and for a
// service that takes a moment to stop, a fourth field: how many milliseconds its stop takes. It is
// read at every call and written back after each start or stop.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public virtual object GetPropertyValue(string propertyName)
        {
            object value;
            if (!Properties.TryGetValue(propertyName, out value)) throw new Exception("Not found");
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private static readonly string[] Columns = { "Name", "DisplayName", "State" };
        private readonly string _Name;

        /// <summary>
        /// The path "Win32_Service.Name='X'" names service X.
        /// </summary>
        public ManagementObject(string scope, string path, ObjectGetOptions options)
        {
            _Name = path.Substring(path.IndexOf('\'') + 1).TrimEnd('\'');
        }

        private static string TablePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt"); }
        }

        private string[] Find(List<string[]> table)
        {
            string[] service = table.FirstOrDefault(row => row[0] == _Name);
            if (service == null) throw new Exception("Not found");
            return service;
        }

        public override object GetPropertyValue(string propertyName)
        {
            int column = Array.IndexOf(Columns, propertyName);
            if (column < 0) throw new Exception("Not found");
            return Find(ReadTable())[column];
        }

        /// <summary>
        /// StartService: 0 and Running when stopped, else 10, as a service that is still stopping
        /// counts as running. StopService: 5 when not running, else 0 and Stopped, or Stop Pending
        /// for a service with a stop time.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            List<string[]> table = ReadTable();
            string[] service = Find(table);
            bool running = service[2] == "Running";
            uint returnValue;
            if (methodName == "StartService")
            {
                returnValue = service[2] == "Stopped" ? 0u : 10u;
                if (returnValue == 0) service[2] = "Running";
            }
            else if (methodName == "StopService")
            {
                returnValue = running ? 0u : 5u;
                if (running) service[2] = service.Length > 3 ? "Stop Pending" : "Stopped";
            }
            else
            {
                throw new Exception("Not found");
            }
            File.WriteAllLines(TablePath, table.Select(row => string.Join(";", row)));
            ManagementBaseObject result = new ManagementBaseObject();
            result.Properties["ReturnValue"] = returnValue;
            return result;
        }

        /// <summary>
        /// A pending stop has ended once its stop time has passed since the table was written.
        /// </summary>
        private static List<string[]> ReadTable()
        {
            List<string[]> table = File.ReadAllLines(TablePath).Where(line => line != "").Select(line => line.Split(';')).ToList();
            DateTime written = File.GetLastWriteTime(TablePath);
            foreach (string[] row in table.Where(row => row[2] == "Stop Pending" && written.AddMilliseconds(int.Parse(row[3])) < DateTime.Now))
            {
                row[2] = "Stopped";
            }
            return table;
        }
    }
}
