// Stand-in for the host application: LormeTix intrinsic descriptors (switch, sweep mode and scale, stop criterion) and intrinsic values. Not the real host code.
using System;
using System.Globalization;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics
{
    // ON/OFF switch descriptor.
    public class Switch : Descriptor
    {
        public static readonly Switch ON = new Switch("ON");
        public static readonly Switch OFF = new Switch("OFF");

        private static readonly DescriptorSet set = new DescriptorSet(ON, OFF);

        private Switch(string name)
            : base(name)
        {
        }

        public static IDescriptorSet Set
        {
            get { return set; }
        }

        // The switch of that name (ignoring case), or null.
        public static Switch FindInSet(string name)
        {
            return (Switch)DescriptorFinder.Find(name, set);
        }
    }

    // Conditions that abort a sweep.
    public static class StopCriterion
    {
        public static readonly IDescriptor NONE = new Descriptor("NONE");
        public static readonly IDescriptor COMPLIANCE = new Descriptor("COMPLIANCE");
        public static readonly IDescriptor OVERFLOW = new Descriptor("OVERFLOW");
        public static readonly IDescriptor OSCILLATION = new Descriptor("OSCILLATION");

        private static readonly DescriptorSet set = new DescriptorSet(NONE, COMPLIANCE, OVERFLOW, OSCILLATION);

        public static IDescriptorSet Set
        {
            get { return set; }
        }

        public static IDescriptor FindInSet(string name)
        {
            return DescriptorFinder.Find(name, set);
        }
    }

    // Sweep directions (loci).
    public static class SweepMode
    {
        public static readonly IDescriptor SINGLE = new Descriptor("SINGLE");
        public static readonly IDescriptor DOUBLE = new Descriptor("DOUBLE");

        private static readonly DescriptorSet loci = new DescriptorSet(SINGLE, DOUBLE);

        public static IDescriptorSet Loci
        {
            get { return loci; }
        }

        public static IDescriptor FindInLoci(string name)
        {
            return DescriptorFinder.Find(name, loci);
        }
    }

    // Sweep scales: linear, or logarithmic with 10, 25 or 50 points a decade.
    public static class SweepScale
    {
        public static readonly IDescriptor LINEAR = new Descriptor("LINEAR");
        public static readonly IDescriptor LOG10 = new Descriptor("LOG10");
        public static readonly IDescriptor LOG25 = new Descriptor("LOG25");
        public static readonly IDescriptor LOG50 = new Descriptor("LOG50");

        private static readonly DescriptorSet set = new DescriptorSet(LINEAR, LOG10, LOG25, LOG50);

        public static IDescriptorSet Set
        {
            get { return set; }
        }

        public static IDescriptor FindInSet(string name)
        {
            return DescriptorFinder.Find(name, set);
        }

        // Points a decade of a log scale; 0 for LINEAR or an unknown scale.
        public static int PointsPerDecade(IDescriptor scale)
        {
            if (LOG10.Equals(scale)) return 10;
            if (LOG25.Equals(scale)) return 25;
            if (LOG50.Equals(scale)) return 50;
            return 0;
        }
    }

    // What a list sweep leaves on its sources after the last point.
    public static class SweepPostOutput
    {
        public static readonly IDescriptor START = new Descriptor("START");
        public static readonly IDescriptor STOP = new Descriptor("STOP");

        private static readonly DescriptorSet set = new DescriptorSet(START, STOP);

        public static IDescriptorSet Set
        {
            get { return set; }
        }
    }

    // Source modes of a constant (bias) SMU.
    public static class BiasSourceMode
    {
        public static readonly IDescriptor V = new Descriptor("V");
        public static readonly IDescriptor I = new Descriptor("I");
        public static readonly IDescriptor COMMON = new Descriptor("COMMON");

        private static readonly DescriptorSet set = new DescriptorSet(V, I, COMMON);

        public static IDescriptorSet Set
        {
            get { return set; }
        }

        public static IDescriptor FindInSet(string name)
        {
            return DescriptorFinder.Find(name, set);
        }
    }

    // A value that is switched off: Value is +Infinity, ToString() is "OFF".
    public sealed class SwitchedOffValue : IQualifiedDouble
    {
        public const string Text = "OFF";

        public double Value
        {
            get { return double.PositiveInfinity; }
        }

        public object Clone()
        {
            return new SwitchedOffValue();
        }

        public override string ToString()
        {
            return Text;
        }

        // True for null, an OFF value or +Infinity (the packed form of OFF).
        public static bool IsOff(IQualifiedDouble value)
        {
            return value == null || value is SwitchedOffValue || double.IsPositiveInfinity(value.Value);
        }

        // "OFF" (any case) gives an OFF value, a number (invariant culture) a plain value;
        // anything else throws ArgumentException.
        public static IQualifiedDouble Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            string trimmed = text.Trim();
            if (string.Equals(trimmed, Text, StringComparison.OrdinalIgnoreCase))
                return new SwitchedOffValue();
            double value;
            if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return double.IsPositiveInfinity(value) ? (IQualifiedDouble)new SwitchedOffValue() : new FullScaleQualifiedDouble(value);
            throw new ArgumentException(string.Format("'{0}' is neither OFF nor a number.", text), "text");
        }
    }

    // Factory of intrinsic setup values.
    public static class SetupIntrinsic
    {
        public static IQualifiedDouble CreateOutputVoltageComparisonOff()
        {
            return new SwitchedOffValue();
        }
    }
}
