using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// One row of a channel definition: the unit (or a script naming it), the names of its voltage
    /// and current data, the forced quantity and the role of the channel in the sweep.
    /// </summary>
    [XmlRoot("ChannelUnitDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class ChannelUnitDefinition : ICloneable
    {
        public enum ChannelMode { V, I }

        public enum ChannelFunction { VAR1, VAR1P, VAR2, CONST }

        // The unit and its script live in a port script, which parses and evaluates them.
        private SmuPortScript port;
        private string vName;
        private string iName;
        private ChannelMode mode;
        private ChannelFunction function;

        public ChannelUnitDefinition()
            : this(SmuDescriptor.CreateVirtual(), string.Empty, string.Empty, ChannelMode.V, ChannelFunction.CONST)
        {
        }

        public ChannelUnitDefinition(SmuDescriptor unit, string vName, string iName, ChannelMode mode, ChannelFunction function)
        {
            this.port = new SmuPortScript(new NullSetupContext(), unit);
            this.vName = vName;
            this.iName = iName;
            this.mode = mode;
            this.function = function;
        }

        protected ChannelUnitDefinition(ChannelUnitDefinition x)
        {
            port = (SmuPortScript)x.port.Clone();
            vName = x.vName;
            iName = x.iName;
            mode = x.mode;
            function = x.function;
        }

        [XmlIgnore]
        public SmuDescriptor Unit
        {
            get { return port.SmuDscr; }
            set { port.SmuDscr = value; }
        }

        /// <summary>
        /// Unit text: text that names a unit sets the unit, any other text is kept as a script.
        /// </summary>
        [XmlIgnore]
        public string UnitScript
        {
            get { return port.SmuDscrScript; }
            set { port.SmuDscrScript = value; }
        }

        /// <summary>
        /// The unit as saved: its script when one is pending, otherwise its name (the virtual unit's
        /// name reads back as the virtual unit, not as a script).
        /// </summary>
        public string UnitIO
        {
            get { return port.SmuDscrScript ?? port.SmuDscr.ToString(); }
            set
            {
                SmuDescriptor none = SmuDescriptor.CreateVirtual();
                if (value == none.Name) {
                    port.SmuDscr = none;
                } else {
                    port.SmuDscrScript = value;
                }
            }
        }

        public string VName
        {
            get { return vName; }
            set { vName = value ?? string.Empty; }
        }

        public string IName
        {
            get { return iName; }
            set { iName = value ?? string.Empty; }
        }

        public ChannelMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public ChannelFunction Function
        {
            get { return function; }
            set { function = value; }
        }

        /// <summary>
        /// Name of the forced quantity: the voltage name in V mode, the current name in I mode.
        /// </summary>
        [XmlIgnore]
        public string DatumName
        {
            get { return mode == ChannelMode.V ? vName : iName; }
        }

        public object Clone()
        {
            return new ChannelUnitDefinition(this);
        }

        /// <summary>
        /// Table of a new function: VAR1 on SMU1 (V1/I1) and, with a constant, CONST on SMU2 (V2/I2).
        /// </summary>
        internal static List<ChannelUnitDefinition> CreateDefaultTable(bool withConstant)
        {
            List<ChannelUnitDefinition> channels = new List<ChannelUnitDefinition>();
            channels.Add(new ChannelUnitDefinition(SmuDescriptor.Parse("SMU1"), "V1", "I1", ChannelMode.V, ChannelFunction.VAR1));
            if (withConstant) {
                channels.Add(new ChannelUnitDefinition(SmuDescriptor.Parse("SMU2"), "V2", "I2", ChannelMode.V, ChannelFunction.CONST));
            }
            return channels;
        }

        public void Evaluate(IScriptContext context)
        {
            port.Evaluate(context);
        }

        /// <summary>
        /// Writes a constant row into the old bias kept for its unit (see ScriptParameter.Take) or
        /// a new one: unit, name and forced quantity.
        /// </summary>
        internal void ApplyToBias(BiasSetupSequence biases, object[] oldBiases, List<ChannelUnitDefinition> table, ISetupContext context)
        {
            SmuDescriptor unit = Unit;
            bool v = mode == ChannelMode.V;
            SmuIvBiasSetup bias = ScriptParameter.Take<SmuIvBiasSetup>(oldBiases, biases.Count, unit, b => b.Bias.SmuDscr, table, biases.Add)
                ?? (SmuIvBiasSetup)biases.Add(context, unit);
            bias.Bias.SmuDscr = unit;
            bias.Bias.DatumName = DatumName;
            bias.Effective = v ? SmuIvBiasSetup.SetupSwitch.SV : SmuIvBiasSetup.SetupSwitch.SI;
            bias.Bias.SourceMode = v ? BiasSourceMode.V : BiasSourceMode.I;
            bias.Dependent = false;
        }

        /// <summary>
        /// Writes the row into the old monitor kept for its unit or a new one: unit and V/I names.
        /// </summary>
        internal void ApplyToMonitor(MonitorSetupSequence monitors, object[] oldMonitors, List<ChannelUnitDefinition> table, ISetupContext context)
        {
            SmuDescriptor unit = Unit;
            SmuIvMonitorSetup monitor = ScriptParameter.Take<SmuIvMonitorSetup>(oldMonitors, monitors.Count, unit, m => m.SmuDscr, table, monitors.Add)
                ?? (SmuIvMonitorSetup)monitors.Add(context, unit);
            monitor.SmuDscr = unit;
            monitor.VName = vName;
            monitor.IName = iName;
        }

        /// <summary>
        /// The V and I names of the monitors that ApplyToMonitor wrote.
        /// </summary>
        internal static void CollectMonitorNames(MonitorSetupSequence monitors, IList<string> names)
        {
            for (int i = 0; i < monitors.Count; ++i) {
                SmuIvMonitorSetup monitor = monitors[i] as SmuIvMonitorSetup;
                if (monitor != null) {
                    names.Add(monitor.VName);
                    names.Add(monitor.IName);
                }
            }
        }

        public void Pack(IParameterPack package, int index)
        {
            package.AddParameter("Channel.Unit", index, UnitIO);
            package.AddParameter("Channel.VName", index, vName);
            package.AddParameter("Channel.IName", index, iName);
            package.AddParameter("Channel.Mode", index, mode.ToString());
            package.AddParameter("Channel.Function", index, function.ToString());
        }

        /// <summary>
        /// Reads the row packed at the index and returns the unit text as it was packed.
        /// </summary>
        public string Unpack(IParameterPack package, int index)
        {
            string unit = ReadString(package, "Channel.Unit", index);
            UnitIO = unit;
            VName = ReadString(package, "Channel.VName", index);
            IName = ReadString(package, "Channel.IName", index);
            mode = (ChannelMode)Enum.Parse(typeof(ChannelMode), ReadString(package, "Channel.Mode", index));
            function = (ChannelFunction)Enum.Parse(typeof(ChannelFunction), ReadString(package, "Channel.Function", index));
            return unit;
        }

        public void PoolResourceLabel(ResourceLabelTable labels)
        {
            labels.Add(Unit.Name);
            labels.Add(vName);
            labels.Add(iName);
        }

        private static string ReadString(IParameterPack package, string name, int index)
        {
            Parameter parameter = package.Parameters[name, index];
            string value = null;
            if (parameter != null) {
                parameter.GetValue(ref value);
            }
            if (value == null) {
                throw new ArgumentException(name);
            }
            return value;
        }
    }

    /// <summary>
    /// Channel table of a test setup. The rows belong to the function bound by Define, so a copy or
    /// a loaded function brings its own table; AssignChannels writes the rows into the function's
    /// setups.
    /// </summary>
    public abstract class ChannelDefinition : VolatileObject
    {
        // Packed unit text of the rows last unpacked, read by the unit bypass.
        private string[] packedUnits = new string[0];

        protected ChannelDefinition()
        {
        }

        protected ChannelDefinition(ChannelDefinition x)
        {
        }

        protected abstract List<ChannelUnitDefinition> Channels { get; }

        protected abstract OptionalDataSymbolDefinitionBase OptionalDataSymbols { get; }

        public int Count
        {
            get { return Channels.Count; }
        }

        public ChannelUnitDefinition this[int index]
        {
            get { return Channels[index]; }
        }

        public void Add(ChannelUnitDefinition channel)
        {
            Channels.Add(channel);
        }

        public abstract void AssignChannels();

        /// <summary>
        /// Evaluates the unit scripts, then assigns the channels.
        /// </summary>
        public void AssignChannels(IScriptContext context)
        {
            Throw.ForNull(context);
            foreach (ChannelUnitDefinition channel in Channels) {
                channel.Evaluate(context);
            }
            AssignChannels();
        }

        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            for (int i = 0; i < Channels.Count; ++i) {
                Channels[i].Pack(package, i);
            }
            OptionalDataSymbols.Pack(package);
        }

        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            int[] positions = package.Parameters.IndicesOf("Channel.Function");
            if (positions.Length == 0) {
                throw new ArgumentException("The package holds no channels.");
            }
            List<ChannelUnitDefinition> channels = new List<ChannelUnitDefinition>();
            string[] units = new string[positions.Length];
            for (int i = 0; i < positions.Length; ++i) {
                ChannelUnitDefinition channel = new ChannelUnitDefinition();
                units[i] = channel.Unpack(package, package.Parameters[positions[i]].Index);
                channels.Add(channel);
            }
            Channels.Clear();
            Channels.AddRange(channels);
            packedUnits = units;
            OptionalDataSymbols.Unpack(package);
        }

        /// <summary>
        /// Maps a unit name as packed onto the unit of the row it was packed with; other text is
        /// kept.
        /// </summary>
        internal string TranslateUnit(string packed)
        {
            for (int i = 0; i < packedUnits.Length && i < Channels.Count; ++i) {
                if (string.Equals(packedUnits[i], packed, StringComparison.OrdinalIgnoreCase)) {
                    return Channels[i].UnitIO;
                }
            }
            return packed;
        }

        internal void ForgetPackedUnits()
        {
            packedUnits = new string[0];
        }

        /// <summary>
        /// Checks the table: at least one VAR1 (only one unless several are allowed), at most one
        /// VAR1' and VAR2, distinct units, a name for each forced quantity, and distinct names
        /// among the rows' names and the optional index and time-stamp names.
        /// </summary>
        protected void VerifyChannels(bool severalVar1)
        {
            int var1 = 0, var1p = 0, var2 = 0;
            ChannelUnitDefinition.ChannelMode var1Mode = ChannelUnitDefinition.ChannelMode.V;
            ChannelUnitDefinition.ChannelMode var1pMode = var1Mode;
            List<string> units = new List<string>();
            List<string> names = new List<string>(OptionalDataSymbols.Verify());

            foreach (ChannelUnitDefinition channel in Channels) {
                switch (channel.Function) {
                    case ChannelUnitDefinition.ChannelFunction.VAR1: ++var1; var1Mode = channel.Mode; break;
                    case ChannelUnitDefinition.ChannelFunction.VAR1P: ++var1p; var1pMode = channel.Mode; break;
                    case ChannelUnitDefinition.ChannelFunction.VAR2: ++var2; break;
                }
                // A unit script counts by its evaluated unit, or by its text until it is evaluated.
                string unit = (channel.Unit.IsVirtual ? channel.UnitIO : channel.Unit.Name).ToUpperInvariant();
                if (units.Contains(unit)) {
                    throw new ChannelDefinitionException("Unit " + unit + " is defined twice.");
                }
                units.Add(unit);
                if (channel.DatumName.Length == 0) {
                    throw new ChannelDefinitionException("Unit " + channel.UnitIO + " has no name for its forced quantity.");
                }
                foreach (string name in new string[] { channel.VName, channel.IName }) {
                    if (name.Length > 0) {
                        if (names.Contains(name)) {
                            throw new DuplicateChannelDataNameException(name);
                        }
                        names.Add(name);
                    }
                }
            }
            if (var1 == 0 || (var1 > 1 && !severalVar1)) {
                throw new ChannelDefinitionException("Exactly " + (severalVar1 ? "one or more" : "one") + " VAR1 channel is needed.");
            }
            if (var1p > 1 || var2 > 1) {
                throw new ChannelDefinitionException("VAR1' and VAR2 may each be defined once.");
            }
            if (var1p == 1 && var1pMode != var1Mode) {
                throw new ChannelDefinitionException("VAR1' must force the quantity that VAR1 forces.");
            }
        }
    }

    /// <summary>
    /// While it lives, its translation maps unit names of an imported package onto the units of
    /// the channel definition that was unpacked from it.
    /// </summary>
    public abstract class ChannelUnitBypass : IDisposable
    {
        private readonly ChannelDefinition definition;
        private readonly Translation translation;

        protected ChannelUnitBypass(ChannelDefinition definition)
        {
            this.definition = definition;
            this.translation = new Translation(definition.TranslateUnit);
        }

        public Translation Translation
        {
            get { return translation; }
        }

        public void Dispose()
        {
            definition.ForgetPackedUnits();
        }
    }
}
