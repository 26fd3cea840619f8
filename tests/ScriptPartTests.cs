/*
 * Tests single script parts on their own: an HR ADC script whose mode script decides which
 * integration time its coefficient script evaluates into, a primary current sweep script that
 * recomputes points from scripted start and stop, a port script that swaps its unit while keeping
 * the data names, and the SmuOutputModeFilter that prunes SMU sets by output mode.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Xunit;

namespace LormeTix.Tests
{
    public class ScriptPartTests
    {
        [Fact]
        public void HrAdcModeScriptMovesCoefficientScriptToTheNewIntegrationTime()
        {
            HrAdcScript adc = new HrAdcScript();
            adc.IntegTime.CoeffScript = "n";
            adc.ModeScript = "m";
            ScriptContext context = new ScriptContext();
            context.Define("m", "PLC");
            context.Define("n", 5.0);

            adc.Evaluate(context);

            // After the mode evaluates to PLC, the coefficient script set on IntegTime sits on the
            // PLC time and evaluates to 5.0, and the mode script itself is kept.
            Assert.Equal("PLC", adc.Mode.Name);
            Assert.Equal("n", adc.Plc.CoeffScript);
            Assert.Equal(5.0, adc.Plc.Coeff.Value);
            Assert.Equal("m", adc.ModeScript);

            context.Define("m", "FAST");
            Assert.Throws<HrAdcIntegModeOutOfOptionsException>(() => adc.Evaluate(context));
            context.Define("m", 1.0);
            // An unknown mode name and a number where a string is needed fail with different
            // exceptions.
            Assert.Throws<NonStringScriptException>(() => adc.Evaluate(context));
        }

        [Fact]
        public void PrimarySweepScriptsReapplyTheOldStepWidth()
        {
            SmuPrimaryISweepScript sweep = new SmuPrimaryISweepScript();
            sweep.StepWidth = new FullScaleQualifiedDouble(0.25);
            sweep.StartScript = "a";
            sweep.StopScript = "b";
            // Only step width is given, so step count reads NaN.
            Assert.True(double.IsNaN(sweep.StepCount.Value));

            ScriptContext context = new ScriptContext();
            context.Define("a", -1.0);
            context.Define("b", 1.0);
            sweep.Evaluate(context);

            Assert.Equal(-1.0, sweep.Start.Value);
            Assert.Equal(1.0, sweep.Stop.Value);
            Assert.Equal(0.25, sweep.StepWidth.Value);
            // From -1 to 1 in steps of 0.25 gives 2 / 0.25 + 1 = 9 samples; the old step width is
            // kept and step count stays NaN.
            Assert.Equal(9, sweep.SampleCount);
            Assert.True(double.IsNaN(sweep.StepCount.Value));

            sweep.ScaleScript = "'LOG99'";
            // A quoted string evaluates to text, which must name a known scale.
            Assert.Throws<SmuSweepScaleOutOfOptionsException>(() => sweep.Evaluate(context));
        }

        [Fact]
        public void PortUnitScriptKeepsTheInstrumentNames()
        {
            SmuDescriptor unit = SmuDescriptor.Parse("SMU1");
            unit.VName = "Vd";
            unit.IName = "Id";
            SmuPortScript port = new SmuPortScript();
            port.SmuDscr = unit;
            port.SmuDscrScript = " drain ";
            // The script is trimmed, and the unit stays SMU1 until evaluation.
            Assert.Equal("drain", port.SmuDscrScript);
            Assert.Equal("SMU1", port.SmuDscr.Name);

            ScriptContext context = new ScriptContext();
            context.Define("drain", SmuDescriptor.Parse("SMU3"));
            port.Evaluate(context);
            Assert.Equal("SMU3", port.SmuDscr.Name);
            Assert.Equal("Vd", port.SmuDscr.VName);
            Assert.Equal("Id", port.SmuDscr.IName);

            port.SmuDscrScript = "text";
            context.Define("text", "SMU2");
            // A string value is refused where a unit descriptor is needed.
            Assert.Throws<NonSmuDescriptorScriptException>(() => port.Evaluate(context));
            port.SmuDscrScript = "smu2";
            Assert.Null(port.SmuDscrScript);
            // "smu2" is taken as a unit name instead of a script: the script is cleared and the
            // unit becomes SMU2.
            Assert.Equal("SMU2", port.SmuDscr.Name);
        }

        [Fact]
        public void FilterKeepsSmusSupportingAnyListedMode()
        {
            SmuDescriptor full = SmuDescriptor.Parse("SMU1");
            SmuDescriptor voltageOnly = SmuDescriptor.Parse("SMU2");
            voltageOnly.Qualifier.OutputModes = new DescriptorSet(SmuOutputMode.V);
            SmuDescriptor pulseOnly = SmuDescriptor.Parse("SMU3");
            pulseOnly.Qualifier.OutputModes = new DescriptorSet(SmuOutputMode.VPULSE);
            SmuDescriptorSet smus = new SmuDescriptorSet(full, voltageOnly, pulseOnly);

            SmuDescriptorSet kept = SmuOutputModeFilter.Filter(smus, new DescriptorSet(SmuOutputMode.I, SmuOutputMode.VPULSE));

            // Filter returns the same set it was given, pruned to SMUs with at least one listed
            // mode: SMU1 with default modes and pulse-only SMU3 stay, voltage-only SMU2 goes.
            Assert.Same(smus, kept);
            Assert.Equal(2, kept.Count);
            Assert.Equal("SMU1", kept[0].Name);
            Assert.Equal("SMU3", kept[1].Name);
            // An empty mode list removes every SMU.
            Assert.Equal(0, SmuOutputModeFilter.Filter(kept, new DescriptorSet()).Count);
        }
    }
}
