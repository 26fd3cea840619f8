/*
 * Null-object HR ADC script: the mode script always reads as an empty string and ignores writes,
 * and the auto, manual and PLC integration-time scripts are all null.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix {

	using Agilent.B1500.Scripting;
	using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
	using ServiceInterface = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

	public class NullHrAdcScript : NullHrAdcSetup, ServiceInterface.IHrAdcScript {

		public NullHrAdcScript() {
		}

		public string ModeScript {
			get {
				return string.Empty;
			}
			// The assigned value is discarded, so a later read still returns the empty string.
			set {
			}
		}

		public ServiceInterface.IHrAdcAutoIntegTimeScript Auto {
			get {
				return null;
			}
		}

		public ServiceInterface.IHrAdcManualIntegTimeScript Manual {
			get {
				return null;
			}
		}

		public ServiceInterface.IHrAdcPlcIntegTimeScript Plc {
			get {
				return null;
			}
		}
	}
}
