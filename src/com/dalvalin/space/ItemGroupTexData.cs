using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// The tex_data of each item of a group at one version, as an item bundle carries it in JSON.
    /// </summary>
    [System.Serializable]
    public class ItemGroupTexData
    {
        [System.Serializable]
        public class ItemTexData
        {
            public int item_id;
            public string item_tex_data;
        }

        public int item_group_id;
        public int version;
        public List<ItemTexData> tex_data_list;
    }
}
