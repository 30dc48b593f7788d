/*
 * Reads named values from the Property table of a Windows Installer package through the
 * WindowsInstaller.Installer COM object, called late-bound through dynamic. GetProperty does one
 * lookup per call, creating and then releasing the installer, database, view and record each time.
 * GetProperties just loops over it. A missing file, a rejected name, an absent row and a COM error
 * all yield the text "#DNF#" instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FileInfoBuilder.Services
{
    public static class GetMSIInfoHelper
    {

        private const string WindowsInstallerProgId = "WindowsInstaller.Installer";

        /// <summary>
        /// Only names made of letters, digits, underscores and dots are accepted, so no quote can
        /// reach the query text that is built by concatenation below.
        /// </summary>
        public static string GetProperty(string msiPath, string propertyName)
        {
            if (!File.Exists(msiPath))
            {
                return "#DNF#";
            }
            if (string.IsNullOrEmpty(propertyName) || !propertyName.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.'))
            {
                return "#DNF#";
            }
            try
            {
                Type installerType = Type.GetTypeFromProgID(WindowsInstallerProgId);
                if (installerType == null)
                    return "#DNF#";

                dynamic installer = Activator.CreateInstance(installerType);
                try
                {
                    // Mode 0 opens the package read-only.
                    dynamic database = installer.OpenDatabase(msiPath, 0);
                    try
                    {
                        dynamic view = database.OpenView("SELECT Value FROM Property WHERE Property = '" + propertyName + "'");

                        view.Execute();
                        // Fetch returns null when no row has that Property name. Record fields are
                        // counted from 1, so field 1 is the selected Value column.
                        dynamic record = view.Fetch();
                        Marshal.FinalReleaseComObject(view);
                        if (record != null)
                        {
                            string propertyValue = record.StringData(1)?.ToString();
                            Marshal.FinalReleaseComObject(record);
                            if (propertyValue == null)
                                propertyValue = "#DNF#";
                            return propertyValue;
                        }
                        return "#DNF#";
                    }
                    finally
                    {
                        Marshal.FinalReleaseComObject(database);
                    }
                }
                finally
                {
                    Marshal.FinalReleaseComObject(installer);
                }
            }
            catch
            {
                // Any failure from the COM calls lands here, such as a file that is not an
                // installer database.
                return "#DNF#";
            }


        }

        /// <summary>
        /// Each name gets its own GetProperty call, so the package is opened once per name. A
        /// repeated name overwrites the same key with the same value.
        /// </summary>
        public static Dictionary<string, string> GetProperties(string msiPath, params string[] propertyNames)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (string prop in propertyNames)
            {
                properties[prop] = GetProperty(msiPath, prop);
            }
            return properties;
        }
    }
}
