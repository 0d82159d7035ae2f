// Stand-in for the game's backend API (api.backend.example): guest players and their sessions,
// wallets, inventories, quests, design entries, inbox, voting, leaderboards, follows, surveys and
// video-ad tokens, all kept in memory and computed from the requests and gamedata.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace Space.Server
{
    class Player
    {
        public int Id, DesignValue, Level = 1, AdsCount;
        /// <summary>Facebook holds the linked Facebook user's id, FacebookFriends that user's friends' ids.</summary>
        public string Device, Facebook, Name = "", Image = "";
        public string[] FacebookFriends = new string[0];
        public long Created, NextBorrow, AllowanceDay = -1, AdsDay;
        public readonly int[] Wallet = new int[6];
        public readonly Dictionary<int, int> Inventory = new Dictionary<int, int>();
        public readonly Dictionary<string, JsonObject> Quests = new Dictionary<string, JsonObject>();
        public readonly HashSet<int> ActiveSurveys = new HashSet<int>(), CompletedSurveys = new HashSet<int>();
        public readonly HashSet<int> Following = new HashSet<int>(), Favorites = new HashSet<int>(), FlaggedBy = new HashSet<int>();
        public readonly Dictionary<string, int> BuyRecord = new Dictionary<string, int>();
        public readonly Dictionary<string, bool> AdTokens = new Dictionary<string, bool>();
        public readonly List<JsonObject> Inbox = new List<JsonObject>();
        public Round Voting;
    }

    class Entry
    {
        public int Id, Challenge, Version, User, Wins, Votes;
        public List<int> Items;
        public bool Resulted;
        public float Score { get { return Votes == 0 ? 0f : 5f * Wins / Votes; } }
    }

    /// <summary>The pairs a player was given to judge.</summary>
    class Round
    {
        public string Token;
        public int Challenge, Voted;
        public List<Entry[]> Pairs;
    }

    class Backend
    {
        public const string Host = "api.backend.example", SessionHeader = "X-Session-Token";
        /// <summary>Wallet names in CurrencyCode order; the index is the wallet key.</summary>
        static readonly string[] Currencies = { "cash", "keys", "diamonds", "tickets", "item", "stars" };
        const int Cash = 0, Keys = 1, Diamonds = 2, Item = 4;
        static readonly int[] StartingWallet = { 1000, 10, 10, 0, 0, 0 };
        const int AllowanceKeys = 5, VotingKeys = 1, PairsPerRound = 5, ResultsShown = 10;
        const long BorrowCooldown = 86400;

        public readonly GameData Data;
        /// <summary>Uploaded profile images by asset path, and designs' screen captures by "renders/&lt;entry id&gt;".</summary>
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
        readonly List<Entry> entries = new List<Entry>();
        readonly Random random = new Random();
        int lastId;

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + GameServer.ClockOffset; } }

        public Backend(GameData data)
        {
            Data = data;
            foreach (var seed in data.List("entries"))
            {
                int userId = Json.Int(seed, "user_id");
                if (!players.TryGetValue(userId, out Player owner))
                    players[userId] = owner = new Player { Id = userId, Name = Json.Str(seed, "name") ?? "", Created = Now };
                lastId = Math.Max(lastId, userId);
                int challenge = Json.Int(seed, "challenge_id");
                var items = Ints(seed["items"]);
                foreach (int item in items) owner.Inventory[item] = 1;
                entries.Add(new Entry
                {
                    Challenge = challenge, Version = Json.Int(Challenge(challenge), "version_i"), User = userId, Items = items,
                    Wins = Json.Int(seed, "wins"), Votes = Json.Int(seed, "votes")
                });
            }
            foreach (var e in entries) e.Id = ++lastId;
            foreach (var seed in data.List("players"))
                if (players.TryGetValue(Json.Int(seed, "user_id"), out Player seeded)) seeded.Facebook = Json.Str(seed, "facebook_id");
        }

        public Reply Handle(string path, IQueryCollection query, string session, byte[] body)
        {
            path = path.TrimEnd('/');
            var json = Json.Parse(body) as JsonObject ?? new JsonObject();
            if (path == "gamedata/md5") return Json.Ok(new JsonObject { ["gameDataHash"] = Data.Md5, ["timestamp"] = Now }, false);
            if (path == "gamedata") return new Reply(200, "application/json", System.Text.Encoding.UTF8.GetBytes(Data.Text));
            if (path == "login") return Login(json);
            if (session == null || !sessions.TryGetValue(session, out int id)) return Json.Error(401, "unauthorized");
            var p = players[id];
            int slash = path.IndexOf('/');
            string head = slash < 0 ? path : path.Substring(0, slash), tail = slash < 0 ? null : path.Substring(slash + 1);
            switch (head == "UserLookup" || head == "DeleteUserMessage" ? head : path)
            {
                case "user": return Json.Ok(Own(p), false);
                case "BuyItem": return Buy(p, json);
                case "Convert": return Convert(p, json);
                case "BuyStoreItem": return BuyStoreItem(p, json);
                case "SubmitDesign": return Submit(p, json, false);
                case "SubmitNUFDesign": return Submit(p, json, true);
                case "GetChallengeEntryDetails": return EntryDetails(json);
                case "SetProfileName": return SetProfileName(p, json);
                case "SetQuestProgress": return SetQuests(p, json);
                case "GetQuestProgress": return Json.Ok(new JsonObject { ["quests"] = Quests(p) });
                case "SetUserPublicProfileImage": return SetImage(p, body);
                case "UserLookup": return WithPlayer(tail, other => Json.Ok(Foreign(other, p)));
                case "FlagProfileName":
                case "FlagUserPublicProfileImage": return WithPlayer(Json.Str(json, "user_id"), other => { other.FlaggedBy.Add(p.Id); return Json.Ok(new JsonObject { ["user_id"] = other.Id }); });
                case "GetUserInbox": return Inbox(p, query);
                case "ClaimUserMessage": return Claim(p, Json.Str(json, "message_id"));
                case "DeleteUserMessage": return Delete(p, tail);
                case "social/friends": return Friends(p, json);
                case "social/follow": return Toggle(p, json, p.Following, true);
                case "social/unfollow": return Toggle(p, json, p.Following, false);
                case "social/favorite": return Toggle(p, json, p.Favorites, true);
                case "social/unfavorite": return Toggle(p, json, p.Favorites, false);
                case "social/inventory":
                    var users = Ints(json["userIds"]).Where(players.ContainsKey).Select(u => (JsonNode)new JsonObject { ["userId"] = u, ["inventory"] = Inventory(players[u]) });
                    return Json.Ok(new JsonObject { ["users"] = new JsonArray(users.ToArray()) });
                case "social/update-friends": return UpdateFriends(p, Json.Str(json, "facebook_token"));
                case "PrepForJudging":
                case "PrepForJudgingBatch": return PrepForJudging(p);
                case "SubmitVote": return Vote(p, json, false);
                case "SubmitVoteBatch": return Vote(p, json, true);
                case "TopDesigns": return TopDesigns(json);
                case "TopDesignValues": return Json.Ok(new JsonObject { ["leaderboard"] = Ranking(players.Values, o => o.DesignValue, DesignValueBoard) });
                case "TopStarScores": return Json.Ok(new JsonObject { ["leaderboard"] = Ranking(players.Values, Score, StarBoard) });
                case "Leaderboards": return Leaderboards(p, json);
                case "RemoveMapping": return RemoveMapping(p);
                case "survey/activate": return ActivateSurvey(p, json);
                case "UserSurveyRecord": return SurveyRecord(p);
                case "tapjoy/activate": return Json.Ok(new JsonObject { ["user_id"] = p.Id });
                case "gluads/activate": return ActivateAd(p);
                case "gluads/collect": return CollectAd(p, json);
                case "gluads/count": return Json.Ok(new JsonObject { ["count"] = AdsToday(p) });
            }
            return Json.Error(404, "unknown_endpoint");
        }

        // ---- players and sessions

        /// <summary>The player named by the Facebook token, else the stored user id, else the device; a new guest otherwise.</summary>
        Reply Login(JsonObject json)
        {
            string device = Json.Str(json, "device_id");
            var facebookUser = FacebookUser(Json.Str(json, "facebook_token"));
            string facebook = facebookUser.FirstOrDefault();
            if (string.IsNullOrEmpty(device)) return Json.Error(400, "missing_device_id");
            var p = players.Values.FirstOrDefault(o => !string.IsNullOrEmpty(facebook) && o.Facebook == facebook);
            if (p == null && players.TryGetValue(Json.Int(json, "user_id"), out Player stored) && stored.Device == device) p = stored;
            p ??= players.Values.FirstOrDefault(o => o.Device == device);
            if (p == null)
            {
                players[++lastId] = p = new Player { Id = lastId, Device = device, Created = Now };
                StartingWallet.CopyTo(p.Wallet, 0);
                foreach (var m in Data.List("mails"))
                    AddMail(p, Json.Str(m, "message_type"), Json.Str(m, "subject"), Json.Str(m, "content"), m["transaction"]?.DeepClone() as JsonArray ?? new JsonArray())["link"] = m["link"]?.DeepClone();
            }
            if (!string.IsNullOrEmpty(facebook) && p.Facebook == null && !players.Values.Any(o => o.Facebook == facebook)) p.Facebook = facebook;
            if (!string.IsNullOrEmpty(facebook) && p.Facebook == facebook) p.FacebookFriends = facebookUser.Skip(1).ToArray();
            UpdateInbox(p);
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = p.Id;
            var data = Own(p);
            data["session_token"] = token;
            int unread = p.Inbox.Count(m => !(bool)m["is_read"]);
            data["actions"] = unread == 0 ? new JsonArray() : new JsonArray(new JsonObject
            {
                ["method"] = "toaster", ["layout"] = "GenericToaster",
                ["image"] = "https://cdn.assets.example/images/storedata/2016/keys_toaster.png",
                ["text"] = unread == 1 ? "You have a new message" : "You have " + unread + " new messages"
            });
            return Json.Ok(data);
        }

        Reply WithPlayer(string id, Func<Player, Reply> answer)
        {
            return int.TryParse(id, out int userId) && players.TryGetValue(userId, out Player other) ? answer(other) : Json.Error(404, "unknown_user");
        }

        JsonObject Own(Player p)
        {
            var user = new JsonObject
            {
                ["user_id"] = p.Id, ["profile"] = Profile(p), ["currency"] = Currency(p), ["inventory"] = Inventory(p),
                ["info"] = new JsonObject { ["created"] = p.Created, ["nextBorrow"] = p.NextBorrow, ["spend"] = 0 },
                ["social"] = Social(p, null), ["quests"] = Quests(p), ["surveys"] = new JsonArray(p.CompletedSurveys.Select(s => (JsonNode)s).ToArray()),
                ["entries"] = ChallengesEntered(p), ["buyRecord"] = new JsonObject(p.BuyRecord.Select(b => KeyValuePair.Create(b.Key, (JsonNode)b.Value))),
                ["adsCount"] = AdsToday(p)
            };
            return user;
        }

        JsonObject Foreign(Player p, Player viewer)
        {
            return new JsonObject
            {
                ["user_id"] = p.Id, ["userId"] = p.Id, ["profile"] = Profile(p), ["social"] = Social(p, viewer), ["entries"] = ChallengesEntered(p),
                ["nextBorrow"] = p.NextBorrow, ["sleeping"] = p.NextBorrow > Now, ["favorite"] = viewer.Favorites.Contains(p.Id)
            };
        }

        JsonObject Profile(Player p)
        {
            return new JsonObject
            {
                ["name"] = p.Name, ["image"] = p.Image, ["score"] = Score(p), ["designValue"] = p.DesignValue, ["level"] = p.Level,
                ["inventoryValue"] = p.Inventory.Sum(i => Json.Int(Data.Find("items", "id", i.Key), "cost_amount_i") * i.Value)
            };
        }

        JsonObject Social(Player p, Player viewer)
        {
            var social = new JsonObject { ["followers"] = players.Values.Count(o => o.Following.Contains(p.Id)), ["following"] = p.Following.Count };
            if (viewer != null) social["followed"] = viewer.Following.Contains(p.Id);
            return social;
        }

        static JsonObject Currency(Player p)
        {
            var currency = new JsonObject();
            for (int i = 0; i < Currencies.Length; i++) if (i != Item) currency[Currencies[i]] = p.Wallet[i];
            return currency;
        }

        static JsonObject Inventory(Player p)
        {
            return new JsonObject(p.Inventory.Where(i => i.Value > 0).Select(i => KeyValuePair.Create(i.Key.ToString(), (JsonNode)i.Value)));
        }

        static JsonArray Quests(Player p)
        {
            return new JsonArray(p.Quests.Values.Select(q => q.DeepClone()).ToArray());
        }

        float Score(Player p)
        {
            var scored = entries.Where(e => e.User == p.Id && e.Votes > 0).ToList();
            return scored.Count == 0 ? 0f : scored.Average(e => e.Score);
        }

        JsonArray ChallengesEntered(Player p)
        {
            return new JsonArray(entries.Where(e => e.User == p.Id).OrderByDescending(e => Json.Long(Challenge(e.Challenge), "end_date"))
                .Select(e => (JsonNode)ChallengeRef(e.Challenge, e.Version)).ToArray());
        }

        static JsonObject ChallengeRef(int id, int version)
        {
            return new JsonObject { ["id"] = id, ["version_i"] = version };
        }

        /// <summary>Wallet, inventory and profile: what UserManager.ApplyTransaction reads.</summary>
        JsonObject Wallet(Player p, JsonObject data = null)
        {
            data ??= new JsonObject();
            data["user_id"] = p.Id;
            data["currency"] = Currency(p);
            data["inventory"] = Inventory(p);
            data["profile"] = Profile(p);
            return data;
        }

        // ---- wallet

        /// <summary>Transaction items as (type, item id, count); the type is a CurrencyCode name or number. Null if one is unknown.</summary>
        static List<(int type, int item, int count)> Items(JsonNode list)
        {
            var items = new List<(int, int, int)>();
            foreach (var node in list as JsonArray ?? new JsonArray())
            {
                var typeNode = node?["type"];
                int type = typeNode is JsonValue v && v.TryGetValue(out string name) && !int.TryParse(name, out _)
                    ? Array.IndexOf(Currencies, name.ToLowerInvariant()) : (int)Json.AsLong(typeNode, -1);
                int count = Json.Int(node, "count_i");
                if (type < 0 || type >= Currencies.Length || count < 0) return null;
                items.Add((type, Json.Int(node, "item_id"), count));
            }
            return items;
        }

        int Has(Player p, int type, int item)
        {
            return type == Item ? p.Inventory.GetValueOrDefault(item) : p.Wallet[type];
        }

        void Credit(Player p, int type, int item, int count)
        {
            if (type == Item) p.Inventory[item] = p.Inventory.GetValueOrDefault(item) + count;
            else p.Wallet[type] += count;
        }

        /// <summary>Debits every cost and credits every reward, or refuses without change when the wallet is short.</summary>
        Reply Pay(Player p, IEnumerable<(int type, int item, int count)> costs, IEnumerable<(int type, int item, int count)> rewards, Func<JsonObject> answer = null)
        {
            var total = costs.GroupBy(c => (c.type, c.type == Item ? c.item : 0)).Select(g => (g.Key.type, g.Key.Item2, g.Sum(c => c.count))).ToList();
            foreach (var (type, item, count) in total)
                if (Has(p, type, item) < count)
                    return Json.Refuse("insufficient_funds", "Not enough " + Currencies[type], Wallet(p));
            foreach (var (type, item, count) in total) Credit(p, type, item, -count);
            foreach (var (type, item, count) in rewards) Credit(p, type, item, count);
            return Json.Ok(Wallet(p, answer?.Invoke()));
        }

        Reply Buy(Player p, JsonObject json)
        {
            var items = Items(json["transaction"]);
            if (items == null || items.Count == 0 || items.Any(i => i.type != Item)) return Json.Error(400, "bad_transaction");
            var costs = new List<(int, int, int)>();
            foreach (var (_, item, count) in items)
            {
                var data = Data.Find("items", "id", item);
                if (data == null) return Json.Refuse("unknown_item", "This item is not for sale");
                string costType = Json.Str(data, "cost_type");
                costs.Add((string.IsNullOrEmpty(costType) ? Currencies.Length - 1 : Array.IndexOf(Currencies, costType.ToLowerInvariant()), 0, Json.Int(data, "cost_amount_i") * count));
            }
            return Pay(p, costs, items);
        }

        /// <summary>Buys keys or cash with diamonds at the config's rates.</summary>
        Reply Convert(Player p, JsonObject json)
        {
            var items = Items(json["transaction"]);
            if (items == null || items.Count == 0 || items.Any(i => i.type == Item || i.type == Diamonds)) return Json.Error(400, "bad_transaction");
            var costs = items.Select(i => (Diamonds, 0, i.count * (int)(i.type == Keys ? Data.Config("CONERSION_COST_KEY", 5) : i.type == Cash ? Data.Config("CONERSION_COST_CASH", 1) : 1)));
            return Pay(p, costs, items.Select(i => (i.type, 0, i.count)));
        }

        Reply BuyStoreItem(Player p, JsonObject json)
        {
            string key = Json.Str(json, "storeKey");
            var store = Data.Find("store_data", "key", key);
            if (store == null) return Json.Refuse("unknown_store_item", "This offer is no longer available");
            if (!string.IsNullOrEmpty(Json.Str(store, "product_id"))) return Json.Refuse("in_app_purchase", "This offer is sold through the store");
            long start = Json.Long(store, "start_date"), end = Json.Long(store, "end_date", long.MaxValue), limit = Json.Long(store, "limit");
            if (Now < start || Now > end || limit > 0 && p.BuyRecord.GetValueOrDefault(key) >= limit)
                return Json.Refuse("unavailable", "This offer is no longer available");
            var cost = Items(new JsonArray(store["cost"]?.DeepClone()));
            var rewards = Items(store["rewards"]);
            if (cost == null || rewards == null) return Json.Error(500, "bad_store_data");
            return Pay(p, cost, rewards, () =>
            {
                p.BuyRecord[key] = p.BuyRecord.GetValueOrDefault(key) + 1;
                return new JsonObject { ["storeKey"] = key };
            });
        }

        // ---- challenges and entries

        JsonObject Challenge(int id)
        {
            return Data.Find("challenges", "id", id);
        }

        static int ChallengeId(JsonNode json)
        {
            return json?["challenge"] is JsonObject c ? Json.Int(c, "id") : Json.Int(json, "challenge");
        }

        static List<int> Ints(JsonNode list)
        {
            return (list as JsonArray ?? new JsonArray()).Select(n => (int)Json.AsLong(n is JsonObject o ? o["item_id"] ?? o["id"] : n)).ToList();
        }

        /// <summary>
        /// Enters a design in a live challenge: debits the entry cost (keys), credits the challenge's
        /// entry rewards and the design value of its items, keeps its screen capture as the entry's
        /// render and starts the borrow cooldowns; the tutorial's submit records its first quest.
        /// </summary>
        Reply Submit(Player p, JsonObject json, bool tutorial)
        {
            int id = ChallengeId(json);
            var challenge = Challenge(id);
            if (challenge == null) return Json.Error(404, "unknown_challenge");
            if (Now < Json.Long(challenge, "start_date") || Now >= Json.Long(challenge, "end_date")) return Json.Refuse("challenge_closed", "This challenge is closed");
            if (entries.Any(e => e.User == p.Id && e.Challenge == id)) return Json.Refuse("already_entered", "You have already entered this challenge");
            var items = Ints(json["items"]);
            var borrowed = (json["borrowed"] as JsonArray ?? new JsonArray()).Select(b => (user: Json.Int(b, "userId"), item: Json.Int(b, "itemId"))).ToList();
            if (!tutorial && items.Any(i => !borrowed.Any(b => b.item == i) && Has(p, Item, i) < items.Count(x => x == i)))
                return Json.Refuse("missing_items", "Some items in your design are not yours");
            var rewards = Items(challenge["rewards"]) ?? new List<(int, int, int)>();
            int cost = tutorial ? 0 : Json.Int(challenge, "cost");
            var friends = borrowed.Select(b => b.user).Distinct().Where(players.ContainsKey).ToList();
            var reply = Pay(p, new[] { (Keys, 0, cost) }, rewards, () =>
            {
                var entry = new Entry { Id = ++lastId, Challenge = id, Version = Json.Int(challenge, "version_i"), User = p.Id, Items = items };
                entries.Add(entry);
                if (tutorial) SetQuest(p, "Tutorial.Welcome", 1);
                if (Json.Str(json, "image") is string image) Uploads["renders/" + entry.Id] = System.Convert.FromBase64String(image);
                p.DesignValue += items.Sum(i => Json.Int(Data.Find("items", "id", i), "cost_amount_i"));
                LevelUp(p);
                if (friends.Count > 0) p.NextBorrow = Now + BorrowCooldown;
                foreach (int f in friends) players[f].NextBorrow = Now + BorrowCooldown;
                return new JsonObject
                {
                    ["entry"] = EntryJson(entry), ["nextBorrow"] = p.NextBorrow,
                    ["friends"] = new JsonArray(friends.Select(f => (JsonNode)new JsonObject { ["user_id"] = f, ["nextBorrow"] = players[f].NextBorrow }).ToArray())
                };
            });
            return reply;
        }

        /// <summary>Raises the level to the highest user level the design value reaches, crediting each new level's rewards.</summary>
        void LevelUp(Player p)
        {
            foreach (var level in Data.List("user_levels").OrderBy(l => Json.Int(l, "level")))
                if (Json.Int(level, "level") > p.Level && p.DesignValue >= Json.Int(level, "designValue"))
                {
                    p.Level = Json.Int(level, "level");
                    foreach (var (type, item, count) in Items(level["rewards"]) ?? new List<(int, int, int)>()) Credit(p, type, item, count);
                }
        }

        JsonObject EntryJson(Entry e)
        {
            var owner = players[e.User];
            return new JsonObject
            {
                ["challenge"] = ChallengeRef(e.Challenge, e.Version), ["challengeEntryId"] = e.Id, ["user_id"] = e.User,
                ["profile"] = Profile(owner), ["score"] = e.Score, ["likes"] = e.Wins,
                ["items"] = new JsonArray(e.Items.Select(i => (JsonNode)i).ToArray()),
                ["image_resize_url"] = "https://cdn.assets.example/renders/" + e.Id + "_{0}.jpg"
            };
        }

        Reply EntryDetails(JsonObject json)
        {
            int user = Json.Int(json, "user_id");
            var ids = (json["challenges"] as JsonArray ?? new JsonArray()).Select(c => Json.Int(c, "id")).ToHashSet();
            return Json.Ok(new JsonObject { ["entries"] = new JsonArray(entries.Where(e => e.User == user && ids.Contains(e.Challenge)).Select(e => (JsonNode)EntryJson(e)).ToArray()) });
        }

        // ---- profile and quests

        Reply SetProfileName(Player p, JsonObject json)
        {
            string name = Json.Str(json, "name")?.Trim();
            string problem = string.IsNullOrEmpty(name) ? "Your name can't be empty."
                : players.Values.Any(o => o != p && string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)) ? "Another designer already uses the name " + name + "." : null;
            if (problem != null)
                return Json.Refuse("invalid_name", problem, new JsonObject
                {
                    ["message"] = new JsonObject { ["title"] = "NAME UNAVAILABLE", ["boldText"] = name ?? "", ["text"] = problem, ["buttonText"] = "OK" }
                });
            p.Name = name;
            return Json.Ok(new JsonObject { ["profile"] = Profile(p) });
        }

        /// <summary>Takes {key, progress} or {quests: [...]}; answers every quest of the player. The tutorial's last saved step, Tutorial.HelpButton, records Tutorial.Completed.</summary>
        Reply SetQuests(Player p, JsonObject json)
        {
            var list = json["quests"] as JsonArray ?? new JsonArray(json.DeepClone());
            foreach (var quest in list)
            {
                string key = Json.Str(quest, "key");
                if (string.IsNullOrEmpty(key)) return Json.Error(400, "missing_key");
                SetQuest(p, key, Json.Int(quest, "progress"));
            }
            return Json.Ok(new JsonObject { ["quests"] = Quests(p) });
        }

        void SetQuest(Player p, string key, int progress)
        {
            if (!p.Quests.TryGetValue(key, out JsonObject stored))
                p.Quests[key] = stored = new JsonObject { ["id"] = p.Quests.Count + 1, ["key"] = key };
            stored["progress"] = progress;
            stored["timestamp"] = Now;
            if (key == "Tutorial.HelpButton" && progress == 1) SetQuest(p, "Tutorial.Completed", 1);
        }

        Reply SetImage(Player p, byte[] body)
        {
            if (body.Length == 0) return Json.Error(400, "empty_image");
            string path = "profiles/" + p.Id + "_" + Uploads.Count + ".jpg";
            Uploads[path] = body;
            p.Image = "https://cdn.assets.example/" + path;
            return Json.Ok(new JsonObject { ["image_url"] = p.Image });
        }

        // ---- inbox

        /// <summary>Adds the day's allowance and the results of finished challenges the player entered.</summary>
        void UpdateInbox(Player p)
        {
            string time = Data.Find("config", "name", "DAILY_ALLOWANCE_TIME")?["value"]?.ToString() ?? "5";
            var parts = time.Split(':').Select(s => int.TryParse(s, out int n) ? n : 0).Concat(new[] { 0, 0, 0 }).ToArray();
            long day = (Now - 8 * 3600 - parts[0] * 3600 - parts[1] * 60 - parts[2]) / 86400;
            if (day > p.AllowanceDay)
            {
                p.AllowanceDay = day;
                AddMail(p, "daily_allowance", "Daily allowance", "Here are your keys for today.", new JsonArray(Transaction(Keys, Keys, AllowanceKeys)));
            }
            foreach (var e in entries.Where(e => e.User == p.Id && !e.Resulted))
            {
                var challenge = Challenge(e.Challenge);
                if (challenge == null || Now < Json.Long(challenge, "vote_end_date")) continue;
                e.Resulted = true;
                var prizes = Items(new JsonArray((challenge["prizes"] as JsonArray ?? new JsonArray()).Where(z => e.Score >= Json.Double(z, "stars_f")).Select(z => z.DeepClone()).ToArray()));
                var mail = AddMail(p, "event_results", Json.Str(challenge, "title") + " Results are in!", "Your design scored " + e.Score.ToString("0.0") + " stars.",
                    new JsonArray((prizes ?? new List<(int, int, int)>()).Select(z => (JsonNode)Transaction(z.Item1, z.Item2, z.Item3)).ToArray()));
                var result = EntryJson(e);
                result["image_url"] = string.Format(Json.Str(result, "image_resize_url"), 512);
                result["userScore"] = e.Score;
                mail["result"] = result;
            }
        }

        static JsonObject Transaction(int type, int item, int count)
        {
            return new JsonObject { ["type"] = type, ["item_id"] = item, ["count_i"] = count };
        }

        JsonObject AddMail(Player p, string type, string subject, string content, JsonArray transaction)
        {
            var mail = new JsonObject
            {
                ["id"] = (++lastId).ToString(), ["from_id"] = "Design Team", ["to_id"] = p.Id.ToString(), ["subject"] = subject, ["content"] = content,
                ["message_type"] = type, ["transaction"] = transaction, ["is_read"] = false, ["sent_ts"] = Now
            };
            p.Inbox.Insert(0, mail);
            return mail;
        }

        Reply Inbox(Player p, IQueryCollection query)
        {
            UpdateInbox(p);
            int offset = int.TryParse(query["offset"], out int o) ? Math.Max(o, 0) : 0;
            int limit = int.TryParse(query["limit"], out int l) ? Math.Max(l, 0) : p.Inbox.Count;
            return Json.Ok(new JsonObject { ["inbox"] = new JsonArray(p.Inbox.Skip(offset).Take(limit).Select(m => m.DeepClone()).ToArray()), ["total"] = p.Inbox.Count });
        }

        /// <summary>Credits the mail's transaction once (items times LIMITED_ITEM_USE_MULTIPLIER, as the client shows it).</summary>
        Reply Claim(Player p, string id)
        {
            var mail = p.Inbox.FirstOrDefault(m => Json.Str(m, "id") == id);
            if (mail == null) return Json.Error(404, "unknown_message");
            if ((bool)mail["is_read"]) return Json.Refuse("already_claimed", "This message was already opened");
            mail["is_read"] = true;
            int multiplier = (int)Data.Config("LIMITED_ITEM_USE_MULTIPLIER", 0);
            foreach (var (type, item, count) in Items(mail["transaction"]) ?? new List<(int, int, int)>())
                Credit(p, type, item, type == Item ? count * multiplier : count);
            return Json.Ok(Wallet(p, new JsonObject { ["message_id"] = id }));
        }

        Reply Delete(Player p, string id)
        {
            int removed = p.Inbox.RemoveAll(m => Json.Str(m, "id") == id);
            return removed == 0 ? Json.Error(404, "unknown_message") : Json.Ok(new JsonObject { ["message_id"] = id });
        }

        // ---- social

        /// <summary>
        /// What Facebook answers for an access token: its user's id, then the ids of the user's
        /// friends (the Facebook stand-in's token is "fb-&lt;id&gt;-&lt;friend id&gt;-..."); none for another token.
        /// </summary>
        static string[] FacebookUser(string token)
        {
            return token != null && token.StartsWith("fb-") ? token.Substring(3).Split('-', StringSplitOptions.RemoveEmptyEntries) : new string[0];
        }

        /// <summary>The players linked to the Facebook friends of the player's linked Facebook user.</summary>
        List<Player> FacebookFriends(Player p)
        {
            return players.Values.Where(o => p.Facebook != null && o.Facebook != null && p.FacebookFriends.Contains(o.Facebook)).ToList();
        }

        /// <summary>Reads the friends from the player's Facebook token again; answers them.</summary>
        Reply UpdateFriends(Player p, string token)
        {
            var facebookUser = FacebookUser(token);
            if (p.Facebook == null || facebookUser.FirstOrDefault() != p.Facebook) return Json.Refuse("not_linked", "This account is not linked to Facebook");
            p.FacebookFriends = facebookUser.Skip(1).ToArray();
            return Json.Ok(new JsonObject { ["friends"] = new JsonArray(FacebookFriends(p).Select(f => (JsonNode)Foreign(f, p)).ToArray()) });
        }

        /// <summary>The Facebook friends who play, sorted by the given comma-separated fields and orders, one page.</summary>
        Reply Friends(Player p, JsonObject json)
        {
            var sorts = (Json.Str(json, "sort") ?? "").Split(',');
            var orders = (Json.Str(json, "order") ?? "").Split(',');
            var all = FacebookFriends(p);
            IEnumerable<Player> friends = all.OrderBy(f => 0);
            for (int i = 0; i < sorts.Length; i++)
            {
                Func<Player, long> key = sorts[i] == "sleeping" ? f => f.NextBorrow > Now ? 1 : 0 : sorts[i] == "designValue" ? f => f.DesignValue : f => f.Id;
                bool descending = i < orders.Length && orders[i] == "desc";
                friends = descending ? ((IOrderedEnumerable<Player>)friends).ThenByDescending(key) : ((IOrderedEnumerable<Player>)friends).ThenBy(key);
            }
            int offset = Json.Int(json, "offset"), limit = Json.Int(json, "limit");
            var page = friends.Skip(offset).Take(limit > 0 ? limit : int.MaxValue);
            return Json.Ok(new JsonObject { ["total"] = all.Count, ["friends"] = new JsonArray(page.Select(f => (JsonNode)Foreign(f, p)).ToArray()) });
        }

        Reply Toggle(Player p, JsonObject json, HashSet<int> set, bool add)
        {
            int target = Json.Int(json, "target");
            if (target == p.Id || !players.ContainsKey(target)) return Json.Refuse("unknown_user", "This designer can't be found");
            if (add) set.Add(target); else set.Remove(target);
            return Json.Ok(Foreign(players[target], p));
        }

        Reply RemoveMapping(Player p)
        {
            if (p.Facebook == null) return Json.Error(400, "not_linked");
            p.Facebook = null;
            return Json.Ok(new JsonObject { ["user_id"] = p.Id });
        }

        // ---- voting and leaderboards

        /// <summary>Pairs of other players' entries in a challenge now in voting, under a new token.</summary>
        Reply PrepForJudging(Player p)
        {
            var candidates = Data.List("challenges")
                .Where(c => Json.Long(c, "vote_start_date") <= Now && Now < Json.Long(c, "vote_end_date"))
                .Select(c => entries.Where(e => e.Challenge == Json.Int(c, "id") && e.User != p.Id).OrderBy(e => random.Next()).ToList())
                .FirstOrDefault(list => list.Count >= 2);
            if (candidates == null) return Json.Refuse("no_designs", "There are no designs to vote on right now");
            var pairs = Enumerable.Range(0, Math.Min(PairsPerRound, candidates.Count / 2)).Select(i => new[] { candidates[2 * i], candidates[2 * i + 1] }).ToList();
            p.Voting = new Round { Token = Guid.NewGuid().ToString("N"), Challenge = candidates[0].Challenge, Pairs = pairs };
            return Json.Ok(new JsonObject
            {
                ["challenge"] = ChallengeRef(candidates[0].Challenge, candidates[0].Version), ["token"] = p.Voting.Token,
                ["voting_pairs"] = new JsonArray(pairs.Select(pair => (JsonNode)new JsonArray(pair.Select(e => (JsonNode)EntryJson(e)).ToArray())).ToArray())
            });
        }

        /// <summary>Counts the votes of the round's next pair (or, batched, of every pair); the completed round earns keys and records the tutorial's voting quest.</summary>
        Reply Vote(Player p, JsonObject json, bool batch)
        {
            var round = p.Voting;
            if (round == null || round.Challenge != ChallengeId(json) || batch && Json.Str(json, "token") != round.Token)
                return Json.Refuse("token_already_used", "This voting round is over");
            var pairs = batch ? round.Pairs : round.Pairs.Skip(round.Voted).Take(1).ToList();
            var votes = batch ? (json["voteBatch"] as JsonArray ?? new JsonArray()).ToList() : new List<JsonNode> { json["votes"] };
            if (votes.Count != pairs.Count) return Json.Error(400, "bad_votes");
            for (int i = 0; i < pairs.Count; i++)
                foreach (var vote in votes[i] as JsonArray ?? new JsonArray())
                {
                    var entry = pairs[i].FirstOrDefault(e => batch ? e.Id == Json.Int(vote, "challenge_entry_id") : e.User == Json.Int(vote, "user_id"));
                    if (entry == null) return Json.Error(400, "bad_votes");
                    entry.Votes++;
                    if (Json.Int(vote, "score") > 0) entry.Wins++;
                }
            round.Voted += pairs.Count;
            bool completed = round.Voted >= round.Pairs.Count;
            if (completed)
            {
                p.Voting = null;
                p.Wallet[Keys] += VotingKeys;
                SetQuest(p, "Tutorial.EnterVoting", 1);
            }
            return Json.Ok(Wallet(p, new JsonObject { ["completed"] = completed, ["keys_rewarded"] = completed ? VotingKeys : 0 }));
        }

        /// <summary>One challenge's best entries, or the best of each finished challenge, latest first.</summary>
        Reply TopDesigns(JsonObject json)
        {
            int id = Json.Int(json, "challengeId");
            var challenges = id != 0 ? new List<int> { id }
                : Data.List("challenges").Where(c => Json.Long(c, "vote_end_date") <= Now).OrderByDescending(c => Json.Long(c, "vote_end_date")).Select(c => Json.Int(c, "id")).ToList();
            var top = challenges.SelectMany(c => entries.Where(e => e.Challenge == c).OrderByDescending(e => e.Score).Take(id != 0 ? ResultsShown : 3));
            return Json.Ok(new JsonObject { ["leaderboard"] = new JsonArray(top.Select(e => (JsonNode)EntryJson(e)).ToArray()) });
        }

        /// <summary>A board's type, as LeaderboardLayout shows its score: a design value, or stars.</summary>
        const int DesignValueBoard = 1, StarBoard = 2;

        JsonArray Ranking(IEnumerable<Player> group, Func<Player, float> score, int type)
        {
            var ranked = group.OrderByDescending(score).ThenBy(o => o.Id).Take(ResultsShown).ToList();
            return new JsonArray(ranked.Select((o, i) => (JsonNode)new JsonObject
            {
                ["rank"] = i + 1, ["userId"] = o.Id, ["score"] = score(o), ["type"] = type, ["profile"] = Profile(o)
            }).ToArray());
        }

        Reply Leaderboards(Player p, JsonObject json)
        {
            var boards = new JsonArray
            {
                new JsonObject { ["title"] = "TOP DESIGNERS", ["anchor"] = "TOP", ["leaderboard"] = Ranking(players.Values, o => o.DesignValue, DesignValueBoard) },
                new JsonObject { ["title"] = "FOLLOWING", ["anchor"] = "FOLLOWING", ["social"] = "following", ["leaderboard"] = Ranking(p.Following.Select(f => players[f]).Append(p), o => o.DesignValue, DesignValueBoard) }
            };
            if (Json.Long(json, "include_facebook_friends") != 0)
                boards.Add(new JsonObject { ["title"] = "FRIENDS", ["anchor"] = "FRIENDS", ["social"] = "friends", ["leaderboard"] = Ranking(p.Facebook == null ? new Player[0] : FacebookFriends(p).Append(p), o => o.DesignValue, DesignValueBoard) });
            return Json.Ok(new JsonObject { ["leaderboards"] = boards });
        }

        // ---- surveys and ads

        Reply ActivateSurvey(Player p, JsonObject json)
        {
            int id = Json.Int(json, "surveyId");
            var survey = Data.Find("surveys", "id", id);
            long end = Json.Long(survey, "end_date");
            if (survey == null || Now < Json.Long(survey, "start_date") || end != 0 && Now >= end) return Json.Refuse("unknown_survey", "This survey is no longer available");
            if (p.CompletedSurveys.Contains(id)) return Json.Refuse("survey_completed", "You have already taken this survey");
            p.ActiveSurveys.Add(id);
            return Json.Ok(new JsonObject { ["surveyId"] = id });
        }

        /// <summary>Surveys opened since the last record count as finished; each sends its reward by mail.</summary>
        Reply SurveyRecord(Player p)
        {
            foreach (int id in p.ActiveSurveys)
            {
                p.CompletedSurveys.Add(id);
                AddMail(p, "gift", "Thanks for taking our survey", "Here is your reward.", Data.Find("surveys", "id", id)["rewards"]?.DeepClone() as JsonArray ?? new JsonArray());
            }
            p.ActiveSurveys.Clear();
            return Json.Ok(new JsonObject { ["surveys"] = new JsonArray(p.CompletedSurveys.Select(s => (JsonNode)s).ToArray()) });
        }

        int AdsToday(Player p)
        {
            long day = Now / 86400;
            if (p.AdsDay != day) { p.AdsDay = day; p.AdsCount = 0; }
            return p.AdsCount;
        }

        Reply ActivateAd(Player p)
        {
            if (AdsToday(p) >= Data.Config("ZENMETOR_ADS_MAX_VIDEOS_PER_DAY", 20))
                return Json.Refuse("already_watched_max_ads", "NO VIDEOS\nAVAILABLE");
            string token = Guid.NewGuid().ToString("N");
            p.AdTokens[token] = false;
            return Json.Ok(new JsonObject { ["token"] = token });
        }

        Reply CollectAd(Player p, JsonObject json)
        {
            string token = Json.Str(json, "token") ?? "";
            if (!p.AdTokens.TryGetValue(token, out bool used)) return Json.Refuse("invalid_token", "This video was not started here");
            if (used) return Json.Refuse("token_already_used", "This reward was already collected");
            var rewards = Items(json["transaction"]);
            if (rewards == null || rewards.Any(r => r.type != Diamonds)) return Json.Error(400, "bad_transaction");
            p.AdTokens[token] = true;
            AdsToday(p);
            p.AdsCount++;
            foreach (var (type, item, count) in rewards) Credit(p, type, item, count);
            return Json.Ok(Wallet(p, new JsonObject { ["count"] = p.AdsCount }));
        }
    }
}
