using System;
using System.Reflection;
using System.Text;

namespace Ralrilor.Common
{
    /// <summary>Collects information about the running program for the log header.</summary>
    public class SystemInformationCollector
    {
        /// <summary>
        /// Created once, at type initialization.
        /// </summary>
        private static readonly SystemInformationCollector _instance = new SystemInformationCollector();

        public static SystemInformationCollector Instance
        {
            get { return _instance; }
        }

        /// <summary>Name and version of each assembly the entry assembly references.</summary>
        public string ReferensedAssembliesInfo
        {
            get
            {
                // GetEntryAssembly is null when the process was started from unmanaged code; this
                // assembly is used instead.
                Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                StringBuilder sb = new StringBuilder();
                foreach (AssemblyName name in entry.GetReferencedAssemblies())
                {
                    // One full name per line, including version, culture and public key token.
                    sb.AppendLine(name.FullName);
                }
                return sb.ToString();
            }
        }
    }
}
