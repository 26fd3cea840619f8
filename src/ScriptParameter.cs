using System;
using System.Collections.Generic;
using System.Globalization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Packing shared by the script parts: a value that may be a script travels as the script text
    /// when one is set, otherwise as the number.
    /// </summary>
    internal static class ScriptParameter
    {
        public static void Pack(IParameterPack package, string name, int index, string script, IQualifiedDouble value)
        {
            if (script != null) {
                package.AddParameter(name, index, script);
            } else {
                package.AddParameter(name, index, value.Value);
            }
        }

        /// <summary>
        /// A text goes to the script (when one is taken), a number to the value; a missing
        /// parameter leaves both.
        /// </summary>
        public static void Unpack(IParameterPack package, string name, int index, Action<string> script, Action<IQualifiedDouble> value)
        {
            Parameter parameter = package.Parameters[name, index];
            if (parameter == null) {
                return;
            }
            string text;
            parameter.GetValue(out text);
            if (text == null) {
                double number;
                parameter.GetValue(out number);
                value(new FullScaleQualifiedDouble(number));
            } else if (script != null) {
                script(text);
            }
        }

        /// <summary>
        /// The coefficients of the three HS A/D converter averaging modes.
        /// </summary>
        public static void PackHsAdc(IParameterPack package, HsAdcAutoAveragingScript auto, HsAdcManualAveragingScript manual, HsAdcPlcAveragingScript plc)
        {
            Pack(package, "Measurement.Adc.HighSpeed.Auto.Coeff", 0, auto.CoeffScript, auto.Coeff);
            Pack(package, "Measurement.Adc.HighSpeed.Manual.Coeff", 0, manual.CoeffScript, manual.Coeff);
            Pack(package, "Measurement.Adc.HighSpeed.Plc.Coeff", 0, plc.CoeffScript, plc.Coeff);
        }

        public static void UnpackHsAdc(IParameterPack package, HsAdcAutoAveragingScript auto, HsAdcManualAveragingScript manual, HsAdcPlcAveragingScript plc)
        {
            Unpack(package, "Measurement.Adc.HighSpeed.Auto.Coeff", 0, t => auto.CoeffScript = t, v => auto.Coeff = v);
            Unpack(package, "Measurement.Adc.HighSpeed.Manual.Coeff", 0, t => manual.CoeffScript = t, v => manual.Coeff = v);
            Unpack(package, "Measurement.Adc.HighSpeed.Plc.Coeff", 0, t => plc.CoeffScript = t, v => plc.Coeff = v);
        }

        public static string FormatList(double[] values)
        {
            return string.Join(",", Array.ConvertAll(values, v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Gives null when the text is no comma-separated list of numbers.
        /// </summary>
        public static double[] ParseList(string text)
        {
            if (text == null) {
                return null;
            }
            if (text.Length == 0) {
                return new double[0];
            }
            string[] texts = text.Split(',');
            double[] values = new double[texts.Length];
            for (int i = 0; i < values.Length; ++i) {
                if (!double.TryParse(texts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) {
                    return null;
                }
            }
            return values;
        }

        /// <summary>
        /// Whether an item on the unit belongs to the row's unit; a unit not known yet (virtual)
        /// is nobody's.
        /// </summary>
        public static bool SameUnit(SmuDescriptor item, SmuDescriptor unit)
        {
            return !unit.IsVirtual && unit.Equals(item);
        }

        /// <summary>
        /// Takes, once, the old item on the row's unit, else the one at the position whose unit no
        /// row of the table keeps, and adds it; null when there is none.
        /// </summary>
        public static T Take<T>(object[] items, int position, SmuDescriptor unit, Func<T, SmuDescriptor> unitOf,
            List<ChannelUnitDefinition> channels, Action<T> add) where T : class
        {
            return Take<T>(items, position, o => SameUnit(unitOf(o), unit),
                o => !channels.Exists(c => SameUnit(unitOf(o), c.Unit)), add);
        }

        /// <summary>
        /// Takes, once, the old item that matches, else the spare one (whose unit no row keeps) at
        /// the position, and adds it; null when there is none.
        /// </summary>
        public static T Take<T>(object[] items, int position, Predicate<T> match, Predicate<T> spare, Action<T> add) where T : class
        {
            int found = Array.FindIndex(items, o => o is T && match((T)o));
            if (found < 0 && position >= 0 && position < items.Length && items[position] is T && spare((T)items[position])) {
                found = position;
            }
            if (found < 0) {
                return null;
            }
            T item = (T)items[found];
            items[found] = null;
            add(item);
            return item;
        }
    }
}
