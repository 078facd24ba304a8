/*
 * Assembles .m10 byte images from nested blocks: Data and Node share Block for the header and size
 * word, Typed and Prop prepend their type or name block, and Str, Ints and Floats build value
 * blocks. File wraps a root node behind fixed leading bytes, and Minimal and Rich combine
 * everything into the files the M10 tests decode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DALSAFEN.Tests.M10
{
    /// <summary>
    /// Builds small .m10 files: 4-byte header, size word ((size - 8) &lt;&lt; 4 | kind), content,
    /// children padded to 4 bytes.
    /// </summary>
    static class M10Fixtures
    {
        /// <summary>
        /// The header values written before each block; the Fx ones are instead passed to Typed and
        /// written as type data.
        /// </summary>
        public const int Root = 0x7c8bed89, TextureList = 0x72aa706b, FontList = 0x150a8d11, SceneList = 0x0dc10c5e;
        public const int TypeChild = 0x7c8d30e7, Property = 0x22c58b2a, PropertyName = 0x7c898026, Value = 0x0e4a4722;
        public const int FxTexture = 0x3A31AD76, FxFont = 0x7C8558DC, FxContainer = 0x7C8D30E7, FxDynamicImage = 0x51A63A9C;

        /// <summary>
        /// A leaf block carrying raw bytes, marked with kind 2.
        /// </summary>
        public static byte[] Data(int header, byte[] data)
        {
            return Block(header, data, 2);
        }

        public static byte[] Node(int header, params byte[][] childs)
        {
            // Each child is padded with zeros to a multiple of 4: a 13-byte child gets (4 - 1) % 4
            // = 3 zero bytes, a 12-byte child none.
            return Block(header, childs.SelectMany(c => c.Concat(new byte[(4 - c.Length % 4) % 4])).ToArray(), 1);
        }

        public static byte[] Typed(int header, int type, params byte[][] childs)
        {
            // The type travels as a 4-byte data block under TypeChild, placed before the other
            // children.
            return Node(header, new[] { Data(TypeChild, BitConverter.GetBytes(type)) }.Concat(childs).ToArray());
        }

        public static byte[] Prop(uint name, params byte[][] values)
        {
            return Node(Property, new[] { Data(PropertyName, BitConverter.GetBytes(name)) }.Concat(values).ToArray());
        }

        public static byte[] Str(string s)
        {
            // UTF-16 with a terminating zero character: "bg" gives 6 bytes.
            return Data(Value, Encoding.Unicode.GetBytes(s + "\0"));
        }

        public static byte[] Ints(params int[] values)
        {
            return Data(Value, values.SelectMany(BitConverter.GetBytes).ToArray());
        }

        public static byte[] Floats(params float[] values)
        {
            return Data(Value, values.SelectMany(BitConverter.GetBytes).ToArray());
        }

        public static byte[] File(byte[] root)
        {
            // Node(0, ...) pads the root; skipping its first 8 bytes drops the header and size
            // word, which the fixed 8-byte file header replaces.
            return new byte[] { 0x21, 0x30, 0x31, 0x6d, 1, 0, 0, 0 }.Concat(Node(0, new[] { root }).Skip(8)).ToArray();
        }

        private static byte[] Block(int header, byte[] content, int kind)
        {
            // Size word for 4 bytes of content in a data block: (4 << 4) | 2 = 0x42.
            return BitConverter.GetBytes(header).Concat(BitConverter.GetBytes((content.Length << 4) | kind)).Concat(content).ToArray();
        }

        /// <summary>
        /// The file of m10.md: empty texture and font lists, one FxDynamicImage named "bg".
        /// </summary>
        public static byte[] Minimal()
        {
            return File(Node(Root, Node(TextureList), Node(FontList),
                Node(SceneList, Typed(0x22222222, FxDynamicImage, Prop(0x7C898026, Str("bg")))))) ;
        }

        /// <summary>
        /// One texture (ResourceID of "img", 2x1 RGBA pixels, given as stored), one font and a scene
        /// tree with an array ending in an empty value, a nested container, an empty value and an unregistered property,
        /// then a data block in the main container.
        /// </summary>
        public static byte[] Rich(byte[] imageData)
        {
            byte[] texture = Typed(0x11111111, FxTexture,
                Prop(0x005973F2, Data(Value, new byte[] { 0x02, 0x80, 0x88, 0x0B })),
                Prop(0x11FE1176, Ints(2)), Prop(0x2E7D03CF, Ints(1)), Prop(0x3341208E, Ints(13)),
                Prop(0x408D3030, Ints(2, 1, 2, 1)), Prop(0x4A2B4D7A, Data(Value, imageData)));
            byte[] font = Typed(0x33333333, FxFont, Prop(0x2EC35675, Str("Roboto")));
            byte[] image = Typed(0x44444444, FxDynamicImage, Prop(0x7C898026, Str("bg")),
                Prop(0x4ADC5170, Data(Value, new byte[] { 1 })), Prop(0x12345678, Data(Value, new byte[] { 0xAB, 0xCD, 0xEF })));
            byte[] scene = Typed(0x55555555, FxContainer, Prop(0x7C898026, Str("root")),
                Prop(0x44B4DE9A, Floats(1.5f, -2f, 0.25f)), Prop(0x0D958762, Ints(1), Ints(2), Node(Value)),
                Prop(0x514D83DE, Node(Value, Typed(0x66666666, FxContainer, Prop(0x0F3C531E, Ints(3, 4))))),
                Prop(0x3375FCB9, Node(Value)), image);
            // The root holds the three lists, then a data block that belongs to no list.
            return File(Node(Root, Node(TextureList, texture), Node(FontList, font), Node(SceneList, scene), Data(0x56697274, new byte[] { 9, 8, 7, 6, 5 })));
        }

        public static string TempFolder()
        {
            // A new GUID per call keeps each test in its own folder; nothing here deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "dalsafen-tests", "m10", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
