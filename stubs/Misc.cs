// Stand-in for the host application: object models, measurement function marker, NLS, interop, library attributes, auto analysis, zip compression and resource labels. Not the real host code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Agilent.B1500.ObjectModels
{
    // Base of host objects that are copied by Clone.
    public abstract class VolatileObject : ICloneable
    {
        public abstract object Clone();
    }
}

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    // Marker of a measurement function bound to a test setup.
    public interface IMeasurementFunction
    {
    }
}

namespace Agilent.B1500.Nls
{
    // A localized host error.
    public class NlsException : SystemException
    {
        public NlsException(string message)
            : base(message)
        {
        }
    }
}

namespace Agilent.B1500.InterOpModels
{
    // Base of objects the host hands across application domains.
    public abstract class AutoMarshalByRefObject
    {
        protected AutoMarshalByRefObject()
        {
        }
    }
}

namespace Agilent.B1500.Library
{
    // Registers a class as a function module of the host library.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class FunctionModuleAttribute : Attribute
    {
        public Type CodeModule { get; private set; }

        public Type DataModule { get; private set; }

        public Type Profile { get; private set; }

        public bool ModificationControl { get; set; }

        public FunctionModuleAttribute(Type codeModule, Type dataModule, Type profile)
        {
            CodeModule = codeModule;
            DataModule = dataModule;
            Profile = profile;
        }
    }
}

namespace Agilent.B1500.Library.ServiceInterface
{
    // Profile kind of a module that is private to its library.
    public class PrivateProfile
    {
    }
}

namespace Agilent.B1500.Analysis.Methods
{
    using Agilent.B1500.Transport;

    // Automatic analysis settings of a test setup.
    public class AutoAnalysisSetup : ICloneable
    {
        public bool Enabled { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        // Packs the settings under "<prefix>.Enabled".
        public void Pack(IParameterPack pack, string prefix)
        {
            if (pack == null)
                throw new ArgumentNullException("pack");
            pack.AddParameter(prefix + ".Enabled", 0, Enabled ? 1.0 : 0.0);
        }

        // Unpacks the settings; an absent parameter leaves the value.
        public void Unpack(IParameterPack pack, string prefix)
        {
            if (pack == null)
                throw new ArgumentNullException("pack");
            Parameter parameter = pack.Parameters[prefix + ".Enabled"];
            if (parameter != null)
            {
                double value = Enabled ? 1.0 : 0.0;
                parameter.GetValue(ref value);
                Enabled = value != 0.0;
            }
        }

        // Binds an auto analysis setup to a test setup.
        public class Binding
        {
            public AutoAnalysisSetup Bound { get; set; }

            public Binding()
                : this(new AutoAnalysisSetup())
            {
            }

            public Binding(AutoAnalysisSetup bound)
            {
                if (bound == null)
                    throw new ArgumentNullException("bound");
                Bound = bound;
            }
        }
    }
}

namespace Agilent.B1500.Compression.Zip
{
    // Compresses one stream into a zip archive entry and back.
    public class ZipCompressor
    {
        public void Compress(Stream src, Stream dst, string entryName)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (dst == null) throw new ArgumentNullException("dst");
            using (ZipArchive archive = new ZipArchive(dst, ZipArchiveMode.Create, true))
            {
                ZipArchiveEntry entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
                using (Stream output = entry.Open())
                {
                    src.CopyTo(output);
                }
            }
        }

        // Throws InvalidDataException when the archive is damaged or lacks the entry.
        public void Decompress(Stream src, string entryName, Stream dst)
        {
            if (src == null) throw new ArgumentNullException("src");
            if (dst == null) throw new ArgumentNullException("dst");
            using (ZipArchive archive = new ZipArchive(src, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry entry = archive.GetEntry(entryName);
                if (entry == null)
                    throw new InvalidDataException(string.Format("The archive has no entry '{0}'.", entryName));
                using (Stream input = entry.Open())
                {
                    input.CopyTo(dst);
                }
            }
        }
    }
}

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    // The resource (unit) labels a test setup uses, each once, in the order pooled.
    public class ResourceLabelTable
    {
        private readonly List<string> labels = new List<string>();

        public int Count
        {
            get { return labels.Count; }
        }

        // Adds a label unless it is null, empty or already pooled.
        public void Add(string label)
        {
            if (!string.IsNullOrEmpty(label) && !labels.Contains(label))
                labels.Add(label);
        }

        public bool Contains(string label)
        {
            return labels.Contains(label);
        }

        public string[] ToArray()
        {
            return labels.ToArray();
        }
    }
}
