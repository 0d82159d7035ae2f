/*
 * Parses filter values from dictionaries. The base class reads an interned name and a show_in_list
 * flag that defaults to true, and the mask and ID subclasses each add an integer id. Interning
 * lets equal names share one string instance.
 */
using System.Collections.Generic;

namespace com.dalvalin.space
{
    
    [System.Serializable]
    public class FilterValue
    {
        public string name;
        public bool showInList;

        public FilterValue() { }

        public FilterValue( Dictionary<string, object> data )
        {
            name = string.Intern( Util.GetString( data, "name", string.Empty ) );
            showInList = Util.GetBool( data, "show_in_list", true );
        }
    }

    public class FilterValueMask : FilterValue
    {
        public int id;
        public string parent;
        public long mask;
        /// <summary>
        /// mask and inclusiveMask are not read from data and start at zero.
        /// </summary>
        public long inclusiveMask;

        public FilterValueMask() { }

        public FilterValueMask( Dictionary<string, object> data )
            : base( data )
        {
            id = Util.GetInt( data, "id" );
            // Interned like the name, and empty when the key is absent.
            parent = string.Intern( Util.GetString( data, "parent", string.Empty ) );
        }
    }

    public class FilterValueID : FilterValue
    {
        public int id;

        public FilterValueID() { }

        public FilterValueID( Dictionary<string, object> data )
            : base( data )
        {
            id = Util.GetInt( data, "id" );
        }
    }
}
