/*
 * Declares this namespace's DataModule, adding nothing to its base.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    public class DataModule : Agilent.B1500.Test.Methods.DataModule
    {
        public DataModule()
        {
        }
    }
}
