/*
 * Narrows an SMU descriptor set, in place, to the units whose qualifier lists at least one of the
 * requested output modes, and returns the same set object.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    public static class SmuOutputModeFilter
    {    
        /// <summary>
        /// Removes SMUs that support none of the given output modes.
        /// </summary>
        public static SmuDescriptorSet Filter(SmuDescriptorSet smus, IDescriptorSet modes)
        {
            Throw.ForNull(smus);
            Throw.ForNull(modes);

            // Walks from the end so that RemoveAt(j) only shifts entries already visited. An empty
            // set skips the loop and is returned as is.
            for (int j = smus.Count; --j >= 0; )
            {
                if (!TestSupportStatus(smus[j], modes))
                {
                    smus.RemoveAt(j);
                }
            }

            return smus;
        }

        /// <summary>
        /// Returns true at the first mode found in the SMU's OutputModes. An empty modes set yields
        /// false, so Filter would then remove every SMU.
        /// </summary>
        private static bool TestSupportStatus(SmuDescriptor smu, IDescriptorSet modes)
        {
            for (int j = 0; j < modes.Count; j++)
            {
                if (smu.Qualifier.OutputModes.Contains(modes[j]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
