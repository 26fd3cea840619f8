/*
 * Pairs a bias-setup sequence with a provider set that holds one SmuIvBiasScriptProvider, so
 * sequences built from scratch or from a setup array both use that script provider. The provider
 * array is static and built once by the static constructor, so every provider-set instance returns
 * the same array. Clone goes through the protected copy constructor.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    public class ChannelUnitBiasScriptProviderSet : ChannelUnitBiasSetupProviderSet
    {
        /// <summary>
        /// Shared by all instances and filled once before first use, so GetProviders never sees it
        /// unset.
        /// </summary>
        static readonly ChannelUnitBiasSetupProvider[] scriptProviders;

        #region ChannelUnitBiasProviderSet Members (Overrides)

        protected override ChannelUnitBiasSetupProvider[] GetProviders()
        {
            return scriptProviders;
        }
        #endregion
    
        static ChannelUnitBiasScriptProviderSet()
        {
            scriptProviders = new ChannelUnitBiasSetupProvider[] {
                new SmuIvBiasScriptProvider()
            };
        }
    }

    public class BiasScriptSequence : BiasSetupSequence, IBiasScriptSequence
    {
        #region Construction

        public BiasScriptSequence() : base(new ChannelUnitBiasScriptProviderSet())
        {
        }

        public BiasScriptSequence(ChannelUnitBiasSetup[] setups) : base (setups, new ChannelUnitBiasScriptProviderSet())
        {
        }

        protected BiasScriptSequence(BiasScriptSequence x) : base(x)
        {
        }
        #endregion

        #region ICloneable Members (Overrides)

        public override object Clone()
        {
            return new BiasScriptSequence(this);
        }
        #endregion

        #region IBiasScriptSequence Members

        IChannelUnitBiasScript IBiasScriptSequence.this[int index]
        {
            // The cast throws InvalidCastException if the base indexer returns a setup that does
            // not implement IChannelUnitBiasScript.
            get { return (IChannelUnitBiasScript)this[index]; }
        }
        #endregion
    }
}
