namespace Ozeki.Media.Session
{
    /// <summary>
	/// Represents media attributes (a=).
	/// </summary>
    public class MediaAttribute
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
        /// Constructs a new media attribute with the given name and value.
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="value">Value of the attribute.</param>
        public MediaAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
