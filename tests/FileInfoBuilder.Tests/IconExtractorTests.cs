/*
 * Tests that IconExtractor.ExtractIcons writes a file's icon group as numbered .ico files beside
 * that file. Each test gets its own temporary folder, which Dispose deletes along with its
 * contents, so one test's outputs never reach another.
 */
using FileInfoBuilder.Services;
using System;
using System.IO;
using Xunit;

namespace FileInfoBuilder.Tests
{
    public class IconExtractorTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExtractIcons_WritesTheIconGroupAsIcoBesideTheFile()
        {
            string copy = Path.Combine(folder, "FileInfoBuilder.Tests.dll");
            // The copy keeps output out of the build folder, and its single icon group must match
            // Test.ico byte for byte.
            File.Copy(typeof(IconExtractorTests).Assembly.Location, copy);

            IconExtractor.ExtractIcons(copy);

            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Test.ico")), File.ReadAllBytes(copy + ".0.ico"));
            Assert.False(File.Exists(copy + ".1.ico"));
        }

        [Fact]
        public void ExtractIcons_WritesNothingForTextFileEmptyPathOrPeWithoutIcons()
        {
            string text = Path.Combine(folder, "setup.exe.txt");
            File.WriteAllText(text, "Path: setup.exe");
            string noIcons = Path.Combine(folder, "FileInfoBuilder.dll");
            File.Copy(typeof(IconExtractor).Assembly.Location, noIcons);

            IconExtractor.ExtractIcons(text);
            IconExtractor.ExtractIcons("");
            IconExtractor.ExtractIcons(noIcons);

            // None of the three calls may throw, and together they must leave no .ico file in the
            // folder.
            Assert.Empty(Directory.GetFiles(folder, "*.ico"));
        }
    }
}
