/*
 * Parses a series of challenges from a JSON dictionary: display colors with fallbacks, the
 * challenge ids, a begin time and reward tiers keyed by entry count. The begin time is looked up
 * through Engine.GameData.challengeDict, so challenges must be indexed before series are built.
 * GenerateFakeSeriesData instead fills a series from fixed values and registers it directly in
 * Engine.GameData's series list and challenge map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MiniJSON;

namespace com.dalvalin.space
{
    public class SeriesData
    {
        public int id;
        public string name;
        public string desc;
        public List<int> challengeIds;
        public List<PrizeData> rewards;
        public Color baseColor;
        public Color selectedColor;

        public long beginTime;

        /// <summary>
        /// Pairs an entry count with its list of rewards.
        /// </summary>
        public class PrizeData
        {
            public int entryCountRequired;
            public List<TransactionItem> rewards;
        }

        public SeriesData()
        {
        }

        public SeriesData(Dictionary<string, object> data)
        {
            id = Util.GetInt(data, "id");
            name = Util.GetString(data, "name");
            desc = Util.GetString(data, "desc");

            // The default hex is passed as the fallback for a missing key, and a string that fails
            // to parse is only logged.
            string base_color_hex = Util.GetString(data, "color_base_c", defaultBaseColor);
            if (!ColorUtility.TryParseHtmlString(base_color_hex, out baseColor))
            {
                Debug.LogError("unable to parse hex string for base color " + base_color_hex);
            }

            string selected_color_hex = Util.GetString(data, "color_select_c", defaultSelectedColor);
            if (!ColorUtility.TryParseHtmlString(selected_color_hex, out selectedColor))
            {
                Debug.LogError("unable to parse hex string for selected color " + selected_color_hex);
            }

            beginTime = 0;

            // A missing challenges list becomes an empty list, so the loops here and later code
            // can iterate it.
            challengeIds = Util.GetList<int>(data, "challenges");
            if (challengeIds == null)
            {
                challengeIds = new List<int>();
            }

            // beginTime becomes the earliest positive StartTime among the listed challenges found
            // in challengeDict: 500, 300 and 0 give 300. With no match, or no Engine.GameData, it
            // stays 0.
            if(Engine.GameData != null)
            {
                foreach(int challengeId in challengeIds)
                {
                    ChallengeData ch = null;
                    Engine.GameData.challengeDict.TryGetValue(challengeId, out ch);
                    if(ch != null && ch.StartTime > 0)
                    {
                        beginTime = ((beginTime == 0) ? ch.StartTime : (long)Math.Min(beginTime, ch.StartTime));
                    }
                }
            }

            //I didn't add a new reward type, so i'm reusing TransactionItem for series rewards
            Dictionary<string, object> rewardDict = Util.GetDict(data, "entry_rewards_o");
            // Keys of entry_rewards_o are entry counts written as strings, and keys that are not
            // integers are skipped. Each value is a list of TransactionItem dictionaries.
            rewards = new List<PrizeData>();
            foreach(var entry in rewardDict)
            {
                List<object> serializedRewards = entry.Value as List<object>;
                int required = 0;
                if(int.TryParse(entry.Key, out required))
                {
                    List<TransactionItem> rewards_entry = new List<TransactionItem>();
                    for (int i = 0; i < serializedRewards.Count; i++)
                    {
                        rewards_entry.Add(new TransactionItem(serializedRewards[i] as Dictionary<string, object>));
                    }
                    rewards.Add(new PrizeData() { entryCountRequired = required, rewards = rewards_entry });
                }
            }

            // Tiers end up in ascending order of entry count: keys 5 and 2 give tier 2 first, then
            // tier 5.
            rewards.Sort((a, b) => { return a.entryCountRequired.CompareTo(b.entryCountRequired); });


        }

        private const string defaultBaseColor = "#9B1849FF";
        private const string defaultSelectedColor = "#B63063FF";

        public static SeriesData GenerateFakeSeriesData()
        {
            // The id, desc and beginTime fields keep their defaults here.
            SeriesData faked = new SeriesData();
            
            faked.challengeIds = new List<int>() { 755, 756, 759, 760, 735, 747 };
            faked.name = "Christmas Cheer";

            List<TransactionItem> rewards = new List<TransactionItem>() {
                new TransactionItem(CurrencyCode.Item, 1245, 1),
                new TransactionItem(CurrencyCode.Item, 1177, 1),
                new TransactionItem(CurrencyCode.Cash,1743, 100),
                new TransactionItem(CurrencyCode.Diamonds,1193, 100),
                new TransactionItem(CurrencyCode.Item,3957, 100),
                new TransactionItem(CurrencyCode.Item,1193, 100), };

            faked.rewards = new List<PrizeData>() { new PrizeData() { entryCountRequired = 4, rewards = rewards } };

            ColorUtility.TryParseHtmlString("#9B1849FF", out faked.baseColor);
            ColorUtility.TryParseHtmlString("#8B1849FF", out faked.selectedColor);

            // This writes into Engine.GameData directly, and Dictionary.Add throws if any of these
            // challenge ids already maps to a series.
            Engine.GameData.seriesList.Add(faked);
            for (int i = 0; i < faked.challengeIds.Count; i++)
            {
                Engine.GameData.challengeIDToSeriesDict.Add(faked.challengeIds[i], faked);
            }

            return faked;
        }
    }
}
