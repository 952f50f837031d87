/*
 * Scans one folder for assemblies named morph*.dll and returns the path of each one that declares
 * a class whose direct base type has the full name in BaseType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Ralrilor.Digest
{
    /// <summary>
    /// Class for supporting plugins loading
    /// </summary>
    public class PluginFinder : MarshalByRefObject
    {
        public static readonly string BaseType = "Ralrilor.Digest.MorphoEngineCreator";
        public static readonly string FilterMask = "morph*.dll";

        private List<object> FindPlugins(string folder)
        {
            List<object> plugins = new List<object>();

            string[] files = Directory.GetFiles(folder, FilterMask);
            foreach (string file in files)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFile(file);
                    // A path is added once for each matching class, so a file with two creator
                    // classes appears twice in the result.
                    foreach (Type type in assembly.GetTypes())
                        if (type.IsClass && BaseType.Equals(type.BaseType.FullName))
                            plugins.Add(file);
                }
                catch (Exception ex)
                {
                    // Any load or type failure ends the scan and is rethrown with only its
                    // message.
                    throw new Exception(ex.Message);
                }
            }

            return plugins;
        }

        public static List<object> GetPlugins(string folder)
        {
            return new PluginFinder().FindPlugins(folder);
        }

    }
}
