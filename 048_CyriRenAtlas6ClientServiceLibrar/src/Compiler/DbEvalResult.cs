/*
 * Pairs a built query clause with the type name string that the evaluator uses to choose operators
 * and formatting.
 */
using CyriRen.Atlas6.CommonClient.Compiler;
using Perceiveit.Data.Query;

namespace CyriRen.Atlas6.ClientServiceLibrary.Compiler
{
    public class DbEvalResult : EvalResultBase
    {
        public DbEvalResult(DBClause value, string type)
        {
            Value = value;
            Type = type;
        }

        public DBClause Value { get; set; }
    }
}
