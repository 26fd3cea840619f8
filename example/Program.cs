/*
 * Runs three I/V test setups (sweep, list sweep, multi-channel sweep) through a full round trip
 * from the console. Start builds one script context from the built-in defaults followed by the
 * command-line name=value pairs, then calls Run once per provider. Run gets a fresh setup, applies
 * the write delegate, and prints through the read delegate at three points: after evaluation,
 * after export and import into a second fresh setup, and after XML save and load. It then pours
 * three synthetic rows into the loaded setup and prints every named vector. Any exception gives
 * exit code 1; a malformed argument gives 2.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Package = Agilent.B1500.Transport.PrimitiveTestSetup;

namespace LormeTix.Example
{
    /// <summary>
    /// Plays the host's part for each test setup: create through the provider, write scripts,
    /// evaluate against the command line's variables, export and import, save and load as XML,
    /// pour a short data chunk and print what came back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Exit codes are 0 when Start finishes, 2 when Start rejects an argument, and 1 when any
        /// exception escapes; that case prints one stderr line with only the exception's type name
        /// and message.
        /// </summary>
        public static int Main(string[] args)
        {
            try {
                return Start(args);
            } catch (Exception error) {
                Console.Error.WriteLine("error: " + error.GetType().Name + ": " + error.Message);
                return 1;
            }
        }

        /// <summary>
        /// Arguments are defined in order after the defaults, so every variable named in the
        /// scripts below already has a value when no arguments are given.
        /// </summary>
        private static int Start(string[] args)
        {
            ScriptContext context = new ScriptContext();
            // Each default goes through Define. Traced through it, 'PLC' becomes the text PLC,
            // list=0,0.5,1,2 becomes an array of four doubles, unit=SMU3 becomes an SMU descriptor
            // if SmuDescriptor.Parse accepts it (else plain text), and the rest become numbers.
            string[] defaults = { "vstart=0", "vstop=1", "step=0.25", "hold=0.01", "mode='PLC'", "coeff=4", "unit=SMU3", "list=0,0.5,1,2" };
            foreach (string argument in Concat(defaults, args)) {
                int split = argument.IndexOf('=');
                // A result of split <= 0 rejects both a missing '=' (IndexOf gives -1) and an
                // empty name such as "=5" (index 0). Only the first '=' splits, so the value part
                // may contain more of them.
                if (split <= 0) {
                    Console.Error.WriteLine("usage: name=value ...");
                    return 2;
                }
                Define(context, argument.Substring(0, split), argument.Substring(split + 1));
            }

            // The plain sweep setup gets a second channel row: a virtual SMU in V mode with the
            // CONST function. Row 1 of the table then takes the unit script "unit", so its unit
            // comes from that variable when the setup is evaluated.
            Run(new IvSweepTestSetupPluginProvider(), context, delegate(PrimitiveTestSetup s) {
                IvSweepTestSetup setup = (IvSweepTestSetup)s;
                ((IvSweepChannelDefinition)((IIvSweepTestSetup)setup).ChannelDefinition).Add(new ChannelUnitDefinition(
                    SmuDescriptor.CreateVirtual(), "V2", "I2", ChannelUnitDefinition.ChannelMode.V, ChannelUnitDefinition.ChannelFunction.CONST));
                ((IvSweepChannelDefinition)((IIvSweepTestSetup)setup).ChannelDefinition)[1].UnitScript = "unit";
                setup.Function.PrimarySweep.StartScript = "vstart";
                // With the defaults, vstop * 2 evaluates to 2, so the primary sweep runs from 0 to
                // 2 in steps of 0.25.
                setup.Function.PrimarySweep.StopScript = "vstop * 2";
                setup.Function.PrimarySweep.StepWidthScript = "step";
                setup.Function.Timing.HoldTimeScript = "hold";
                setup.Function.HrAdc.ModeScript = "mode";
                setup.Function.HrAdc.IntegTime.CoeffScript = "coeff";
            }, delegate(PrimitiveTestSetup s) {
                // The format uses InvariantCulture so decimals always print with '.'. The cast of
                // Bias.Sequence[0] needs the first bias item to be a SmuIvBiasScript; any other
                // type throws, and Main reports that exception.
                IvSweepScriptFunction f = ((IvSweepTestSetup)s).Function;
                return string.Format(CultureInfo.InvariantCulture, "start={0} stop={1} step={2} points={3} hold={4} adc={5}/{6} const={7} (scripts: {8}, {9})",
                    f.PrimarySweep.Start.Value, f.PrimarySweep.Stop.Value, f.PrimarySweep.StepWidth.Value, f.PrimarySweep.SampleCount,
                    f.Timing.HoldTime.Value, f.HrAdc.Mode.Name, ((IHrAdcIntegTimeSetup)f.HrAdc.IntegTime).Coeff.Value,
                    ((SmuIvBiasScript)f.Bias.Sequence[0]).Bias.SmuDscr.Name, f.PrimarySweep.StopScript, f.Timing.HoldTimeScript);
            });

            // 'COMPLIANCE' is quoted, so it evaluates to a literal text rather than a variable.
            // With the defaults, hold * 3 gives 0.03, and the list script takes the four-value
            // array defined from list=0,0.5,1,2.
            Run(new IvListSweepTestSetupPluginProvider(), context, delegate(PrimitiveTestSetup s) {
                IvListSweepTestSetup setup = (IvListSweepTestSetup)s;
                setup.Function.Primary.StopConditionScript = "'COMPLIANCE'";
                setup.Function.Timing.HoldTimeScript = "hold * 3";
                ((SmuIvListSweepScript)setup.Function.Primary.Sequence[0]).SourcesScript = "list";
            }, delegate(PrimitiveTestSetup s) {
                IvListSweepScriptFunction f = ((IvListSweepTestSetup)s).Function;
                return string.Format(CultureInfo.InvariantCulture, "sources={0} stop condition={1} hold={2} (scripts: {3}, {4})",
                    string.Join(",", f.Primary.Sequence[0].Sweep.Sources), f.Primary.StopCondition.Name, f.Timing.HoldTime.Value,
                    ((SmuIvListSweepScript)f.Primary.Sequence[0]).SourcesScript, f.Timing.HoldTimeScript);
            });

            // This multi-channel setup adds a second VAR1 row and gives it the unit script. It
            // assigns channels for measurement before scripting Range(0) and Range(1). With the
            // defaults, range 2 starts at vstart - 1 = -1 and the delay is hold / 2 = 0.005.
            Run(new MultiChannelIvSweepTestSetupPluginProvider(), context, delegate(PrimitiveTestSetup s) {
                MultiChannelIvSweepTestSetup setup = (MultiChannelIvSweepTestSetup)s;
                setup.ChannelDefinition.Add(new ChannelUnitDefinition(
                    SmuDescriptor.CreateVirtual(), "V2", "I2", ChannelUnitDefinition.ChannelMode.V, ChannelUnitDefinition.ChannelFunction.VAR1));
                setup.ChannelDefinition[1].UnitScript = "unit";
                s.AssignChannelsForMeasurement();
                setup.Function.Range(0).StopScript = "vstop";
                setup.Function.Range(1).StartScript = "vstart - 1";
                setup.Function.Timing.DelayTimeScript = "hold / 2";
            }, delegate(PrimitiveTestSetup s) {
                MultiChannelIvSweepScriptFunction f = ((MultiChannelIvSweepTestSetup)s).Function;
                return string.Format(CultureInfo.InvariantCulture, "range1={0}..{1} range2={2}..{3} unit2={4} port2={5} delay={6} (scripts: {7}, {8})",
                    f.Range(0).Start.Value, f.Range(0).Stop.Value, f.Range(1).Start.Value, f.Range(1).Stop.Value,
                    f.Range(1).SmuDscr.Name, ((SmuPortScript)f.Port.Sequence[1]).SmuDscr.Name, f.Timing.DelayTime.Value, f.Range(1).StartScript, f.Timing.DelayTimeScript);
            });
            return 0;
        }

        /// <summary>
        /// The write delegate sets scripts, and the read delegate may only be called after
        /// Evaluate, since it prints evaluated values. Every stage evaluates with the same context,
        /// so the three printed lines should agree when export, import and XML keep the scripts.
        /// </summary>
        private static void Run(PrimitiveTestSetupPluginProvider provider, ScriptContext context,
            Action<PrimitiveTestSetup> write, Func<PrimitiveTestSetup, string> read)
        {
            PrimitiveTestSetup setup = (PrimitiveTestSetup)provider.CreateTestSetupPlugin().TestSetup;
            Console.WriteLine("== " + setup.GetType().Name);
            write(setup);
            setup.Evaluate(context);
            Console.WriteLine("evaluated: " + read(setup));
            foreach (string line in setup.GetSummary()) {
                Console.WriteLine("summary:   " + line);
            }

            Package package;
            setup.Export(out package);
            // The package is imported into a second setup from the same provider, so it is read by
            // the same setup type that wrote it.
            PrimitiveTestSetup imported = (PrimitiveTestSetup)provider.CreateTestSetupPlugin().TestSetup;
            imported.Import(package);
            imported.Evaluate(context);
            Console.WriteLine("package:   " + read(imported));

            // Save runs before serialization. The serializer is built for the runtime type rather
            // than PrimitiveTestSetup, so that type's own public members are written and read
            // back.
            setup.Save();
            XmlSerializer serializer = new XmlSerializer(setup.GetType());
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, setup);
            PrimitiveTestSetup loaded = (PrimitiveTestSetup)serializer.Deserialize(new StringReader(xml.ToString()));
            loaded.Evaluate(context);
            Console.WriteLine("xml:       " + read(loaded));

            // The data descriptors come from the loaded setup after its channels are assigned, so
            // data.Count is the number of columns that setup expects.
            loaded.AssignChannelsForMeasurement();
            DatumDescriptorSet data = (DatumDescriptorSet)loaded.OpenDataStream().Data;
            // There are three rows of data.Count values each. The value is row + column / 10.0;
            // for example, row 2, column 3 gives 2.3, so each cell shows its own position.
            IQualifiedDouble[][] samples = new IQualifiedDouble[3][];
            for (int row = 0; row < samples.Length; ++row) {
                samples[row] = new IQualifiedDouble[data.Count];
                for (int column = 0; column < data.Count; ++column) {
                    samples[row][column] = new FullScaleQualifiedDouble(row + column / 10.0);
                }
            }
            // Each named vector is printed as its rows joined by "; ", with the values within a
            // row joined by spaces.
            loaded.PourData(new TestDataChunk(data, samples), null);
            foreach (KeyValuePair<string, VectorDataType> vector in loaded.NamedVectors) {
                List<string> rows = new List<string>();
                for (int i = 0; i < vector.Value.Values.Count; ++i) {
                    List<string> values = new List<string>();
                    foreach (IQualifiedDouble value in vector.Value.Values[i]) {
                        values.Add(value.Value.ToString(CultureInfo.InvariantCulture));
                    }
                    rows.Add(string.Join(" ", values));
                }
                Console.WriteLine("data:      " + vector.Key + " = [" + string.Join("; ", rows) + "]");
            }
        }

        // A number, a list of numbers, an SMU name, a quoted text or else plain text.
        private static void Define(ScriptContext context, string name, string text)
        {
            // The order of these tests decides the type: a number first, so "1e-3" stays numeric
            // and "5" is never a one-item list; then any comma, so "'a,b'" is parsed as numbers
            // and double.Parse throws a FormatException that Main turns into exit code 1.
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                context.Define(name, number);
            } else if (text.Contains(",")) {
                context.Define(name, Array.ConvertAll(text.Split(','), item => double.Parse(item, CultureInfo.InvariantCulture)));
            } else if (text.StartsWith("'") && text.EndsWith("'") && text.Length > 1) {
                // The Length > 1 test keeps a lone "'" out of this branch, because Substring(1,
                // -1) would throw; that input falls through to the SMU attempt instead.
                context.Define(name, text.Substring(1, text.Length - 2));
            } else {
                // Text that SmuDescriptor.Parse rejects with an ArgumentException is kept as plain
                // text. Other exception types still propagate.
                try {
                    context.Define(name, SmuDescriptor.Parse(text));
                } catch (ArgumentException) {
                    context.Define(name, text);
                }
            }
        }

        /// <summary>
        /// The first array's items come first in the result, which keeps the defaults ahead of the
        /// command-line arguments.
        /// </summary>
        private static string[] Concat(string[] first, string[] second)
        {
            string[] all = new string[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
