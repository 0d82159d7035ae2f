/*
 * Holds one catalog item parsed from a JSON dictionary and derives its asset names from it.
 * Texture info in tex_data is a comma-separated list of unsigned 32-bit values, cut short by a 0
 * entry. Each value is loaded into TextureData.Value, whose tex_id, mat_id, type and sourceTexSize
 * parts feed the texture names and the material map. Names and paths combine these parts with a
 * passed ItemGroupData's id and version_i and with zero-padded ids. CompressTextureInfo writes
 * such a list back out.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace com.dalvalin.space
{
    [System.Serializable]
    public class ItemData
    {
        public int item_group_id;
        public int id;
        public string tex_data;
        public string name;
        public string cost_type;
        public int cost_amount_i;
        public bool enabled_b;
        public string buy_url;
        public bool buy_online_b;
        public int thumb_pub_ver_i;
        public string src_file_name;
        public long store_start_date;
        public long store_end_date;
        public int required_level;
        public string[] colors;
        public string[] materials;
        public string[] patterns;
        public string[] styles;

        public string content_type;
        public string content_status;

        public ItemData() { }

        public ItemData(Dictionary<string, object> data)
        {
            item_group_id = Util.GetInt(data, "item_group_id");
            id = Util.GetInt(data, "id");
            tex_data = Util.GetString(data, "tex_data");
            name = Util.GetString(data, "name");
            cost_type = Util.GetString(data, "cost_type");
            cost_amount_i = Util.GetInt(data, "cost_amount_i");
            enabled_b = Util.GetBool(data, "enabled_b");
            buy_url = Util.GetString(data, "buy_url");
            buy_online_b = Util.GetBool(data, "buy_online_b");
            thumb_pub_ver_i = Util.GetInt(data, "thumb_pub_ver_i");
            src_file_name = Util.GetString(data, "src_file_name");

            colors = Util.GetArray<string>(data, "colors");
            materials = Util.GetArray<string>(data, "materials");
            patterns = Util.GetArray<string>(data, "patterns");
            styles = Util.GetArray<string>(data, "styles");
            store_start_date = Util.GetLong(data, "store_start_date");
            store_end_date = Util.GetLong(data, "store_end_date");
            // The JSON key for this field is required_level_i, not the field's own name.
            required_level = Util.GetInt(data, "required_level_i");

            content_type = Util.GetString(data, "content_type");
            content_status = Util.GetString(data, "content_status");
        }

        /// <summary>
        /// GetTextureName indexes this array by (int)TextureData.Type, so entry n names the enum
        /// member with value n.
        /// </summary>
        private static string[] textureTypes = { "diff", "spec", "norm", "occl", "emis", "dif2", "nor2" };

        /// <summary>
        /// In normal mode each texture's Value is written as a decimal number and joined by commas:
        /// Values 1024 and 2048 give 1024,2048, the form GetDependencies reads. Debug mode writes
        /// readable tokens carrying the item id, tex_id, type and size instead. An empty array
        /// gives an empty string.
        /// </summary>
        public string CompressTextureInfo(TextureData[] textures, bool debug = false)
        {
            StringBuilder builder = new StringBuilder();
            if (debug)
            {
                string prefix = id.ToString() + "_";
                for (int i = 0; i < textures.Length; i++)
                {
                    builder.Append("tex_" + prefix + "id" + textures[i].tex_id.ToString() + "_type" + textures[i].type.ToString() + "_size" + textures[i].sourceTexSize.ToString());
                    if (i != textures.Length - 1)
                    {
                        builder.Append(",");
                    }
                }
            }
            else
            {
                for (int i = 0; i < textures.Length; i++)
                {
                    builder.Append(textures[i].Value.ToString());
                    if (i != textures.Length - 1)
                    {
                        builder.Append(",");
                    }
                }
            }

            return builder.ToString();
        }

        public List<string> GetDependencies(ItemGroupData item, int downResolution = 0)
        {
            if (tex_data == null || tex_data == string.Empty)
            {
                return new List<string>();
            }

            var textureNames = new List<string>();

            TextureData currentTex = new TextureData();
            var textureStrings = tex_data.Split(new char[] { ',' });
            for (int i = 0; i < textureStrings.Length; i++)
            {
                // A 0 entry ends the list, and it and everything after it are ignored:
                // 513,770,0,99 yields two names.
                if (textureStrings[i] == "0")
                    break;

                // Convert.ToUInt32 throws on an entry that is not numeric or is out of range.
                currentTex.Value = System.Convert.ToUInt32(textureStrings[i]);
                string textureName = GetTextureName(item, currentTex, downResolution);
                textureNames.Add(textureName);
            }

            return textureNames;
        }

        /// <summary>
        /// Uses customTexData when it is non-empty and tex_data otherwise, but returns an empty
        /// list whenever tex_data itself is empty. Each entry becomes tex_id,mat_id,type, with type
        /// written as its integer value.
        /// </summary>
        public List<string> GetTextureToMaterialMap( string customTexData )
        {
            var texIDtoMaterialMap = new List<string>();
            if( string.IsNullOrEmpty( tex_data ) )
            {
                return texIDtoMaterialMap;
            }

            TextureData currentTex = new TextureData();
            var textureStrings = string.IsNullOrEmpty(customTexData) ? tex_data.Split(new char[] { ',' } ) : customTexData.Split(new char[] { ',' });
            for( int i = 0; i < textureStrings.Length; i++ )
            {
                if( textureStrings[i] == "0" )
                    break;

                currentTex.Value = System.Convert.ToUInt32( textureStrings[i] );
                texIDtoMaterialMap.Add(currentTex.tex_id + "," + currentTex.mat_id + "," + (int)currentTex.type);
            }

            return texIDtoMaterialMap;
        }

        public string GetTextureName( ItemGroupData item, TextureData data, int downResolution )
        {
            // Textures whose type is dif2 or later in the enum always use the full source size.
            if (data.type >= TextureData.Type.dif2)
            {
                downResolution = 0;
            }

            // Group 42 at version 3 with tex_id 7 and type index 0 gives
            // tex_g00042_v03_t0007_diff_s. The source size and the reduced size from
            // ITEM_TEXTURE_SIZES follow, each padded to four digits.
            return ("tex_g" + item.id.ToString("00000") + "_v" + item.version_i.ToString("00") + "_t")
                + (data.tex_id.ToString("0000") + "_" + textureTypes[(int)data.type] + "_s")
                + (Constants.ITEM_TEXTURE_SIZES[(int)data.sourceTexSize].ToString("0000") + "_r" + GetDownResolution(data, downResolution));
        }

        public string GetDownResolution( TextureData data, int downResolution )
        {
            // Only 0 to 3 steps are allowed. The step count is subtracted from the size index and
            // the result is floored at 0: source index 2 with 5 steps clamps to 3 steps, giving
            // index -1 and so index 0.
            downResolution = downResolution > 3 ? 3 : downResolution;
            downResolution = downResolution < 0 ? 0 : downResolution;

            int texSize = (int)data.sourceTexSize - downResolution < 0 ? 0 : ((int)data.sourceTexSize - downResolution);

            return Constants.ITEM_TEXTURE_SIZES[texSize].ToString("0000");
        }

        public string GetAssetName( ItemGroupData groupItem)
        {
            // Group 42 at version 3 with item 123 gives prefab_g00042_v03_i000123.
            return "prefab_g" + groupItem.id.ToString("00000") + "_v" + groupItem.version_i.ToString("00") + "_i" + id.ToString("000000");
        }

        public string GetThumbnailPath( ItemGroupData groupItem )
        {
            // Items are bucketed by id: id 12345 with thumb version 2 gives 1/23/012345/02/. An id
            // above 999999 prints all of its digits.
            return ( id / 10000 ).ToString() + "/"
                 + ( ( id % 10000 ) / 100 ).ToString( "00" ) + "/"
                 + id.ToString( "000000" ) + "/"
                 + thumb_pub_ver_i.ToString( "00" ) + "/";
        }

        public string GetThumbnailName(ItemGroupData groupItem)
        {
            // Id 12345 at version 2 gives tn_i012345_v02.
            return "tn_i" + id.ToString("000000") + "_v" + thumb_pub_ver_i.ToString("00");
        }
    }
}
