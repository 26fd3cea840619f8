/*
 * Turns an I/V sweep function into lines of setup summary text. The public Summarize walks the
 * primary sweep, the secondary sweep and the bias sequence in that order, and each overload
 * appends lines to the shared list. The output is one [VAR1] line, a [VAR1'] line when the
 * synchronous sweep is enabled, a [VAR2] line when the secondary sweep is enabled, and one
 * [CONSTANTS] line for each qualifying bias. Each line is a tag followed by "Key=Value" pairs
 * joined with ", ".
 */
using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.ObjectModels;


namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
	public class IvSweepTestSetupSummary : PrimitiveTestSetupSummary
	{
		public static IList<string> Summarize(IvSweepSetupFunctionBase function)
		{
			if (function == null) {
				// A null function is rejected with an ArgumentNullException that names no
				// parameter.
				throw new ArgumentNullException();
			}

			IList<string> summaries = new List<string>();

			// Primary Sweep Setup
			Summarize(summaries, function.Sweep.Primary);

			// Secondary Sweep Setup
			Summarize(summaries, function.Sweep.Secondary);

			// Constants
			Summarize(summaries, function.Bias.Sequence);

			return summaries;
		}

		private static void Summarize(IList<string> summaries, PrimaryIvSweepSetup primary)
		{
			// In SV mode the source is shown in voltage and the compliance in current; every other
			// mode swaps them to current and voltage.
			PhysicalUnit sourceUnit = primary.Effective == PrimaryIvSweepSetup.SetupSwitch.SV ? PhysicalUnit.Voltage : PhysicalUnit.Current;
			PhysicalUnit complianceUnit = primary.Effective == PrimaryIvSweepSetup.SetupSwitch.SV ? PhysicalUnit.Current : PhysicalUnit.Voltage;

			// Primary sweep
			SmuPrimarySweepSetup sweep = primary.Sweep;
			// Numeric source and compliance values are formatted with UnitPrefixConverter, and the
			// matching unit is appended after the number.
			string[] var1Summary = new string[] { 
				String.Format("Unit={0}", sweep.SmuDscr.Name),
				String.Format("Name={0}", sweep.DatumName),
				String.Format("Direction={0}", sweep.Locus.Name),
				String.Format("Linear/Log={0}", sweep.Scale.Name),
				String.Format("Start={0}{1}", UnitPrefixConverter.ConvertToString(sweep.Start), sourceUnit),
				String.Format("Stop={0}{1}", UnitPrefixConverter.ConvertToString(sweep.Stop), sourceUnit),
				String.Format("Step={0}{1}", UnitPrefixConverter.ConvertToString(sweep.StepWidth), sourceUnit),
				String.Format("No. of Steps={0}", sweep.StepCount.Value),
				String.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(sweep.Compliance), complianceUnit),
				String.Format("Pwr Comp={0}", sweep.PowerCompliance) 
			};
			summaries.Add("[VAR1] " + String.Join(", ", var1Summary));

			// Synchronous sweep
			SmuSynchronousSweepSetup synchronous = sweep.Synchronous;
			// The synchronous sweep line reuses the primary's source and compliance units, since
			// it follows the primary sweep.
			if (synchronous.Enabled) {
				string[] var1pSummary = new string[] { 
						String.Format("Unit={0}", synchronous.SmuDscr.Name),
						String.Format("Name={0}", synchronous.DatumName),
						String.Format("Offset={0}{1}", UnitPrefixConverter.ConvertToString(synchronous.Offset), sourceUnit),
						String.Format("Ratio={0}", synchronous.Ratio),
						String.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(synchronous.Compliance), complianceUnit),
						String.Format("Pwr Comp={0}", synchronous.PowerCompliance.Value)
				};
				summaries.Add("[VAR1'] " + String.Join(", ", var1pSummary));
			}
		}

		private static void Summarize(IList<string> summaries, SecondaryIvSweepSetup secondary)
		{
			// A disabled secondary sweep adds no line at all.
			if (!secondary.Sweep.Enabled) {
				return;
			}

			// The units are chosen the same way as for the primary: SV gives voltage source and
			// current compliance.
			PhysicalUnit sourceUnit = secondary.Effective == SecondaryIvSweepSetup.SetupSwitch.SV ? PhysicalUnit.Voltage : PhysicalUnit.Current;
			PhysicalUnit complianceUnit = secondary.Effective == SecondaryIvSweepSetup.SetupSwitch.SV ? PhysicalUnit.Current : PhysicalUnit.Voltage;

			SmuSecondarySweepSetup sweep = secondary.Sweep;
			string[] var2Summary = new string[] { 
				String.Format("Unit={0}", sweep.SmuDscr.Name),
				String.Format("Name={0}", sweep.DatumName),
				String.Format("Start={0}{1}", UnitPrefixConverter.ConvertToString(sweep.Start), sourceUnit),
				String.Format("Stop={0}{1}", UnitPrefixConverter.ConvertToString(sweep.Stop), sourceUnit),
				String.Format("Step={0}{1}", UnitPrefixConverter.ConvertToString(sweep.StepWidth), sourceUnit),
				String.Format("No. of Steps={0}", sweep.StepCount.Value),
				String.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(sweep.Compliance), complianceUnit),
				String.Format("Pwr Comp={0}", sweep.PowerCompliance) 
			};
			summaries.Add("[VAR2] " + String.Join(", ", var2Summary));
		}

		private static void Summarize(IList<string> summaries, BiasSetupSequence biases)
		{
			// Only entries that are SmuIvBiasScript and not Dependent produce a line; other entry
			// types and dependent biases are skipped.
			for (int i = 0; i < biases.Count; ++i) {

				SmuIvBiasScript constant = biases[i] as SmuIvBiasScript;

				if (constant != null && !constant.Dependent) {

					// Each bias picks its units from its own Effective switch, so constants with
					// different modes can show different units.
					PhysicalUnit sourceUnit = constant.Effective == SmuIvBiasSetup.SetupSwitch.SV ? PhysicalUnit.Voltage : PhysicalUnit.Current;
					PhysicalUnit complianceUnit = constant.Effective == SmuIvBiasSetup.SetupSwitch.SV ? PhysicalUnit.Current : PhysicalUnit.Voltage;

					SmuBiasSetup setup = constant.Bias;
					string[] constants = new string[]{
						String.Format("Unit={0}", setup.SmuDscr.Name),
						String.Format("Name={0}", setup.DatumName),
						String.Format("Source Mode={0}", setup.SourceMode.Name),
						String.Format("Source={0}{1}", UnitPrefixConverter.ConvertToString(setup.Source), sourceUnit),
						String.Format("Compliance={0}{1}", UnitPrefixConverter.ConvertToString(setup.Compliance), complianceUnit),
					};

					summaries.Add("[CONSTANTS] " + String.Join(", ", constants));
				}
			}
		}
	}
}
