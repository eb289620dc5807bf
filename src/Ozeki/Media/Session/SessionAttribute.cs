namespace Ozeki.Media.Session
{
    /// <summary>
    /// Represents session attributes.
    /// </summary>
    public class SessionAttribute
    {
        /// <summary>
        /// Gets the name of the attribute.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Constructs a new session attribute with the given name and value.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="value">Value of the attribute.</param>
        public SessionAttribute(string name, string value)
        {
            // Name and value are stored as given, without checks.
            Name = name;
            Value = value;
        }

        internal SessionAttribute Clone()
        {
            return new SessionAttribute(Name, Value);
        }
    }
}
