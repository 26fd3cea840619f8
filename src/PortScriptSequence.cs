/*
 * Sequence of channel-unit port setups that is also exposed as a port script sequence. Both public
 * constructors hand the base a ChannelUnitPortScriptProviderSet, and the interface indexer casts
 * the stored items to the script interface.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix {

	using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

	using ServiceInterface = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

	public class PortScriptSequence : PortSetupSequence, ServiceInterface.IPortScriptSequence {

		public PortScriptSequence() :
		base(new ChannelUnitPortScriptProviderSet()) {
		}

		public PortScriptSequence(ChannelUnitPortSetup[] setups) :
		base(setups, new ChannelUnitPortScriptProviderSet()) {
		}

		protected PortScriptSequence(PortScriptSequence x) : 
		base(x) {
		}

		//---------- ICloneable members -------------------------------
		public override object Clone() {
			return new PortScriptSequence(this);
		}

		//---------- IPortScriptSequence members ----------------------
		ServiceInterface.IChannelUnitPortScript ServiceInterface.IPortScriptSequence.this[int index] {
			get {
				// Throws InvalidCastException if the item at this index is not an
				// IChannelUnitPortScript; a null item passes through as null.
				return (ServiceInterface.IChannelUnitPortScript) base[index];
			}
		}
	}
}
