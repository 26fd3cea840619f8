// Stand-in for the host application: test method base types, script interfaces and measured data chunks. Not the real host code.
using System;
using System.Collections.Generic;

using Agilent.B1500.DataModels;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods
{
    // Base of a library's code module.
    public class CodeModule
    {
    }

    // Base of a library's data module.
    public class DataModule
    {
    }

    // Argument guards.
    public static class Throw
    {
        public static void ForNull(object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
        }

        // A binding must exist to be bound to a test setup.
        public static void ForNotBindable(object binding)
        {
            if (binding == null)
                throw new ArgumentException("The binding is not bindable.", "binding");
        }
    }

    // Value checks that return the value.
    public static class Verify
    {
        public static T NotNull<T>(T value) where T : class
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return value;
        }
    }

    // Evaluates script expressions.
    public interface IScriptContext
    {
        IQualifiedDouble EvaluateAsNumeric(string script);

        string EvaluateAsString(string script);

        IQualifiedDoubleVectorCollection EvaluateAsNumericVector(string script);

        IDescriptor EvaluateAsDescriptor(string script);
    }

    // An object whose scripts can be evaluated.
    public interface IScript
    {
        void Evaluate(IScriptContext context);
    }

    // An item of a sequence that packs itself at an index.
    public interface IPackableItem
    {
        void Pack(IParameterPack package, int index);

        void Unpack(IParameterPack package, int index);
    }

    // A packable item that translates texts while unpacking.
    public interface ITranslatablePackableItem
    {
        void Unpack(IParameterPack package, int index, TranslationSet translations);
    }

    // Setup information handed to data displays.
    public struct SetupInfo
    {
        public string Var2Name { get; set; }

        public double[] Var2Values { get; set; }
    }

    // Data process settings of a test setup.
    public class DataProcessDefinition : ICloneable
    {
        public bool Enabled { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        // Packs "DataProcess.Enabled" (1 or 0).
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            package.AddParameter("DataProcess.Enabled", 0, Enabled ? 1.0 : 0.0);
        }

        // Unpacks "DataProcess.Enabled"; an absent parameter leaves the value.
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            Parameter parameter = package.Parameters["DataProcess.Enabled"];
            if (parameter != null)
            {
                double value = Enabled ? 1.0 : 0.0;
                parameter.GetValue(ref value);
                Enabled = value != 0.0;
            }
        }
    }

    // Output (data display) settings of a test setup.
    public class OutputDefinition : ICloneable
    {
        public string Format { get; set; }

        public OutputDefinition()
        {
            Format = "Default";
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
        }

        // Packs "Output.Format".
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            package.AddParameter("Output.Format", 0, Format);
        }

        // Unpacks "Output.Format"; an absent parameter leaves the value.
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            Parameter parameter = package.Parameters["Output.Format"];
            if (parameter != null)
            {
                string value = null;
                parameter.GetValue(ref value);
                if (value != null)
                    Format = value;
            }
        }
    }

    // Describes a kind of test to the host.
    public class TestProfile
    {
    }

    // A test setup offered to the host as a plug-in.
    public class TestSetupPlugin : ServiceInterface.ITestSetupPlugin
    {
        private readonly PrimitiveTest.PrimitiveTestSetup setup;

        public TestSetupPlugin(PrimitiveTest.PrimitiveTestSetup setup)
        {
            Throw.ForNull(setup);
            this.setup = setup;
        }

        public object TestSetup
        {
            get { return setup; }
        }
    }

    // Describes the data a test produces: its datums and the record length.
    public class TestDataStream
    {
        public object Data { get; private set; }

        public int RecordLength { get; private set; }

        public TestDataStream(object data, int recordLength)
        {
            Data = data;
            RecordLength = recordLength;
        }
    }

    // Measured data: one row of samples per record, one column per datum.
    public class TestDataChunk
    {
        public DatumDescriptorSet Data { get; private set; }

        public IQualifiedDouble[][] DataSamples { get; private set; }

        public TestDataChunk(DatumDescriptorSet data, IQualifiedDouble[][] samples)
        {
            Throw.ForNull(data);
            Throw.ForNull(samples);
            Data = data;
            DataSamples = samples;
        }
    }

    // Named constants a test setup gives its own scripts (e.g. measured vectors).
    public class InternalScriptContext
    {
        private readonly Dictionary<string, Agilent.B1500.Scripting.Constant> constants = new Dictionary<string, Agilent.B1500.Scripting.Constant>();

        public InternalScriptContext()
        {
        }

        public InternalScriptContext(InternalScriptContext x)
        {
            Throw.ForNull(x);
            foreach (KeyValuePair<string, Agilent.B1500.Scripting.Constant> pair in x.constants)
                constants.Add(pair.Key, pair.Value);
        }

        // Adds a constant, replacing one with the same name.
        public void Add(Agilent.B1500.Scripting.Constant constant)
        {
            Throw.ForNull(constant);
            constants[constant.Name] = constant;
        }

        public void Clear()
        {
            constants.Clear();
        }
    }
}

namespace Agilent.B1500.Test.Methods.ServiceInterface
{
    // A test setup plug-in.
    public interface ITestSetupPlugin
    {
        object TestSetup { get; }
    }

    public class NonNumericScriptException : Exception
    {
        public NonNumericScriptException(string script)
            : base(string.Format("'{0}' does not evaluate to a number.", script))
        {
        }
    }

    public class NonNumericVectorScriptException : Exception
    {
        public NonNumericVectorScriptException(string script)
            : base(string.Format("'{0}' does not evaluate to a numeric vector.", script))
        {
        }
    }

    public class NonStringScriptException : Exception
    {
        public NonStringScriptException(string script)
            : base(string.Format("'{0}' does not evaluate to a string.", script))
        {
        }
    }

    public class NonDescriptorScriptException : Exception
    {
        public NonDescriptorScriptException(string script)
            : base(string.Format("'{0}' does not evaluate to a descriptor.", script))
        {
        }
    }

    public class InvalidDatumNameException : Exception
    {
        public InvalidDatumNameException(string name, Exception inner)
            : base(string.Format("'{0}' is not a valid datum name.", name), inner)
        {
        }
    }
}
