/*
 * Gives the port-setup provider set one SmuPortScriptProvider, kept in a static array that the
 * static constructor fills once and GetProviders returns to every instance.
 */
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    public class ChannelUnitPortScriptProviderSet : ChannelUnitPortSetupProviderSet
    {
        static readonly ChannelUnitPortSetupProvider[] scriptProviders;

        #region ChannelUnitPortSetupProviderSet Members (Overrides)

        protected override ChannelUnitPortSetupProvider[] GetProviders()
        {
            return scriptProviders;
        }
        #endregion
    
        static ChannelUnitPortScriptProviderSet()
        {
            scriptProviders = new ChannelUnitPortSetupProvider[] {
                new SmuPortScriptProvider()
            };
        }
    }
}
