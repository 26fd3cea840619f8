// Stand-in for the host application: primitive test service interfaces and exceptions. Not the real host code.
using System;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface
{
    // Test setups
    public interface IIvSweepTestSetup
    {
        IIvSweepScriptFunction Function { get; }

        IIvSweepChannelDefinition ChannelDefinition { get; }

        IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }
    }

    public interface IIvListSweepTestSetup
    {
        IIvListSweepScriptFunction Function { get; }

        IIvListSweepChannelDefinition ChannelDefinition { get; }

        IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }
    }

    public interface IMultiChannelIvSweepTestSetup
    {
        IMultiChannelIvSweepScriptFunction Function { get; }

        IMultiChannelIvSweepChannelDefinition ChannelDefinition { get; }

        IOptionalDataSymbolDefinition OptionalDataSymbolDefinition { get; }
    }

    public interface IOptionalDataSymbolDefinition
    {
    }

    // Functions and channel definitions
    public interface IIvSweepScriptFunction
    {
    }

    public interface IIvSweepChannelDefinition
    {
    }

    public interface IIvListSweepScriptFunction
    {
    }

    public interface IIvListSweepChannelDefinition
    {
    }

    public interface IMultiChannelIvSweepScriptFunction
    {
    }

    public interface IMultiChannelIvSweepChannelDefinition
    {
    }

    // Timing
    public interface IIvSweepTimingScript
    {
    }

    public interface IIvListSweepTimingScript
    {
    }

    // Sweeps
    public interface ISmuSynchronousSweepScript
    {
    }

    public interface ISmuSynchronousISweepScript : ISmuSynchronousSweepScript
    {
    }

    public interface ISmuPrimarySweepScript
    {
        ISmuSynchronousSweepScript Synchronous { get; }
    }

    public interface ISmuPrimaryISweepScript : ISmuPrimarySweepScript
    {
        new ISmuSynchronousISweepScript Synchronous { get; }
    }

    public interface ISmuIvListSweepScriptSequence
    {
    }

    public interface IPrimaryIvListSweepScript
    {
        ISmuIvListSweepScriptSequence Sequence { get; }
    }

    // ADC
    public interface IHrAdcIntegTimeScript : IScript
    {
        string CoeffScript { get; set; }
    }

    public interface IHrAdcAutoIntegTimeScript : IHrAdcIntegTimeScript
    {
    }

    public interface IHrAdcManualIntegTimeScript : IHrAdcIntegTimeScript
    {
    }

    public interface IHrAdcPlcIntegTimeScript : IHrAdcIntegTimeScript
    {
    }

    public interface IHrAdcScript
    {
        IHrAdcAutoIntegTimeScript Auto { get; }

        IHrAdcManualIntegTimeScript Manual { get; }

        IHrAdcPlcIntegTimeScript Plc { get; }
    }

    public interface IHsAdcAutoAveragingScript
    {
    }

    public interface IHsAdcManualAveragingScript
    {
    }

    public interface IHsAdcPlcAveragingScript
    {
    }

    // Channel units and their sequences
    public interface IChannelUnitBiasScript
    {
    }

    public interface IChannelUnitMonitorScript
    {
    }

    public interface IChannelUnitPortScript
    {
    }

    public interface IBiasScriptSequence
    {
        IChannelUnitBiasScript this[int index] { get; }
    }

    public interface IMonitorScriptSequence
    {
        IChannelUnitMonitorScript this[int index] { get; }
    }

    public interface IPortScriptSequence
    {
        IChannelUnitPortScript this[int index] { get; }
    }

    public interface ISmuPortScript : IChannelUnitPortScript, IScript, IPackableItem, ITranslatablePackableItem
    {
    }

    public interface IMultiChannelPortScript
    {
        IPortScriptSequence Sequence { get; }
    }

    // SPGU
    public interface ISpguRunControlScript
    {
    }

    public interface IMultiChannelSpguLoadScript
    {
    }

    public interface IMultiChannelSpguPulseScript
    {
    }

    public interface IMultiChannelSpguAlwgScript
    {
    }

    public interface IMultiChannelSpguOutputImpedanceScript
    {
    }

    public interface IMultiChannelSpguScript
    {
        ISpguRunControlScript RunControl { get; }

        IMultiChannelSpguLoadScript Load { get; }

        IMultiChannelSpguPulseScript Pulse { get; }

        IMultiChannelSpguAlwgScript Alwg { get; }

        IMultiChannelSpguOutputImpedanceScript OutputImpedance { get; }
    }

    // Exceptions
    // A localized host error, so an import wraps it like the other host errors.
    public class ChannelDefinitionException : Agilent.B1500.Nls.NlsException
    {
        public ChannelDefinitionException(string message)
            : base(message)
        {
        }
    }

    // A channel table error, so a save lets it pass while an evaluation or an export refuses it.
    public class DuplicateChannelDataNameException : ChannelDefinitionException
    {
        public DuplicateChannelDataNameException(string name)
            : base(string.Format("The channel data name '{0}' is used more than once.", name))
        {
        }
    }

    public class NonSmuDescriptorScriptException : Exception
    {
        public NonSmuDescriptorScriptException(string script)
            : base(string.Format("'{0}' does not evaluate to an SMU descriptor.", script))
        {
        }
    }
}
