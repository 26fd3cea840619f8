/*
 * Keeps the hold and delay times of an I/V sweep either as plain numbers or as script strings that
 * are evaluated later. Assigning a number through HoldTime or DelayTime clears the matching
 * script, while Evaluate writes a script's result through the base setter so the script is kept.
 * Pack writes a script when one is set and the number otherwise, and Unpack reads a parameter as a
 * script string first and falls back to a number. Evaluate must run with a context before a
 * script's value is reflected in HoldTime or DelayTime.
 */
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Transport;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;


namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
	[XmlRoot("IvSweepTimingScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")] 
	public class IvSweepTimingScript : IvSweepTimingSetup, IIvSweepTimingScript
	{
		// Backer fields
		private string holdTimeScript;
		/// <summary>
		/// A null script means the plain numeric value is in use.
		/// </summary>
		private string delayTimeScript;


		/// <summary>
		/// Starts with no scripts and a NullSetupContext for the base timing setup.
		/// </summary>
		public IvSweepTimingScript()
			: base(new NullSetupContext())
		{
			this.holdTimeScript = null;
			this.delayTimeScript = null;
		}


		protected IvSweepTimingScript(IvSweepTimingScript x)
			: base(x)
		{
			// Script strings are copied along with the base timing values.
			this.holdTimeScript = x.holdTimeScript;
			this.delayTimeScript = x.delayTimeScript;
		}


		// HoldTime property
		[XmlIgnore]
		public override IQualifiedDouble HoldTime
		{
			get { return base.HoldTime; }
			set
			{
				// Assigning a number clears the hold script, so Pack and Evaluate use that number
				// from now on.
				base.HoldTime = value;
				this.holdTimeScript = null;
			}
		}

		public string HoldTimeScript
		{
			get { return this.holdTimeScript; }
			set { this.holdTimeScript = value; }
		}


		// DelayTime property
		[XmlIgnore]
		public override IQualifiedDouble DelayTime
		{
			get { return base.DelayTime; }
			set
			{
				// Assigning a number clears the delay script, in the same way as for HoldTime.
				base.DelayTime = value;
				this.delayTimeScript = null;
			}
		}

		public string DelayTimeScript
		{
			get { return this.delayTimeScript; }
			set { this.delayTimeScript = value; }
		}


		// IVolatileObject interface
		public override object Clone()
		{
			return new IvSweepTimingScript(this);
		}


		// IScript.Evaluate method
		public void Evaluate(IScriptContext context)
		{
			Throw.ForNull(context);

			// Hold is evaluated before delay; a missing script leaves the current number as it is.
			this.EvaluateHoldTimeScript(context);
			this.EvaluateDelayTimeScript(context);
		}

		// IPackable methods
		public void Pack(IParameterPack package)
		{
			Throw.ForNull(package);

			// A non-null script wins over the number, so the parameter holds either the script
			// text or the current value.
			if (this.HoldTimeScript != null) {
				package.AddParameter("Measurement.Timing.Hold", 0, this.HoldTimeScript);
			}
			else {
				package.AddParameter("Measurement.Timing.Hold", 0, this.HoldTime.Value);
			}

			if (this.DelayTimeScript != null) {
				package.AddParameter("Measurement.Timing.Delay", 0, this.DelayTimeScript);
			}
			else {
				package.AddParameter("Measurement.Timing.Delay", 0, this.DelayTime.Value);
			}
		}

		public void Unpack(IParameterPack package)
		{
			Throw.ForNull(package);

			// A missing parameter leaves both the hold script and the numeric hold value
			// unchanged.
			Parameter parameter = package.Parameters["Measurement.Timing.Hold"];

			if (parameter != null) {

				string hold_of_script = null;
				// The value is read as a string first; a non-null result is kept as the script,
				// and the numeric hold time is left until Evaluate runs.
				parameter.GetValue(ref hold_of_script);

				if (hold_of_script != null) {
					this.HoldTimeScript = hold_of_script;
				}
				else {
					// Seeds the read with the current hold time before reading the number, then
					// stores it as a new qualified value.
					double value = this.HoldTime.Value;
					parameter.GetValue(ref value);
					// Going through the overridden setter clears any hold script left from before.
					this.HoldTime = new FullScaleQualifiedDouble(value);
				}
			}

			// The delay parameter follows the same script-first, then numeric rule as the hold
			// parameter.
			parameter = package.Parameters["Measurement.Timing.Delay"];

			if (parameter != null) {

				string delay_of_script = null;
				parameter.GetValue(ref delay_of_script);

				if (delay_of_script != null) {
					this.DelayTimeScript = delay_of_script;
				}
				else {
					double value = this.DelayTime.Value;
					parameter.GetValue(ref value);
					this.DelayTime = new FullScaleQualifiedDouble(value);
				}
			}
		}


		// For HoldTime
		private void EvaluateHoldTimeScript(IScriptContext context)
		{
			if (this.holdTimeScript == null) {
				return;				//	Nothing to do
			}

			try {
				// Writes through base.HoldTime so the override does not clear the script that
				// produced the value.
				base.HoldTime = context.EvaluateAsNumeric(this.holdTimeScript);
			}
			catch (NonNumericScriptException) {
				throw;
			}
		}


		// For DelayTime
		private void EvaluateDelayTimeScript(IScriptContext context)
		{
			if (this.delayTimeScript == null) {
				return;				//	Nothing to do
			}

			try {
				// Writes through base.DelayTime so the delay script is kept after evaluation.
				base.DelayTime = context.EvaluateAsNumeric(this.delayTimeScript);
			}
			catch (NonNumericScriptException) {
				throw;
			}
		}
	}
}
