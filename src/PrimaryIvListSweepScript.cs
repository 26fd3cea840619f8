/*
 * Adds script support to a primary SMU list sweep setup, where the stop condition and bias
 * retention can each be held as a resolved descriptor or as a script string that is resolved
 * later. Setting a descriptor clears the matching script. Evaluate first evaluates each scriptable
 * item of the source sequence, then resolves any pending stop-condition and bias-retention scripts
 * into descriptors. Pack and Unpack carry the sequence items plus both settings as parameters, and
 * Unpack keeps a value as a script only when it names no known option.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix {
    using System;
    using System.Xml.Serialization;

    using Agilent.B1500.DataModels;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Scripting.ServiceInterface;
    using Agilent.B1500.Transport;

    using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

    using Agilent.B1500.Test.Methods;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using ServiceInterface = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

    [XmlRoot("PrimaryIvListSweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class PrimaryIvListSweepScript : PrimaryIvListSweepSetup, ServiceInterface.IPrimaryIvListSweepScript {

        /// <summary>
        /// Null means the base descriptor is in force; a non-null string is a script that Evaluate
        /// resolves and that Pack writes in place of the descriptor.
        /// </summary>
        private string stopConditionScript;
        private string biasRetentionScript;

        /// <summary>
        /// Supplies the SmuIvListSweepScriptSequence that the Sequence property below casts back
        /// to.
        /// </summary>
        public PrimaryIvListSweepScript() :
        base(new NullSetupContext(), new SmuIvListSweepScriptSequence()) {
            stopConditionScript = null;
            biasRetentionScript = null;
        }
        protected PrimaryIvListSweepScript(PrimaryIvListSweepScript x) :
        base(x) {
            stopConditionScript = x.stopConditionScript;
            biasRetentionScript = x.biasRetentionScript;
        }

        [XmlIgnore]
        ServiceInterface.ISmuIvListSweepScriptSequence ServiceInterface.IPrimaryIvListSweepScript.Sequence {
            get {
                return Sequence;
            }
        }

        [XmlIgnore]
        public new SmuIvListSweepScriptSequence Sequence {
            get {
                // The cast relies on the base holding a SmuIvListSweepScriptSequence, such as the
                // one the default constructor passes in.
                return (SmuIvListSweepScriptSequence) base.Sequence;
            }
        }

        [XmlIgnore]
        public override IDescriptor StopCondition {
            get {
                return base.StopCondition;
            }
            set {
                base.StopCondition = value;
                // Clearing the script makes the new descriptor the value Pack writes and stops
                // Evaluate from overwriting it.
                stopConditionScript = null;
            }
        }

        [XmlIgnore]
        public string StopConditionScript {
            get {
                return stopConditionScript;
            }
            set {
                stopConditionScript = value;
            }
        }

        [XmlIgnore]
        public override IDescriptor PostOutput {
            get {
                return base.PostOutput;
            }
            // Assignments are ignored, so PostOutput always reports the base value;
            // PostOutputScript likewise always reads null and is not packed.
            set {
            }
        }

        [XmlIgnore]
        public string PostOutputScript {
            get {
                return null;
            }
            set {
            }
        }

        [XmlIgnore]
        public override IDescriptor BiasRetention {
			get {
				return base.BiasRetention;
			}
			set {
				base.BiasRetention = value;
				biasRetentionScript = null;
			}
		}

		[XmlIgnore]
		public string BiasRetentionScript {
			get {
				return biasRetentionScript;
			}
			set {
				biasRetentionScript = value;
			}
		}

        //---------- ICloneable members -------------------------------
        public override object Clone() {
            return new PrimaryIvListSweepScript(this);
        }

        //---------- IScript members ----------------------------------
        public void Evaluate(IScriptContext context) {
            Throw.ForNull(context);

            // Items run in sequence order before the two scripts; items that are not IScript are
            // skipped.
            for (int index = 0; index < Sequence.Count; index++) {
                IScript script = Sequence[index] as IScript;
                if (script != null) {
                    script.Evaluate(context);
                }
            }

            EvaluateStopConditionScript(context);
            EvaluateBiasRetentionScript(context);
        }

        //---------- IPackable members --------------------------------
        public void Pack(IParameterPack package) {
            // Each item packs at its own position in the sequence, and null items are skipped,
            // leaving that index unused.
            for (int index = 0; index < Sequence.Count; index++) {
                IPackableItem packable = Sequence[index];
                if (packable != null) {
                    packable.Pack(package, index);
                }
            }

            package.AddParameter("Measurement.Aborting.Condition", 0, (stopConditionScript == null ? StopCondition.ToString() : stopConditionScript));
            package.AddParameter("Measurement.PostOutput.Retention", 0, (biasRetentionScript == null ? BiasRetention.ToString() : biasRetentionScript));
        }

        public void Unpack(IParameterPack package) {
            Throw.ForNull(package);

            // Pairs the n-th Measurement.Primary.Sources parameter with the n-th sequence item, up
            // to the shorter of the two; three parameters and two items unpack only the first two.
            // Each item unpacks at the index recorded on its parameter, not at the loop position.
            int[] sequenceIndices = package.Parameters.IndicesOf("Measurement.Primary.Sources");
            for (int index = 0, last = Math.Min(sequenceIndices.Length, Sequence.Count); index < last; index++) {
                IPackableItem packable = Sequence[index];
                if (packable != null) {
                    Parameter parameter = package.Parameters[sequenceIndices[index]];
                    packable.Unpack(package, parameter.Index);
                }
            }

            Parameter abortingCondition = package.Parameters["Measurement.Aborting.Condition"];
            if (abortingCondition != null) {
                string value = null;
                abortingCondition.GetValue(ref value);
                // A value naming a known stop criterion becomes the descriptor and clears any
                // script; any other string is kept as a script, leaving the current descriptor
                // unchanged until Evaluate resolves it.
                IDescriptor condition = StopCriterion.FindInSet(value);
                if (condition != null) {
                    StopCondition = condition;
                }
                else {
                    stopConditionScript = value;
                }
            }

            Parameter biasRetention = package.Parameters["Measurement.PostOutput.Retention"];
            if (biasRetention != null) {
                string value = null;
                biasRetention.GetValue(ref value);
                // Same split as the stop condition, but matched against the Switch options.
                Switch retention = Switch.FindInSet(value);
                if (retention != null) {
                    BiasRetention = retention;
                }
                else {
                    BiasRetentionScript = value;
                }
            }
        }

		/// <summary>
		/// Evaluates the script to a string, resolves it against StopConditions and writes the
		/// result through base.StopCondition, bypassing the override, so the script is kept for
		/// later evaluations. A script that yields no string is rethrown unchanged; a string
		/// matching no option becomes SmuSweepStopConditionOutOfOptionsException carrying the value
		/// and the allowed set.
		/// </summary>
		private void EvaluateStopConditionScript(IScriptContext context) {
			if (stopConditionScript == null) {
				return;
			}
			try {
                base.StopCondition = DescriptorResolver.Resolve(context.EvaluateAsString(stopConditionScript), StopConditions);
            } catch (NonStringScriptException) {
                throw;
            } catch (UnresolvedDescriptorException e) {
                throw new SmuSweepStopConditionOutOfOptionsException(e.Value, StopConditions);
			}
		}

		/// <summary>
		/// Mirrors the stop-condition path against Switch.Set, reporting an unmatched string as
		/// BiasRetentionOutOfOptionsException.
		/// </summary>
		private void EvaluateBiasRetentionScript(IScriptContext context) {
			if (biasRetentionScript == null) {
				return;
			}
			try {
                base.BiasRetention = DescriptorResolver.Resolve(context.EvaluateAsString(biasRetentionScript), Switch.Set);
            } catch (NonStringScriptException) {
                throw;
            } catch (UnresolvedDescriptorException e) {
                throw new BiasRetentionOutOfOptionsException(e.Value, Switch.Set);
			}
		}
    }
}
