// One test a job of the mod, played in the example host's world.
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using LumberjackMod;
using MelonLoader;
using S2_LJ.WoodKit;
using UnityEngine;
using Xunit;
using static Play;

public class JobTests
{
    private static ItemDefinition Def(string id) => Registry.GetItem<ItemDefinition>(id);

    [Fact]
    public void StartRegistersSettingsAndItems_AFailedStartDrawsNothing()
    {
        Fresh();
        Assert.Contains(MelonLogger.Lines, l => l.Contains("Lumberjack loaded."));
        MelonPreferences.Save();
        string cfg = File.ReadAllText(Path.Combine(W.Saves, "MelonPreferences.cfg"));
        foreach (string key in new[] { "[Lumberjack]", "PriceMultiplier =", "AxeHits =", "SawSeconds =", "Stumps =", "RegrowAll =" })
            Assert.Contains(key, cfg);
        // The null-conditional Name makes an unregistered ID show up as null in the failed
        // comparison instead of throwing.
        Assert.Equal(new[] { "Felling Axe", "Chainsaw", "Pine Log" }, new[] { "lj_axe", "lj_chainsaw", "lj_log" }.Select(id => Def(id)?.Name));

        // With Host.Ok false, a buy, an equip, aiming and eight clicks are expected to draw no GUI
        // label and to leave tree 0 standing. The finally sets it back to true so later tests
        // start normally.
        Host.Ok = false;
        try
        {
            W.Buy("lj_axe");
            W.Equip("lj_axe");
            W.GoTo(0);
            for (int i = 0; i < 8; i++) W.Click();
            Assert.Empty(GUI.Drawn);
            Assert.True(W.Standing(0));
        }
        finally { Host.Ok = true; }
    }

    [Fact]
    public void HardwareShopsSellTheToolsAtPriceTimesMultiplier_NotTheLog()
    {
        // Fresh runs with the multiplier at 0.5, and the finally puts it back to 1 even if Fresh
        // throws, so other tests see the default price.
        var price = Pref("PriceMultiplier", 1f);
        price.Value = 0.5f;
        // Listings are cleared before Fresh, so the exact lists asserted below hold only what that
        // start adds.
        foreach (var s in W.Shops) s.Listings.Clear();
        try { Fresh(); }
        finally { price.Value = 1f; }
        foreach (var s in W.Shops.Take(2))
            Assert.Equal(new[] { "lj_axe 80", "lj_chainsaw 450" }, s.Listings.Select(l => $"{l.Item.ID} {l.Price:0}"));
        Assert.Empty(W.Shops[2].Listings);
    }

    [Fact]
    public void TheAxeFellsATreeAfterAxeHitsSwings()
    {
        Fresh();
        W.Buy("lj_axe");
        W.Equip("lj_axe");
        W.GoTo(0);
        W.Frame();
        Assert.True(Shows("[Click] Chop this tree down"));
        // Makes AxeHits - 1 clicks, one short of felling. With AxeHits at 5 that is 4 clicks,
        // which leaves the prompt at one more.
        for (int i = 1; i < LumberCore.AxeHits.Value; i++) W.Click();
        Assert.True(Shows("[Click] Chop (1 more)"));
        Assert.True(W.Standing(0));
        W.Click();
        Assert.True(Shows("Timber!"));
        Assert.Equal(0f, W.Map.GetPixel(0, 0).a);
        Assert.False(W.Trunks[0].activeSelf);
        Assert.True(W.Standing(1));
        Assert.Empty(W.Piles);
        // The pile is expected only after time passes: there is none right after the fall and
        // exactly one after six more seconds.
        W.Run(6);
        Assert.Single(W.Piles);
        // The stump marker must lie at tree 0's x to two decimal places.
        Assert.Equal(World.TreeAt[0].x, Assert.Single(Named("LJ_StumpHit")).position.x, 2);
        W.Inventory.EquippedIndex = -1;
        W.Frame();
        Assert.False(Shows("Aim at a tree trunk"));
    }

    [Fact]
    public void TheChainsawFellsATreeAfterSawSecondsHeld()
    {
        Fresh();
        W.Buy("lj_chainsaw");
        W.Equip("lj_chainsaw");
        W.GoTo(1);
        // Holding 0.3 s short of SawSeconds leaves the tree standing. The next 0.5 s brings the
        // total to SawSeconds + 0.2, past the limit.
        W.Hold(LumberCore.SawSeconds.Value - 0.3f);
        Assert.True(Shows("Cutting..."));
        Assert.True(W.Standing(1));
        W.Hold(0.5f);
        Assert.True(Shows("Timber!"));
        Assert.False(W.Standing(1));
    }

    [Fact]
    public void AStumpIsDugUpWithTheAxe_AndCutOutWithTheChainsaw()
    {
        string save = Fresh();
        Fell(0);
        Fell(1, "lj_chainsaw");
        Assert.Equal(2, Named("LJ_StumpHit").Length);
        // A single axe click on tree 2 is expected to leave that tree standing, as asserted after
        // the stump is dug.
        W.Equip("lj_axe");
        W.GoTo(2);
        W.Frame();
        W.Click();
        W.GoTo(0);
        W.LookAt(World.TreeAt[0] + Vector3.up * 0.2f);
        W.Run(0.1f);
        Assert.True(Shows("[Click] Dig up the stump"));
        // A stump takes half the axe hits, by integer division: AxeHits of 5 gives 2 clicks.
        for (int i = 0; i < LumberCore.AxeHits.Value / 2; i++) W.Click();
        Assert.True(Shows("Stump's out."));
        Assert.True(W.Standing(2));
        W.Equip("lj_chainsaw");
        W.GoTo(1);
        W.LookAt(World.TreeAt[1] + Vector3.up * 0.2f);
        // In the same way the chainsaw takes half the saw time here, plus a 0.2 s margin.
        W.Hold(LumberCore.SawSeconds.Value / 2 + 0.2f);
        Assert.Empty(Named("LJ_StumpHit"));
        W.SaveGame.Save();
        // Both trees' entries are expected in the save, joined by a semicolon. Each ends in 0,
        // where the single felled tree in the save test below ends in 1.
        Assert.Contains("10.00,0.00,10.00,1.200,0;16.00,0.00,10.00,1.200,0", Data(save));
    }

    [Fact]
    public void LogsAreTaken_AllThatFit_NoneWhenThePocketsAreFull()
    {
        Fresh();
        Fell(0);
        var slots = W.Inventory.Slots;
        // Slot 0 holds 17 logs and every other slot holds an axe. Slot 0 is then expected to take
        // 3 of the pile's 5 logs, reaching 20, which leaves 2 behind.
        for (int i = 0; i < slots.Count; i++) slots[i].ItemInstance = i == 0 ? Def("lj_log").GetDefaultInstance(17) : Def("lj_axe").GetDefaultInstance(1);
        Vector3 pile = W.Piles.Single().position;
        // Stands 2.3 units on the back side of the pile, facing it, so that the take prompt is
        // expected to show.
        W.Walk(pile + Vector3.back * 2.3f);
        W.LookAt(pile);
        W.Frame();
        Assert.True(Shows("[E] Take the logs (5)"));
        W.Key(KeyCode.E);
        Assert.True(Shows("3 Pine Logs. No room for the other 2."));
        W.Key(KeyCode.E);
        Assert.True(Shows("No room in your pockets for the logs."));
        Assert.Equal(20, Count("lj_log"));
        // Emptying slot 1 gives the last 2 logs a place: 20 + 2 = 22, and the emptied pile is
        // expected to disappear.
        slots[1].ItemInstance = null;
        W.Key(KeyCode.E);
        Assert.True(Shows("2 Pine Logs."));
        Assert.Equal(22, Count("lj_log"));
        Assert.Empty(W.Piles);
        Assert.Contains(W.Notes.Shown, n => n.Contains("sell them at the Pawn Shop"));
    }

    [Fact]
    public void FelledTreesStayDownInTheirOwnSave_RegrowAllWipesThemOnce()
    {
        string save = Fresh();
        Fell(0);
        W.SaveGame.Save();
        Assert.Contains("\"Felled\":\"10.00,0.00,10.00,1.200,1\"", Data(save));
        // Loading the same save keeps tree 0 down with one stump, while a new save from Fresh has
        // the tree standing again.
        W.Load(save);
        W.Run(10);
        Assert.False(W.Standing(0));
        Assert.Single(Named("LJ_StumpHit"));
        Fresh();
        W.Run(10);
        Assert.True(W.Standing(0));

        var regrow = Pref("RegrowAll", false);
        // RegrowAll is expected to act only once: the load regrows the tree, sets the setting back
        // to false and clears Felled in the save, so a second load still finds the tree standing.
        regrow.Value = true;
        W.Load(save);
        W.Run(10);
        Assert.True(W.Standing(0));
        Assert.False(regrow.Value);
        Assert.Contains("\"Felled\":\"\"", Data(save));
        W.Load(save);
        W.Run(10);
        Assert.True(W.Standing(0));
    }

    [Fact]
    public void LeavingTheSaveStandsTheTreesBackUp()
    {
        Fresh();
        Fell(0);
        W.Menu();
        Assert.True(W.Standing(0));
        Assert.Empty(W.Piles);
        Assert.Empty(Named("LJ_StumpHit"));
    }

    [Fact]
    public void DevKeys_AltHGoesToTheNearestTree_HGivesOneOfEach()
    {
        Fresh();
        W.Walk(new Vector3(-12, 0, 0));
        W.Key(KeyCode.H, alt: true);
        W.Key(KeyCode.H);
        // With DevKeys off, neither key is expected to move the player or give items.
        Assert.Equal(new Vector3(-12, 0, 0), W.Player.transform.position);
        Assert.Equal(0, Count("lj_axe"));
        // The FybCommon DevKeys setting is on only inside the try and is switched off again in the
        // finally.
        var dev = Pref("DevKeys", false, "FybCommon");
        dev.Value = true;
        try
        {
            W.Key(KeyCode.H, alt: true);
            Assert.Equal(new Vector3(-12, 0.1f, 3.9f), W.Player.transform.position);
            Assert.Equal(0, Count("lj_axe"));
            W.Key(KeyCode.H);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "lj_axe", "lj_chainsaw", "lj_log" }.Select(Count));
        }
        finally { dev.Value = false; }
    }

    [Fact]
    public void ALogIsPlacedWhereYouAim_RTurnsIt()
    {
        Fresh();
        W.Inventory.AddItemToInventory(Def("lj_log").GetDefaultInstance(2));
        W.Equip("lj_log");
        W.LookAt(new Vector3(0, 0, 2.5f));
        W.Frame();
        Assert.True(Shows("[Click] Place the Pine Log"));
        // One press of R is expected to turn the log so that its forward x is 0.71, which is about
        // sin 45°.
        W.Key(KeyCode.R);
        W.Click();
        Transform log = Assert.Single(Named("lj_log"));
        Assert.Equal(2.5f, log.position.z, 2);
        Assert.Equal(0.71f, (log.rotation * Vector3.forward).x, 2);
        Assert.Equal(1, Count("lj_log"));
    }
}
