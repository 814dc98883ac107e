namespace CyriRen.Atlas6.Common.Utils
{
    /// <summary>
    /// A value sent together with the name it belongs to (e.g. a user group's name and its users),
    /// so receivers can tell whether a message is meant for them.
    /// </summary>
    public class NameValuePair<T>
    {
        public NameValuePair(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public T Value { get; private set; }
    }
}
