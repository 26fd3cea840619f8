/*
 * Provides a monitor setup sequence whose base is built with a
 * ChannelUnitMonitorScriptProviderSet, in both the empty and the array-based constructors. Clone
 * copies it through the protected copy constructor, and the explicit interface indexer exposes
 * each element as an IChannelUnitMonitorScript.
 */
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.DataModels;
using Agilent.B1500.Scripting;


namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
	public class MonitorScriptSequence : MonitorSetupSequence, IMonitorScriptSequence
	{
		public MonitorScriptSequence()
			: base(new ChannelUnitMonitorScriptProviderSet())
		{
		}


		public MonitorScriptSequence(ChannelUnitMonitorSetup[] setups)
			: base(setups, new ChannelUnitMonitorScriptProviderSet())
		{
		}


		protected MonitorScriptSequence(MonitorScriptSequence x)
			: base(x)
		{
		}


		public override object Clone()
		{
			return new MonitorScriptSequence(this);
		}


		IChannelUnitMonitorScript IMonitorScriptSequence.this[int index] {
			// Casts the base element; any element that is not an IChannelUnitMonitorScript makes
			// this indexer throw InvalidCastException.
			get { return (IChannelUnitMonitorScript)base[index]; }
		}
	}
}
