// The rules the jobs rest on: finding trees on the map, reading the felled trees back, the size
// of a log pile, the catalog lookup and the embedded models.
using System.IO;
using System.Reflection;
using System.Text;
using LumberjackMod;
using MelonLoader;
using S2_LJ.FybCommon;
using S2_LJ.WoodKit;
using Schedule2;
using UnityEngine;
using Xunit;
using static Play;

public class RuleTests
{
    /// <summary>
    /// Calls a private static method of Forest by name through reflection, so the tests can reach
    /// Match and Remove; a misspelled name gives a null method and throws.
    /// </summary>
    private static bool Call(string name, Forest.Cut c) =>
        (bool)typeof(Forest).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { c });

    [Fact]
    public void NearestTakesTheClosestStandingTreeInReach_MatchAndRemoveWorkOnFelledPixels()
    {
        Fresh();
        Assert.True(Forest.Nearest(new Vector3(11, 5, 10), 2.2f, out _, out int px, out Vector4 tree));
        Assert.Equal((0, 1.2f), (px, tree.w));
        Assert.False(Forest.Nearest(new Vector3(13, 0, 10), 2.2f, out _, out _, out _));
        Assert.True(Forest.Nearest(new Vector3(13, 0, 10), 4f, out _, out px, out _));
        Assert.Equal(0, px);

        // W is one world shared by every test, so pixel 0 is saved here and put back in finally;
        // otherwise tree 0 would stay felled for later tests.
        Color was = W.Map.GetPixel(0, 0);
        try
        {
            var cut = new Forest.Cut { Tex = W.Map, Pixel = 0, Y = 0, S = 1.2f };
            Assert.True(Call("Remove", cut));
            // Remove keeps the tree's x and z, drops y to -2000 and zeroes the size.
            Assert.Equal(new Color(10, -2000, 10, 0), W.Map.GetPixel(0, 0));
            // A pixel already felled is not removed again.
            Assert.False(Call("Remove", cut));
            // With tree 0 felled, Nearest passes over it and finds pixel 1, even with a reach of
            // 9.
            Assert.True(Forest.Nearest(new Vector3(11, 0, 10), 9f, out _, out px, out _));
            Assert.Equal(1, px);

            // Match finds the tree for a cut from X and Z alone: 0.3 off tree 0's x of 10 matches,
            // but 0.6 off does not.
            var near = new Forest.Cut { X = 10.3f, Z = 10 };
            Assert.True(Call("Match", near));
            Assert.Equal(0, near.Pixel);
            Assert.False(Call("Match", new Forest.Cut { X = 10.6f, Z = 10 }));
            // A Cut with no texture removes nothing.
            Assert.False(Call("Remove", new Forest.Cut()));
        }
        finally { W.Map.SetPixel(0, 0, was); }
    }

    [Fact]
    public void TheFelledStringIsReadBack_BadRecordsSkipped()
    {
        string save = Fresh();
        // Four records: the one with an unreadable x and the three-field one are skipped, while
        // the one with an unreadable y is kept and written back with y 0.00.
        FortifyApi.SetData("Felled", "x,0,10,1.2;10.30,0.00,10.00,1.200;1,2,3;16.00,bad,10.00,1.200,0");
        W.Load(save);
        Assert.Equal(2, Forest.Count);
        Assert.Contains("Lumberjack: 2 tree(s) you cut down in this save.", MelonLogger.Lines[^1]);
        W.Run(10);
        Assert.False(W.Standing(0));
        Assert.False(W.Standing(1));
        Assert.True(W.Standing(2));
        // The stump sits at the recorded x of 10.3, not at the tree's 10.
        Assert.Equal(10.3f, Assert.Single(Named("LJ_StumpHit")).position.x, 2);
        W.SaveGame.Save();
        Assert.Contains("10.30,0.00,10.00,1.200,1;16.00,0.00,10.00,1.200,0", Data(save));
    }

    [Fact]
    public void APileHoldsTheTreeHeightOver2_2Logs_From3To8()
    {
        Fresh();
        W.LookAt(new Vector3(0, 0, 2.5f));
        // Logs are height / 2.2 held between 3 and 8: 4 gives 1.8 and rises to 3, 11 gives 5, and
        // 20 gives about 9.1 and is cut to 8.
        foreach (var (height, logs) in new[] { (4f, 3), (11f, 5), (20f, 8) })
        {
            Logs.Pile(new Vector3(0, 0, 2.5f), Vector3.right, height);
            W.Frame();
            Assert.Equal($"[E] Take the logs ({logs})", Logs.Hint);
            // Clearing the pile means the next hint counts only the next pile.
            Logs.Clear();
        }
    }

    [Fact]
    public void TheCatalogIgnoresCase()
    {
        Fresh();
        // The upper-case id still finds the axe, while an empty or unknown id gives null.
        Assert.Equal("Felling Axe", Catalog.Get("LJ_AXE")?.Name);
        Assert.Null(Catalog.Get(""));
        Assert.Null(Catalog.Get("lj_nothing"));
    }

    [Fact]
    public void ResOpensGzippedAndRawModels()
    {
        // Each model must begin with the glTF magic bytes, so Res.Open hands back readable data
        // for a gzipped model and for a raw one alike.
        foreach (string name in new[] { "LJ_LogPile.glb", "LJ_Axe.glb" })
        {
            using Stream s = Res.Open(name);
            var head = new byte[4];
            s.ReadExactly(head);
            Assert.Equal("glTF", Encoding.ASCII.GetString(head));
        }
        Assert.Null(Res.Open("LJ_Nothing.glb"));
    }
}
