/*
 * Converts between a version 0 Android boot image and an editable folder. UnpackBootImg reads the
 * header fields, cuts out the kernel, ramdisk and second stage at page-aligned offsets, then
 * gunzips the ramdisk and extracts its cpio entries while recording them in config.xml.
 * RePackBootImg reads config.xml back and rebuilds the cpio archive from the listed entries in
 * their recorded order. It then gzips the archive, computes the image id and writes the header and
 * parts page-aligned. Both methods catch every exception, log it and return false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using LogFramework;

namespace ToolWrapper
{
    /// <summary>
    /// Unpacks and repacks Android boot images (header version 0, gzip compressed cpio ramdisk).
    /// The unpacked folder holds "kernel", "second" (when the image has one), the ramdisk files in
    /// "ramdisk-extracted" and "config.xml" with the header values and every ramdisk entry: modes
    /// and symbolic links are kept there, since Windows folders can't hold them. A symbolic link
    /// is extracted as a plain file holding its target.
    /// </summary>
    public static class BootImgTools
    {
        const string Magic = "ANDROID!";
        /// <summary>
        /// 8-byte magic, ten 4-byte values, 16-byte name, 512-byte command line, 32-byte id and
        /// 1024-byte extra command line: 8 + 40 + 16 + 512 + 32 + 1024 = 1632.
        /// </summary>
        const int HeaderSize = 1632;
        const int NameSize = 16;
        const int CmdLineSize = 512;
        const int ExtraCmdLineSize = 1024;
        /// <summary>
        /// In a newc archive each entry starts with this magic and 13 eight-digit hex fields, 110
        /// bytes in all. The entry named TRAILER!!! ends the archive.
        /// </summary>
        const string CpioMagic = "070701";
        const string CpioTrailer = "TRAILER!!!";

        #region Unpack

        public static bool UnpackBootImg(string img, string outDir)
        {
            try
            {
                byte[] data = File.ReadAllBytes(img);
                if (data.Length < HeaderSize || Encoding.ASCII.GetString(data, 0, 8) != Magic)
                {
                    Logger.LogError("Not an Android boot image: " + img);
                    return false;
                }
                // The ten values after the magic, by index: 0 kernel size, 1 kernel address, 2
                // ramdisk size, 3 ramdisk address, 4 second size, 5 second address, 6 tags
                // address, 7 page size, 8 header version, 9 OS version. RePackBootImg writes them
                // in the same order.
                uint[] values = Enumerable.Range(0, 10).Select(i => BitConverter.ToUInt32(data, 8 + i * 4)).ToArray();
                uint kernelSize = values[0], ramdiskSize = values[2], secondSize = values[4], pageSize = values[7];
                if (values[8] != 0)
                {
                    Logger.LogError("Boot image header version " + values[8] + " isn't supported!");
                    return false;
                }
                // The command line is split across two fields, at offset 64 (512 bytes) and, after
                // the 32-byte id, at offset 608 (1024 bytes). Each is cut at its first NUL and the
                // two are joined into one attribute, which repacking splits again.
                string cmdLine = ReadString(data, 48 + NameSize, CmdLineSize) + ReadString(data, 48 + NameSize + CmdLineSize + 32, ExtraCmdLineSize);
                // Addresses and the OS version are stored as "0x" plus eight hex digits so that
                // ParseHex can read them back; the page size is stored in decimal.
                var header = new XElement("Header",
                                          new XAttribute("KernelAddress", Hex(values[1])),
                                          new XAttribute("RamdiskAddress", Hex(values[3])),
                                          new XAttribute("SecondAddress", Hex(values[5])),
                                          new XAttribute("TagsAddress", Hex(values[6])),
                                          new XAttribute("PageSize", pageSize),
                                          new XAttribute("OsVersion", Hex(values[9])),
                                          new XAttribute("Name", ReadString(data, 48, NameSize)),
                                          new XAttribute("CmdLine", cmdLine));

                // The header fills the first page, so the kernel starts at one page size, and each
                // part is rounded up to whole pages. Example: page size 2048 and a 5000-byte
                // kernel put the kernel at 2048; Pages gives 6144, so the ramdisk starts at 8192.
                long offset = pageSize;
                byte[] kernel = Slice(data, offset, kernelSize);
                offset += Pages(kernelSize, pageSize);
                byte[] ramdisk = Slice(data, offset, ramdiskSize);
                offset += Pages(ramdiskSize, pageSize);
                byte[] second = Slice(data, offset, secondSize);

                Directory.CreateDirectory(outDir);
                File.WriteAllBytes(Path.Combine(outDir, "kernel"), kernel);
                // "second" is written only when present, and RePackBootImg treats a missing file
                // as size 0, so the two agree.
                if (secondSize > 0)
                {
                    File.WriteAllBytes(Path.Combine(outDir, "second"), second);
                }
                XElement files = ExtractRamdisk(Gunzip(ramdisk), Path.Combine(outDir, "ramdisk-extracted"));
                new XDocument(new XElement("BootImage", header, files)).Save(Path.Combine(outDir, "config.xml"));
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Unpacking boot image failed, exception: " + ex.Message);
                return false;
            }
        }

        /// <summary> Writes the entries of a cpio (newc) archive below dir and lists them. </summary>
        static XElement ExtractRamdisk(byte[] cpio, string dir)
        {
            var files = new XElement("Files");
            int pos = 0;
            while (true)
            {
                // An archive without a trailer leads reads past the end of the array, and the
                // exception this raises ends up in UnpackBootImg's catch.
                if (Encoding.ASCII.GetString(cpio, pos, 6) != CpioMagic)
                {
                    throw new InvalidDataException("Ramdisk isn't a cpio (newc) archive");
                }
                // Field i sits at 6 + 8 * i; index 1 is the mode, 6 the file size and 11 the name
                // size.
                Func<int, int> field = i => int.Parse(Encoding.ASCII.GetString(cpio, pos + 6 + i * 8, 8), NumberStyles.HexNumber);
                int mode = field(1), fileSize = field(6), nameSize = field(11);
                // nameSize counts the terminating NUL, which is left out here.
                string name = Encoding.UTF8.GetString(cpio, pos + 110, nameSize - 1);
                // Header plus name, and then the data, are each padded to 4 bytes. Example: for an
                // entry at 0 with nameSize 5, 0 + 110 + 5 = 115, and Align4 gives 116, where the
                // data starts.
                pos = Align4(pos + 110 + nameSize);
                byte[] content = Slice(cpio, pos, (uint)fileSize);
                pos = Align4(pos + fileSize);
                if (name == CpioTrailer)
                {
                    return files;
                }

                string path = Path.Combine(dir, name);
                // Only the low 12 bits (permissions plus setuid, setgid and sticky) are kept, in
                // octal: mode 0x81ED gives "755". The file type is kept by the element name
                // instead.
                var entry = new XElement("File", new XAttribute("Name", name), new XAttribute("Mode", Convert.ToString(mode & 0xFFF, 8)));
                switch (mode & 0xF000)
                {
                    // 0x4000 is a folder and 0xA000 a symbolic link; any other type stays a File
                    // element and is written as a plain file.
                    case 0x4000:
                        entry.Name = "Folder";
                        Directory.CreateDirectory(path);
                        break;
                    case 0xA000:
                        entry.Name = "Symlink";
                        entry.Add(new XAttribute("Target", Encoding.UTF8.GetString(content)));
                        goto default;
                    default:
                        // Parent folders are created here too, so the write succeeds whatever
                        // order the archive lists its folders in.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, content);
                        break;
                }
                files.Add(entry);
            }
        }

        #endregion

        #region Repack

        public static bool RePackBootImg(string dir, string outImg)
        {
            try
            {
                XElement root = XDocument.Load(Path.Combine(dir, "config.xml")).Root;
                XElement header = root.Element("Header");
                uint pageSize = uint.Parse(header.Attribute("PageSize").Value);
                byte[] kernel = File.ReadAllBytes(Path.Combine(dir, "kernel"));
                string secondPath = Path.Combine(dir, "second");
                // A missing "second" file means an empty second stage of size 0.
                byte[] second = File.Exists(secondPath) ? File.ReadAllBytes(secondPath) : new byte[0];
                byte[] ramdisk = Gzip(BuildRamdisk(root.Element("Files"), Path.Combine(dir, "ramdisk-extracted")));

                byte[] id;
                // The id is SHA-1 over kernel, ramdisk and second, each followed by its length as
                // 4 bytes. The CryptoStream into Stream.Null only feeds the hash, and
                // FlushFinalBlock completes it so that sha.Hash can be read.
                using (var sha = SHA1.Create())
                using (var stream = new CryptoStream(Stream.Null, sha, CryptoStreamMode.Write))
                {
                    foreach (byte[] part in new[] { kernel, ramdisk, second })
                    {
                        stream.Write(part, 0, part.Length);
                        stream.Write(BitConverter.GetBytes(part.Length), 0, 4);
                    }
                    stream.FlushFinalBlock();
                    id = sha.Hash;
                }

                var image = new MemoryStream();
                var writer = new BinaryWriter(image);
                // Field order matches the indexes read in UnpackBootImg. BinaryWriter writes each
                // int and uint as 4 little-endian bytes, so every field has the width the header
                // expects.
                writer.Write(Encoding.ASCII.GetBytes(Magic));
                writer.Write(kernel.Length);
                writer.Write(ParseHex(header, "KernelAddress"));
                writer.Write(ramdisk.Length);
                writer.Write(ParseHex(header, "RamdiskAddress"));
                writer.Write(second.Length);
                writer.Write(ParseHex(header, "SecondAddress"));
                writer.Write(ParseHex(header, "TagsAddress"));
                writer.Write(pageSize);
                // The header version is written as 0, the only one UnpackBootImg accepts.
                writer.Write(0u);
                writer.Write(ParseHex(header, "OsVersion"));
                string cmdLine = header.Attribute("CmdLine").Value;
                writer.Write(FixedString(header.Attribute("Name").Value, NameSize));
                // The first field takes at most 511 characters so it keeps a terminating NUL, and
                // the rest goes to the extra field. Example: 600 characters split into 511 and 89;
                // exactly 511 leave the extra field empty.
                writer.Write(FixedString(cmdLine.Substring(0, Math.Min(cmdLine.Length, CmdLineSize - 1)), CmdLineSize));
                // SHA-1 gives 20 bytes, which are padded with 12 zero bytes to fill the 32-byte
                // field.
                writer.Write(id.Concat(new byte[32 - id.Length]).ToArray());
                writer.Write(FixedString(cmdLine.Length < CmdLineSize ? "" : cmdLine.Substring(CmdLineSize - 1), ExtraCmdLineSize));
                foreach (byte[] part in new[] { kernel, ramdisk, second })
                {
                    // Each part is preceded by padding up to the next page boundary. Example: with
                    // page size 2048, the 1632-byte header gets 416 zero bytes, so the kernel
                    // starts at 2048.
                    writer.Write(new byte[Pages((uint)image.Length, pageSize) - image.Length]);
                    writer.Write(part);
                }
                // The image also ends on a page boundary. An empty second stage adds nothing,
                // because the position is already aligned.
                writer.Write(new byte[Pages((uint)image.Length, pageSize) - image.Length]);
                File.WriteAllBytes(outImg, image.ToArray());
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Repacking boot image failed, exception: " + ex.Message);
                return false;
            }
        }

        /// <summary> Builds a cpio (newc) archive of the listed entries, owned by root as on the device. </summary>
        static byte[] BuildRamdisk(XElement files, string dir)
        {
            var cpio = new MemoryStream();
            // Inodes are numbered upward from 300000, one per entry in config.xml order; the
            // trailer gets 0.
            int inode = 300000;
            foreach (XElement entry in files.Elements())
            {
                string name = entry.Attribute("Name").Value;
                // Mode is stored as octal text, so "755" is 493; the type bits are added according
                // to the element name.
                int mode = Convert.ToInt32(entry.Attribute("Mode").Value, 8);
                byte[] content;
                switch (entry.Name.LocalName)
                {
                    case "Folder":
                        mode |= 0x4000;
                        content = new byte[0];
                        break;
                    case "Symlink":
                        mode |= 0xA000;
                        // A symlink's target comes from config.xml; the plain file written for it
                        // during unpacking is not read.
                        content = Encoding.UTF8.GetBytes(entry.Attribute("Target").Value);
                        break;
                    default:
                        mode |= 0x8000;
                        // Any other element name counts as a regular file read from the extracted
                        // folder. A missing file throws, and repacking returns false.
                        content = File.ReadAllBytes(Path.Combine(dir, name));
                        break;
                }
                WriteCpioEntry(cpio, name, mode, inode++, content);
            }
            WriteCpioEntry(cpio, CpioTrailer, 0, 0, new byte[0]);
            return cpio.ToArray();
        }

        static void WriteCpioEntry(MemoryStream cpio, string name, int mode, int inode, byte[] content)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(name + "\0");
            // Fields in newc order: inode, mode, uid 0, gid 0, one link, mtime 0, file size, four
            // device numbers all 0, name size including its NUL, and checksum 0.
            int[] fields = { inode, mode, 0, 0, 1, 0, content.Length, 0, 0, 0, 0, nameBytes.Length, 0 };
            byte[] header = Encoding.ASCII.GetBytes(CpioMagic + string.Concat(fields.Select(f => f.ToString("x8"))));
            cpio.Write(header, 0, header.Length);
            cpio.Write(nameBytes, 0, nameBytes.Length);
            // SetLength pads to 4 bytes but leaves Position where it was, so Position is moved to
            // the new end. Without that, the next write would land on the padding and break the
            // alignment.
            cpio.SetLength(Align4((int)cpio.Length));
            cpio.Position = cpio.Length;
            cpio.Write(content, 0, content.Length);
            cpio.SetLength(Align4((int)cpio.Length));
            cpio.Position = cpio.Length;
        }

        #endregion

        #region Helpers

        static int Align4(int value)
        {
            // Rounds up to a multiple of 4: 115 becomes 116, and 116 stays 116.
            return (value + 3) & ~3;
        }

        static long Pages(uint size, uint pageSize)
        {
            // Rounds up to whole pages: 5000 with page size 2048 gives 6144, and 0 gives 0. A page
            // size of 0 throws DivideByZeroException.
            return (size + pageSize - 1) / pageSize * pageSize;
        }

        static byte[] Slice(byte[] data, long offset, uint length)
        {
            var result = new byte[length];
            // Array.Copy throws when the range runs past the data, for example when a header size
            // is larger than the file; the caller's catch reports it.
            Array.Copy(data, offset, result, 0, length);
            return result;
        }

        static string ReadString(byte[] data, int offset, int length)
        {
            // Returns the text up to the first NUL, or the whole field when there is none.
            return Encoding.ASCII.GetString(data, offset, length).Split('\0')[0];
        }

        static byte[] FixedString(string value, int length)
        {
            var result = new byte[length];
            // At most length - 1 characters are copied and the rest stays zero, so the field
            // always ends in NUL; longer values are cut short.
            Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, length - 1), result, 0);
            return result;
        }

        static string Hex(uint value)
        {
            return "0x" + value.ToString("x8");
        }

        static uint ParseHex(XElement header, string name)
        {
            // Substring(2) drops the "0x" that Hex writes, so the prefix must stay when config.xml
            // is edited by hand.
            return uint.Parse(header.Attribute(name).Value.Substring(2), NumberStyles.HexNumber);
        }

        static byte[] Gunzip(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        static byte[] Gzip(byte[] data)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            // ToArray comes after the using block because disposing GZipStream writes the final
            // compressed data; MemoryStream.ToArray still works once the stream is closed.
            return output.ToArray();
        }

        #endregion
    }
}
