/*
 * Gives the monitor-setup provider set one SmuIvMonitorScriptProvider, kept in a static array that
 * the static constructor fills once and GetProviders returns to every instance.
 */
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    public class ChannelUnitMonitorScriptProviderSet : ChannelUnitMonitorSetupProviderSet
    {
        static readonly ChannelUnitMonitorSetupProvider[] scriptProviders;

        #region ChannelUnitMonitorSetupProviderSet Members (Overrides)

        protected override ChannelUnitMonitorSetupProvider[] GetProviders()
        {
            return scriptProviders;
        }
        #endregion
    
        static ChannelUnitMonitorScriptProviderSet()
        {
            scriptProviders = new ChannelUnitMonitorSetupProvider[] {
                new SmuIvMonitorScriptProvider()
            };
        }
    }
}
