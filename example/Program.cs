// The host's part, done by hand because the game and BepInEx can't be had here: it loads the
// plug-in as the loader does, wakes the game's databases, altars and bosses as the game does on
// start, and loads a small saved world as a dedicated server does. Every result printed comes from
// the plug-in's own code on this content and on BepInEx/config/pelsavex.MLZHeroicAltars.cfg under
// the current folder.
using System;
using System.Linq;
using UnityEngine;

namespace MonsterLabZ.Example
{
    internal static class Program
    {
        internal static readonly string[] Altars = { "Balder_Altar", "piece_offerbowl_frigga", "AshHuldraQueen_Altar", "piece_deposit_surtrstone" };
        internal static readonly string[] HeroicBosses = { "Spider_Boss", "NightmareDragon", "ML_AshHuldraQueen1", "Surtr", "Kraken" };

        static void Main()
        {
            // As the loader does.
            new GameObject("BepInEx_Manager").AddComponent<HeroicAltarPlugin>();

            // As the game does on start: the item database, then the scene's prefabs, wake.
            GameObject db = ItemDatabase();
            GameObject sceneObject = Scene();
            db.SetActive(true);
            sceneObject.SetActive(true);
            ZNetScene scene = ZNetScene.instance;

            Console.WriteLine("== Altars");
            foreach (string altar in Altars)
            {
                Console.WriteLine(scene.GetPrefab(altar).GetComponentsInChildren<OfferingBowl>(true)[0].GetHoverText() + "\n");
            }
            Console.WriteLine("== Heroic bosses");
            foreach (string boss in HeroicBosses)
            {
                Console.WriteLine(boss + ": " + scene.GetPrefab(boss).GetComponent<Character>().m_health);
            }

            // One boss and one altar come to life in the world, their values copied from the prefab
            // before they wake, as instantiation does.
            GameObject spawned = Boss("Spider_Boss(Clone)", 5000f);
            spawned.SetActive(true);
            Console.WriteLine("Spider_Boss(Clone) in the world: " + spawned.GetComponent<Character>().m_health);
            GameObject liveAltar = Altar("AshHuldraQueen_Altar(Clone)", scene.GetPrefab("ML_AshHuldraQueen1"));
            liveAltar.SetActive(true);
            Console.WriteLine("AshHuldraQueen_Altar(Clone) in the world:\n" + liveAltar.GetComponentsInChildren<OfferingBowl>(false)[0].GetHoverText());

            // As a dedicated server does on loading a world.
            Console.WriteLine("\n== Loading the world as a server");
            ZoneSystem zs = World(true);
            zs.Load();
            Console.WriteLine("\n== Sites after the load");
            foreach (ZoneSystem.LocationInstance site in zs.m_locationInstances.Values.OrderBy(i => i.m_location.m_prefabName))
            {
                Console.WriteLine(site.m_location.m_prefabName + " at " + site.m_position.ToString("F0") + (site.m_placed ? " placed" : " not placed"));
            }
        }

        /// <summary>
        /// The item database with the offering items and their localized names, not yet awake.
        /// </summary>
        internal static GameObject ItemDatabase()
        {
            Localization.instance = new Localization();
            Localization.instance.m_words["item_trophy_drake"] = "Drake Trophy";
            Localization.instance.m_words["item_spiderfang"] = "Spider Fang";
            Localization.instance.m_words["item_trophy_ashhuldra"] = "Ash Huldra Queen Trophy";
            Localization.instance.m_words["item_surtrstone"] = "Surtr Stone";
            GameObject dbObject = Prefab("_ObjectDB");
            ObjectDB db = dbObject.AddComponent<ObjectDB>();
            db.m_items.Add(Item("TrophyDrake", "$item_trophy_drake"));
            db.m_items.Add(Item("SpiderFang", "$item_spiderfang"));
            db.m_items.Add(Item("TrophyAshHuldraQueen", "$item_trophy_ashhuldra"));
            db.m_items.Add(Item("Surtrstone", "$item_surtrstone"));
            return dbObject;
        }

        /// <summary>
        /// The scene with the base bosses, the heroic bosses and the altars, not yet awake.
        /// </summary>
        internal static GameObject Scene()
        {
            GameObject sceneObject = Prefab("_ZNetScene");
            ZNetScene scene = sceneObject.AddComponent<ZNetScene>();
            scene.m_prefabs.Add(Boss("gd_king", 2500f));
            scene.m_prefabs.Add(Boss("Dragon", 7500f));
            scene.m_prefabs.Add(Boss("Fader", 15000f));
            foreach (string boss in HeroicBosses)
            {
                scene.m_prefabs.Add(Boss(boss, 5000f));
            }
            scene.m_prefabs.Add(Altar("Balder_Altar", scene.GetPrefab("NightmareDragon")));
            scene.m_prefabs.Add(Altar("piece_offerbowl_frigga", scene.GetPrefab("Spider_Boss")));
            scene.m_prefabs.Add(Altar("AshHuldraQueen_Altar", scene.GetPrefab("ML_AshHuldraQueen1")));
            scene.m_prefabs.Add(Altar("piece_deposit_surtrstone", scene.GetPrefab("Surtr")));
            return sceneObject;
        }

        /// <summary>
        /// A saved world on a server or a client: the eight location types, a few generated zones,
        /// the spider cave loaded near the centre beside a player's bed, the Ash Huldra Queen's altar
        /// loaded too close to Balder's, a well in the sea, two shipwrecks, and other sites missing.
        /// </summary>
        internal static ZoneSystem World(bool server)
        {
            ZNet.instance = new ZNet(server);
            WorldGenerator.instance = new WorldGenerator();
            ZoneSystem zs = new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
            ZoneSystem.ZoneLocation spider = Type(zs, "SpiderCave01", Heightmap.Biome.Mistlands, 1);
            ZoneSystem.ZoneLocation balder = Type(zs, "Balder_Altar", Heightmap.Biome.Mountain, 1);
            ZoneSystem.ZoneLocation huldra = Type(zs, "AshHuldraQueen_Altar", Heightmap.Biome.AshLands, 1);
            ZoneSystem.ZoneLocation cave = Type(zs, "AshlandsCave_01", Heightmap.Biome.AshLands, 2);
            Type(zs, "AshlandsCave_02", Heightmap.Biome.AshLands, 2);
            ZoneSystem.ZoneLocation well = Type(zs, "Mystical_Well0", Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, 2);
            ZoneSystem.ZoneLocation wreck = Type(zs, "ML_ShipWreck02", Heightmap.Biome.Ocean, 2);
            Type(zs, "ML_ShipWreck03", Heightmap.Biome.Ocean, 2);
            foreach (ZoneSystem.ZoneLocation ocean in zs.m_locations.Where(l => l.m_biome == Heightmap.Biome.Ocean))
            {
                ocean.m_minAltitude = -1000f;
                ocean.m_maxAltitude = 0f;
            }

            // The zones around the spawn and to the south-west are generated.
            for (int x = -6; x <= 6; x++)
            {
                for (int y = -6; y <= 6; y++)
                {
                    zs.m_generatedZones.Add((x, y));
                    zs.m_generatedZones.Add((x - 31, y - 31));
                }
            }
            Saved(zs, spider, new Vector3(300f, 0f, 200f), true);
            Saved(zs, balder, new Vector3(-2200f, 0f, 2200f), false);
            Saved(zs, huldra, new Vector3(-1600f, 0f, 2200f), true);
            Saved(zs, well, new Vector3(2200f, 0f, 2200f), false);
            Saved(zs, cave, new Vector3(9300f, 0f, -2100f), false);
            Saved(zs, wreck, new Vector3(-2400f, 0f, -600f), false);
            Saved(zs, wreck, new Vector3(-2400f, 0f, 400f), false);

            GameObject bed = new GameObject("bed");
            bed.transform.position = new Vector3(320f, WorldGenerator.instance.GetHeight(320f, 200f), 200f);
            bed.AddComponent<Bed>();
            bed.AddComponent<Collider>();
            return zs;
        }

        internal static GameObject Prefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.SetActive(false);
            return prefab;
        }

        static GameObject Item(string prefabName, string itemName)
        {
            GameObject prefab = Prefab(prefabName);
            prefab.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = itemName;
            return prefab;
        }

        internal static GameObject Boss(string prefabName, float health)
        {
            GameObject prefab = Prefab(prefabName);
            prefab.AddComponent<Character>().m_health = health;
            return prefab;
        }

        /// <summary>
        /// An altar with its bowl on a child, not yet awake.
        /// </summary>
        internal static GameObject Altar(string prefabName, GameObject boss)
        {
            GameObject altar = Prefab(prefabName);
            GameObject bowl = new GameObject("offerbowl");
            bowl.transform.parent = altar.transform;
            bowl.AddComponent<OfferingBowl>().m_bossPrefab = boss;
            return altar;
        }

        internal static ZoneSystem.ZoneLocation Type(ZoneSystem zs, string prefabName, Heightmap.Biome biome, int quantity)
        {
            ZoneSystem.ZoneLocation location = new ZoneSystem.ZoneLocation
            {
                m_prefabName = prefabName,
                m_biome = biome,
                m_quantity = quantity,
                m_maxDistance = 10000f,
                m_maxDistanceFromCenter = 10000f,
                m_maxAltitude = 1000f,
                m_minDistanceFromSimilar = 500f,
            };
            zs.m_locations.Add(location);
            return location;
        }

        /// <summary>
        /// A site in the save; a placed one in a generated zone also stands in the world.
        /// </summary>
        internal static void Saved(ZoneSystem zs, ZoneSystem.ZoneLocation location, Vector3 position, bool placed)
        {
            position.y = WorldGenerator.instance.GetHeight(position.x, position.z);
            zs.RegisterLocation(location, position, placed);
            if (placed)
            {
                zs.SpawnLocation(location, 0, position, Quaternion.identity, ZoneSystem.SpawnMode.Full, null, true);
            }
        }
    }
}
