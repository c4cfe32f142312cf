/*
 * Holds the mod's settings as static fields whose initial values equal the defaults passed to
 * Bind, so code that reads them before Bind runs sees the same numbers. Bind reads each entry from
 * the BepInEx config file once and copies its Value into the matching field. Later changes to the
 * config entries at runtime do not reach these fields, because ints, floats and bools are copied
 * by value. Entries are grouped under three sections: SummonCosts, World and HeroicCombat.
 */
using BepInEx.Configuration;

namespace MonsterLabZ
{
    internal static class HeroicAltarConfiguration
    {
        /// <summary>
        /// Offering counts for the four summon sites; HeroicAltarCosts writes them into each
        /// matching OfferingBowl as m_bossItems, both on prefabs and on live bowls.
        /// </summary>
        internal static int BalderDrakeTrophies = 10;
        internal static int FriggaSpiderFangs = 10;
        internal static int AshHuldraQueenTrophies = 10;
        internal static int SurtrStones = 10;

        /// <summary>
        /// World placement switches and limits, bound under the "World" section; no code in this
        /// document reads them.
        /// </summary>
        internal static bool RetrofitMissingLocations = true;
        internal static bool PlaceInGeneratedZones = true;
        internal static bool ForcePlaceAnywhere = true;
        internal static bool SkipPlayerBuiltZones = true;
        /// <summary>
        /// Radius measured from world center, in the same units as the other distance settings.
        /// </summary>
        internal static float MinDistanceFromWorldCenter = 2000f;
        internal static float MinLandAltitude = 8f;

        /// <summary>
        /// Scales heroic boss health relative to a vanilla boss, bound under "HeroicCombat".
        /// </summary>
        internal static float HeroicHealthMultiplier = 3f;
        internal static float SpiderCaveMinDistance = 2000f;
        internal static float SpiderCaveMaxDistance = 10000f;
        internal static float MinDistanceBetweenHeroicSites = 1500f;

        /// <summary>
        /// Must run before the Harmony patches are registered, because HeroicAltarCosts reads these
        /// fields inside its postfixes; HeroicAltarPlugin.Awake calls it first. Section and key
        /// strings identify the stored entry, so renaming one makes BepInEx create a fresh entry at
        /// its default and drop the user's saved value.
        /// </summary>
        internal static void Bind(ConfigFile config)
        {
            BalderDrakeTrophies = config.Bind(
                "SummonCosts",
                "Balder_TrophyDrake",
                10,
                "Offering count at Balder_Altar (NightmareDragon).").Value;

            FriggaSpiderFangs = config.Bind(
                "SummonCosts",
                "Frigga_SpiderFang",
                10,
                "Offering count at piece_offerbowl_frigga (Spider_Boss).").Value;

            AshHuldraQueenTrophies = config.Bind(
                "SummonCosts",
                "AshHuldraQueen_TrophyAshHuldraQueen",
                10,
                "Offering count at AshHuldraQueen_Altar.").Value;

            SurtrStones = config.Bind(
                "SummonCosts",
                "Surtr_Surtrstone",
                10,
                "Deposit count on Lava Chamber Surtr pile.").Value;

            RetrofitMissingLocations = config.Bind(
                "World",
                "RetrofitMissingLocations",
                true,
                "Server: if MLZ sites were never baked into this save, place remaining copies. Zones that already have a location are skipped; empty generated zones are used when PlaceInGeneratedZones is true.").Value;

            PlaceInGeneratedZones = config.Bind(
                "World",
                "PlaceInGeneratedZones",
                true,
                "Allow missing MLZ dungeons/altars into already generated zones.").Value;

            ForcePlaceAnywhere = config.Bind(
                "World",
                "ForcePlaceAnywhere",
                true,
                "If the correct biome has no slot, steal a zone in another biome (still beyond MinDistanceFromWorldCenter, not on player builds).").Value;

            SkipPlayerBuiltZones = config.Bind(
                "World",
                "SkipPlayerBuiltZones",
                true,
                "Do not place or steal a zone that already has player pieces (beds, crafting, wards, creator != 0).").Value;

            MinDistanceFromWorldCenter = config.Bind(
                "World",
                "MinDistanceFromWorldCenter",
                2000f,
                "Do not place MLZ retrofit sites inside this radius of world center (spawn). Relocates copies that are closer.").Value;

            MinLandAltitude = config.Bind(
                "World",
                "MinLandAltitude",
                8f,
                "Boss caves/altars (not Kraken) must sit this many meters above Valheim sea (water Y is 30). 8 means terrain Y >= 38. Underwater copies are removed and replaced.").Value;

            HeroicHealthMultiplier = config.Bind(
                "HeroicCombat",
                "HealthMultiplierVsVanillaRegionBoss",
                3f,
                "MLZ heroic boss HP = this × vanilla biome boss (Frigga×Elder, Balder×Moder, Ash Queen/Surtr×Fader, Kraken×Moder).").Value;

            // Min and max are bound as separate entries, and Bind does not compare them, so how
            // they relate is left to the code that reads them.
            SpiderCaveMinDistance = config.Bind(
                "World",
                "SpiderCaveMinDistanceFromCenter",
                2000f,
                "Frigga SpiderCave01 min meters from world center. Upstream is 500–1000 m (inside the spawn ring, already generated on old worlds).").Value;

            SpiderCaveMaxDistance = config.Bind(
                "World",
                "SpiderCaveMaxDistanceFromCenter",
                10000f,
                "Frigga SpiderCave01 max meters from world center.").Value;

            // Only the three altar sites named in the description are kept apart by this distance.
            MinDistanceBetweenHeroicSites = config.Bind(
                "World",
                "MinDistanceBetweenHeroicSites",
                1500f,
                "Frigga, Balder, and Ash Queen altar must be at least this far apart (XZ). Overlapping copies are relocated. Does not apply to shipwrecks.").Value;
        }
    }
}
