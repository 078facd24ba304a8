/*
 * Builds a boot image with abootimg in the fixture folder from random kernel bytes and a ramdisk
 * holding a mode-750 file and a symlink. BootImgTools unpacks the image, repacks it and unpacks it
 * again. The two config.xml files and both kernels must match, and abootimg must read the command
 * line back from the repacked image. An apk given to the unpacker must fail.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using global::ToolWrapper;
using Xunit;

namespace DALSAFEN.Tests.ToolWrapper
{
    [Collection("Tools")]
    public class BootImgToolsTests
    {
        readonly ToolSetup setup;

        public BootImgToolsTests(ToolSetup setup)
        {
            this.setup = setup;
        }

        [Fact]
        public void UnpackedBootImageRepacksToTheSameContents()
        {
            // cpio's newc format keeps the file mode and the symlink, which the later asserts read
            // from config.xml.
            setup.Run("bash", "-c \"mkdir -p rd/sbin && echo 'on init' > rd/init.rc && chmod 750 rd/init.rc && ln -s ../init rd/sbin/ueventd" +
                              " && head -c 5000 /dev/urandom > kernel && (cd rd && find . | cpio -o -H newc) | gzip > ramdisk.gz" +
                              " && abootimg --create boot.img -k kernel -r ramdisk.gz -c 'cmdline=console=ttyS0'\"");
            string data = Path.Combine(setup.Folder, "BootData");
            Assert.True(BootImgTools.UnpackBootImg(Path.Combine(setup.Folder, "boot.img"), data));
            XElement files = XDocument.Load(Path.Combine(data, "config.xml")).Root.Element("Files");
            // The mode is recorded as the octal text "750".
            Assert.Equal("750", files.Elements("File").Single(e => (string)e.Attribute("Name") == "init.rc").Attribute("Mode").Value);
            // The symlink keeps its relative target as written.
            Assert.Equal("../init", files.Elements("Symlink").Single().Attribute("Target").Value);
            Assert.Equal("on init\n", File.ReadAllText(Path.Combine(data, "ramdisk-extracted", "init.rc")));

            string repacked = Path.Combine(setup.Folder, "repacked.img");
            Assert.True(BootImgTools.RePackBootImg(data, repacked));
            string again = Path.Combine(setup.Folder, "BootAgain");
            Assert.True(BootImgTools.UnpackBootImg(repacked, again));
            // Equal config files from the first and second unpack show the repack kept the file
            // list, modes and links.
            Assert.Equal(File.ReadAllText(Path.Combine(data, "config.xml")), File.ReadAllText(Path.Combine(again, "config.xml")));
            // The kernel from the second unpack must be byte for byte the random kernel the image
            // was built from.
            Assert.Equal(File.ReadAllBytes(Path.Combine(setup.Folder, "kernel")), File.ReadAllBytes(Path.Combine(again, "kernel")));
            string output;
            Assert.Equal(0, setup.Run("abootimg", "-i repacked.img", out output));
            // The cmdline=... argument given at create time shows up in abootimg -i output as
            // "cmdline = console=ttyS0".
            Assert.Contains("cmdline = console=ttyS0", output);

            // An apk has no boot image header, so unpacking it fails.
            Assert.False(BootImgTools.UnpackBootImg(setup.Apk, Path.Combine(setup.Folder, "NoBoot")));
        }
    }
}
