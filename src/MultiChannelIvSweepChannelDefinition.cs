using System.Collections.Generic;

using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Channel table of the multi-channel I/V sweep (several VAR1, no VAR1'); rows live in the
    /// bound function.
    /// </summary>
    public class MultiChannelIvSweepChannelDefinition : ChannelDefinition, IMultiChannelIvSweepChannelDefinition
    {
        private readonly ISetupContext context;
        private MultiChannelIvSweepScriptFunction function;
        private MultiChannelIvSweepOptionalDataSymbolDefinition optDataSymDef;

        public MultiChannelIvSweepChannelDefinition(ISetupContext context, MultiChannelIvSweepScriptFunction function)
        {
            Throw.ForNull(context);
            Throw.ForNull(function);
            this.context = context;
            optDataSymDef = new MultiChannelIvSweepOptionalDataSymbolDefinition(function.Sweep, function.Monitor);
            Define(function);
            AssignChannels();
        }

        // The copy stays on x's function until it is defined on its own one.
        protected MultiChannelIvSweepChannelDefinition(MultiChannelIvSweepChannelDefinition x)
            : base(x)
        {
            context = x.context;
            function = x.function;
            optDataSymDef = (MultiChannelIvSweepOptionalDataSymbolDefinition)x.optDataSymDef.Clone();
        }

        protected override List<ChannelUnitDefinition> Channels
        {
            get { return function.Channels; }
        }

        protected override OptionalDataSymbolDefinitionBase OptionalDataSymbols
        {
            get { return optDataSymDef; }
        }

        // Index and time-stamp names, kept in the bound function's sweep and monitor.
        public MultiChannelIvSweepOptionalDataSymbolDefinition OptDataSymDef
        {
            get { return optDataSymDef; }
            set
            {
                Throw.ForNull(value);
                optDataSymDef = value;
                Define(function);
            }
        }

        public override object Clone()
        {
            return new MultiChannelIvSweepChannelDefinition(this);
        }

        public MultiChannelIvSweepChannelDefinition Define(MultiChannelIvSweepScriptFunction function)
        {
            Throw.ForNull(function);
            this.function = function;
            optDataSymDef.Associate(function.Sweep, function.Monitor);
            return this;
        }

        public override void AssignChannels()
        {
            VerifyChannels(true);
            ChannelUnitDefinition var1p = Channels.Find(c => c.Function == ChannelUnitDefinition.ChannelFunction.VAR1P);
            if (var1p != null) {
                throw new ChannelDefinitionException("Unit " + var1p.UnitIO + ": no VAR1' here, use several VAR1 channels.");
            }
            function.ApplyChannels();
        }

        // After an import: the (translated) port units into the rows, then assigned if complete.
        public void SyncPortScripts()
        {
            PortScriptSequence ports = function.Port.Sequence;
            for (int i = 0; i < Channels.Count && i < ports.Count; ++i) {
                SmuPortScript port = ports[i] as SmuPortScript;
                if (port != null) {
                    Channels[i].Unit = port.SmuDscr;
                    Channels[i].UnitScript = port.SmuDscrScript;
                }
            }
            try {
                AssignChannels();
            } catch (ChannelDefinitionException) {
            }
        }
    }

    /// <summary>
    /// Maps the unit names of an imported package onto the rows' units.
    /// </summary>
    public class MultiChannelIvSweepChannelUnitBypass : ChannelUnitBypass
    {
        public MultiChannelIvSweepChannelUnitBypass(MultiChannelIvSweepChannelDefinition definition)
            : base(definition)
        {
        }
    }
}
