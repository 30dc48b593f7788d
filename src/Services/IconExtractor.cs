using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace FileInfoBuilder.Services
{
    /// <summary>
    /// Exports the icon groups of a PE file (.exe, .dll) as .ico files beside it. A file that is
    /// missing, is no PE image or holds no icons writes nothing instead of throwing.
    /// </summary>
    public static class IconExtractor
    {

        private const uint RT_ICON = 3;
        private const uint RT_GROUP_ICON = 14;

        /// <summary>
        /// Writes each RT_GROUP_ICON resource, in the order of the resource directory, as a
        /// complete .ico named like the saved report: setup.exe gives setup.exe.0.ico,
        /// setup.exe.1.ico, and so on.
        /// </summary>
        public static void ExtractIcons(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }
            try
            {
                using (FileStream stream = File.OpenRead(filePath))
                using (PEReader peReader = new PEReader(stream))
                {
                    DirectoryEntry table = peReader.PEHeaders.PEHeader.ResourceTableDirectory;
                    if (table.Size == 0)
                        return;

                    BlobReader reader = peReader.GetSectionData(table.RelativeVirtualAddress).GetReader();
                    Dictionary<uint, byte[]> images = new Dictionary<uint, byte[]>();
                    List<byte[]> groups = new List<byte[]>();
                    foreach (var type in ReadDirectory(reader, 0))
                    {
                        if (type.Id != RT_ICON && type.Id != RT_GROUP_ICON)
                            continue;
                        foreach (var name in ReadDirectory(reader, type.Offset))
                        {
                            // The first language below the name leads to the data entry, whose
                            // RVA and size give the resource's bytes.
                            reader.Offset = ReadDirectory(reader, name.Offset)[0].Offset;
                            int rva = reader.ReadInt32();
                            int size = reader.ReadInt32();
                            byte[] data = peReader.GetSectionData(rva).GetReader().ReadBytes(size);
                            if (type.Id == RT_ICON)
                                images[name.Id] = data;
                            else
                                groups.Add(data);
                        }
                    }

                    for (int i = 0; i < groups.Count; i++)
                    {
                        File.WriteAllBytes($"{filePath}.{i}.ico", BuildIco(groups[i], images));
                    }
                }
            }
            catch
            {
                // Not a PE image, or a damaged resource directory: nothing more is written.
            }
        }

        /// <summary>
        /// Lists the entries of the resource directory that starts at dirOffset as (name or id,
        /// offset) pairs. The high bit that marks a subdirectory is cleared from the offset.
        /// </summary>
        private static List<(uint Id, int Offset)> ReadDirectory(BlobReader reader, int dirOffset)
        {
            // The named and the id entries are counted separately, and follow the 16-byte header.
            reader.Offset = dirOffset + 12;
            int count = reader.ReadUInt16() + reader.ReadUInt16();
            List<(uint Id, int Offset)> entries = new List<(uint Id, int Offset)>();
            for (int i = 0; i < count; i++)
            {
                entries.Add((reader.ReadUInt32(), (int)(reader.ReadUInt32() & 0x7FFFFFFF)));
            }
            return entries;
        }

        /// <summary>
        /// Turns a group resource (GRPICONDIR with 14-byte entries that end in an RT_ICON id) into
        /// an .ico: ICONDIR, 16-byte entries that end in the image's offset, then the images.
        /// </summary>
        private static byte[] BuildIco(byte[] group, Dictionary<uint, byte[]> images)
        {
            int count = BitConverter.ToUInt16(group, 4);
            List<byte[]> parts = new List<byte[]>();
            using (MemoryStream ico = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ico))
            {
                writer.Write((ushort)0);
                writer.Write((ushort)1);
                writer.Write((ushort)count);
                int offset = 6 + 16 * count;
                for (int i = 0; i < count; i++)
                {
                    int entry = 6 + 14 * i;
                    byte[] image = images[BitConverter.ToUInt16(group, entry + 12)];
                    writer.Write(group, entry, 12);
                    writer.Write(offset);
                    offset += image.Length;
                    parts.Add(image);
                }
                foreach (byte[] image in parts)
                {
                    writer.Write(image);
                }
                writer.Flush();
                return ico.ToArray();
            }
        }
    }
}
