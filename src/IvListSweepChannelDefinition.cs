using System.Collections.Generic;

using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Channel table of the I/V list sweep. Several VAR1 rows are allowed, each a primary source
    /// list; VAR2 is the secondary list, CONST rows are biases and every row is monitored.
    /// </summary>
    public class IvListSweepChannelDefinition : ChannelDefinition, IIvListSweepChannelDefinition
    {
        private readonly ISetupContext context;
        private readonly IvListSweepOptionalDataSymbolDefinition optDataSymDef;
        private IvListSweepScriptFunction function;

        public IvListSweepChannelDefinition(ISetupContext context, IvListSweepScriptFunction function)
        {
            Throw.ForNull(context);
            this.context = context;
            optDataSymDef = new IvListSweepOptionalDataSymbolDefinition(function.Sweep, function.Monitor);
            Define(function);
            AssignChannels();
        }

        protected IvListSweepChannelDefinition(IvListSweepChannelDefinition x)
            : base(x)
        {
            context = x.context;
            optDataSymDef = (IvListSweepOptionalDataSymbolDefinition)x.optDataSymDef.Clone();
            function = x.function;
        }

        public override object Clone()
        {
            return new IvListSweepChannelDefinition(this);
        }

        public IvListSweepOptionalDataSymbolDefinition OptDataSymDef
        {
            get { return optDataSymDef; }
        }

        protected override List<ChannelUnitDefinition> Channels
        {
            get { return function.Channels; }
        }

        protected override OptionalDataSymbolDefinitionBase OptionalDataSymbols
        {
            get { return optDataSymDef; }
        }

        /// <summary>
        /// Binds the table of the function and links the optional data names to its sweep and
        /// monitor setups.
        /// </summary>
        public IvListSweepChannelDefinition Define(IvListSweepScriptFunction function)
        {
            Throw.ForNull(function);
            this.function = function;
            optDataSymDef.Associate(function.Sweep, function.Monitor);
            return this;
        }

        /// <summary>
        /// Writes the rows into the function: VAR1 rows into the primary lists (in row order),
        /// VAR2 into the secondary list (disabled when absent), CONST rows into the biases and
        /// every row into a monitor. A list sweep has no VAR1' channel.
        /// </summary>
        public override void AssignChannels()
        {
            VerifyChannels(true);
            List<ChannelUnitDefinition> var1 = new List<ChannelUnitDefinition>();
            List<ChannelUnitDefinition> consts = new List<ChannelUnitDefinition>();
            ChannelUnitDefinition var2 = null;
            foreach (ChannelUnitDefinition channel in Channels) {
                switch (channel.Function) {
                    case ChannelUnitDefinition.ChannelFunction.VAR1: var1.Add(channel); break;
                    case ChannelUnitDefinition.ChannelFunction.VAR2: var2 = channel; break;
                    case ChannelUnitDefinition.ChannelFunction.CONST: consts.Add(channel); break;
                    default: throw new ChannelDefinitionException("Unit " + channel.UnitIO + ": a list sweep has no VAR1' channel.");
                }
            }

            SmuIvListSweepScriptSequence primary = function.Primary.Sequence;
            object[] oldSources = primary.SetupSequenceIO;
            primary.Clear();
            foreach (ChannelUnitDefinition channel in var1) {
                SmuDescriptor unit = channel.Unit;
                SmuIvListSweepSetup source = ScriptParameter.Take<SmuIvListSweepSetup>(oldSources, primary.Count, unit, s => s.Sweep.SmuDscr, Channels, primary.Add);
                if (source == null) {
                    primary.Add(source = new SmuIvListSweepScript());
                }
                source.Sweep.SmuDscr = unit;
                source.Sweep.DatumName = channel.DatumName;
            }

            SmuSecondaryListSweepSetup secondary = function.Sweep.Secondary.Sweep;
            secondary.Enabled = var2 != null;
            if (var2 != null) {
                secondary.SmuDscr = var2.Unit;
                secondary.DatumName = var2.DatumName;
            }

            BiasSetupSequence biases = function.Bias.Sequence;
            object[] oldBiases = biases.SetupSequenceIO;
            biases.Clear();
            foreach (ChannelUnitDefinition channel in consts) {
                channel.ApplyToBias(biases, oldBiases, Channels, context);
            }

            MonitorSetupSequence monitors = function.Monitor.Sequence;
            object[] oldMonitors = monitors.SetupSequenceIO;
            monitors.Clear();
            foreach (ChannelUnitDefinition channel in Channels) {
                channel.ApplyToMonitor(monitors, oldMonitors, Channels, context);
            }
        }

        /// <summary>
        /// A list sweep has no port scripts; after an import the unpacked rows are written into
        /// the function so its setups name their units and data again. An incomplete table is
        /// left for the next assignment to report.
        /// </summary>
        public void SyncPortScripts()
        {
            try {
                AssignChannels();
            } catch (ChannelDefinitionException) {
            }
        }
    }

    /// <summary>
    /// Unit bypass of the I/V list sweep channel definition.
    /// </summary>
    public class IvListSweepChannelUnitBypass : ChannelUnitBypass
    {
        public IvListSweepChannelUnitBypass(IvListSweepChannelDefinition definition)
            : base(definition)
        {
        }
    }
}
