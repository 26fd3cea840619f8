/*
 * Script-form I/V sweep function on top of IvSweepSetupFunctionBase: a primary staircase sweep
 * with a synchronous partner, a secondary sweep, bias and monitor sequences, timing, ADC parts and
 * a channel table. ApplyChannels turns the table into sweep roles, biases and monitors; the
 * constructor, CreateMinimum and Preset each replace the table and then call it. Evaluate resolves
 * scripts, while Pack and Unpack exchange values as named, indexed parameters; Unpack rebuilds the
 * bias and monitor sequences from scratch. The public *IO properties and Binding give
 * XmlSerializer a saved form for the parts marked XmlIgnore.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// I/V sweep function whose parts are script variants; it also holds its channel table.
    /// </summary>
    [XmlRoot("IvSweepScriptFunction", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class IvSweepScriptFunction : IvSweepSetupFunctionBase, IIvSweepScriptFunction
    {
        // Holds the function bound to a test setup; XmlSerializer saves and loads it through Function.
        public class Binding
        {
            /// <summary>
            /// Bound and Function return the same reference. Bound carries XmlIgnore, so the
            /// function is written only once, under Function.
            /// </summary>
            private IvSweepScriptFunction bound;

            /// <summary>
            /// XmlSerializer needs this parameterless path. It starts from a function made with the
            /// global context, and the Function setter then replaces it when a saved one is read.
            /// </summary>
            public Binding()
                : this(new IvSweepScriptFunction())
            {
            }

            public Binding(IvSweepScriptFunction function)
            {
                Function = function;
            }

            [XmlIgnore]
            public IvSweepScriptFunction Bound
            {
                get { return bound; }
            }

            public IvSweepScriptFunction Function
            {
                get { return bound; }
                set
                {
                    // A null value is rejected, so Bound is never null after construction.
                    Throw.ForNull(value);
                    bound = value;
                }
            }
        }

        /// <summary>
        /// The stored context serves as Preset's fallback when it is given null, and as the context
        /// for the bias and monitor items that Unpack creates.
        /// </summary>
        private readonly ISetupContext context;
        private IvSweepTimingScript timing;
        private HrAdcScript hrAdc;
        private HsAdcAutoAveragingScript hsAdcAuto;
        private HsAdcManualAveragingScript hsAdcManual;
        private HsAdcPlcAveragingScript hsAdcPlc;
        private IvSweepMonitorSetup monitor;
        /// <summary>
        /// The initializer gives the copy constructor an empty list to fill, since that constructor
        /// never assigns channels itself.
        /// </summary>
        private List<ChannelUnitDefinition> channels = new List<ChannelUnitDefinition>();

        /// <summary>
        /// XmlSerializer uses this constructor; the *IO setters then overwrite the parts it builds.
        /// </summary>
        public IvSweepScriptFunction()
            : this(Setup.GlobalContext)
        {
        }

        public IvSweepScriptFunction(ISetupContext context)
            : base(new IvSweepSourceSetup(new PrimaryIvSweepSetup(new SmuPrimaryISweepScript()), new SecondaryIvSweepSetup()),
                   new IvSweepBiasSetup(new BiasScriptSequence()))
        {
            Throw.ForNull(context);
            this.context = context;
            timing = new IvSweepTimingScript();
            hrAdc = new HrAdcScript();
            hsAdcAuto = new HsAdcAutoAveragingScript();
            hsAdcManual = new HsAdcManualAveragingScript();
            hsAdcPlc = new HsAdcPlcAveragingScript();
            monitor = new IvSweepMonitorSetup(new MonitorScriptSequence());
            // The default table includes a constant row. ApplyChannels must follow any change to
            // the table, because nothing else moves table rows into the sweeps, biases and
            // monitors.
            SetDefaultChannels(true);
            ApplyChannels(context);
        }

        protected IvSweepScriptFunction(IvSweepScriptFunction x)
            : base(x)
        {
            // The context reference is shared with x, not cloned; only the parts and table rows
            // are copied through Clone.
            context = x.context;
            timing = (IvSweepTimingScript)x.timing.Clone();
            hrAdc = (HrAdcScript)x.hrAdc.Clone();
            hsAdcAuto = (HsAdcAutoAveragingScript)x.hsAdcAuto.Clone();
            hsAdcManual = (HsAdcManualAveragingScript)x.hsAdcManual.Clone();
            hsAdcPlc = (HsAdcPlcAveragingScript)x.hsAdcPlc.Clone();
            monitor = (IvSweepMonitorSetup)x.monitor.Clone();
            foreach (ChannelUnitDefinition channel in x.channels) {
                channels.Add((ChannelUnitDefinition)channel.Clone());
            }
        }

        // The smallest valid function: one VAR1 channel and no constants.
        public static IvSweepScriptFunction CreateMinimum(ISetupContext context)
        {
            IvSweepScriptFunction function = new IvSweepScriptFunction(context);
            // The table is swapped for one without the constant row and applied again, so the
            // sweeps, biases and monitors match the smaller table.
            function.SetDefaultChannels(false);
            function.ApplyChannels(context);
            return function;
        }

        // Parts; the host-typed ones (Sweep, Bias, Monitor) are saved through the mirrors below.
        [XmlIgnore]
        public SmuPrimaryISweepScript PrimarySweep
        {
            // The cast holds because the constructor installs a SmuPrimaryISweepScript as the
            // primary sweep.
            get { return (SmuPrimaryISweepScript)Sweep.Primary.Sweep; }
        }

        [XmlIgnore]
        public IvSweepMonitorSetup Monitor
        {
            get { return monitor; }
        }

        /// <summary>
        /// This property is internal, so XmlSerializer skips it even without XmlIgnore; the table
        /// is saved through ChannelsIO.
        /// </summary>
        internal List<ChannelUnitDefinition> Channels
        {
            get { return channels; }
        }

        /// <summary>
        /// The getter returns a new array, so changing that array leaves the table as it was. A
        /// null value becomes an empty table. Setting this property does not call ApplyChannels.
        /// </summary>
        public ChannelUnitDefinition[] ChannelsIO
        {
            get { return channels.ToArray(); }
            set { channels = new List<ChannelUnitDefinition>(value ?? new ChannelUnitDefinition[0]); }
        }

        public SmuPrimaryISweepScript PrimaryIO
        {
            get { return PrimarySweep; }
            set { Sweep.Primary.Sweep = Verify.NotNull(value); }
        }

        // Text, since the enums of the primary, secondary and bias setups share the XML name SetupSwitch.
        public string PrimaryEffectiveIO
        {
            get { return Sweep.Primary.Effective.ToString(); }
            // Enum.Parse matches names case-sensitively and throws ArgumentException for a name
            // that is not defined.
            set { Sweep.Primary.Effective = (PrimaryIvSweepSetup.SetupSwitch)Enum.Parse(typeof(PrimaryIvSweepSetup.SetupSwitch), value); }
        }

        public SmuSecondarySweepSetup SecondaryIO
        {
            get { return Sweep.Secondary.Sweep; }
            set { Sweep.Secondary.Sweep = Verify.NotNull(value); }
        }

        public string SecondaryEffectiveIO
        {
            get { return Sweep.Secondary.Effective.ToString(); }
            set { Sweep.Secondary.Effective = (SecondaryIvSweepSetup.SetupSwitch)Enum.Parse(typeof(SecondaryIvSweepSetup.SetupSwitch), value); }
        }

        public string IndexNameIO
        {
            get { return Sweep.IndexName; }
            set { Sweep.IndexName = value; }
        }

        /// <summary>
        /// XmlArrayItem declares SmuIvBiasScript as the element type, so XmlSerializer can write
        /// those items through the base-typed array; MonitorIO does the same for
        /// SmuIvMonitorScript.
        /// </summary>
        [XmlArrayItem(typeof(SmuIvBiasScript))]
        public ChannelUnitBiasSetup[] BiasIO
        {
            get { return Bias.Sequence.SetupSequenceIO; }
            set { Bias.Sequence.SetupSequenceIO = value; }
        }

        public IvSweepTimingScript Timing
        {
            get { return timing; }
            set { timing = Verify.NotNull(value); }
        }

        public HrAdcScript HrAdc
        {
            get { return hrAdc; }
            set { hrAdc = Verify.NotNull(value); }
        }

        public HsAdcAutoAveragingScript HsAdcAuto
        {
            get { return hsAdcAuto; }
            set { hsAdcAuto = Verify.NotNull(value); }
        }

        public HsAdcManualAveragingScript HsAdcManual
        {
            get { return hsAdcManual; }
            set { hsAdcManual = Verify.NotNull(value); }
        }

        public HsAdcPlcAveragingScript HsAdcPlc
        {
            get { return hsAdcPlc; }
            set { hsAdcPlc = Verify.NotNull(value); }
        }

        [XmlArrayItem(typeof(SmuIvMonitorScript))]
        public ChannelUnitMonitorSetup[] MonitorIO
        {
            get { return monitor.Sequence.SetupSequenceIO; }
            set { monitor.Sequence.SetupSequenceIO = value; }
        }

        public string TimeStampNameIO
        {
            get { return monitor.TimeStampName; }
            set { monitor.TimeStampName = value; }
        }

        public override object Clone()
        {
            return new IvSweepScriptFunction(this);
        }

        // Every part back to its defaults (scripts dropped) and the default channel table.
        public override void Preset(ISetupContext context)
        {
            // Sweep.Preset resets both the primary and secondary sweeps. The table is replaced and
            // applied last, so the cleared bias and monitor sequences are rebuilt from the default
            // rows.
            Sweep.Preset();
            timing.Preset();
            hrAdc.Preset();
            hsAdcAuto.Preset();
            hsAdcManual.Preset();
            hsAdcPlc.Preset();
            Bias.Sequence.Clear();
            monitor.Sequence.Clear();
            SetDefaultChannels(true);
            // A null context falls back to the one stored at construction.
            ApplyChannels(context ?? this.context);
        }

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            // Only the primary sweep, timing and ADCs are evaluated; the secondary sweep, bias and
            // monitor items keep their current values.
            PrimarySweep.Evaluate(context);
            timing.Evaluate(context);
            hrAdc.Evaluate(context);
            hsAdcAuto.Evaluate(context);
            hsAdcManual.Evaluate(context);
            hsAdcPlc.Evaluate(context);
        }

        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            SmuPrimaryISweepScript primary = PrimarySweep;
            primary.Pack(package);
            // The synchronous parameters are written only when the synchronous sweep is disabled,
            // the same condition under which Unpack reads them.
            if (!primary.Synchronous.Enabled) {
                primary.Synchronous.Pack(package);
            }

            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            package.AddParameter("Measurement.Secondary.Start", 0, secondary.Start.Value);
            package.AddParameter("Measurement.Secondary.Stop", 0, secondary.Stop.Value);
            package.AddParameter("Measurement.Secondary.Step", 0, secondary.StepWidth.Value);
            package.AddParameter("Measurement.Secondary.Compliance", 0, secondary.Compliance.Value);
            package.AddParameter("Measurement.Secondary.PowerCompliance", 0, secondary.PowerCompliance.Value);

            // Each bias is written under its sequence position, with its unit name, source mode
            // name, source and compliance. Non-SMU items leave a gap in the indices.
            for (int i = 0; i < Bias.Sequence.Count; ++i) {
                SmuIvBiasSetup bias = Bias.Sequence[i] as SmuIvBiasSetup;
                if (bias != null) {
                    package.AddParameter("Measurement.Bias.Unit", i, bias.Bias.SmuDscr.Name);
                    package.AddParameter("Measurement.Bias.SourceMode", i, bias.Bias.SourceMode.Name);
                    package.AddParameter("Measurement.Bias.Source", i, bias.Bias.Source.Value);
                    package.AddParameter("Measurement.Bias.Compliance", i, bias.Bias.Compliance.Value);
                }
            }

            timing.Pack(package);
            hrAdc.Pack(package);
            ScriptParameter.PackHsAdc(package, hsAdcAuto, hsAdcManual, hsAdcPlc);

            for (int i = 0; i < monitor.Sequence.Count; ++i) {
                SmuIvMonitorSetup item = monitor.Sequence[i] as SmuIvMonitorSetup;
                if (item != null) {
                    package.AddParameter("Measurement.Monitor.Unit", i, item.SmuDscr.Name);
                    package.AddParameter("Measurement.Monitor.VName", i, item.VName);
                    package.AddParameter("Measurement.Monitor.IName", i, item.IName);
                }
            }
        }

        // Reads every part; bias and monitor units go through their translations.
        public void Unpack(IParameterPack package, TranslationSet translations)
        {
            Throw.ForNull(package);
            Throw.ForNull(translations);
            SmuPrimaryISweepScript primary = PrimarySweep;
            primary.Unpack(package);
            if (!primary.Synchronous.Enabled) {
                // The synchronous sweep is enabled by the channels only after this, so read it anyway.
                primary.Synchronous.Unpack(package);
            }

            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            ScriptParameter.Unpack(package, "Measurement.Secondary.Start", 0, null, v => secondary.Start = v);
            ScriptParameter.Unpack(package, "Measurement.Secondary.Stop", 0, null, v => secondary.Stop = v);
            ScriptParameter.Unpack(package, "Measurement.Secondary.Step", 0, null, v => secondary.StepWidth = v);
            ScriptParameter.Unpack(package, "Measurement.Secondary.Compliance", 0, null, v => secondary.Compliance = v);
            ScriptParameter.Unpack(package, "Measurement.Secondary.PowerCompliance", 0, null, v => secondary.PowerCompliance = v);

            // Bias units are translated through the "Measurement.Port.Unit" entry, not a
            // bias-specific one.
            Translation units = translations["Measurement.Port.Unit"];
            // The sequence is rebuilt from scratch, so the number of biases equals the number of
            // packed unit entries.
            Bias.Sequence.Clear();
            foreach (int position in package.Parameters.IndicesOf("Measurement.Bias.Unit")) {
                // Each entry's own Index, not its position in the list, keys the mode, source and
                // compliance that belong to it.
                int index = package.Parameters[position].Index;
                SmuIvBiasSetup bias = (SmuIvBiasSetup)Bias.Sequence.Add(context, ReadUnit(package, "Measurement.Bias.Unit", index, units));
                string mode;
                package.Parameters["Measurement.Bias.SourceMode", index].GetValue(out mode);
                // An unknown or missing mode leaves the new item's default source mode in place.
                IDescriptor found = mode == null ? null : BiasSourceMode.FindInSet(mode);
                if (found != null) {
                    bias.Bias.SourceMode = found;
                }
                ScriptParameter.Unpack(package, "Measurement.Bias.Source", index, null, v => bias.Bias.Source = v);
                ScriptParameter.Unpack(package, "Measurement.Bias.Compliance", index, null, v => bias.Bias.Compliance = v);
            }

            timing.Unpack(package);
            hrAdc.Unpack(package);
            ScriptParameter.UnpackHsAdc(package, hsAdcAuto, hsAdcManual, hsAdcPlc);

            units = translations["Measurement.Monitor.Unit"];
            monitor.Sequence.Clear();
            // Monitors are rebuilt the same way. Both names are copied as read, so an entry with
            // no name gives the item whatever GetValue returned.
            foreach (int position in package.Parameters.IndicesOf("Measurement.Monitor.Unit")) {
                int index = package.Parameters[position].Index;
                SmuIvMonitorSetup item = (SmuIvMonitorSetup)monitor.Sequence.Add(context, ReadUnit(package, "Measurement.Monitor.Unit", index, units));
                string name;
                package.Parameters["Measurement.Monitor.VName", index].GetValue(out name);
                item.VName = name;
                package.Parameters["Measurement.Monitor.IName", index].GetValue(out name);
                item.IName = name;
            }
        }

        // Writes the channel table into the sweeps, biases and monitors. Biases and monitors are
        // kept for units still in the table (by unit, else by position) and created for new ones.
        internal void ApplyChannels(ISetupContext context)
        {
            // The synchronous and secondary sweeps are switched off first, so only the table's
            // VAR1P and VAR2 rows turn them back on.
            SmuPrimaryISweepScript primary = PrimarySweep;
            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            primary.Synchronous.Enabled = false;
            secondary.Enabled = false;
            // The old items are captured before the sequences are cleared, so ApplyToBias and
            // ApplyToMonitor can reuse the items of units still in the table.
            ChannelUnitBiasSetup[] oldBiases = Bias.Sequence.SetupSequenceIO;
            ChannelUnitMonitorSetup[] oldMonitors = monitor.Sequence.SetupSequenceIO;
            Bias.Sequence.Clear();
            monitor.Sequence.Clear();

            foreach (ChannelUnitDefinition channel in channels) {
                SmuDescriptor unit = channel.Unit;
                bool v = channel.Mode == ChannelUnitDefinition.ChannelMode.V;
                switch (channel.Function) {
                    // Each VAR1 row overwrites the primary sweep's unit, name and switch, so with
                    // two VAR1 rows the later one wins. V mode selects SV, any other mode selects
                    // SI.
                    case ChannelUnitDefinition.ChannelFunction.VAR1:
                        primary.SmuDscr = unit;
                        primary.DatumName = channel.DatumName;
                        Sweep.Primary.Effective = v ? PrimaryIvSweepSetup.SetupSwitch.SV : PrimaryIvSweepSetup.SetupSwitch.SI;
                        break;
                    case ChannelUnitDefinition.ChannelFunction.VAR1P:
                        primary.Synchronous.Enabled = true;
                        primary.Synchronous.SmuDscr = unit;
                        primary.Synchronous.DatumName = channel.DatumName;
                        break;
                    case ChannelUnitDefinition.ChannelFunction.VAR2:
                        secondary.Enabled = true;
                        secondary.SmuDscr = unit;
                        secondary.DatumName = channel.DatumName;
                        Sweep.Secondary.Effective = v ? SecondaryIvSweepSetup.SetupSwitch.SV : SecondaryIvSweepSetup.SetupSwitch.SI;
                        break;
                    // CONST and every other function not listed above go to the bias sequence.
                    default:
                        channel.ApplyToBias(Bias.Sequence, oldBiases, channels, context);
                        break;
                }
                // Every row gets a monitor entry, whatever its function.
                channel.ApplyToMonitor(monitor.Sequence, oldMonitors, channels, context);
            }
        }

        // Sweep, bias and monitor names, then the optional time stamp and index columns.
        protected override void CollectDatumNames(IList<string> names)
        {
            // The base names come first, then the monitor names, then the time stamp and the
            // index. This order differs from the list sweep, which puts the index before the time
            // stamp.
            base.CollectDatumNames(names);
            ChannelUnitDefinition.CollectMonitorNames(monitor.Sequence, names);
            names.Add(monitor.TimeStampName);
            names.Add(Sweep.IndexName);
        }

        /// <summary>
        /// Only the table is replaced; callers must call ApplyChannels afterwards.
        /// </summary>
        private void SetDefaultChannels(bool withConstant)
        {
            channels = ChannelUnitDefinition.CreateDefaultTable(withConstant);
        }

        private SmuDescriptor ReadUnit(IParameterPack package, string name, int index, Translation translation)
        {
            string text;
            package.Parameters[name, index].GetValue(out text);
            try {
                // The text is translated before parsing. An ArgumentException from the parse gives
                // a virtual descriptor, while other exception types propagate.
                return SmuDescriptor.Parse(translation.Translate(text));
            } catch (ArgumentException) {
                // A unit named by a script is known only after evaluation.
                return SmuDescriptor.CreateVirtual();
            }
        }
    }
}
