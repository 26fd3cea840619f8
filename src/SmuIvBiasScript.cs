/*
 * Script variants of the SMU constant-bias and monitor setups, and the providers that create them
 * for a unit. Each class only adds constructors and a Clone that returns its own type, so copies
 * keep the script variant. ApplyChannels in the sweep function creates bias and monitor items
 * through the channel rows; these providers supply the script variants of those items.
 */
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// SMU bias (constant) offered by ChannelUnitBiasScriptProviderSet and read by the summaries.
    /// </summary>
    [XmlRoot("SmuIvBiasScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class SmuIvBiasScript : SmuIvBiasSetup, IChannelUnitBiasScript
    {
        /// <summary>
        /// Parameterless constructor, used when the item is restored from XML.
        /// </summary>
        public SmuIvBiasScript()
        {
        }

        /// <summary>
        /// Builds the bias for one SMU unit in the given setup context.
        /// </summary>
        public SmuIvBiasScript(ISetupContext context, SmuDescriptor smu)
            : base(context, smu)
        {
        }

        protected SmuIvBiasScript(SmuIvBiasScript x)
            : base(x)
        {
        }

        public override object Clone()
        {
            // Returns a new SmuIvBiasScript, so a cloned bias sequence still holds script
            // variants.
            return new SmuIvBiasScript(this);
        }
    }

    public class SmuIvBiasScriptProvider : ChannelUnitBiasSetupProvider
    {
        /// <summary>
        /// Every bias this provider creates for a unit is the script variant.
        /// </summary>
        protected override ChannelUnitBiasSetup Create(ISetupContext context, SmuDescriptor smu)
        {
            return new SmuIvBiasScript(context, smu);
        }
    }

    /// <summary>
    /// SMU monitor offered by ChannelUnitMonitorScriptProviderSet.
    /// </summary>
    [XmlRoot("SmuIvMonitorScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class SmuIvMonitorScript : SmuIvMonitorSetup, IChannelUnitMonitorScript
    {
        public SmuIvMonitorScript()
        {
        }

        public SmuIvMonitorScript(ISetupContext context, SmuDescriptor smu)
            : base(context, smu)
        {
        }

        protected SmuIvMonitorScript(SmuIvMonitorScript x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SmuIvMonitorScript(this);
        }
    }

    public class SmuIvMonitorScriptProvider : ChannelUnitMonitorSetupProvider
    {
        /// <summary>
        /// Every monitor this provider creates for a unit is the script variant.
        /// </summary>
        protected override ChannelUnitMonitorSetup Create(ISetupContext context, SmuDescriptor smu)
        {
            return new SmuIvMonitorScript(context, smu);
        }
    }
}
