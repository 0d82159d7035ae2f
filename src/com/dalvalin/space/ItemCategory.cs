using System.Collections.Generic;

namespace com.dalvalin.space
{
    public class ItemCategory : FilterValueMask
	{
		public string iconName;
		public string category;
		public bool isRequired;
        public bool restrictable;

		public ItemCategory() : base() {}

		/// <summary>
		/// A missing "optional" key makes the category required, and restrictable defaults to
		/// false.
		/// </summary>
		public ItemCategory( Dictionary<string, object> data )
			: base( data )
		{
			// Interned like the inherited name field.
			iconName = string.Intern( Util.GetString( data, "icon_name", string.Empty ) );
			category = string.Intern( Util.GetString( data, "category", string.Empty ) );

			// optional is the flipped version of required
			isRequired = !Util.GetBool( data, "optional", false );

            // restrictable indicated whether the category can be filtered on or not
            restrictable = Util.GetBool( data, "restrictable", false );
		}

		public override string ToString()
		{
			// The displayName label prints the inherited name field.
			return string.Format( "[ItemCategory]\n" +
				"category: {0}\n" +
				"iconName: {1}\n" +
				"displayName: {2}\n",
				category, iconName, name );
		}
	}
}
