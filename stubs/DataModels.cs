// Stand-in for the host application: data models (qualified doubles, descriptors, datum descriptors). Not the real host code.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Agilent.B1500.DataModels
{
    // A measured or set value with a validity qualifier.
    public interface IQualifiedDouble : ICloneable
    {
        double Value { get; }
    }

    // Marks a qualified double as invalid.
    public class InvalidValidityQualifier
    {
    }

    // Filler value of a qualified double table.
    public class QualifiedDouble
    {
    }

    // Base of the two qualified double kinds.
    public abstract class QualifiedDoubleBase : IQualifiedDouble
    {
        public double Value { get; set; }

        protected QualifiedDoubleBase(double value, InvalidValidityQualifier qualifier)
        {
            Value = value;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    // A floating point value.
    public class FullScaleQualifiedDouble : QualifiedDoubleBase
    {
        public FullScaleQualifiedDouble(double value)
            : base(value, null)
        {
        }

        public FullScaleQualifiedDouble(double value, InvalidValidityQualifier qualifier)
            : base(value, qualifier)
        {
        }
    }

    // An integral value.
    public class IntegralQualifiedDouble : QualifiedDoubleBase
    {
        public IntegralQualifiedDouble(double value)
            : base(Math.Round(value), null)
        {
        }

        public IntegralQualifiedDouble(double value, InvalidValidityQualifier qualifier)
            : base(Math.Round(value), qualifier)
        {
        }
    }

    // A table of doubles; row 0 holds the values, the filler pads missing entries.
    public class QualifiedDoubleTable
    {
        private readonly List<double[]> rows = new List<double[]>();

        public QualifiedDouble Filler { get; private set; }

        public QualifiedDoubleTable(double[] values, QualifiedDouble filler)
        {
            rows.Add(values == null ? new double[0] : (double[])values.Clone());
            Filler = filler ?? new QualifiedDouble();
        }

        public double[] this[int row]
        {
            get { return rows[row]; }
        }
    }

    // A two-dimensional collection of qualified doubles.
    public interface IQualifiedDoubleVectorCollection
    {
        IQualifiedDouble[] this[int index] { get; }
    }

    // Vectors of qualified doubles, one array a row.
    public class QualifiedDoubleVectorCollection : IQualifiedDoubleVectorCollection
    {
        private readonly IQualifiedDouble[][] vectors;

        public QualifiedDoubleVectorCollection(IQualifiedDouble[][] vectors)
        {
            if (vectors == null)
                throw new ArgumentNullException("vectors");
            this.vectors = vectors;
        }

        public int Count
        {
            get { return vectors.Length; }
        }

        public IQualifiedDouble[] this[int index]
        {
            get { return vectors[index]; }
        }
    }

    // A physical unit; its text is the unit's symbol.
    public sealed class PhysicalUnit
    {
        public static readonly PhysicalUnit Voltage = new PhysicalUnit("V");
        public static readonly PhysicalUnit Current = new PhysicalUnit("A");

        private readonly string symbol;

        private PhysicalUnit(string symbol)
        {
            this.symbol = symbol;
        }

        public override string ToString()
        {
            return symbol;
        }
    }

    // Formats values with an SI prefix.
    public static class UnitPrefixConverter
    {
        private static readonly string[] prefixes = { "f", "p", "n", "u", "m", "", "k", "M", "G", "T" };

        public static string ConvertToString(IQualifiedDouble value)
        {
            if (value == null)
                return string.Empty;
            return ConvertToString(value.Value);
        }

        public static string ConvertToString(double value)
        {
            if (double.IsNaN(value))
                return "NaN";
            if (double.IsInfinity(value) || value == 0.0)
                return value.ToString(CultureInfo.InvariantCulture);
            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3.0);
            exponent = Math.Max(-5, Math.Min(4, exponent));
            double scaled = Scale(value, exponent);
            if (Math.Abs(scaled) >= 1000.0 && exponent < 4)
                scaled = Scale(value, ++exponent);
            return scaled.ToString("G9", CultureInfo.InvariantCulture) + prefixes[exponent + 5];
        }

        // value / 1000^exponent, rounded to 9 significant digits.
        private static double Scale(double value, int exponent)
        {
            double scaled = value / Math.Pow(1000.0, exponent);
            return double.Parse(scaled.ToString("G9", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }

    // A named datum (data column).
    public class DatumDescriptor
    {
        public string Name { get; set; }

        public DatumDescriptor(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    // An ordered set of datum descriptors.
    public class DatumDescriptorSet
    {
        private readonly List<DatumDescriptor> items = new List<DatumDescriptor>();

        public DatumDescriptorSet(params DatumDescriptor[] items)
        {
            if (items != null)
                this.items.AddRange(items);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public DatumDescriptor this[int index]
        {
            get { return items[index]; }
        }

        public int IndexOf(DatumDescriptor item)
        {
            if (item == null)
                return -1;
            return items.FindIndex(d => string.Equals(d.Name, item.Name, StringComparison.Ordinal));
        }
    }

    // A named choice (mode, scale, locus, ...).
    public interface IDescriptor
    {
        string Name { get; }
    }

    // An indexed set of descriptors.
    public interface IDescriptorSet
    {
        int Count { get; }

        IDescriptor this[int index] { get; }

        bool Contains(IDescriptor item);
    }

    // A plain descriptor, equal by name ignoring case.
    public class Descriptor : IDescriptor
    {
        public string Name { get; private set; }

        public Descriptor(string name)
        {
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            IDescriptor other = obj as IDescriptor;
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }
    }

    // A plain descriptor set, looked up by name ignoring case.
    public class DescriptorSet : IDescriptorSet
    {
        private readonly List<IDescriptor> items = new List<IDescriptor>();

        public DescriptorSet(params IDescriptor[] items)
        {
            if (items != null)
                this.items.AddRange(items);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IDescriptor this[int index]
        {
            get { return items[index]; }
        }

        public bool Contains(IDescriptor item)
        {
            return item != null && DescriptorFinder.Find(item.Name, this) != null;
        }
    }

    // Finds a descriptor by name in a set; null when absent.
    public static class DescriptorFinder
    {
        public static IDescriptor Find(string text, IDescriptorSet set)
        {
            if (text == null || set == null)
                return null;
            string name = text.Trim();
            for (int i = 0; i < set.Count; i++)
                if (string.Equals(set[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return set[i];
            return null;
        }
    }

    // Resolves a descriptor by name in a set; throws when absent.
    public static class DescriptorResolver
    {
        public static IDescriptor Resolve(string text, IDescriptorSet set)
        {
            IDescriptor d = DescriptorFinder.Find(text, set);
            if (d == null)
                throw new UnresolvedDescriptorException(text);
            return d;
        }
    }

    public class UnresolvedDescriptorException : Exception
    {
        public string Value { get; private set; }

        public UnresolvedDescriptorException(string value)
            : base(string.Format("'{0}' is not one of the allowed choices.", value))
        {
            Value = value;
        }
    }
}
