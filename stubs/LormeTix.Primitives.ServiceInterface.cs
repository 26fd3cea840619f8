// Stand-in for the host application: LormeTix primitives service interface (SMU descriptors, qualifiers, output modes). Not the real host code.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface
{
    // Output modes an SMU may support.
    public static class SmuOutputMode
    {
        public static readonly IDescriptor V = new Descriptor("V");
        public static readonly IDescriptor I = new Descriptor("I");
        public static readonly IDescriptor VPULSE = new Descriptor("VPULSE");
        public static readonly IDescriptor IPULSE = new Descriptor("IPULSE");

        private static readonly DescriptorSet set = new DescriptorSet(V, I, VPULSE, IPULSE);

        public static IDescriptorSet Set
        {
            get { return set; }
        }
    }

    // What an SMU can do.
    public class SmuQualifier
    {
        private IDescriptorSet outputModes;

        public SmuQualifier(IDescriptorSet outputModes)
        {
            OutputModes = outputModes;
        }

        // Settable so that a caller can describe a less capable SMU.
        public IDescriptorSet OutputModes
        {
            get { return outputModes; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                outputModes = value;
            }
        }
    }

    // An SMU slot: "SMU1" to "SMU10", or the virtual "VSMU" (no unit assigned yet).
    public class SmuDescriptor : SpaSmuDescriptor, IDescriptor
    {
        public const string VirtualName = "VSMU";
        public const int MaxNumber = 10;

        private static readonly Regex pattern = new Regex(@"^SMU(10|[1-9])$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly string name;
        private readonly SmuQualifier qualifier;

        protected SmuDescriptor(string name, SmuQualifier qualifier)
        {
            this.name = name;
            this.qualifier = qualifier;
        }

        protected SmuDescriptor(SmuDescriptor x)
            : base(x)
        {
            name = x.name;
            qualifier = new SmuQualifier(x.qualifier.OutputModes);
        }

        // An independent copy (names, qualifier) for setups that deep-copy.
        internal SmuDescriptor Duplicate()
        {
            return new SmuDescriptor(this);
        }

        public string Name
        {
            get { return name; }
        }

        public SmuQualifier Qualifier
        {
            get { return qualifier; }
        }

        public bool IsVirtual
        {
            get { return name == VirtualName; }
        }

        public static SmuDescriptor CreateVirtual()
        {
            return new SmuDescriptor(VirtualName, new SmuQualifier(SmuOutputMode.Set));
        }

        // Accepts "SMU<n>" (n 1..10, any case, surrounding blanks ignored); throws ArgumentException otherwise.
        public static SmuDescriptor Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            string trimmed = text.Trim();
            if (!pattern.IsMatch(trimmed))
                throw new ArgumentException(string.Format("'{0}' is not an SMU name (SMU1 to SMU{1}).", text, MaxNumber), "text");
            return new SmuDescriptor(trimmed.ToUpperInvariant(), new SmuQualifier(SmuOutputMode.Set));
        }

        // Parse for SMU names, CreateVirtual for null, empty or "VSMU" (used by the XML mirrors).
        public static SmuDescriptor FromName(string text)
        {
            if (text == null || text.Trim().Length == 0 || string.Equals(text.Trim(), VirtualName, StringComparison.OrdinalIgnoreCase))
                return CreateVirtual();
            return Parse(text);
        }

        public override string ToString()
        {
            return name;
        }

        public override bool Equals(object obj)
        {
            IDescriptor other = obj as IDescriptor;
            return other != null && string.Equals(name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(name);
        }
    }

    // An ordered, editable list of SMU descriptors.
    public class SmuDescriptorSet
    {
        private readonly List<SmuDescriptor> items = new List<SmuDescriptor>();

        public SmuDescriptorSet(params SmuDescriptor[] smus)
        {
            if (smus != null)
                items.AddRange(smus);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public SmuDescriptor this[int index]
        {
            get { return items[index]; }
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }
    }
}
