/*
 * Raises the health of a fixed set of boss prefabs to a target scaled from a base boss's health
 * times a configured multiplier. One postfix changes the stored scene prefabs by name. Another
 * postfix changes each live Character, using its object name with any "(Clone)" suffix removed.
 * Both paths go through TrySet, which gets the target from TargetHealth and leaves names outside
 * the table untouched.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace MonsterLabZ
{
    internal static class HeroicBossHealth
    {
        /// <summary>
        /// Both hooks are postfixes, so they run after the game's own Awake methods have finished.
        /// </summary>
        internal static void Register(Harmony harmony)
        {
            harmony.Patch(
                AccessTools.Method(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(HeroicBossHealth), nameof(AfterScene)));
            harmony.Patch(
                AccessTools.Method(typeof(Character), "Awake"),
                postfix: new HarmonyMethod(typeof(HeroicBossHealth), nameof(AfterCharacter)));
        }

        static void AfterScene()
        {
            ApplyPrefabs();
        }

        static void AfterCharacter(Character __instance)
        {
            if (__instance == null)
            {
                return;
            }
            // Runs for every character that wakes; unlisted names get a target of 0 and are left
            // as they are.
            TrySet(__instance, PrefabName(__instance.gameObject));
        }

        static void ApplyPrefabs()
        {
            if (ZNetScene.instance == null)
            {
                return;
            }
            string[] names = { "Spider_Boss", "NightmareDragon", "ML_AshHuldraQueen1", "ML_AshHuldraQueen2", "ML_AshHuldraQueen3", "Surtr", "Kraken", "KrakenLD" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject go = ZNetScene.instance.GetPrefab(names[i]);
                if (go == null)
                {
                    continue;
                }
                Character c = go.GetComponent<Character>();
                if (c != null)
                {
                    TrySet(c, names[i]);
                }
            }
        }

        static void TrySet(Character ch, string prefab)
        {
            float target = TargetHealth(prefab);
            if (target <= 0f || ch == null)
            {
                return;
            }
            // Skips the write when health is already within 1 of the target.
            if (Mathf.Abs(ch.m_health - target) < 1f)
            {
                return;
            }
            ch.m_health = target;
        }

        static float TargetHealth(string prefab)
        {
            float mult = HeroicAltarConfiguration.HeroicHealthMultiplier;
            // Multipliers below 1 are raised to 1, so the target is never below the base it
            // scales. Example: multiplier 2 with a Dragon base of 7500 gives 15000.
            if (mult < 1f)
            {
                mult = 1f;
            }

            if (prefab == "Spider_Boss")
            {
                return Vanilla("gd_king", 2500f) * mult;
            }
            if (prefab == "NightmareDragon")
            {
                return Vanilla("Dragon", 7500f) * mult;
            }
            // Matches any name containing AshHuldraQueen in any letter case, which covers all
            // three ML_AshHuldraQueen prefabs.
            if (prefab != null && prefab.IndexOf("AshHuldraQueen", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Vanilla("Fader", 15000f) * mult;
            }
            if (prefab == "Surtr")
            {
                return Vanilla("Fader", 15000f) * mult;
            }
            if (prefab == "Kraken" || prefab == "KrakenLD")
            {
                return Vanilla("Dragon", 7500f) * mult;
            }
            return 0f;
        }

        static float Vanilla(string prefab, float fallback)
        {
            if (ZNetScene.instance == null)
            {
                return fallback;
            }
            GameObject go = ZNetScene.instance.GetPrefab(prefab);
            Character c = go == null ? null : go.GetComponent<Character>();
            // Uses the constant when the scene is not up, the base prefab or its Character is
            // missing, or its health reads below 100.
            if (c == null || c.m_health < 100f)
            {
                return fallback;
            }
            return c.m_health;
        }

        static string PrefabName(GameObject go)
        {
            if (go == null)
            {
                return string.Empty;
            }
            string n = go.name;
            // Example: "Kraken(Clone)" becomes "Kraken", so it matches the table.
            if (n.EndsWith("(Clone)"))
            {
                n = n.Substring(0, n.Length - "(Clone)".Length).TrimEnd();
            }
            return n;
        }
    }
}
