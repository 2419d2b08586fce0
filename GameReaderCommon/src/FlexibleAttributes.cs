using System;

namespace GameReaderCommon
{
	/// <summary>
	/// If present, automatically exposes the property or method
	/// </summary>
	public class ExposeAliasAttribute : Attribute
	{
		/// <summary>
		/// Alias given to the exposed name; IsFqdn records whether the alias is taken as a full
		/// name.
		/// </summary>
		private string _alias;

		/// <summary>
		/// Constructor for the attribute
		/// </summary>
		/// <param name="alias">alias to apply to the exposed name</param>
		public ExposeAliasAttribute(string alias, bool isFqdn = false)
		{
			_alias = alias;
			IsFqdn = isFqdn;
		}

		/// <summary>
		/// Alias to apply to the exposed name
		/// </summary>
		public string Alias => _alias;

		/// <summary>
		/// Set only through the constructor, and false when not given.
		/// </summary>
		public bool IsFqdn { get; private set; }
	}

    /// <summary>
    /// If present, automatically exposes the property or method
    /// </summary>
    public class ExposeNameAttribute : Attribute
    {
        /// <summary>
        /// Name given in the constructor and used when exposing the property.
        /// </summary>
        private string _name;

        /// <summary>
        /// Constructor for the attribute
        /// </summary>
        /// <param name="name">Name of the property to expose</param>
        public ExposeNameAttribute(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Name of the property to expose
        /// </summary>
        public string Name => _name;
    }
}
