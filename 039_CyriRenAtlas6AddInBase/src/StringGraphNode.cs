namespace CyriRen.Atlas6.AddIn.Base
{
    /// <summary>
    /// A node of the query dependency graph: a query id or a control name, equal by its text.
    /// </summary>
    public class StringGraphNode
    {
        public StringGraphNode(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public static implicit operator StringGraphNode(string value)
        {
            return new StringGraphNode(value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as StringGraphNode;
            return other != null && Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
