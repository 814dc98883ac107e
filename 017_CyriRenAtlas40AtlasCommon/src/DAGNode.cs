namespace CyriRen.Atlas40.AtlasCommon
{
    /// <summary>
    /// Represents a node for a DAG (directed acyclic graph). The graph contains a collection of nodes.
    /// A node represens an object with a value and a parent and children collection to express topological connection
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DAGNode<T>
    {

        private T _value;

        /// <summary>
        /// Value of the node
        /// </summary>
        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private DAGNodeList<T> _parents = new DAGNodeList<T>();

        /// <summary>
        /// Collection of Parents
        /// </summary>
        public DAGNodeList<T> Parents
        {
            get { return _parents; }
            // Assignments are ignored, so the list stays the one created with the node.
            set { }
        }


        private DAGNodeList<T> _children = new DAGNodeList<T>();

        /// <summary>
        /// Collection of Children
        /// </summary>
        public DAGNodeList<T> Children
        {
            get { return _children; }
            // Assignments are ignored, so the list stays the one created with the node.
            set { }
        }


        /// <summary>
        /// standard constructor
        /// </summary>
        /// <param name="val">Value of the node</param>
        public DAGNode(T val)
        {
            this._value = val;
        }
    }
}
