/*
 * Covers the game's pure rules and save handling: level unlocking on Progress, SaveStore loading,
 * migration, backup and import against real files, MenuRules binding conflicts, resolutions and
 * finish titles, CRT settings clamping, dash snapping, control icon lookup and terrain autotiling.
 * Tests that touch files or start the game take a fresh TempDir through `using var`, whose Dispose
 * resets Host and HostInput and deletes the directory, so no test sees another's state. Run and
 * Done build Replay and Progress values in one call. Parallel runs are switched off for the whole
 * assembly, because of the shared Host state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EldaVel;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using Xunit;

namespace EldaVel.Tests;

public sealed class RuleTests
{
    /// <summary>
    /// Gives each test its own directory under the system temp folder; the GUID in "N" format keeps
    /// names unique without dashes, and `using var` makes Dispose run even when an assertion
    /// throws.
    /// </summary>
    sealed class TempDir : IDisposable
    {
        /// <summary>
        /// Because this field is itself named Path, the static helpers have to be reached through
        /// System.IO.Path.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "eldavel-rules-" + Guid.NewGuid().ToString("N"));
        public TempDir() => Directory.CreateDirectory(Path);
        /// <summary>
        /// Yields the save file path with an optional suffix, so ".bak", ".tmp" and ".pre-v4.bak"
        /// name the sibling files these tests expect SaveStore to read or write.
        /// </summary>
        public string File(string suffix = "") => System.IO.Path.Combine(Path, "eldavel-v1.json" + suffix);
        /// <summary>
        /// Resets the global Host and HostInput state before removing the files; an IOException on
        /// delete is swallowed so a cleanup failure never fails the test itself.
        /// </summary>
        public void Dispose() { Host.Reset(); HostInput.Reset(); try { Directory.Delete(Path, true); } catch (IOException) { } }
    }

    /// <summary>
    /// Adds one sample per time in the given order, e.g. Run("W1-1", 1, 12.5, 0, .5) gives a 12.5
    /// finish with samples at 0 and 0.5.
    /// </summary>
    static Replay Run(string id, int revision, double finish, params double[] times)
    {
        var replay = new Replay { levelId = id, levelRevision = revision, finishTime = finish };
        foreach (var t in times) replay.samples.Add(new ReplaySample { time = t });
        return replay;
    }

    /// <summary>
    /// Marks the given indexes completed on a default Progress, so each index must fit the default
    /// completed array.
    /// </summary>
    static Progress Done(params int[] levels)
    {
        var progress = new Progress();
        foreach (var i in levels) progress.completed[i] = true;
        return progress;
    }

    [Fact]
    public void IsUnlocked_FollowsChainWorldGateLegacyFlagAndSecrets()
    {
        var none = new Progress();
        Assert.True(GameManager.IsUnlocked(none, 0));
        Assert.True(GameManager.IsUnlocked(Done(5), 5));           // a completed level stays open
        Assert.False(GameManager.IsUnlocked(Done(0, 1, 2), 4));    // world gate needs all four
        Assert.False(GameManager.IsUnlocked(Done(3), 4));          // the previous level alone is not enough
        Assert.True(GameManager.IsUnlocked(Done(0, 1, 2, 3), 4));
        // The legacy flag alone, with nothing completed, opens level 12.
        var legacy = new Progress { legacyWorld4Unlocked = true };
        Assert.True(GameManager.IsUnlocked(legacy, 12));
        Assert.False(GameManager.IsUnlocked(legacy, 4));            // the flag opens world 4 only
        // All four secrets plus completed level 16 open level 17; -1 and 20 lie outside the 20
        // slots that migrated saves hold.
        var secrets = new Progress { secrets = new[] { true, true, true, true } };
        secrets.completed[16] = true;                               // SP1 follows its own chain
        Assert.True(GameManager.IsUnlocked(secrets, 17));
        Assert.False(GameManager.IsUnlocked(secrets, -1));
        Assert.False(GameManager.IsUnlocked(secrets, 20));
    }

    [Fact]
    public void TryFinish_RefusesASecretExitBeforeAWorldsLastLevel()
    {
        // Starts the game on the temp directory, loads W1-1 and steps frames after loading and
        // after the state change, then checks that a secret-exit finish on that level returns
        // false and leaves the state unchanged.
        using var dir = new TempDir();
        EldaVel.Example.Game.Start(dir.Path);
        Host.LoadScene("W1-1"); Host.Frames(2);
        var game = GameManager.Instance;
        game.ChangeState(GameState.Running); Host.Frames(3);
        Assert.False(game.TryFinish(true));
        Assert.Equal(GameState.Running, game.State);
    }

    [Fact]
    public void SaveStore_TakesTheBackupForWrongSizedProgressButNotForANewerSchema()
    {
        using var dir = new TempDir();
        // The backup has completed[2] set and the main file a completed array of only 7, so the
        // store's reporting completed[2] as true shows it read the backup.
        var good = new SaveData(); good.progression.completed[2] = true;
        File.WriteAllText(dir.File(".bak"), JsonUtility.ToJson(good));
        var shortArrays = new SaveData(); shortArrays.progression.completed = new bool[7];
        File.WriteAllText(dir.File(), JsonUtility.ToJson(shortArrays));
        Assert.True(new SaveStore(dir.Path, id => 1).Data.progression.completed[2]);
        // A version 5 main file leaves completed[2] false, so the backup is not used for a newer
        // schema.
        File.WriteAllText(dir.File(), JsonUtility.ToJson(new SaveData { version = 5 }));
        Assert.False(new SaveStore(dir.Path, id => 1).Data.progression.completed[2]);
    }

    [Fact]
    public void SaveStore_MigratesV3SavesAndKeepsOnePreV4Copy()
    {
        using var dir = new TempDir();
        // Writes a version 3 save with 16 completed slots and the given secrets, loads it with
        // every level at revision 1, and checks it was widened to 20 completed, 4 secrets and
        // version 4.
        SaveStore V3(bool[] secrets, params int[] done)
        {
            var data = new SaveData { version = 3 };
            data.progression.completed = new bool[16]; data.progression.secrets = secrets;
            foreach (var i in done) data.progression.completed[i] = true;
            File.WriteAllText(dir.File(), JsonUtility.ToJson(data));
            var store = new SaveStore(dir.Path, id => 1);
            Assert.Equal(20, store.Data.progression.completed.Length);
            Assert.Equal(4, store.Data.progression.secrets.Length);
            Assert.Equal(4, store.Data.version);
            return store;
        }
        // Level 13 completed with secrets {true, false, true} sets the legacy world 4 flag.
        Assert.True(V3(new[] { true, false, true }, 13).Data.progression.legacyWorld4Unlocked);
        // Levels 0 to 11 completed with secrets {true, true, false} leave the flag off, keep
        // completed[11] and add secrets[3] as false.
        var store = V3(new[] { true, true, false }, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11);
        Assert.False(store.Data.progression.legacyWorld4Unlocked);
        Assert.True(store.Data.progression.completed[11]);
        Assert.False(store.Data.progression.secrets[3]);

        // The main file at this point holds the second v3 save, which the pre-v4 copy must match.
        string original = File.ReadAllText(dir.File());
        Assert.False(File.Exists(dir.File(".pre-v4.bak")));       // nothing is written until a Save
        store.Save();
        // This call overwrites the main file with a different v3 save; after its Save the copy
        // still equals the earlier text, so a first pre-v4 copy is not replaced.
        var later = V3(new[] { false, false, false });              // another v3 load keeps the first copy
        Assert.True(later.Save());
        Assert.Equal(original, File.ReadAllText(dir.File(".pre-v4.bak")));
    }

    [Fact]
    public void SaveStore_RevisionChangeMovesBestAsideAndDropsBadDownloads()
    {
        using var dir = new TempDir();
        var data = new SaveData();
        var best = Run("W1-1", 1, 12.5, 0, .5);
        // W1-1 holds a best at revision 1 and a downloaded ghost whose samples run 0 then 0.5.
        data.performance.records.Add(new Record { levelId = "W1-1", levelRevision = 1, bestTime = 12.5, best = best, downloaded = Run("W1-1", 1, 11, 0, .5), downloadedAtUtc = "x" });
        // W1-2's downloaded samples run from 1 down to 0.5, and it is the record cleared below,
        // with its seen flag reset.
        data.performance.records.Add(new Record { levelId = "W1-2", levelRevision = 1, downloaded = Run("W1-2", 1, 9, 1, .5), downloadedRemovalNoticeSeen = true });
        data.performance.records.Add(new Record { levelId = "W1-3", levelRevision = 1 });
        File.WriteAllText(dir.File(), JsonUtility.ToJson(data));

        // Only W1-2 stays at revision 1; W1-1 and W1-3 move to revision 2.
        var store = new SaveStore(dir.Path, id => id == "W1-2" ? 1 : 2);
        var damaged = store.Data.performance.records[1];
        Assert.Null(damaged.downloaded);
        Assert.Equal("Damaged or incompatible downloaded ghost removed.", damaged.downloadedRemovalNotice);
        Assert.False(damaged.downloadedRemovalNoticeSeen);
        var empty = store.Data.performance.records[2];
        // W1-3 had no best, so moving it to revision 2 leaves a previous best of 0 at revision 0.
        Assert.Equal((0.0, 0, 2), (empty.previousBestTime, empty.previousBestRevision, empty.levelRevision));

        var reread = new SaveStore(dir.Path, id => id == "W1-2" ? 1 : 2).Data.performance.records;   // aligned at load, so saved
        Assert.Equal(12.5, reread[0].previousBestTime);
        Assert.Null(reread[1].downloaded);
    }

    [Fact]
    public void SaveStore_ImportRefusesIncompatibleAndRestoresOnFailedSave()
    {
        using var dir = new TempDir();
        var store = new SaveStore(dir.Path, id => 1);
        // Builds a two-sample replay as JSON with an optional owner id.
        string Json(string id, int revision, double finish, string owner = "") { var r = Run(id, revision, finish, 0, .5); r.ownerId = owner; return JsonUtility.ToJson(r); }
        // An import for W9-9 is refused and leaves the count at 0, as does one whose owner matches
        // the local id "me".
        Assert.False(store.ImportDownloaded("W9-9", Json("W9-9", 1, 10)));
        Assert.False(store.ImportDownloaded("W1-1", Json("W1-1", 1, 10, "me"), "me"));
        Assert.Equal(0, store.DownloadedCount);
        Assert.True(store.ImportDownloaded("W1-1", Json("W1-1", 1, 10, "other"), "me"));
        // A second store reading the file sees the import, so a successful import is saved.
        Assert.Equal(10, new SaveStore(dir.Path, id => 1).For("W1-1").downloaded.finishTime);

        // A directory where the ".tmp" file would go makes the next save fail.
        Directory.CreateDirectory(dir.File(".tmp"));
        Assert.False(store.ImportDownloaded("W1-1", Json("W1-1", 1, 8)));
        Assert.NotNull(store.Error);
        // After the failed save the old W1-1 ghost (finish 10) is back in memory, and a failed
        // import for a new level leaves no W1-2 record.
        Assert.Equal(10, store.For("W1-1").downloaded.finishTime);
        Assert.False(store.ImportDownloaded("W1-2", Json("W1-2", 1, 8)));
        Assert.DoesNotContain(store.Data.performance.records, r => r.levelId == "W1-2");
    }

    [Fact]
    public void BindingConflict_MatchesPrefixesLayoutsAndSkipsOwnSlot()
    {
        // Move's slots are 0 the composite parent, 1 "w", 2 "d" and 3 the left stick; Jump's are 0
        // space and 1 dpad/up; Dash has one empty path.
        var map = new InputActionMap("Gameplay");
        var move = map.AddAction("Move", InputActionType.Value);
        move.AddCompositeBinding("2DVector").With("up", "<Keyboard>/w").With("right", "<Keyboard>/d");
        move.AddBinding("<Gamepad>/leftStick");
        var jump = map.AddAction("Jump", InputActionType.Button, "<Keyboard>/space");
        jump.AddBinding("<Gamepad>/dpad/up");
        var dash = map.AddAction("Dash", InputActionType.Button, "");
        Assert.Null(MenuRules.BindingConflict(map, move, 1, "<Keyboard>/w"));            // its own slot
        Assert.Null(MenuRules.BindingConflict(map, jump, 0, "2DVector"));               // composite parents have no control
        // BindingConflict returns the name of another action already using a matching control;
        // matching ignores case and works as a prefix either way, e.g. "leftStick/up" against
        // "leftStick".
        Assert.Equal("Jump", MenuRules.BindingConflict(map, move, 3, "<Keyboard>/SPACE"));
        Assert.Equal("Move", MenuRules.BindingConflict(map, jump, 0, "<Gamepad>/leftStick/up"));
        Assert.Equal("Jump", MenuRules.BindingConflict(map, move, 3, "<Gamepad>/dpad"));
        // A gamepad layout such as DualShock4GamepadHID still matches a "<Gamepad>" binding.
        Assert.Equal("Jump", MenuRules.BindingConflict(map, move, 3, "<DualShock4GamepadHID>/dpad/up"));
        Assert.Null(MenuRules.BindingConflict(map, jump, 0, "<Keyboard>/dpad/up"));     // keyboard is not a gamepad
        Assert.Null(MenuRules.BindingConflict(map, jump, 0, "<Keyboard>/dx"));          // a prefix only counts at a '/'
        Assert.Equal("Dash", MenuRules.BindingConflict(map, jump, 0, null));           // unbound slots compare equal
    }

    [Fact]
    public void Resolutions_OfferFittingMultiplesOfTheBaseSize()
    {
        var none = Array.Empty<Resolution>();
        // The sizes listed are 2, 3 and 4 times 480x270.
        Assert.Equal(new[] { new Vector2Int(960, 540), new Vector2Int(1440, 810), new Vector2Int(1920, 1080) },
            MenuRules.Resolutions(none, new Vector2Int(1920, 1080), new Vector2Int(1920, 1080)));
        // With 640x480 as the second argument, only 1x (480x270) fits, since 2x is already 960
        // wide.
        Assert.Equal(new[] { new Vector2Int(480, 270) }, MenuRules.Resolutions(none, new Vector2Int(640, 480), default));
    }

    [Fact]
    public void FinishTitle_PrefersSecretGameWorldThenRecord()
    {
        // Builds a 20-slot completed array with indexes 0 through last set.
        bool[] Upto(int last) { var c = new bool[20]; for (int i = 0; i <= last; i++) c[i] = true; return c; }
        Assert.Equal("GAME COMPLETE", MenuRules.FinishTitle(19, false, false, Upto(19)));
        // With level 0 missing, finishing 15 only completes world 4 (12 to 15), and the title
        // drops to "WORLD 4 CLEAR".
        Assert.Equal("MAIN WORLDS CLEAR", MenuRules.FinishTitle(15, false, true, Upto(15)));
        var missingFirst = Upto(15); missingFirst[0] = false;
        Assert.Equal("WORLD 4 CLEAR", MenuRules.FinishTitle(15, false, false, missingFirst));
        var sp1 = new bool[20]; for (int i = 16; i < 20; i++) sp1[i] = true;
        Assert.Equal("SP1 CLEAR", MenuRules.FinishTitle(19, false, false, sp1));
        var gap = Upto(3); gap[1] = false;
        // A campaign with a gap and the third argument true falls through to "PERSONAL BEST".
        Assert.Equal("PERSONAL BEST", MenuRules.FinishTitle(3, false, true, gap));
        Assert.Equal("LEVEL CLEAR", MenuRules.FinishTitle(-1, false, false, Upto(19)));    // off-campaign never completes the game
    }

    [Fact]
    public void Settings_ClampCrtValuesAndSaveThem()
    {
        using var dir = new TempDir();
        EldaVel.Example.Game.Start(dir.Path);
        var settings = GameSession.Instance.Settings;
        // Out-of-range values clamp to maxima of 0.5, 0.15, 1 and 0.6, and negative ones to 0; a
        // fresh SaveStore reads them back, so each SetCRT saves at once.
        settings.SetCRT(false, 2, 2, 2, 2);
        var p = new SaveStore(dir.Path, id => 1).Data.preferences;
        Assert.Equal((false, .5f, .15f, 1f, .6f), (p.crtEnabled, p.crtScanlines, p.crtCurvature, p.crtSoftness, p.crtVignette));
        settings.SetCRT(true, -1, -1, -1, -1);
        p = new SaveStore(dir.Path, id => 1).Data.preferences;
        Assert.Equal((true, 0f, 0f, 0f, 0f), (p.crtEnabled, p.crtScanlines, p.crtCurvature, p.crtSoftness, p.crtVignette));
    }

    [Fact]
    public void DashVector_SnapsToTheNearestDirectionOrFacing()
    {
        for (int i = 0; i < 8; i += 2)
        {
            // Each pass tests one axis direction (0, 90, 180, 270 degrees) with the input turned
            // 0.3 radians away from it.
            float angle = i * Mathf.PI / 4, off = .3f;   // off the exact angle, still snapped to it
            var dash = PlayerMotor.DashVector(new Vector2(Mathf.Cos(angle + off), Mathf.Sin(angle + off)), 1);
            Assert.Equal(Mathf.Cos(angle), dash.x, 4);
            Assert.Equal(Mathf.Sin(angle), dash.y, 4);
        }
        // A short input (length about 0.36) gives a dash along the facing sign, here (-1, 0).
        Assert.Equal(new Vector2(-1, 0), PlayerMotor.DashVector(new Vector2(.1f, .35f), -1));
    }

    [Fact]
    public void CrtPointerMap_LeavesThePointAloneOnAnEmptyScreen()
    {
        // A zero screen size returns the point as given.
        Assert.Equal(new Vector2(7, 9), CRTPointerProcessor.Map(new Vector2(7, 9), Vector2.zero, .1f));
    }

    [Fact]
    public void ControlIconSet_FindsByDeviceKindAndPadStyle()
    {
        // Each sprite gets its own name, so Assert.Same tells the entries apart.
        Sprite S(string n) => Host.BlankSprite(n);
        Sprite space = S("space"), south = S("a"), cross = S("cross"), start = S("start"), options = S("options");
        var icons = ScriptableObject.CreateInstance<ControlIconSet>();
        icons.entries = new[]
        {
            new ControlIconSet.Entry { control = "key/space", xbox = space },
            new ControlIconSet.Entry { control = "pad/buttonSouth", xbox = south, playstation = cross },
            new ControlIconSet.Entry { control = "pad/buttonNorth", xbox = S("y") },
            new ControlIconSet.Entry { control = "pad/start", xbox = start, playstation = options },
        };
        Assert.Null(icons.Find("", false));
        // Layouts are reduced to "key/" or "pad/" with case ignored; the second argument picks
        // PlayStation art.
        Assert.Same(space, icons.Find("<Keyboard>/Space", true));
        Assert.Same(south, icons.Find("<XInputControllerWindows>/buttonSouth", false));
        Assert.Same(cross, icons.Find("<Gamepad>/buttonSouth", true));
        Assert.Null(icons.Find("<Gamepad>/buttonNorth", true));       // face buttons never fall back to Xbox art
        Assert.Same(options, icons.Find("<Gamepad>/start", true));
        // A path already in "pad/" form is found as is, while a keyboard path never matches a
        // "pad/" entry.
        Assert.Same(start, icons.Find("pad/start", false));
        Assert.Null(icons.Find("<Keyboard>/buttonSouth", false));
    }

    [Fact]
    public void TutorialSignFindBinding_FindsNothingWithoutTheActionOrADeviceBinding()
    {
        var map = new InputActionMap("Gameplay");
        var jump = map.AddAction("Jump", InputActionType.Button, "<XInputController>/buttonSouth");
        // Either a null action or a null device name returns -1, even though Jump has a gamepad
        // binding.
        Assert.Equal(-1, TutorialSign.FindBinding(null, "up", false));
        Assert.Equal(-1, TutorialSign.FindBinding(jump, null, false));
    }

    [Fact]
    public void Leaderboard_ListsNothingWithoutALocalBest()
    {
        // A record with no best yields an empty list.
        Assert.Empty(new LeaderboardService().Load("W1-1", new Record { levelId = "W1-1" }, false, Vector2.zero, out _));
    }

    [Fact]
    public void TerrainTile_PicksSpriteFromNeighbours()
    {
        var tile = ScriptableObject.CreateInstance<TerrainTile>();
        for (int i = 0; i < 16; i++) tile.edges[i] = Host.BlankSprite("edge " + i);
        var map = new GameObject("Tiles").AddComponent<Tilemap>();
        // Maps the sprite drawn at a cell back to its edges index, or -1 when it is not one of
        // them.
        int At(int x, int y) => Array.IndexOf(tile.edges, map.GetSprite(new Vector3Int(x, y, 0)));
        void Put(int x, int y) => map.SetTile(new Vector3Int(x, y, 0), tile);
        Put(0, 0);
        // A tile with no neighbours draws edges[15].
        Assert.Equal(15, At(0, 0));
        Put(1, 0); Put(2, 0);                                   // horizontal strip, the first cell refreshed
        // Placing neighbours redraws the tile already placed, turning (0,0) from 15 into 12 for
        // the left end, with 13 in the middle and 14 at the right end.
        Assert.Equal((12, 13, 14), (At(0, 0), At(1, 0), At(2, 0)));
        Put(10, 0); Put(10, 1); Put(10, 2);                     // vertical strip, top to bottom
        // A vertical strip reads 9 at the top, 10 in the middle and 11 at the bottom.
        Assert.Equal((9, 10, 11), (At(10, 2), At(10, 1), At(10, 0)));
    }
}
