/*
 * Sets the summon cost, meaning the offering item and its count, of four boss altars from the
 * configuration. It does this on two levels. Prefab templates are updated by exact prefab name
 * once both ObjectDB and ZNetScene exist. Live OfferingBowl instances are matched by substrings of
 * their own name, their ancestors' names and their boss prefab's name, both when they wake and on
 * every hover. The hover postfix then adds "Summons" and "Requires" lines to the tooltip of
 * matched bowls. All item lookups go through ObjectDB, so items cannot be found before it exists.
 */
using HarmonyLib;
using UnityEngine;

namespace MonsterLabZ
{
    public static class HeroicAltarCosts
    {
        /// <summary>
        /// Adds four postfixes: ObjectDB.Awake, ZNetScene.Awake, OfferingBowl.Awake and
        /// OfferingBowl.GetHoverText.
        /// </summary>
        public static void Register(Harmony harmony)
        {
            harmony.Patch(
                AccessTools.Method(typeof(ObjectDB), "Awake"),
                postfix: new HarmonyMethod(typeof(HeroicAltarCosts), nameof(AfterDb)));
            harmony.Patch(
                AccessTools.Method(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(HeroicAltarCosts), nameof(AfterScene)));
            harmony.Patch(
                AccessTools.Method(typeof(OfferingBowl), "Awake"),
                postfix: new HarmonyMethod(typeof(HeroicAltarCosts), nameof(AfterBowlAwake)));
            harmony.Patch(
                AccessTools.Method(typeof(OfferingBowl), "GetHoverText"),
                postfix: new HarmonyMethod(typeof(HeroicAltarCosts), nameof(AfterHover)));
        }

        /// <summary>
        /// Both Awake postfixes call ApplyToPrefabs because either object may wake first. The guard
        /// there returns until both exist, so the one that wakes second does the work.
        /// </summary>
        private static void AfterDb()
        {
            ApplyToPrefabs();
        }

        private static void AfterScene()
        {
            ApplyToPrefabs();
        }

        /// <summary>
        /// Covers bowls instantiated after the prefab pass or from prefabs it did not reach; the
        /// bool result is ignored here.
        /// </summary>
        private static void AfterBowlAwake(OfferingBowl __instance)
        {
            BindInstance(__instance);
        }

        /// <summary>
        /// Binding again on each hover keeps the bowl's cost in line with the current config
        /// fields. Bowls that match no heroic site return at once and keep their vanilla tooltip.
        /// </summary>
        private static void AfterHover(OfferingBowl __instance, ref string __result)
        {
            if (!BindInstance(__instance))
            {
                return;
            }

            ItemDrop item;
            int amount;
            if (!TryGetCost(__instance, out item, out amount) || item == null || item.m_itemData == null)
            {
                return;
            }

            // m_name is usually a localization token; Localize turns it into display text when a
            // Localization instance exists.
            string name = item.m_itemData.m_shared != null ? item.m_itemData.m_shared.m_name : item.name;
            if (Localization.instance != null)
            {
                name = Localization.instance.Localize(name);
            }

            // SummonLabel returns null when the bowl has no boss, and then only the Requires line
            // is added.
            string summons = SummonLabel(BossPrefabName(__instance));
            string line = "";

            if (!string.IsNullOrEmpty(summons))
            {
                line += "\n<color=yellow>Summons: " + summons + "</color>";
            }

            line += "\n<color=orange>Requires: " + amount + "x " + name + "</color>";
            // If the existing text already contains "Summons:" (case-insensitive), nothing is
            // appended, so the lines never appear twice.
            if (!string.IsNullOrEmpty(__result) && __result.IndexOf("Summons:", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }

            __result = (__result ?? string.Empty) + line;
        }

        private static void ApplyToPrefabs()
        {
            if (ZNetScene.instance == null || ObjectDB.instance == null)
            {
                return;
            }

            // Passing true makes a missing OfferingBowl on these exact prefabs log a warning.
            SetAltar("Balder_Altar", "TrophyDrake", HeroicAltarConfiguration.BalderDrakeTrophies, true);
            SetAltar("piece_offerbowl_frigga", "SpiderFang", HeroicAltarConfiguration.FriggaSpiderFangs, true);
            SetAltar("AshHuldraQueen_Altar", "TrophyAshHuldraQueen", HeroicAltarConfiguration.AshHuldraQueenTrophies, true);
            ApplySurtrDeposit(HeroicAltarConfiguration.SurtrStones);
        }

        /// <summary>
        /// Every prefab name is tried with the item names in turn until one exists: 3 x 2 gives up to
        /// 6 attempts, and the plain stone wins over the ML_ variant, as on live bowls. Only the first
        /// pair warns when no bowl is found, so fallback names that do not match stay silent.
        /// </summary>
        private static void ApplySurtrDeposit(int amount)
        {
            string[] prefabs = { "piece_deposit_surtrstone", "piece_deposit_surtr", "location_lavachamber" };
            string[] items = { "Surtrstone", "ML_Surtrstone" };
            for (int i = 0; i < prefabs.Length; i++)
            {
                for (int j = 0; j < items.Length; j++)
                {
                    SetAltar(prefabs[i], items[j], amount, i == 0 && j == 0);
                    // GetItem is null when the item prefab does not exist. The inner loop then
                    // goes on to ML_Surtrstone, and if neither exists, both passes only set the
                    // count. The outer loop always visits all three prefabs.
                    if (GetItem(items[j]) != null)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A missing altar prefab returns silently. A null item still sets the count, because
        /// ApplyBowl keeps the bowl's existing item.
        /// </summary>
        private static void SetAltar(string altarPrefab, string itemPrefab, int amount, bool warnIfMissingBowl)
        {
            GameObject altar = ZNetScene.instance.GetPrefab(altarPrefab);
            if (altar == null)
            {
                return;
            }

            ItemDrop item = GetItem(itemPrefab);
            // Passing true also finds bowls on inactive children.
            OfferingBowl[] bowls = altar.GetComponentsInChildren<OfferingBowl>(true);
            if (bowls == null || bowls.Length == 0)
            {
                if (warnIfMissingBowl)
                {
                    HeroicAltarPlugin.LogSource.LogWarning(
                        "Heroic altar costs: no OfferingBowl on " + altarPrefab);
                }
                return;
            }

            for (int i = 0; i < bowls.Length; i++)
            {
                ApplyBowl(bowls[i], item, amount);
            }
        }

        /// <summary>
        /// Checks run in the order Frigga, Balder, Ash Huldra Queen, Surtr, and the first match
        /// wins. The result is true only when a heroic site was matched. Example: a bowl with the
        /// key "piece_offerbowl_frigga(Clone) …" contains "frigga", so it gets SpiderFang with a
        /// count of FriggaSpiderFangs (10 by default).
        /// </summary>
        private static bool BindInstance(OfferingBowl bowl)
        {
            if (bowl == null)
            {
                return false;
            }

            string key = BowlKey(bowl);
            string boss = bowl.m_bossPrefab != null ? bowl.m_bossPrefab.name : string.Empty;

            if (Contains(key, "frigga") || Contains(key, "SpiderCave") || Contains(boss, "Spider_Boss") || Contains(boss, "Frigga"))
            {
                ApplyBowl(bowl, GetItem("SpiderFang"), HeroicAltarConfiguration.FriggaSpiderFangs);
                return true;
            }

            if (Contains(key, "balder") || Contains(boss, "NightmareDragon"))
            {
                ApplyBowl(bowl, GetItem("TrophyDrake"), HeroicAltarConfiguration.BalderDrakeTrophies);
                return true;
            }

            if (Contains(key, "huldra") || Contains(boss, "AshHuldraQueen") || Contains(boss, "ML_AshHuldraQueen"))
            {
                ApplyBowl(bowl, GetItem("TrophyAshHuldraQueen"), HeroicAltarConfiguration.AshHuldraQueenTrophies);
                return true;
            }

            if (Contains(key, "surtr") || Contains(key, "lavachamber") || Contains(boss, "Surtr"))
            {
                // Prefers the plain stone and falls back to ML_Surtrstone, the same order as
                // ApplySurtrDeposit.
                ItemDrop stone = GetItem("Surtrstone") ?? GetItem("ML_Surtrstone");
                ApplyBowl(bowl, stone, HeroicAltarConfiguration.SurtrStones);
                return true;
            }

            return false;
        }

        private static string BossPrefabName(OfferingBowl bowl)
        {
            if (bowl == null || bowl.m_bossPrefab == null)
            {
                return string.Empty;
            }

            return bowl.m_bossPrefab.name;
        }

        /// <summary>
        /// Maps known boss names to display labels. Any other boss shows its prefab name without
        /// "(Clone)", for example "Troll(Clone)" becomes "Troll". An empty name gives null.
        /// </summary>
        private static string SummonLabel(string boss)
        {
            if (Contains(boss, "Spider_Boss") || Contains(boss, "Frigga"))
            {
                return "Frigga";
            }

            if (Contains(boss, "NightmareDragon") || Contains(boss, "Balder"))
            {
                return "Balder (Nightmare Dragon)";
            }

            if (Contains(boss, "AshHuldraQueen") || Contains(boss, "Huldra"))
            {
                return "Ash Huldra Queen";
            }

            if (Contains(boss, "Surtr"))
            {
                return "Surtr";
            }

            if (string.IsNullOrEmpty(boss))
            {
                return null;
            }

            return boss.Replace("(Clone)", string.Empty).Trim();
        }

        /// <summary>
        /// Ordinal, case-insensitive substring test that returns false for a null or empty hay;
        /// callers always pass non-empty literal needles.
        /// </summary>
        private static bool Contains(string hay, string needle)
        {
            return !string.IsNullOrEmpty(hay) && hay.IndexOf(needle, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The loop starts at the bowl's own transform, so its name appears twice, which does not
        /// change the substring tests. Up to eight transforms are read: the bowl plus at most seven
        /// ancestors. The boss prefab name goes last.
        /// </summary>
        private static string BowlKey(OfferingBowl bowl)
        {
            string key = bowl.name;
            Transform t = bowl.transform;
            for (int i = 0; i < 8 && t != null; t = t.parent, i++)
            {
                key += " " + t.name;
            }

            if (bowl.m_bossPrefab != null)
            {
                key += " " + bowl.m_bossPrefab.name;
            }

            return key;
        }

        /// <summary>
        /// The count is always written. The item changes only when it is non-null. m_useItemText is
        /// filled only when empty, so an existing text is never replaced.
        /// </summary>
        private static void ApplyBowl(OfferingBowl bowl, ItemDrop item, int amount)
        {
            if (bowl == null)
            {
                return;
            }

            if (item != null)
            {
                bowl.m_bossItem = item;
            }

            bowl.m_bossItems = amount;
            if (string.IsNullOrEmpty(bowl.m_useItemText) && item != null && item.m_itemData != null && item.m_itemData.m_shared != null)
            {
                bowl.m_useItemText = "Offer " + amount + "x " + item.m_itemData.m_shared.m_name;
            }
        }

        /// <summary>
        /// Reports a cost only when the bowl has an item and a count above zero.
        /// </summary>
        private static bool TryGetCost(OfferingBowl bowl, out ItemDrop item, out int amount)
        {
            item = bowl != null ? bowl.m_bossItem : null;
            amount = bowl != null ? bowl.m_bossItems : 0;
            return item != null && amount > 0;
        }

        /// <summary>
        /// Returns null when ObjectDB is not yet awake, the name is empty, or the prefab has no
        /// ItemDrop.
        /// </summary>
        private static ItemDrop GetItem(string prefab)
        {
            if (ObjectDB.instance == null || string.IsNullOrEmpty(prefab))
            {
                return null;
            }

            GameObject go = ObjectDB.instance.GetItemPrefab(prefab);
            return go != null ? go.GetComponent<ItemDrop>() : null;
        }
    }
}
