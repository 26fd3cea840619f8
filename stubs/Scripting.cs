// Stand-in for the host application: script values, labels and a script context. Not the real host code.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

using Agilent.B1500.DataModels;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Scripting
{
    // A vector (or matrix) script value; the flags tell a one-column and a one-row shape.
    public class VectorDataType
    {
        public QualifiedDoubleVectorCollection Values { get; private set; }

        public bool ColumnVector { get; private set; }

        public bool RowVector { get; private set; }

        public VectorDataType(QualifiedDoubleVectorCollection values)
            : this(values, false, false)
        {
        }

        public VectorDataType(QualifiedDoubleVectorCollection values, bool columnVector, bool rowVector)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            Values = values;
            ColumnVector = columnVector;
            RowVector = rowVector;
        }
    }

    // A named, read-only script value.
    public class Constant
    {
        public string Name { get; private set; }

        public VectorDataType Value { get; private set; }

        public Constant(string name, VectorDataType value)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (value == null)
                throw new ArgumentNullException("value");
            Name = name;
            Value = value;
        }
    }

    // Rules for labels of user-defined script objects.
    public static class IdentifiableScriptObject
    {
        // A label is a letter or underscore, then letters, digits or underscores.
        public static bool IsValidLabel(string label)
        {
            if (string.IsNullOrEmpty(label) || !(char.IsLetter(label[0]) || label[0] == '_'))
                return false;
            foreach (char c in label)
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                    return false;
            return true;
        }

        public static void AssertLabelAsUserDefinedObject(string label)
        {
            if (!IsValidLabel(label))
                throw new ServiceInterface.InvalidLabelAsUserDefinedObjectException(label);
        }
    }

    // A script context with user-defined names: numbers, strings, descriptors and numeric vectors.
    // Numeric scripts are numbers, names and + - * / with parentheses.
    public class ScriptContext : IScriptContext
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>(StringComparer.Ordinal);

        // Defines (or redefines) a name as a double, IQualifiedDouble, string, IDescriptor,
        // double[], IQualifiedDouble[], IQualifiedDoubleVectorCollection or VectorDataType.
        public void Define(string name, object value)
        {
            IdentifiableScriptObject.AssertLabelAsUserDefinedObject(name);
            if (value == null)
                throw new ArgumentNullException("value");
            if (value is int || value is long || value is float || value is decimal)
                value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            else if (value is double[])
                value = ToCollection((double[])value);
            else if (value is IQualifiedDouble[])
                value = new QualifiedDoubleVectorCollection(new IQualifiedDouble[][] { (IQualifiedDouble[])value });
            else if (value is VectorDataType)
                value = ((VectorDataType)value).Values;
            if (!(value is double || value is IQualifiedDouble || value is string || value is IDescriptor || value is IQualifiedDoubleVectorCollection))
                throw new ArgumentException("Unsupported script value type " + value.GetType().Name + ".", "value");
            names[name] = value;
        }

        public IQualifiedDouble EvaluateAsNumeric(string script)
        {
            object value = Lookup(script);
            if (value is IQualifiedDouble)
                return (IQualifiedDouble)((IQualifiedDouble)value).Clone();
            double result;
            if (script == null || !TryCompute(script, out result))
                throw new NonNumericScriptException(script);
            return new FullScaleQualifiedDouble(result);
        }

        public string EvaluateAsString(string script)
        {
            if (script != null)
            {
                string text = script.Trim();
                if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0]
                    && text.IndexOf(text[0], 1) == text.Length - 1)
                    return text.Substring(1, text.Length - 2);
            }
            string value = Lookup(script) as string;
            if (value == null)
                throw new NonStringScriptException(script);
            return value;
        }

        public IQualifiedDoubleVectorCollection EvaluateAsNumericVector(string script)
        {
            IQualifiedDoubleVectorCollection value = Lookup(script) as IQualifiedDoubleVectorCollection;
            if (value == null)
                throw new NonNumericVectorScriptException(script);
            return value;
        }

        public IDescriptor EvaluateAsDescriptor(string script)
        {
            IDescriptor value = Lookup(script) as IDescriptor;
            if (value == null)
                throw new NonDescriptorScriptException(script);
            return value;
        }

        private object Lookup(string script)
        {
            object value;
            return script != null && names.TryGetValue(script.Trim(), out value) ? value : null;
        }

        private bool TryGetNumber(string name, out double number)
        {
            object value;
            names.TryGetValue(name, out value);
            if (value is double)
            {
                number = (double)value;
                return true;
            }
            if (value is IQualifiedDouble)
            {
                number = ((IQualifiedDouble)value).Value;
                return true;
            }
            number = 0.0;
            return false;
        }

        private static QualifiedDoubleVectorCollection ToCollection(double[] values)
        {
            IQualifiedDouble[] row = new IQualifiedDouble[values.Length];
            for (int i = 0; i < values.Length; i++)
                row[i] = new FullScaleQualifiedDouble(values[i]);
            return new QualifiedDoubleVectorCollection(new IQualifiedDouble[][] { row });
        }

        // Numbers and names become doubles in E notation, which Compute reads as doubles;
        // blanks become spaces; any other character (quotes included) fails the script.
        private static readonly Regex Token = new Regex(@"(?<number>[0-9.]+(?:[eE][+-]?[0-9]+)?)|(?<name>[\p{L}_][\p{L}\p{Nd}_]*)|(?<blank>\s+)|[^+\-*/()]");

        private bool TryCompute(string script, out double result)
        {
            result = 0.0;
            bool numeric = true;
            string expression = Token.Replace(script, match =>
            {
                if (match.Groups["blank"].Success)
                    return " ";
                double number = 0.0;
                if (match.Groups["number"].Success)
                    numeric &= double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                else
                    numeric &= match.Groups["name"].Success && TryGetNumber(match.Value, out number);
                return Format(number);
            });
            if (!numeric)
                return false;
            try
            {
                result = Convert.ToDouble(new DataTable().Compute(expression, string.Empty), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is InvalidExpressionException || e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        // Compute has no literal for infinities and NaN, so they are written as divisions by zero.
        private static string Format(double number)
        {
            if (double.IsNaN(number))
                return "(0E0/0E0)";
            if (double.IsInfinity(number))
                return number > 0 ? "(1E0/0E0)" : "(-1E0/0E0)";
            return "(" + number.ToString("E16", CultureInfo.InvariantCulture) + ")";
        }
    }
}

namespace Agilent.B1500.Scripting.ServiceInterface
{
    public class InvalidLabelAsUserDefinedObjectException : Exception
    {
        public InvalidLabelAsUserDefinedObjectException(string label)
            : base(string.Format("'{0}' cannot be used as a label of a user-defined object.", label))
        {
        }
    }
}
