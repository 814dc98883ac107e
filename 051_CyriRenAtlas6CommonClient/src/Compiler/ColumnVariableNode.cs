namespace CyriRen.Atlas6.CommonClient.Compiler
{
    /// <summary>
    /// column reference with an operator in front: "@[C1]" stands for the column's label,
    /// "%[C1]" for its value
    /// </summary>
    public class ColumnVariableNode : ColumnValueNode
    {
        public ColumnVariableNode(string op, string column) : base(column)
        {
            Op = op;
        }

        public string Op { get; }
    }
}
