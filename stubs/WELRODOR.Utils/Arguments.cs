// Stand-in for the Arguments class of the outside WELRODOR.Utils library, which can't be had here.
using System.Collections.Generic;

namespace WELRODOR.Utils
{
    /// <summary>Command line arguments of the form -key=value or -key, looked up by key without the dash.</summary>
    public class Arguments
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Arguments(string[] args)
        {
            foreach (string arg in args)
            {
                string[] parts = arg.TrimStart('-').Split(new[] { '=' }, 2);
                // A bare key reads as "true", so it is non-null.
                _values[parts[0]] = parts.Length > 1 ? parts[1] : "true";
            }
        }

        /// <summary>The value given for the key, null where it is absent.</summary>
        public string this[string key]
        {
            get
            {
                string value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
        }
    }
}
