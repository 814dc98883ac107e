namespace CyriRen.Atlas6.CommonClient.Compiler.Visitors
{
    /// <summary>
    /// a computed value with its type name
    /// </summary>
    public class ValueEvalResult : EvalResultBase
    {
        public ValueEvalResult(object value, string type)
        {
            Value = value;
            Type = type;
        }

        public object Value { get; set; }
    }
}
