/*
 * Creates the custom WMI namespace and its classes, and removes the monitor classes again.
 * CreateWMINamespace adds a __Namespace instance under root. CreateWMIClasses and DeleteWMIClasses
 * walk the tables in WMIClassDictionary and call CreateClass or DeleteClass once per class name.
 * Those calls always target the fixed path root\SelmeriaIPC, whatever namespace string was passed
 * in. So the namespace must be created first, or every class Put fails. Every error is caught and
 * written to the console, never rethrown, so callers cannot tell success from failure.
 */
using ORMi;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI
{
    [SupportedOSPlatform("windows")]
    public static class PM_WMI
    {
        public static void CreateWMINamespace(string rootNamespace)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root");
                scope.Connect();

                ManagementClass namespaceClass = new ManagementClass(scope, new ManagementPath("__Namespace"), null);
                ManagementObject newNamespace = namespaceClass.CreateInstance();

                // Only the second backslash-separated segment becomes the name, so
                // "root\SelmeriaIPC" gives "SelmeriaIPC". A string with no backslash throws
                // IndexOutOfRangeException, which the catch below logs.
                newNamespace["Name"] = rootNamespace.Split('\\')[1]; 
                newNamespace.Put();

                Console.WriteLine($"Successfully created Name space :  { rootNamespace}.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to create WMI name space: " + ex.Message);
            }
        }

        public static void CreateWMIClasses()
        {
            foreach (var classEntry in WMIClassDictionary.wmiMonitorClasses)
            {
                CreateClass(classEntry.Key, classEntry.Value);
            }

            foreach (var classEntry in WMIClassDictionary.wmiConfigurationClasses)
            {
                CreateClass(classEntry.Key, classEntry.Value);
            }
        }

        private static void CreateClass(string className, Dictionary<string, (CimType Type, bool IsKey)> properties)
        {
            try
            {
                // An empty class name yields a new, unnamed class definition in the namespace, and
                // assigning __CLASS names it.
                ManagementClass monitorClass = new ManagementClass("root\\SelmeriaIPC", string.Empty, null);
                monitorClass["__CLASS"] = className;

                foreach (var property in properties)
                {
                    // The false argument declares a scalar property, not an array.
                    monitorClass.Properties.Add(property.Key, property.Value.Type, false);
                    if(property.Value.IsKey)
                    {
                        // The key qualifier makes this property part of the instance identity, so
                        // instances with equal keys address the same WMI object.
                        monitorClass.Properties[property.Key].Qualifiers.Add("key", true);
                    }
                }

                // Nothing is written to the repository until Put commits the whole definition.
                monitorClass.Put();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to create WMI class " + className + ": " + ex.Message);
            }
        }

        public static void DeleteWMIClasses()
        {
            // Only the monitor table is walked, so the configuration classes stay in the
            // namespace.
            foreach (var classEntry in WMIClassDictionary.wmiMonitorClasses)
            {
                DeleteClass(classEntry.Key);
            }
        }

        private static void DeleteClass(string className)
        {
            try
            {
                ManagementClass wmiClass = new ManagementClass("root\\SelmeriaIPC", className, null);
                // Deleting a WMI class also removes all of its instances.
                wmiClass.Delete();

                Console.WriteLine("Successfully deleted WMI class: " + className);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to delete WMI class " + className + ": " + ex.Message);
            }
        }

    }
}
