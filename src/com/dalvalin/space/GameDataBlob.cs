/*
 * Data for game configurations
 *
 * Singleton class accessed via Engine
 * 
 * Responsible for parsing a JSON string into individual user-data fields
 * Other objects use the map objects as storage ( rather than as accessor objects )
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.dalvalin.space {


    /// <summary>
    /// DeserializeBlob fills these fields. Lists keep every parsed record in blob order, and the
    /// store and challenge lists are sorted afterwards. The dictionaries index the same record
    /// objects by id, key or name, and most of them keep only the first record per key.
    /// </summary>
    public class GameDataBlob
    {

        /* Contents of Game Data Blob */

        public UserData userData;
        /// <summary>
        /// Replaced only when the blob carries user_levels; otherwise it keeps its previous value,
        /// which is null on a fresh instance.
        /// </summary>
        public List<UserLevelData> userLevels;

        public List<StoreData> storeDatas;
        /// <summary>
        /// Keyed by StoreData.key. The first record with a given key is kept and later ones are
        /// dropped silently, though all of them stay in storeDatas.
        /// </summary>
        public Dictionary<string, StoreData> storeDict;

        public List<SurveyData> surveyDatas;
        public List<ChallengeData> challenges;
        public Dictionary<int, ChallengeData> challengeDict;

        public List<SeriesData> seriesList;
        /// <summary>
        /// Maps each challenge id listed by a series to that series; it is built from seriesList
        /// once all series are parsed.
        /// </summary>
        public Dictionary<int, SeriesData> challengeIDToSeriesDict;

        public List<ItemCategory> item_categories;
        public Dictionary<string, ItemCategory> itemCategoryDict;
        /// <summary>
        /// Keyed by name, with the first record winning silently; itemCategoryDict is keyed by the
        /// category field instead.
        /// </summary>
        public Dictionary<string, ItemCategory> itemCategoryNameDict;

        public List<RuleData> rules;
        public Dictionary<int, RuleData> rulesDict;

        public List<BrandData> brands;
        public Dictionary<int, BrandData> brandDict;
        public Dictionary<string, BrandData> brandNameDict;

        public List<FilterValue> patterns;
        public List<FilterValue> materials;
        public List<FilterValue> styles;
        public List<FilterValue> colors;

        public List<ItemGroupData> item_groups;
        public Dictionary<int, ItemGroupData> itemGroupDict;
        public List<ItemData> items;

        /// <summary>
        /// Keyed by SizeData.Id, with the parsed Size vector as the value.
        /// </summary>
        public Dictionary<int, Vector3> collisionBoxes;
        public Dictionary<int, Vector3> collisionSurfaces;
        public Dictionary<int, Vector3> itemDimensions;

        public List<ColorFXData> colorFXList;
        public Dictionary<string, ColorFXData> colorFXDict;

        public List<object> configObjects;
        /// <summary>
        /// Built from configObjects as name to value, and rebuilt only when the blob has a config
        /// list.
        /// </summary>
        public Dictionary<string, object> config;

        public List<RoomRenderData> roomRenders;
        public Dictionary<int, RoomRenderData> roomRenderDict;

        public Dictionary<int, SponsorData> sponsorDict;

        /* collection of data */

        public GameDataBlob() { }

        /// <summary>
        /// Parses the whole blob in a fixed order, starting with config and then each section list
        /// with its indexes. Challenges are indexed before series are parsed, because the
        /// SeriesData constructor reads challengeDict through Engine.GameData.
        /// </summary>
        public void DeserializeBlob( string jsonString )
        {
            /* Parse data */

            var userInfoDict = MiniJSON.Json.Deserialize( jsonString ) as Dictionary<string, object>;

            // If the parsed value is not a dictionary, the player is shown a popup whose callback
            // resets the Engine. The method returns before any field is assigned, so the previous
            // data stays in place.
            if (userInfoDict == null)
            {
                Debug.LogError( "invalid blob response\n" + jsonString );

                PopupManager.Instance.OOSMessage("FATAL ERROR", "Having technical problems!\nRestarting the game...", string.Empty, () => { Engine.Reset(); });
                return;
            }

            // Config arrives as a list of objects, each with a name and a value, and is flattened
            // into the config dictionary.
            configObjects = Util.GetList( userInfoDict, "config" );

            if( configObjects != null )
            {
                config = new Dictionary<string, object>();

                foreach (object configObject in configObjects)
                {
                    var configDict = configObject as Dictionary<string, object>;
                    // string.Empty is passed as the fallback name. Dictionary.Add throws on a
                    // repeated key, so two entries with the same name end the parse at this point.
                    string configKey = Util.GetString(configDict, "name", string.Empty);
                    var configValue = Util.GetValue<object>(configDict, "value");

                    var configValue_QA = Util.GetValue<object>(configDict, "value_qa");

                    config.Add( configKey, configValue );
                }
            }

            // These hooks run only after config has been rebuilt, and each one is skipped when its
            // object is null.
            if( Engine.device != null )
            {
                Engine.device.ProcessConfig();
            }

            if( Engine.networkTask != null )
            {
                Engine.networkTask.SetConcurrentLimit();
            }

            if( AssetManager.Instance != null )
            {
                AssetManager.Instance.SetWWWTextureTimeout();
            }

            /* user levels */
            var user_levels = Util.GetList(userInfoDict, "user_levels");
            if (user_levels != null)
            {
                userLevels = new List<UserLevelData>();

                for (int i = 0; i < user_levels.Count; i++)
                {
                    var userLevel = new UserLevelData(user_levels[i] as Dictionary<string, object>);
                    userLevels.Add(userLevel);
                }

            }

            /* If client_survey_priority is off, then there will be no surveys data in the JSON. if the probability is off, then the blob wont have the key. */
            var clientSurveyIsOff = Util.GetString(config, "CLIENT_SURVEY_PRIORITY", "id") == "off";
            if (!clientSurveyIsOff)
            {
                var surveries = Util.GetList(userInfoDict, "surveys");
                surveyDatas = new List<SurveyData>();
                for (int i = 0; surveries != null && i < surveries.Count; i++)
                {
                    var userLevel = new SurveyData(surveries[i] as Dictionary<string, object>);
                    surveyDatas.Add(userLevel);
                }
            }

            /* End SURVEY SECTION */

            /* store data */
            var store_data = Util.GetList(userInfoDict, "store_data");
            storeDatas = new List<StoreData>();
            storeDict = new Dictionary<string, StoreData>();
            if (store_data != null)
            {
                for (int i = 0; i < store_data.Count; i++)
                {
                    var userLevel = new StoreData(store_data[i] as Dictionary<string, object>);
                    storeDatas.Add(userLevel);
                    if (!storeDict.ContainsKey(userLevel.key))
                    {
                        storeDict.Add(userLevel.key, userLevel);
                    }
                }
            }
            // Sorting happens after indexing, so only the list order changes. List.Sort is not
            // stable, so records with equal sequence may swap places.
            storeDatas.Sort((a, b) => { return a.sequence.CompareTo(b.sequence); });

            patterns = NewSearchItemList( userInfoDict, "patterns" );
            materials = NewSearchItemList( userInfoDict, "materials" );
            styles = NewSearchItemList( userInfoDict, "styles" );
            colors = NewSearchItemList( userInfoDict, "colors" );

            /* item categories */
            item_categories = new List<ItemCategory>();
            itemCategoryDict = new Dictionary<string, ItemCategory>();
            itemCategoryNameDict = new Dictionary<string, ItemCategory>();
            List<object> item_categories_object = Util.GetList(userInfoDict, "item_categories");
            // From here on, except for sponsors and series, each section list is used without a
            // null check, so the blob must carry it.
            for (int i = 0; i < item_categories_object.Count; ++i)
            {
                ItemCategory category = new ItemCategory(item_categories_object[i] as Dictionary<string, object>);
                item_categories.Add(category);

                // Categories are indexed by their category field, and the id is reported only if
                // that field repeats. Names go into a second index where the first record wins
                // without any log.
                AddItem<ItemCategory>(ref itemCategoryDict, category.category, category, category.id);
                if (!itemCategoryNameDict.ContainsKey(category.name))
                {
                    itemCategoryNameDict.Add(category.name, category);
                }
            }

            brands = new List<BrandData>();
            brandDict = new Dictionary<int, BrandData>();
            brandNameDict = new Dictionary<string, BrandData>();
            List<object> brand_object = Util.GetList(userInfoDict, "brands");
            for (int i = 0; i < brand_object.Count; ++i)
            {
                BrandData brand = new BrandData(brand_object[i] as Dictionary<string, object>);
                brands.Add(brand);

                // Duplicate brand ids are logged and dropped; duplicate names are dropped without
                // logging.
                AddItem<BrandData>(ref brandDict, brand.id, brand);
                if (!brandNameDict.ContainsKey(brand.name))
                {
                    brandNameDict.Add(brand.name, brand);
                }
            }

            sponsorDict = new Dictionary<int, SponsorData>();
            var sponsor_data = Util.GetList(userInfoDict, "sponsors");
            if (sponsor_data != null)
            {
                for( int i = 0; i < sponsor_data.Count; i++ )
                {
                    SponsorData sponsorData = new SponsorData( sponsor_data[i] as Dictionary<string, object> );

                    // Sponsors sharing an id keep the first record, and no log entry is written.
                    if ( !sponsorDict.ContainsKey( sponsorData.id ) )
                    {
                        sponsorDict.Add( sponsorData.id, sponsorData );
                    }
                }
            }

            this.rules = new List<RuleData>();
            this.rulesDict = new Dictionary<int, RuleData>();
            List<object> ruleList = Util.GetList(userInfoDict, "rules");
            for (int i = 0; i < ruleList.Count; ++i)
            {
                RuleData rule_i = new RuleData(ruleList[i] as Dictionary<string, object>);
                rules.Add(rule_i);

                AddItem<RuleData>(ref rulesDict, rule_i.id, rule_i);
            }

            /* challenges data */
            List<object> challengesList = null;
            challengesList = Util.GetList(userInfoDict, "challenges");
            challenges = new List<ChallengeData>();
            challengeDict = new Dictionary<int, ChallengeData>();
            // Challenges are indexed in blob order. The list is then sorted by VoteEndTime
            // descending, since the comparer compares b to a, so the latest vote end comes first;
            // challengeDict is unaffected by the sort.
            for (int i = 0; i < challengesList.Count; ++i)
            {
                ChallengeData challenge_i = new ChallengeData(challengesList[i] as Dictionary<string, object>);
                challenges.Add(challenge_i);
                // A duplicate challenge id is logged and the later record is left out of
                // challengeDict, though it stays in challenges.
                AddItem<ChallengeData>(ref challengeDict, challenge_i.Id, challenge_i);
            }
            /* This sort is important for recent votes calculations in ChallengeManager. */
            challenges.Sort((a, b) => { return b.VoteEndTime.CompareTo(a.VoteEndTime); });
            /* End */

            /* items data */
            this.item_groups = new List<ItemGroupData>();
            this.itemGroupDict = new Dictionary<int, ItemGroupData>();
            List<object> itemGroupList = Util.GetList(userInfoDict, "item_groups");
            for (int i = 0; i < itemGroupList.Count; ++i)
            {
                ItemGroupData itemGroup_i = new ItemGroupData(itemGroupList[i] as Dictionary<string, object>);
                item_groups.Add(itemGroup_i);
                AddItem<ItemGroupData>(ref itemGroupDict, itemGroup_i.id, itemGroup_i);
            }

            // Items are kept only as a list; no index by id is built for them.
            items = new List<ItemData>();
            List<object> itemList = Util.GetList(userInfoDict, "items");
            for (int i = 0; i < itemList.Count; ++i)
            {
                ItemData item_i = new ItemData(itemList[i] as Dictionary<string, object>);
                items.Add(item_i);
            }

            /* collision boxes */
            collisionBoxes = new Dictionary<int, Vector3>();
            var collisionBoxList = Util.GetList(userInfoDict, "collision_box");
            for (int i = 0; i < collisionBoxList.Count; ++i)
            {
                // A repeated Id is logged under the type name Vector3, and the first size is kept.
                Util.SizeData sizeData = new Util.SizeData(collisionBoxList[i] as Dictionary<string, object>);
                AddItem<Vector3>(ref collisionBoxes, sizeData.Id, sizeData.Size);
            }

            /* collision surfaces */
            collisionSurfaces = new Dictionary<int, Vector3>();
            var collisionSurfaceList = Util.GetList(userInfoDict, "collision_surface");
            for (int i = 0; i < collisionSurfaceList.Count; ++i)
            {
                Util.SizeData sizeData = new Util.SizeData(collisionSurfaceList[i] as Dictionary<string, object>);
                AddItem<Vector3>(ref collisionSurfaces, sizeData.Id, sizeData.Size);
            }

            /* item dimensions, used by catalog features */
            itemDimensions = new Dictionary<int, Vector3>();
            var itemDimensionsList = Util.GetList( userInfoDict, "item_dimensions" );
            for( int i = 0; i < itemDimensionsList.Count; ++i )
            {
                Util.SizeData sizeData = new Util.SizeData( itemDimensionsList[i] as Dictionary<string, object> );
                AddItem<Vector3>( ref itemDimensions, sizeData.Id, sizeData.Size );
            }

            /* color fx */
            colorFXList = new List<ColorFXData>();
            colorFXDict = new Dictionary<string, ColorFXData>();
            var colorFXListData = Util.GetList(userInfoDict, "color_fx");
            for (int i = 0; i < colorFXListData.Count; ++i)
            {
                ColorFXData fx_i = new ColorFXData(colorFXListData[i] as Dictionary<string, object>);
                this.colorFXList.Add(fx_i);
                // fx_name is the key. The loop index i is passed only so that a duplicate name can
                // be reported with a number.
                AddItem<ColorFXData>(ref colorFXDict, fx_i.fx_name, fx_i, i);
            }

            roomRenders = new List<RoomRenderData>();
            roomRenderDict = new Dictionary<int, RoomRenderData>();
            List<object> roomRenderDataList = Util.GetList(userInfoDict, "room_render");
            for (int i = 0; i < roomRenderDataList.Count; ++i)
            {
                RoomRenderData roomData = new RoomRenderData(roomRenderDataList[i] as Dictionary<string, object>);
                this.roomRenders.Add(roomData);
                // Room renders are indexed by ID; RoomRenderData.GetInfoVersion later picks which
                // build version applies.
                AddItem<RoomRenderData>(ref this.roomRenderDict, roomData.ID, roomData);
            }

            seriesList = new List<SeriesData>();
            var _seriesList = Util.GetList(userInfoDict, "series");
            // Series are optional. Without them seriesList stays empty, and so does
            // challengeIDToSeriesDict.
            if (_seriesList != null)
            {
                for (int i = 0; i < _seriesList.Count; i++)
                {
                    SeriesData seriesData = new SeriesData(_seriesList[i] as Dictionary<string, object>);
                    seriesList.Add(seriesData);
                }
            }

            //Build the challengeID ---> SeriesData dictionary
            challengeIDToSeriesDict = new Dictionary<int, SeriesData>();
            for (int i = 0; i < seriesList.Count; i++)
            {
                for (int j = 0; j < seriesList[i].challengeIds.Count; j++)
                {
                    // Dictionary.Add throws if a challenge id appears in two series, or twice in
                    // one series, which ends the parse here.
                    challengeIDToSeriesDict.Add(seriesList[i].challengeIds[j], seriesList[i]);
                }
            }
        }

        /// <summary>
        /// Builds a FilterValueMask for every entry under key s and returns them typed as
        /// FilterValue. The list is read without a null check, and an entry that is not a
        /// dictionary reaches the constructor as null through the as cast.
        /// </summary>
        public List<FilterValue> NewSearchItemList(Dictionary<string, object> data, string s)
        {
            var store_data = Util.GetList(data, s);
            var list = new List<FilterValue>();

            for (int i = 0; i < store_data.Count; i++)
            {
                FilterValue userLevel = new FilterValueMask( store_data[i] as Dictionary<string, object> );
                list.Add(userLevel);
            }

            return list;
        }

        /// <summary>
        /// Keeps the first value for a key. A repeat is written to the Unity log and reported to
        /// PixlogManager with the value's type name and the key, and the new value is discarded.
        /// </summary>
        private static void AddItem<Value>(ref Dictionary<int, Value> dict, int key, Value value)
        {
            if (dict.ContainsKey(key))
            {
                Debug.LogError("Duplicate entry found while parsing data: " + key + " " + value.ToString());
                PixlogManager.Instance.LogError( value.GetType().Name, "Dupe", key );
            }
            else
            {
                dict.Add(key, value);
            }
        }

        /// <summary>
        /// In the string-keyed variant the key is not numeric, so the caller's id is what
        /// PixlogManager receives for a duplicate.
        /// </summary>
        private static void AddItem<Value>(ref Dictionary<string, Value> dict, string key, Value value, int id)
        {
            if( dict.ContainsKey( key ) )
            {
                Debug.LogError( "Duplicate entry found while parsing data: " + key + " " + value.ToString() );
                PixlogManager.Instance.LogError( value.GetType().Name, "Dupe", id );
            }
            else
            {
                dict.Add( key, value );
            }
        }
    }
}
