/*
 * Holds the measurement function of an I/V list sweep in script form: a primary list sweep with
 * one sequence item per source list, a secondary list sweep, bias and monitor sequences, timing,
 * the high-resolution ADC, three high-speed ADC averaging variants, and its own channel table.
 * Evaluate resolves the scripts against a context. Pack writes the current values as named,
 * indexed parameters. Unpack resizes each sequence to the packed count and binds units by position
 * to the VAR1 and CONST rows of the table, so the table must already hold the imported rows. Clone
 * copies every part, while Preset resets the parts in place.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Function of the I/V list sweep: primary source lists (one per VAR1 channel), the secondary
    /// list, biases, timing, ADCs and monitors, each value a literal or a script.
    /// </summary>
    public class IvListSweepScriptFunction : MeasurementFunction, IIvListSweepScriptFunction
    {
        private IvListSweepSourceSetup sweep;
        private IvSweepBiasSetup bias;
        private IvListSweepTimingScript timing;
        private HrAdcScript hrAdc;
        private HsAdcAutoAveragingScript hsAdcAuto;
        private HsAdcManualAveragingScript hsAdcManual;
        private HsAdcPlcAveragingScript hsAdcPlc;
        private IvListSweepMonitorSetup monitor;
        /// <summary>
        /// Unpack reads this table in row order: the VAR1 rows bind primary items and the CONST
        /// rows bind bias items, both by position.
        /// </summary>
        private List<ChannelUnitDefinition> channels;

        /// <summary>
        /// The context is only checked for null; nothing here stores it. The table starts as the
        /// default table with a constant row.
        /// </summary>
        public IvListSweepScriptFunction(ISetupContext context)
        {
            Throw.ForNull(context);
            sweep = new IvListSweepSourceSetup(new PrimaryIvListSweepScript(), new SecondaryIvListSweepSetup());
            bias = new IvSweepBiasSetup(new BiasScriptSequence());
            timing = new IvListSweepTimingScript();
            hrAdc = new HrAdcScript();
            hsAdcAuto = new HsAdcAutoAveragingScript();
            hsAdcManual = new HsAdcManualAveragingScript();
            hsAdcPlc = new HsAdcPlcAveragingScript();
            monitor = new IvListSweepMonitorSetup(new MonitorScriptSequence());
            channels = ChannelUnitDefinition.CreateDefaultTable(true);
        }

        /// <summary>
        /// Each part is replaced by its own Clone result, and the table is a new list of cloned
        /// rows, so the copy never shares the list object with x.
        /// </summary>
        protected IvListSweepScriptFunction(IvListSweepScriptFunction x)
            : base(x)
        {
            sweep = (IvListSweepSourceSetup)x.sweep.Clone();
            bias = (IvSweepBiasSetup)x.bias.Clone();
            timing = (IvListSweepTimingScript)x.timing.Clone();
            hrAdc = (HrAdcScript)x.hrAdc.Clone();
            hsAdcAuto = (HsAdcAutoAveragingScript)x.hsAdcAuto.Clone();
            hsAdcManual = (HsAdcManualAveragingScript)x.hsAdcManual.Clone();
            hsAdcPlc = (HsAdcPlcAveragingScript)x.hsAdcPlc.Clone();
            monitor = (IvListSweepMonitorSetup)x.monitor.Clone();
            channels = new List<ChannelUnitDefinition>();
            foreach (ChannelUnitDefinition channel in x.channels) {
                channels.Add((ChannelUnitDefinition)channel.Clone());
            }
        }

        /// <summary>
        /// A function whose table holds only the VAR1 channel.
        /// </summary>
        public static IvListSweepScriptFunction CreateMinimum(ISetupContext context)
        {
            IvListSweepScriptFunction function = new IvListSweepScriptFunction(context);
            // Only the table is reduced, to its VAR1 rows; the sweep, bias and monitor parts stay
            // as the constructor built them.
            function.channels.RemoveAll(c => c.Function != ChannelUnitDefinition.ChannelFunction.VAR1);
            return function;
        }

        [XmlIgnore]
        public IvListSweepSourceSetup Sweep
        {
            get { return sweep; }
        }

        [XmlIgnore]
        public PrimaryIvListSweepScript Primary
        {
            // The constructor always installs a PrimaryIvListSweepScript as the primary, which is
            // what this cast relies on.
            get { return (PrimaryIvListSweepScript)sweep.Primary; }
        }

        [XmlIgnore]
        public IvSweepBiasSetup Bias
        {
            get { return bias; }
        }

        [XmlIgnore]
        public IvListSweepTimingScript Timing
        {
            get { return timing; }
        }

        [XmlIgnore]
        public HsAdcAutoAveragingScript HsAdcAuto
        {
            get { return hsAdcAuto; }
        }

        [XmlIgnore]
        public IvListSweepMonitorSetup Monitor
        {
            get { return monitor; }
        }

        [XmlIgnore]
        internal List<ChannelUnitDefinition> Channels
        {
            get { return channels; }
        }

        public override object Clone()
        {
            return new IvListSweepScriptFunction(this);
        }

        /// <summary>
        /// Every part back to its defaults (scripts dropped, channel-made items removed) and the
        /// default table. The parts stay the same objects, so links to them stay valid.
        /// </summary>
        public override void Preset(ISetupContext context)
        {
            // The primary sequence is emptied before Primary.Preset. The table is cleared and
            // refilled in the same list object rather than replaced, so holders of the Channels
            // list still see the current rows.
            Primary.Sequence.Clear();
            Primary.Preset();
            sweep.Secondary.Sweep.Preset();
            bias.Sequence.Clear();
            timing.Preset();
            hrAdc.Preset();
            hsAdcAuto.Preset();
            hsAdcManual.Preset();
            hsAdcPlc.Preset();
            monitor.Sequence.Clear();
            channels.Clear();
            channels.AddRange(ChannelUnitDefinition.CreateDefaultTable(true));
        }

        /// <summary>
        /// Primary sources (each list), secondary when enabled, biases, then what the monitors
        /// measure and the optional index and time-stamp columns.
        /// </summary>
        protected override void CollectDatumNames(IList<string> names)
        {
            // One name is added per primary item, in sequence order, so the first columns follow
            // the order of the source lists.
            for (int i = 0; i < Primary.Sequence.Count; i++) {
                names.Add(Primary.Sequence[i].Sweep.DatumName);
            }
            if (sweep.Secondary.Sweep.Enabled) {
                names.Add(sweep.Secondary.Sweep.DatumName);
            }
            CollectBiasDatumNames(bias.Sequence, names);
            ChannelUnitDefinition.CollectMonitorNames(monitor.Sequence, names);
            // The index and time-stamp names are always appended, after all bias and monitor
            // names.
            names.Add(sweep.IndexName);
            names.Add(monitor.TimeStampName);
        }

        /// <summary>
        /// Evaluates the sweep (source lists, stop condition, bias retention), the bias and monitor
        /// items that are scripts, the timing and the ADCs.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            // Primary.Evaluate handles the primary sequence. The secondary sweep is not evaluated
            // here, so its sources and compliance keep their literal values.
            Primary.Evaluate(context);
            // Bias and monitor items are evaluated only when they implement IScript; EvaluateItem
            // skips the others quietly.
            for (int i = 0; i < bias.Sequence.Count; i++) {
                EvaluateItem(bias.Sequence[i], context);
            }
            for (int i = 0; i < monitor.Sequence.Count; i++) {
                EvaluateItem(monitor.Sequence[i], context);
            }
            timing.Evaluate(context);
            hrAdc.Evaluate(context);
            hsAdcAuto.Evaluate(context);
            hsAdcManual.Evaluate(context);
            hsAdcPlc.Evaluate(context);
        }

        private static void EvaluateItem(object item, IScriptContext context)
        {
            IScript script = item as IScript;
            if (script != null) {
                script.Evaluate(context);
            }
        }

        /// <summary>
        /// Each value is written under a fixed parameter name plus an index. For sequences, the
        /// index is the item's position, so an item of another type leaves a gap in the indices
        /// rather than shifting the ones after it.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            Primary.Pack(package);

            // Each secondary source list is packed as one text entry, indexed by its position in
            // Sources. The compliance always goes to index 0, even when Sources is empty.
            SmuSecondaryListSweepSetup secondary = sweep.Secondary.Sweep;
            for (int i = 0; i < secondary.Sources.Length; i++) {
                package.AddParameter("Measurement.Secondary.Sources", i, ScriptParameter.FormatList(secondary.Sources[i]));
            }
            package.AddParameter("Measurement.Secondary.Compliance", 0, secondary.Compliance.Value);

            for (int i = 0; i < bias.Sequence.Count; i++) {
                SmuIvBiasSetup item = bias.Sequence[i] as SmuIvBiasSetup;
                if (item != null) {
                    package.AddParameter("Measurement.Bias.Source", i, item.Bias.Source.Value);
                    package.AddParameter("Measurement.Bias.Compliance", i, item.Bias.Compliance.Value);
                }
            }

            timing.Pack(package);
            hrAdc.Pack(package);
            ScriptParameter.PackHsAdc(package, hsAdcAuto, hsAdcManual, hsAdcPlc);

            // For monitors, only the unit name is packed; nothing else about a monitor is written
            // here.
            for (int i = 0; i < monitor.Sequence.Count; i++) {
                SmuIvMonitorSetup unit = monitor.Sequence[i] as SmuIvMonitorSetup;
                if (unit != null) {
                    package.AddParameter("Measurement.Monitor.Unit", i, unit.SmuDscr.Name);
                }
            }
        }

        /// <summary>
        /// Reads every part back. The primary, bias and monitor sequences first get one item per
        /// packed entry; monitor units go through translations["Measurement.Monitor.Unit"].
        /// </summary>
        public void Unpack(IParameterPack package, TranslationSet translations)
        {
            // The NullSetupContext is used only for the bias and monitor items that Resize
            // creates.
            Throw.ForNull(package);
            Throw.ForNull(translations);
            ISetupContext context = new NullSetupContext();

            // Lists and biases are packed in the order of their rows, which are unpacked already.
            List<ChannelUnitDefinition> var1 = channels.FindAll(c => c.Function == ChannelUnitDefinition.ChannelFunction.VAR1);
            List<ChannelUnitDefinition> consts = channels.FindAll(c => c.Function == ChannelUnitDefinition.ChannelFunction.CONST);
            // The number of primary items equals the number of packed source lists. For example, 3
            // packed lists with 2 VAR1 rows give 3 items: items 0 and 1 take the units of those
            // rows, and item 2 keeps whatever unit it had.
            int count = package.Parameters.IndicesOf("Measurement.Primary.Sources").Length;
            Resize(Primary.Sequence, count, () => Primary.Sequence.Add(new SmuIvListSweepScript()));
            for (int i = 0; i < count && i < var1.Count; i++) {
                Primary.Sequence[i].Sweep.SmuDscr = var1[i].Unit;
            }
            Primary.Unpack(package);

            SmuSecondaryListSweepSetup secondary = sweep.Secondary.Sweep;
            int[] rows = package.Parameters.IndicesOf("Measurement.Secondary.Sources");
            // The secondary sources are replaced only when at least one list was packed; otherwise
            // the current lists stay. Any list that ScriptParameter.ParseList cannot read aborts
            // with a FormatException that carries the text.
            if (rows.Length > 0) {
                double[][] sources = new double[rows.Length][];
                for (int i = 0; i < rows.Length; i++) {
                    string text;
                    package.Parameters[rows[i]].GetValue(out text);
                    sources[i] = ScriptParameter.ParseList(text);
                    if (sources[i] == null) {
                        throw new FormatException(text);
                    }
                }
                secondary.Sources = sources;
            }
            ScriptParameter.Unpack(package, "Measurement.Secondary.Compliance", 0, null, v => secondary.Compliance = v);

            // Bias items are bound to CONST rows by position. Items beyond the CONST rows keep
            // their unit, and items that are not SmuIvBiasSetup are skipped entirely, including
            // their source and compliance.
            count = package.Parameters.IndicesOf("Measurement.Bias.Source").Length;
            Resize(bias.Sequence, count, () => bias.Sequence.Add(context, SmuDescriptor.CreateVirtual()));
            for (int i = 0; i < count; i++) {
                SmuIvBiasSetup item = bias.Sequence[i] as SmuIvBiasSetup;
                if (item != null) {
                    if (i < consts.Count) {
                        item.Bias.SmuDscr = consts[i].Unit;
                    }
                    ScriptParameter.Unpack(package, "Measurement.Bias.Source", i, null, v => item.Bias.Source = v);
                    ScriptParameter.Unpack(package, "Measurement.Bias.Compliance", i, null, v => item.Bias.Compliance = v);
                }
            }

            timing.Unpack(package);
            hrAdc.Unpack(package);
            ScriptParameter.UnpackHsAdc(package, hsAdcAuto, hsAdcManual, hsAdcPlc);

            // The monitor count follows the packed unit entries. Each text is translated before
            // use, and a unit changes only when the translated text is a name that
            // SmuDescriptor.FromName accepts.
            int[] units = package.Parameters.IndicesOf("Measurement.Monitor.Unit");
            Resize(monitor.Sequence, units.Length, () => monitor.Sequence.Add(context, SmuDescriptor.CreateVirtual()));
            for (int i = 0; i < units.Length; i++) {
                SmuIvMonitorSetup unit = monitor.Sequence[i] as SmuIvMonitorSetup;
                string text;
                package.Parameters[units[i]].GetValue(out text);
                text = translations["Measurement.Monitor.Unit"].Translate(text);
                // A unit still given by a script is left to the channel assignment.
                if (unit != null && text != null && IsUnitName(text)) {
                    unit.SmuDscr = SmuDescriptor.FromName(text);
                }
            }
        }

        /// <summary>
        /// Surplus items are removed from the end, so the leading items keep their state. The add
        /// delegate must raise Count by one each call, or the second loop never ends.
        /// </summary>
        private static void Resize(SetupSequence sequence, int count, Action add)
        {
            while (sequence.Count > count) {
                sequence.RemoveAt(sequence.Count - 1);
            }
            while (sequence.Count < count) {
                add();
            }
        }

        /// <summary>
        /// Any exception other than ArgumentException from FromName propagates instead of returning
        /// false.
        /// </summary>
        private static bool IsUnitName(string text)
        {
            try {
                SmuDescriptor.FromName(text);
                return true;
            } catch (ArgumentException) {
                return false;
            }
        }
    }
}
