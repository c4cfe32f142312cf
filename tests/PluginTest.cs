using System;
using System.IO;
using System.Reflection;
using MonsterLabZ.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonsterLabZ.Tests
{
    /// <summary>
    /// Loads the plug-in once per process, as the loader does, from a settings file that sets some
    /// keys and leaves the rest to their defaults. Each test then starts from an empty scene.
    /// </summary>
    public abstract class PluginTest
    {
        static PluginTest()
        {
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText(
                "BepInEx/config/pelsavex.MLZHeroicAltars.cfg",
                "[SummonCosts]\nBalder_TrophyDrake = 7\n\n[World]\nMinDistanceBetweenHeroicSites = 1200\n\n" +
                "[HeroicCombat]\n# Boss health\nHealthMultiplierVsVanillaRegionBoss = 2.5\n");
            new GameObject("BepInEx_Manager").AddComponent<HeroicAltarPlugin>();
        }

        protected PluginTest()
        {
            GameObject.s_live.Clear();
            ObjectDB.instance = null;
            ZNetScene.instance = null;
            typeof(MissingLocationRetrofit).GetField("_queued", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>
        /// The item database and the scene, woken in that order.
        /// </summary>
        protected static ZNetScene WakeGame()
        {
            Program.ItemDatabase().SetActive(true);
            Program.Scene().SetActive(true);
            return ZNetScene.instance;
        }

        protected static OfferingBowl Bowl(GameObject altar)
        {
            return altar.GetComponentsInChildren<OfferingBowl>(true)[0];
        }

        /// <summary>
        /// Runs the body with one setting changed, then puts the setting back.
        /// </summary>
        protected static void With<T>(ref T setting, T value, Action body)
        {
            T old = setting;
            setting = value;
            try
            {
                body();
            }
            finally
            {
                setting = old;
            }
        }

        protected static string Log(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }
    }
}
