using System.Collections.Generic;

using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Channel table of the I/V sweep test setup; its rows live in the function bound by Define.
    /// </summary>
    public class IvSweepChannelDefinition : ChannelDefinition, IIvSweepChannelDefinition
    {
        private readonly ISetupContext context;
        private IvSweepScriptFunction function;
        private OptionalDataSymbolDefinition optDataSymDef;

        public IvSweepChannelDefinition(ISetupContext context, IvSweepScriptFunction function)
        {
            Throw.ForNull(context);
            Throw.ForNull(function);
            this.context = context;
            optDataSymDef = new OptionalDataSymbolDefinition(function.Sweep, function.Monitor);
            Define(function);
            AssignChannels();
        }

        protected IvSweepChannelDefinition(IvSweepChannelDefinition x)
            : base(x)
        {
            // The copy stays on x's function until it is defined on its own one.
            context = x.context;
            function = x.function;
            optDataSymDef = (OptionalDataSymbolDefinition)x.optDataSymDef.Clone();
        }

        protected override List<ChannelUnitDefinition> Channels
        {
            get { return function.Channels; }
        }

        protected override OptionalDataSymbolDefinitionBase OptionalDataSymbols
        {
            get { return optDataSymDef; }
        }

        // Optional index and time-stamp names, kept in the bound function's sweep and monitor setups.
        public OptionalDataSymbolDefinition OptDataSymDef
        {
            get { return optDataSymDef; }
            set
            {
                Throw.ForNull(value);
                optDataSymDef = value;
                value.Associate(function.Sweep, function.Monitor);
            }
        }

        public override object Clone()
        {
            return new IvSweepChannelDefinition(this);
        }

        // Binds the table to the function and keeps the optional names in its setups.
        public IvSweepChannelDefinition Define(IvSweepScriptFunction function)
        {
            Throw.ForNull(function);
            this.function = function;
            optDataSymDef.Associate(function.Sweep, function.Monitor);
            return this;
        }

        // Checks the table, then writes its units and names into the function's setups.
        public override void AssignChannels()
        {
            VerifyChannels(false);
            function.ApplyChannels(context);
        }

        // After an import: brings the function's units and names in line with the imported rows
        // when the table is complete.
        public void SyncPortScripts()
        {
            try {
                AssignChannels();
            } catch (ChannelDefinitionException) {
            }
        }
    }

    /// <summary>
    /// Maps the unit names of an imported package onto the units of an I/V sweep channel table.
    /// </summary>
    public class IvSweepChannelUnitBypass : ChannelUnitBypass
    {
        public IvSweepChannelUnitBypass(IvSweepChannelDefinition definition)
            : base(definition)
        {
        }
    }
}
