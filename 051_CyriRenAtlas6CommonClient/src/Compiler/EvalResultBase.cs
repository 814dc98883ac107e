/*
 * Common base for visitor results: a string type name that callers switch on.
 */
namespace CyriRen.Atlas6.CommonClient.Compiler
{
    public abstract class EvalResultBase
    {
        public string Type { get; set; }
    }
}
