// Stand-in for the ZenmetorAds advertising SDK: no ad network is reached. A placement loads when
// the SDK config names its reward ({"rewards": {"<placement>": <amount>}}), and otherwise fails to
// load; showing it shows a blank ad and reports the placement's reward.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Csdk.ZenmetorAds
{
    public class ZenmetorAdsFactory
    {
        public IAdvertising CreateAdvertising(GameObject owner, string configJson, Dictionary<string, object> customParams)
        {
            return new Advertising(configJson);
        }
    }

    public interface IAdvertising
    {
        event Action<CustomAction> CustomActionReceived;
        event Action<PlacementEvent> PlacementEventReceived;
        event Action<Reward> RewardReceived;

        bool IsLoaded(string advertisementType, string placement, Dictionary<string, object> extras);
        void Load(string advertisementType, string placement, Dictionary<string, object> extras);
        void Show(string advertisementType, string placement, Dictionary<string, object> extras);
        void Discard(string advertisementType, string identifier, Dictionary<string, object> extras);
    }

    public class CustomAction { }

    public class PlacementEvent
    {
        public string AdvertisementType, Placement, Status;
        public object Error;

        public override string ToString() { return Status + " " + AdvertisementType + "/" + Placement + (Error != null ? " error: " + Error : ""); }
    }

    public class Reward
    {
        public int Amount;
        public string AdvertisementType, Identifier;

        public override string ToString() { return Amount + " for " + AdvertisementType + "/" + Identifier; }
    }

    class Advertising : IAdvertising
    {
        readonly Dictionary<string, object> rewards;
        readonly HashSet<string> loaded = new HashSet<string>();

        public event Action<CustomAction> CustomActionReceived;
        public event Action<PlacementEvent> PlacementEventReceived;
        public event Action<Reward> RewardReceived;

        public Advertising(string configJson)
        {
            var config = MiniJSON.Json.Deserialize(configJson) as Dictionary<string, object>;
            rewards = config?.GetValueOrDefault("rewards") as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        public bool IsLoaded(string advertisementType, string placement, Dictionary<string, object> extras)
        {
            return loaded.Contains(advertisementType + "/" + placement);
        }

        public void Load(string advertisementType, string placement, Dictionary<string, object> extras)
        {
            bool known = rewards.ContainsKey(placement);
            if (known) loaded.Add(advertisementType + "/" + placement);
            Raise(advertisementType, placement, "loadFinished", known ? null : "no ad for placement " + placement);
        }

        public void Show(string advertisementType, string placement, Dictionary<string, object> extras)
        {
            Raise(advertisementType, placement, "showStarted", null);
            RewardReceived?.Invoke(new Reward { Amount = Convert.ToInt32(rewards[placement]), AdvertisementType = advertisementType, Identifier = placement });
            Raise(advertisementType, placement, "showFinished", null);
        }

        public void Discard(string advertisementType, string identifier, Dictionary<string, object> extras)
        {
            loaded.Remove(advertisementType + "/" + identifier);
        }

        void Raise(string advertisementType, string placement, string status, object error)
        {
            PlacementEventReceived?.Invoke(new PlacementEvent { AdvertisementType = advertisementType, Placement = placement, Status = status, Error = error });
        }
    }
}
