// Stand-in for the host application: transport packages, parameter packs and translations. Not the real host code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Agilent.B1500.Transport
{
    // One named, indexed value of a parameter pack: a string, a double or a byte array.
    public class Parameter
    {
        private readonly string text;
        private readonly double number;
        private readonly byte[] bytes;
        private readonly int kind; // 0 string, 1 double, 2 bytes

        public string Name { get; private set; }

        public int Index { get; private set; }

        public Parameter(string name, int index, string value)
        {
            Name = name; Index = index; text = value; kind = 0;
        }

        public Parameter(string name, int index, double value)
        {
            Name = name; Index = index; number = value; kind = 1;
        }

        public Parameter(string name, int index, byte[] value)
        {
            Name = name; Index = index; bytes = value == null ? null : (byte[])value.Clone(); kind = 2;
        }

        // Gives the string, or null when the parameter holds no string.
        public void GetValue(ref string value)
        {
            value = kind == 0 ? text : null;
        }

        // Gives the double; leaves the value when the parameter holds no double.
        public void GetValue(ref double value)
        {
            if (kind == 1)
                value = number;
        }

        // Gives the bytes; leaves the value when the parameter holds no bytes.
        public void GetValue(ref byte[] value)
        {
            if (kind == 2)
                value = bytes == null ? null : (byte[])bytes.Clone();
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(Name ?? string.Empty);
            writer.Write(Index);
            writer.Write((byte)kind);
            switch (kind)
            {
                case 0:
                    writer.Write(text != null);
                    if (text != null) writer.Write(text);
                    break;
                case 1:
                    writer.Write(number);
                    break;
                default:
                    writer.Write(bytes == null ? -1 : bytes.Length);
                    if (bytes != null) writer.Write(bytes);
                    break;
            }
        }

        internal static Parameter Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            int index = reader.ReadInt32();
            switch (reader.ReadByte())
            {
                case 0:
                    return new Parameter(name, index, reader.ReadBoolean() ? reader.ReadString() : null);
                case 1:
                    return new Parameter(name, index, reader.ReadDouble());
                case 2:
                    int length = reader.ReadInt32();
                    if (length < -1 || length > reader.BaseStream.Length - reader.BaseStream.Position)
                        throw new InvalidDataException("Bad parameter length.");
                    return new Parameter(name, index, length < 0 ? null : reader.ReadBytes(length));
                default:
                    throw new InvalidDataException("Bad parameter kind.");
            }
        }
    }

    // The out forms of Parameter.GetValue (C# cannot overload on ref versus out).
    public static class ParameterExtensions
    {
        // Gives the string, or null when the parameter holds no string.
        public static void GetValue(this Parameter parameter, out string value)
        {
            value = null;
            parameter.GetValue(ref value);
        }

        // Gives the double, or 0 when the parameter holds no double.
        public static void GetValue(this Parameter parameter, out double value)
        {
            value = 0.0;
            parameter.GetValue(ref value);
        }
    }

    // The parameters of a pack in insertion order.
    public class ParameterCollection
    {
        private readonly List<Parameter> items = new List<Parameter>();

        public int Count
        {
            get { return items.Count; }
        }

        // The parameter with that name and index 0, or null.
        public Parameter this[string name]
        {
            get { return this[name, 0]; }
        }

        // The parameter with that name and index, or null.
        public Parameter this[string name, int index]
        {
            get
            {
                int position = PositionOf(name, index);
                return position < 0 ? null : items[position];
            }
        }

        // The position-th parameter in insertion order.
        public Parameter this[int position]
        {
            get { return items[position]; }
        }

        // Positions of the parameters with that name, in insertion order.
        public int[] IndicesOf(string name)
        {
            List<int> positions = new List<int>();
            for (int i = 0; i < items.Count; i++)
                if (items[i].Name == name)
                    positions.Add(i);
            return positions.ToArray();
        }

        // Adds a parameter, replacing one with the same name and index.
        internal void Put(Parameter parameter)
        {
            int position = PositionOf(parameter.Name, parameter.Index);
            if (position < 0)
                items.Add(parameter);
            else
                items[position] = parameter;
        }

        private int PositionOf(string name, int index)
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].Name == name && items[i].Index == index)
                    return i;
            return -1;
        }
    }

    // A writable and readable set of test parameters.
    public interface IParameterPack
    {
        ParameterCollection Parameters { get; }

        void AddParameter(string name, int index, string value);

        void AddParameter(string name, int index, double value);

        void AddParameter(string name, int index, byte[] value);
    }

    // The plain parameter pack.
    public class ParameterPack : IParameterPack
    {
        private readonly ParameterCollection parameters = new ParameterCollection();

        public ParameterCollection Parameters
        {
            get { return parameters; }
        }

        public void AddParameter(string name, int index, string value)
        {
            parameters.Put(new Parameter(name, index, value));
        }

        public void AddParameter(string name, int index, double value)
        {
            parameters.Put(new Parameter(name, index, value));
        }

        public void AddParameter(string name, int index, byte[] value)
        {
            parameters.Put(new Parameter(name, index, value));
        }
    }

    // A transport package of a primitive test: a name and one parameter pack.
    public class PrimitiveTestSetup
    {
        private const string Magic = "PACKAGE-1";
        private readonly ParameterPack pack = new ParameterPack();

        public string Name { get; private set; }

        public PrimitiveTestSetup(string name)
        {
            Name = name;
        }

        // The pack the package holds (the same pack every call).
        public IParameterPack CreateTestParameterPack()
        {
            return pack;
        }

        // Byte image of the package.
        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    writer.Write(Magic);
                    writer.Write(Name ?? string.Empty);
                    writer.Write(pack.Parameters.Count);
                    for (int i = 0; i < pack.Parameters.Count; i++)
                        pack.Parameters[i].Write(writer);
                }
                return stream.ToArray();
            }
        }

        // Rebuilds a package from its byte image; throws InvalidDataException or EndOfStreamException when damaged.
        public static PrimitiveTestSetup FromBytes(byte[] image)
        {
            if (image == null)
                throw new ArgumentNullException("image");
            using (BinaryReader reader = new BinaryReader(new MemoryStream(image), Encoding.UTF8))
            {
                if (reader.ReadString() != Magic)
                    throw new InvalidDataException("Not a package image.");
                PrimitiveTestSetup package = new PrimitiveTestSetup(reader.ReadString());
                int count = reader.ReadInt32();
                if (count < 0)
                    throw new InvalidDataException("Bad parameter count.");
                for (int i = 0; i < count; i++)
                    package.pack.Parameters.Put(Parameter.Read(reader));
                if (reader.BaseStream.Position != reader.BaseStream.Length)
                    throw new InvalidDataException("Trailing bytes in package image.");
                return package;
            }
        }
    }

    // Maps a text (e.g. a unit name) to another; the default maps a text to itself.
    public class Translation
    {
        private readonly Func<string, string> map;

        public Translation()
        {
        }

        public Translation(Func<string, string> map)
        {
            this.map = map;
        }

        public virtual string Translate(string text)
        {
            return map == null ? text : map(text);
        }
    }

    // Translations by parameter name; an unknown name gives the identity translation.
    public class TranslationSet
    {
        private static readonly Translation identity = new Translation();
        private readonly Dictionary<string, Translation> items = new Dictionary<string, Translation>();

        public void Add(string name, Translation translation)
        {
            items[name] = translation;
        }

        public Translation this[string name]
        {
            get
            {
                Translation translation;
                return items.TryGetValue(name, out translation) && translation != null ? translation : identity;
            }
        }
    }
}

namespace Agilent.B1500.Transport.ServiceInterface
{
    public class PackageImportFailureException : Exception
    {
        public string PackageName { get; private set; }

        public PackageImportFailureException(string packageName, Exception inner)
            : base(string.Format("The package '{0}' could not be imported.", packageName), inner)
        {
            PackageName = packageName;
        }
    }
}
