/*
 * BepInEx entry point that requires the plugin with GUID "MonsterLabZ", so it loads after that
 * plugin and not at all without it. Awake binds the configuration, then registers three groups of
 * Harmony patches on one shared Harmony instance.
 */
using BepInEx;
using HarmonyLib;

namespace MonsterLabZ
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(MlzUnmodifiedGuid, BepInDependency.DependencyFlags.HardDependency)]
    public sealed class HeroicAltarPlugin : BaseUnityPlugin
    {
        private const string PluginGuid = "pelsavex.MLZHeroicAltars";
        private const string PluginName = "MLZ Heroic Altars";
        private const string PluginVersion = "1.0.12";
        private const string MlzUnmodifiedGuid = "MonsterLabZ";

        internal static HeroicAltarPlugin Instance;
        /// <summary>
        /// The one log source that every part writes to, made once so sources do not pile up.
        /// </summary>
        internal static readonly BepInEx.Logging.ManualLogSource LogSource = BepInEx.Logging.Logger.CreateLogSource("MonsterLabZ");

        /// <summary>
        /// Config is bound before any patch is registered, so the postfixes already see the
        /// configured values.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            HeroicAltarConfiguration.Bind(Config);
            Harmony harmony = new Harmony(PluginGuid);
            HeroicAltarCosts.Register(harmony);
            MissingLocationRetrofit.Register(harmony);
            HeroicBossHealth.Register(harmony);
        }
    }
}
