/*
 * Checks that the plug-in fills in each heroic altar's OfferingBowl cost (boss item, count and use
 * text) once both the item database and the scene have woken, and that hover text gains summon and
 * cost lines. Each test builds objects from Program, wakes them with SetActive(true), and then
 * reads the bowl through Bowl and AssertCost. AssertCost looks the altar up on ZNetScene.instance.
 * The tests cover both wake orders, a preset use text, a prefab without a bowl, renamed Surtr
 * prefabs, bowls that wake later, and a count of zero.
 */
using MonsterLabZ.Example;
using UnityEngine;
using Xunit;

namespace MonsterLabZ.Tests
{
    public class AltarCostTests : PluginTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Once_both_databases_wake_in_either_order_every_altar_prefab_asks_its_cost(bool itemsFirst)
        {
            GameObject items = Program.ItemDatabase();
            GameObject scene = Program.Scene();
            (itemsFirst ? items : scene).SetActive(true);
            // While only one database is awake, no cost is applied, so Balder's bowl still has a
            // count of 0.
            Assert.Equal(0, Bowl(scene.GetComponent<ZNetScene>().GetPrefab("Balder_Altar")).m_bossItems);
            (itemsFirst ? scene : items).SetActive(true);

            // Balder's 7 is the value the settings file from PluginTest sets for
            // Balder_TrophyDrake.
            AssertCost("Balder_Altar", "TrophyDrake", 7, "Offer 7x $item_trophy_drake");
            AssertCost("piece_offerbowl_frigga", "SpiderFang", 10, "Offer 10x $item_spiderfang");
            AssertCost("AshHuldraQueen_Altar", "TrophyAshHuldraQueen", 10, "Offer 10x $item_trophy_ashhuldra");
            AssertCost("piece_deposit_surtrstone", "Surtrstone", 10, "Offer 10x $item_surtrstone");
        }

        [Fact]
        public void A_set_use_text_stays_an_altar_without_a_bowl_warns_and_Surtr_falls_back_to_other_names()
        {
            GameObject items = Program.ItemDatabase();
            GameObject scene = Program.Scene();
            ZNetScene prefabs = scene.GetComponent<ZNetScene>();
            // A use text set beforehand is kept, as the later "Offer trophies" assertion shows,
            // while the item and count are still filled in.
            Bowl(prefabs.GetPrefab("Balder_Altar")).m_useItemText = "Offer trophies";
            // The replacement prefab has no OfferingBowl, so the plug-in is expected to log a
            // warning for it and carry on with the other altars.
            prefabs.m_prefabs.Remove(prefabs.GetPrefab("AshHuldraQueen_Altar"));
            prefabs.m_prefabs.Add(Program.Prefab("AshHuldraQueen_Altar"));
            // Both Surtr prefabs are renamed so the test can show that the altar and its item are
            // still paired under these other names.
            prefabs.GetPrefab("piece_deposit_surtrstone").name = "location_lavachamber";
            items.GetComponent<ObjectDB>().GetItemPrefab("Surtrstone").name = "ML_Surtrstone";
            items.SetActive(true);

            // Log captures console output only while the scene wakes, and the exact match below
            // allows that single warning line and nothing else.
            string log = Log(() => scene.SetActive(true));

            Assert.Equal("[Warning:MonsterLabZ] Heroic altar costs: no OfferingBowl on AshHuldraQueen_Altar\n", log);
            AssertCost("Balder_Altar", "TrophyDrake", 7, "Offer trophies");
            AssertCost("location_lavachamber", "ML_Surtrstone", 10, "Offer 10x $item_surtrstone");
        }

        [Fact]
        public void A_waking_bowl_is_matched_by_its_name_its_parents_or_its_boss_and_an_unrelated_one_is_left_alone()
        {
            ZNetScene scene = WakeGame();
            // This bowl has no boss, so only its "(Clone)" name can link it to Frigga's cost.
            GameObject byParent = Program.Altar("piece_offerbowl_frigga(Clone)", null);
            // This bowl has a generic name, so only its NightmareDragon boss can link it to
            // Balder's drake-trophy cost.
            GameObject byBoss = Program.Altar("altar(Clone)", scene.GetPrefab("NightmareDragon"));
            GameObject unrelated = Program.Altar("troll_altar(Clone)", Program.Boss("Troll", 600f));
            // The count is preset to 3 so the test can see that the unrelated bowl keeps it,
            // rather than merely staying unset.
            Bowl(unrelated).m_bossItems = 3;
            byParent.SetActive(true);
            byBoss.SetActive(true);
            unrelated.SetActive(true);

            Assert.Equal("SpiderFang", Bowl(byParent).m_bossItem.name);
            Assert.Equal(10, Bowl(byParent).m_bossItems);
            Assert.Equal("TrophyDrake", Bowl(byBoss).m_bossItem.name);
            Assert.Equal("Offer 7x $item_trophy_drake", Bowl(byBoss).m_useItemText);
            Assert.Null(Bowl(unrelated).m_bossItem);
            Assert.Equal(3, Bowl(unrelated).m_bossItems);
        }

        [Fact]
        public void Hover_text_gains_the_boss_and_the_localized_cost_once_and_an_unrelated_bowl_keeps_its_text()
        {
            ZNetScene scene = WakeGame();
            OfferingBowl bowl = Bowl(scene.GetPrefab("Balder_Altar"));
            GameObject unrelated = Program.Altar("troll_altar", Program.Boss("Troll", 600f));

            // "$item_trophy_drake" is localized to "Drake Trophy" in both the use line and the
            // orange Requires line.
            Assert.Equal(
                "offerbowl\n[E] Offer 7x Drake Trophy" +
                "\n<color=yellow>Summons: Balder (Nightmare Dragon)</color>\n<color=orange>Requires: 7x Drake Trophy</color>",
                bowl.GetHoverText());
            Assert.Equal("offerbowl\n[E] ", Bowl(unrelated).GetHoverText());
        }

        [Fact]
        public void Hover_text_that_already_names_a_boss_or_a_count_of_zero_gets_no_lines()
        {
            // With sets Frigga's count to 0 for this body only, and restores it even if an
            // assertion throws.
            With(ref HeroicAltarConfiguration.FriggaSpiderFangs, 0, () =>
            {
                ZNetScene scene = WakeGame();
                OfferingBowl balder = Bowl(scene.GetPrefab("Balder_Altar"));
                // A use text that already says "Summons:" means no extra lines are added.
                balder.m_useItemText = "Summons: Balder";
                Assert.Equal("offerbowl\n[E] Summons: Balder", balder.GetHoverText());
                // A count of 0 still produces the "Offer 0x" use text, but no Summons or Requires
                // lines.
                Assert.Equal("offerbowl\n[E] Offer 0x Spider Fang", Bowl(scene.GetPrefab("piece_offerbowl_frigga")).GetHoverText());
            });
        }

        /// <summary>
        /// AssertCost needs a scene that has already woken, since it reads ZNetScene.instance. It
        /// compares the item by prefab name.
        /// </summary>
        static void AssertCost(string altar, string item, int count, string useText)
        {
            OfferingBowl bowl = Bowl(ZNetScene.instance.GetPrefab(altar));
            Assert.Equal(item, bowl.m_bossItem.name);
            Assert.Equal(count, bowl.m_bossItems);
            Assert.Equal(useText, bowl.m_useItemText);
        }
    }
}
