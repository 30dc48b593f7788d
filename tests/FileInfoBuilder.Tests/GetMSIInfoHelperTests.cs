/*
 * Checks GetMSIInfoHelper.GetProperties against a file that does not exist: each distinct
 * requested name maps to one placeholder value, and passing no names gives an empty dictionary.
 */
using FileInfoBuilder.Services;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace FileInfoBuilder.Tests
{
    public class GetMSIInfoHelperTests
    {
        [Fact]
        public void GetProperties_CollapsesRepeatedNames_AndGivesEmptyForNoNames()
        {
            // A fresh GUID file name in the temp folder means no such file exists.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msi");

            Dictionary<string, string> properties = GetMSIInfoHelper.GetProperties(missing, "ProductName", "Manufacturer", "ProductName");

            Assert.Equal(new Dictionary<string, string> { ["ProductName"] = "#DNF#", ["Manufacturer"] = "#DNF#" }, properties);
            Assert.Empty(GetMSIInfoHelper.GetProperties(missing));
        }
    }
}
