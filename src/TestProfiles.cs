using Agilent.B1500.Test.Methods;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Test profile of the I/V sweep test, handed to its setup profile and plug-in provider.
    /// </summary>
    public class IvSweepTestProfile : TestProfile
    {
        public IvSweepTestProfile()
        {
        }
    }

    /// <summary>
    /// Test profile of the I/V list sweep test.
    /// </summary>
    public class IvListSweepTestProfile : TestProfile
    {
        public IvListSweepTestProfile()
        {
        }
    }

    /// <summary>
    /// Test profile of the multi-channel I/V sweep test.
    /// </summary>
    public class MultiChannelIvSweepTestProfile : TestProfile
    {
        public MultiChannelIvSweepTestProfile()
        {
        }
    }
}
