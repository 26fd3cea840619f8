/*
 * Declares this namespace's CodeModule, adding nothing to its base.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    public class CodeModule : Agilent.B1500.Test.Methods.CodeModule
    {
        public CodeModule()
        {
        }
    }
}
