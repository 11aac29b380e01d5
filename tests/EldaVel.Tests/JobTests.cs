/*
 * Drives the example game end to end through its text command interface. Each test opens a
 * JobTestHost on a fresh temporary folder and may first write a seeded SaveData there before the
 * game starts. It then feeds ';'-separated tap, press, release, stick, connect and wait lines
 * through Game.Run and checks three things: the screen dump from ScreenText.Show, live scene
 * objects, and the save as SaveStore reads it back. Disposing a host resets Host and HostInput and
 * deletes its folder, so each using declaration bounds one game run. Menu routes are fixed key
 * sequences, so they depend on each screen's item order and on where focus starts.
 */
using System;
using System.IO;
using System.Linq;
using EldaVel.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace EldaVel.Tests;

/// <summary>Plays the example host the way a player does: typed lines, then what the screen and the save show.</summary>
sealed class JobTestHost : IDisposable
{
    /// <summary>
    /// Unique per host: a new Guid in "N" form (32 hex digits) keeps each test's save apart from
    /// other runs and from leftovers.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "eldavel-job-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The path the tests seed and read; the .bak, .pre-v4.bak and .tmp names used in Job15 and
    /// Job17 are built on it.
    /// </summary>
    public string File => Path.Combine(Dir, "eldavel-v1.json");

    public JobTestHost(SaveData seed = null)
    {
        Directory.CreateDirectory(Dir);
        // Written before Game.Start so the seed is what the game loads; without a seed the folder
        // starts empty.
        if (seed != null) System.IO.File.WriteAllText(File, JsonUtility.ToJson(seed));
        Game.Start(Dir);
    }

    /// <summary>
    /// Starts the game again on the same folder without clearing it, so what the last run wrote, or
    /// a file a test rewrote in between, is what loads next.
    /// </summary>
    public void Restart() => Game.Start(Dir);

    /// <summary>Runs lines separated by ';' ("tap enter" means "tap &lt;Keyboard&gt;/enter") and returns the screen.</summary>
    public string Run(string lines)
    {
        foreach (var raw in lines.Split(';'))
        {
            // Trim removes the spaces around each ';'. A doubled space inside a line would leave
            // an empty word, so that line would count three words and skip the prefix below.
            var words = raw.Trim().Split(' ');
            // Only two-word tap, press or release lines whose control has no '<' get the keyboard
            // prefix. "tap enter" becomes "tap <Keyboard>/enter", while "tap
            // <Gamepad>/buttonSouth", "wait 2", "connect gamepad" and the four-word stick lines
            // pass unchanged.
            if (words.Length == 2 && words[0] is "tap" or "press" or "release" && !words[1].StartsWith("<")) words[1] = "<Keyboard>/" + words[1];
            string output = Game.Run(string.Join(" ", words));
            // Any reply starting with error or unknown fails the test at that line of input, with
            // the reply as the message.
            Assert.False(output.StartsWith("error") || output.StartsWith("unknown"), output);
        }
        // Only the screen after the last line comes back; earlier screens are not kept.
        return ScreenText.Show();
    }

    /// <summary>The save on disk, read the way the game reads it (an absent file gives the defaults).</summary>
    public SaveData Saved => new SaveStore(Dir).Data;
    /// <summary>
    /// Find gives null when the save holds no record for that id.
    /// </summary>
    public Record SavedRecord(string id) => Saved.performance.records.Find(r => r.levelId == id);

    public void Dispose()
    {
        // Host and HostInput are reset before the folder is deleted. Only IOException and its
        // subclasses are swallowed from the delete, so any other exception still fails the test.
        Host.Reset(); HostInput.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    /// <summary>
    /// Each of these reads GameSession.Instance afresh on every access, so they follow whichever
    /// session is current after a Restart or retry.
    /// </summary>
    public static GameSession Session => GameSession.Instance;
    public static PlayerMotor Player => GameSession.Instance.Player;
    public static GameUI View => GameSession.Instance.Menu.View;
    /// <summary>
    /// Matches by name prefix, so Named("Ghost ") catches both the YOU and RIVAL ghosts in Job16;
    /// the array comes in instance-id order.
    /// </summary>
    public static GameObject[] Named(string prefix) => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID)
        .Where(t => t.name.StartsWith(prefix)).Select(t => t.gameObject).ToArray();

    // Main menu > PLAY > first level > PLAY LEVEL.
    public const string PlayFirstLevel = "tap enter; wait 2; tap enter; wait 10; tap enter; wait 5";
    // Holding D with one jump timed over W1-1's spikes reaches the exit.
    public const string FinishFirstLevel = "press d; wait 40; tap space; wait 150; release d";
    /// <summary>
    /// Space held for 15 steps, used where a full-height jump is needed; Job02 contrasts it with a
    /// tap that cuts the jump short.
    /// </summary>
    public const string FullJump = "press space; wait 15; release space";
}

public sealed class JobTests
{
    /// <summary>
    /// Marks the given indexes of progression.completed as cleared. An index is a position in
    /// GameSession.SceneNames, so Seed(0) clears W1-1, and Job03 treats 0-15 as the four main
    /// worlds. An index past the array's end throws.
    /// </summary>
    static SaveData Seed(params int[] completed)
    {
        var data = new SaveData();
        foreach (int i in completed) data.progression.completed[i] = true;
        return data;
    }

    /// <summary>
    /// Builds an 11-sample replay whose x runs from 2 to 12 in even steps over finish seconds at y
    /// 0.5, i.e. x = 2 + 10·t/finish. For finish 2 that is 2 + 5t, which Job16 checks the ghost
    /// against. owner fills both ownerId and ownerName.
    /// </summary>
    static Replay Run(string id, double finish, string owner, int revision = 1)
    {
        var replay = new Replay { levelId = id, levelRevision = revision, finishTime = finish, ownerId = owner, ownerName = owner };
        for (int i = 0; i <= 10; i++) replay.samples.Add(new ReplaySample { time = finish * i / 10, x = 2 + i, y = .5f });
        return replay;
    }

    [Fact]
    public void Job01_StartLevel_IsReadyUntilTheFirstJumpThenTimesTheRun()
    {
        // Master volume is seeded below the 1 that Job10 starts with, so the volume check can only
        // pass if the save was applied at start.
        var seed = new SaveData(); seed.preferences.master = .4f;
        using var g = new JobTestHost(seed);
        string screen = g.Run(JobTestHost.PlayFirstLevel + "; wait 30");
        // Thirty waits on the Ready screen leave the clock at zero and the player at the (2, 2)
        // spawn: waiting alone does not start the run.
        Assert.StartsWith("scene W1-1 | state Ready | W1-1 00:00.000\nplayer (2.00, 2.00)", screen);
        Assert.Equal(.4f, AudioListener.volume);                   // settings applied from the save
        // The jump starts the clock: 28 waits later it reads between 0.4 and 0.55 s, in line with
        // 28/60 ≈ 0.467 s.
        screen = g.Run("tap space; wait 28");
        Assert.Equal(GameSession.AttemptState.Running, JobTestHost.Session.State);
        Assert.InRange(JobTestHost.Session.Clock, .4, .55);
        Assert.Contains("| W1-1 " + SaveStore.TimeText(JobTestHost.Session.Clock), screen);
        // The jump has moved the player off the spawn height.
        Assert.NotEqual(2f, JobTestHost.Player.Position.y);
    }

    [Fact]
    public void Job02_MovePlayer_RunsJumpsSlidesDashesDropsAndRides()
    {
        using var g = new JobTestHost();
        // A delegate rather than a captured PlayerMotor, so each check reads the current player,
        // including after the retry below.
        var p = (Func<PlayerMotor>)(() => JobTestHost.Player);
        g.Run("tap downArrow; wait 2; tap enter; wait 10; press d; wait 55");       // Movement Lab
        // Holding D for 55 steps reaches a steady grounded run at 9; the tuple checks state and
        // speed in one assertion.
        Assert.Equal((PlayerMotor.MotionState.Grounded, 9f), (p().State, p().Velocity.x));
        g.Run(JobTestHost.FullJump + "; wait 40; release d; wait 20");               // onto the step, then off it
        Assert.Equal("Floor", p().Ground.name);
        g.Run(JobTestHost.FullJump + "; wait 30");                                   // up through the one-way platform
        // The player passes up through the one-way platform and is then held by it, landing at a
        // rounded height of 2.47.
        Assert.Equal(("One-Way Platform", 2.47f), (p().Ground.name, MathF.Round(p().Position.y, 2)));
        g.Run("press s; tap space; release s; wait 30");                            // down + jump drops through
        Assert.Equal("Floor", p().Ground.name);
        // Walks right to the lift, waits for it and jumps onto it.
        g.Run("press d; wait 34; release d; wait 115; " + JobTestHost.FullJump + "; wait 30");
        Assert.Equal("Lift", p().Ground.name);
        float y = p().Position.y;
        g.Run("wait 20");
        Assert.True(p().Position.y > y + .2f && p().Ground.name == "Lift", "carried up by the lift");

        g.Run("tap r; wait 5; press a; wait 30");                                   // retry, then to the left wall
        g.Run("tap space; wait 4");
        float cut = p().Velocity.y;
        g.Run("wait 30; press space; wait 4");
        // Four steps after a tapped jump the rise is already under 5, while four steps into a held
        // one it is still above 9: letting go cuts the jump.
        Assert.True(cut < 5 && p().Velocity.y > 9, $"released jump cut short: {cut} vs held {p().Velocity.y}");
        g.Run("wait 11; release space; wait 10");
        // A, still held since the retry, presses the player against the left wall while falling,
        // which gives the slide.
        Assert.Equal(PlayerMotor.MotionState.WallSliding, p().State);
        g.Run("release a; tap space; wait 1");
        Assert.True(p().Velocity.x >= 9, "wall jump pushes away from the wall");
        // Up and right held while Shift is tapped give the diagonal dash checked below.
        g.Run("press w; press d; tap leftShift; release w");
        Assert.Equal((PlayerMotor.MotionState.Dashing, false), (p().State, p().DashAvailable));
        Assert.True(p().Velocity.x > 10 && Mathf.Approximately(p().Velocity.x, p().Velocity.y), "diagonal dash");
        g.Run("wait 10; tap leftShift");
        Assert.NotEqual(PlayerMotor.MotionState.Dashing, p().State);                // one dash per airtime
        g.Run("release d; wait 50");
        // Landing after the dash makes it available again.
        Assert.Equal((PlayerMotor.MotionState.Grounded, true), (p().State, p().DashAvailable));
    }

    [Fact]
    public void Job02_Jump_CoyoteTimeAndBufferHoldOnlyForTheirWindows()
    {
        using var g = new JobTestHost(Seed(0));
        var p = (Func<PlayerMotor>)(() => JobTestHost.Player);
        g.Run("tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 10; tap enter; wait 5");     // W1-2: the player spawns in the air
        g.Run("tap a; wait 6; tap space; wait 10");                                 // pressed 8 steps before it could fire: past the 0.12 s buffer
        // Grounded with no vertical speed: the early press was dropped instead of firing on
        // landing.
        Assert.Equal((PlayerMotor.MotionState.Grounded, 0f), (p().State, p().Velocity.y));
        // At 60 steps a second the 0.12 s buffer spans 7.2 steps: 7 (about 0.117 s) is kept and 8
        // (about 0.133 s) is not.
        g.Run("tap r; wait 5; tap a; wait 7; tap space; wait 10");                  // 7 steps before: jumps on landing
        Assert.True(p().Velocity.y > 0, "buffered jump");
        g.Run("tap r; wait 5; press d; wait 53; release d; wait 3");                // off the pit's edge, 4 steps past the last ground
        // Ground is null, confirming the player has left the ledge before the late jump.
        Assert.Null(p().Ground);
        // Likewise the 0.1 s coyote window is 6 steps long, so 5 steps off the ledge still jumps
        // and 7 does not.
        g.Run("tap space");                                                         // 5 steps: inside the 0.1 s coyote time
        Assert.True(p().Velocity.y > 0, "coyote jump");
        g.Run("tap r; wait 5; press d; wait 53; release d; wait 5; tap space; wait 3");   // 7 steps: too late
        Assert.True(p().Velocity.y < 0, "no jump after coyote time");
    }

    /// <summary>
    /// A full jump followed by an upward dash, for hazards the player must reach above the floor.
    /// </summary>
    const string JumpDashUp = "press space; wait 15; release space; press w; tap leftShift; release w";

    /// <summary>
    /// One row per hazard kind: the level and the moves that walk the player into it. W4-3 and W4-4
    /// each have two rows, for two different hazards in the same level.
    /// </summary>
    [Theory]
    [InlineData("W1-2", "press d; wait 60; release d; wait 20")]                 // kill zone down the pit
    [InlineData("W1-3", "press d; wait 80")]                                      // walker
    [InlineData("W2-1", "press d; wait 80")]                                      // jumper
    [InlineData("W2-2", "press d; wait 80")]                                      // flyer
    [InlineData("W2-3", "press d; wait 80")]                                      // pit jumper
    [InlineData("W2-4", "press d; wait 47; release d; wait 40")]                  // falling spike, stopped under it
    [InlineData("W3-1", "press d; wait 40; tap space; wait 49; release d; wait 30; " + JumpDashUp + "; wait 20")]   // firebar flame, jumping up beside its pivot
    [InlineData("W3-2", "tap a; wait 94; " + JumpDashUp + "; wait 60")]          // projectile, falling through its line
    [InlineData("W3-3", "tap d; wait 80")]                                        // advancing spike wall
    [InlineData("W1-4", "press d; wait 80")]                                      // the legacy Hazard kinds: spikes,
    [InlineData("W3-4", "press d; wait 80")]                                      // walker,
    [InlineData("W4-1", "press d; wait 80")]                                      // jumper,
    [InlineData("W4-2", "press d; wait 80")]                                      // flyer,
    [InlineData("W4-3", "press d; wait 80")]                                      // pit jumper,
    [InlineData("W4-3", "press d; wait 40; " + JobTestHost.FullJump + "; wait 27; release d; wait 40")]   // falling spike,
    [InlineData("W4-4", "press d; wait 43; release d; wait 10; " + JumpDashUp + "; wait 20")]   // firebar,
    [InlineData("W4-4", "tap a; wait 138; " + JumpDashUp + "; wait 60")]         // projectile
    [InlineData("SP1-1", "tap d; wait 80")]                                       // and spike wall
    public void Job03_Die_EachHazardKindKillsOnceAndCounts(string level, string moves)
    {
        // Every main level cleared and all four secrets found, so each row's level, SP1-1
        // included, can be opened from level select.
        var seed = Seed(Enumerable.Range(0, 16).ToArray()); seed.progression.secrets = new[] { true, true, true, true };
        using var g = new JobTestHost(seed);
        int i = Array.IndexOf(GameSession.SceneNames, level);
        // Every tap is followed by two waits, the same pause the other menu routes use.
        string Taps(string key, int n) => string.Concat(Enumerable.Repeat($"tap {key}; wait 2; ", n));
        // World and row come from the level's index. An index of 9 gives two e taps (on to world
        // 3) and one downArrow (row 2), which is W3-2. An index of 16 or more takes one q tap,
        // which with all secrets found leads to SP1. The StartsWith check below confirms the right
        // level opened.
        string screen = g.Run("tap enter; wait 2; " + (i < 16 ? Taps("e", i / 4) : Taps("q", 1)) + Taps("downArrow", i % 4) + "tap enter; wait 10; tap enter; wait 5");
        Assert.StartsWith($"scene {level} | state Ready", screen);
        g.Run(moves);
        // Dead, with exactly one death in the save: the hazard killed once and that death was
        // recorded.
        Assert.Equal((GameSession.AttemptState.Dead, 1), (JobTestHost.Session.State, g.SavedRecord(level).deaths));
    }

    [Fact]
    public void Job03_Die_OnSpikesCountsOnceThenOffersRetry()
    {
        using var g = new JobTestHost();
        g.Run(JobTestHost.PlayFirstLevel + "; press d; wait 60");
        Assert.Equal(GameSession.AttemptState.Dead, JobTestHost.Session.State);
        // The death comes on W1-1's spikes, between x 8.5 and 9.9.
        Assert.InRange(JobTestHost.Player.Position.x, 8.5f, 9.9f);
        Assert.Single(JobTestHost.Named("Death Visual"));                           // the presentation plays
        // No menu yet: the death visual plays first.
        Assert.Null(JobTestHost.Session.Menu.CurrentScreen);
        Assert.Equal(1, g.SavedRecord("W1-1").deaths);
        string screen = g.Run("release d; wait 80; tap r; wait 5");                 // Restart does nothing while dead
        Assert.Contains("[DeathScreen] YOU DIED\n > RETRY\n   LEVELS\n   MAIN MENU", screen);
        // After the 80 waits the visual is gone and the death screen is up.
        Assert.Empty(JobTestHost.Named("Death Visual"));
        Assert.Equal(1, g.SavedRecord("W1-1").deaths);
        // RETRY, focused first, restarts at the spawn with a zeroed clock.
        screen = g.Run("tap enter; wait 5");
        Assert.StartsWith("scene W1-1 | state Ready | W1-1 00:00.000\nplayer (2.00, 2.00)", screen);
    }

    [Fact]
    public void Job04_Finish_SavesTheClearBestAndUnlockAndFindsTheSecret()
    {
        var seed = new SaveData();
        seed.performance.records.Add(new Record { levelId = "W1-1", levelRevision = 2, bestTime = 12.5 });   // a best from another revision
        using var g = new JobTestHost(seed);
        string screen = g.Run(JobTestHost.PlayFirstLevel + "; " + JobTestHost.FinishFirstLevel);
        // The clock at completion is the run's time, used to build the expected result text.
        double time = JobTestHost.Session.Clock;
        Assert.Equal(GameSession.AttemptState.Completed, JobTestHost.Session.State);
        Assert.Contains("[ResultScreen] PERSONAL BEST\n > NEXT LEVEL\n   RETRY", screen);
        // The new time shows as both this run and the best. The 12.5 s best from revision 2
        // appears only as the previous best with the level-updated mark, since the level now runs
        // at revision 1 (see Job16's Compatible check).
        Assert.Contains(SaveStore.TimeText(time) + " | " + SaveStore.TimeText(time) + " | NEW PERSONAL BEST! | ! PREVIOUS BEST 00:12.500 / LEVEL UPDATED", screen);
        // The first celebration pixel stands for the whole effect; it is active right after a new
        // record.
        var celebration = JobTestHost.View.result.celebration.pixels[0].gameObject;
        Assert.True(celebration.activeSelf);
        // The save holds the clear of W1-1 (index 0) and the new best, compared to 6 decimals.
        var saved = g.Saved;
        Assert.True(saved.progression.completed[0]);
        Assert.Equal(time, saved.performance.records.Find(r => r.levelId == "W1-1").bestTime, 6);
        screen = g.Run("wait 60; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 5; tap escape; wait 5");  // LEVELS, then back
        Assert.Contains("[ResultScreen] PERSONAL BEST", screen);
        Assert.False(celebration.activeSelf);                                       // played once per record
        screen = g.Run("tap enter; wait 10");
        Assert.Contains("[LevelMenuScreen] W1-2 / LEVEL OPTIONS\n > PLAY LEVEL", screen);   // NEXT LEVEL is open

        // A second host on its own folder, with W1-1 to W1-3 cleared so that W1-4 is open.
        using var s = new JobTestHost(Seed(0, 1, 2));
        screen = s.Run("tap enter; wait 2; tap upArrow; wait 2; tap upArrow; wait 2; tap upArrow; wait 2; tap enter; wait 10; tap enter; wait 3");
        Assert.StartsWith("scene W1-4 | state Ready", screen);
        screen = s.Run("press d; wait 40; tap space; wait 50; " + JobTestHost.FullJump + "; wait 40");
        // The state is Secret, not Completed: this route ends at the secret exit.
        Assert.Contains("state Secret", screen);
        Assert.Contains("[ResultScreen] SECRET FOUND\n  Another path. Perhaps there are others.", screen);
        saved = s.Saved;
        Assert.True(saved.progression.secrets[0]);
        // The secret sets secrets[0] but leaves W1-4 (index 3) uncleared.
        Assert.False(saved.progression.completed[3]);
    }

    [Fact]
    public void Job05_Pause_ResumeRetryMenuAndControllerLoss()
    {
        using var g = new JobTestHost();
        // Escape pauses the running attempt.
        string screen = g.Run(JobTestHost.PlayFirstLevel + "; press d; wait 20; release d; tap escape; wait 30");
        Assert.Contains("state Paused", screen);
        Assert.Contains("[PauseScreen] PAUSED\n  Your timer, hazards and ghosts are frozen.\n > RESUME", screen);
        double frozen = JobTestHost.Session.Clock;
        // Twenty waits while paused leave the clock exactly where it was.
        g.Run("wait 20");
        Assert.Equal(frozen, JobTestHost.Session.Clock);
        screen = g.Run("tap escape; wait 5");
        Assert.Contains("state Running", screen);
        // Escape again resumes the run, and the clock moves on.
        Assert.True(JobTestHost.Session.Clock > frozen);
        screen = g.Run("tap r; wait 3");                                            // Restart while playing
        Assert.StartsWith("scene W1-1 | state Ready | W1-1 00:00.000\nplayer (2.00, 2.00)", screen);
        // The pad is used, centred again, then unplugged mid-run; losing it pauses the game with
        // its own notice.
        screen = g.Run("connect gamepad; stick <Gamepad>/leftStick 1 0; wait 10; stick <Gamepad>/leftStick 0 0; wait 2; disconnect gamepad");
        Assert.Contains("state Paused", screen);
        Assert.Contains("[PauseScreen] PAUSED\n  Controller disconnected. Reconnect or use the keyboard.", screen);
        screen = g.Run("tap downArrow; wait 2; tap enter; wait 5");                 // RETRY from the menu
        Assert.StartsWith("scene W1-1 | state Ready | W1-1 00:00.000", screen);
        screen = g.Run("tap escape; wait 5; tap upArrow; wait 2; tap upArrow; wait 2; tap enter; wait 3");  // focus stays on RETRY; MAIN MENU
        // MAIN MENU takes the game back to the MainMenu scene.
        Assert.StartsWith("scene MainMenu | state Menu\n[MainMenuScreen] ELDA VEL", screen);
    }

    [Fact]
    public void Job06_MainMenu_OpensEachEntryAndQuits()
    {
        using var g = new JobTestHost();
        // Enter on the first item, PLAY, opens level select; escape then returns to the main menu.
        Assert.Contains("[LevelSelectScreen] WORLD 1", g.Run("tap enter; wait 2"));
        Assert.Contains("[MainMenuScreen]", g.Run("tap escape; wait 2"));
        // Down then right reaches the leaderboards entry.
        string screen = g.Run("tap downArrow; wait 2; tap rightArrow; wait 2; tap enter; wait 2");
        Assert.Contains("[InformationScreen] LEADERBOARDS\n  Steam leaderboards are not connected yet.", screen);
        // Back, left and down reach SETTINGS.
        screen = g.Run("tap escape; wait 2; tap leftArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2");
        Assert.Contains("[SettingsScreen] SETTINGS\n > AUDIO", screen);
        screen = g.Run("tap escape; wait 2; tap rightArrow; wait 2");
        Assert.Contains(" > QUIT", screen);
        // Quitting is observed through Host.QuitRequested: false while QUIT is only focused, true
        // after enter.
        Assert.False(Host.QuitRequested);
        g.Run("tap enter");
        Assert.True(Host.QuitRequested);
        g.Restart();
        // After the restart, one downArrow from the top item opens the Movement Lab, which starts
        // in Ready.
        Assert.StartsWith("scene MovementLab | state Ready | MOVEMENT LAB", g.Run("tap downArrow; wait 2; tap enter; wait 3"));
    }

    [Fact]
    public void Job07_LevelSelect_ShowsStatesRecordsWorldsAndSp1BehindSecrets()
    {
        // Every level but indexes 1 and 2 is cleared: the list shows 1-2 open, 1-3 locked, and 1-4
        // clear even though 1-3 is locked.
        var seed = Seed(0, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15);
        // secrets[i] belongs to world i+1: world 1's header shows SECRET FOUND, while world 4's
        // does not until secrets[3] is set below.
        seed.progression.secrets = new[] { true, true, true, false };
        // The 14.25 s previousBestTime is what puts the ! PREV marks on the list and in the
        // header.
        seed.performance.records.Add(new Record { levelId = "W1-1", bestTime = 12.5, deaths = 3, previousBestTime = 14.25 });
        using var g = new JobTestHost(seed);
        string screen = g.Run("tap enter; wait 2");
        Assert.Contains("[LevelSelectScreen] WORLD 1\n  BLUE HOUR  /  SECRET FOUND\n  ! PREV: BEFORE THIS LEVEL WAS UPDATED\n" +
            " > 1-1  [CLEAR | 00:12.500 | 3 | ! PREV 00:14.250]\n   1-2  [OPEN | --:--.--- | 0]\n   1-3  [LOCKED | --:--.--- | 0]  (disabled)\n" +
            "   1-4  [CLEAR | --:--.--- | 0]\n   WORLD 2  >", screen);
        screen = g.Run("tap q; wait 2");                                            // previous world wraps to world 4
        Assert.Contains("[LevelSelectScreen] WORLD 4\n  THE EDGE\n > 4-1  [CLEAR", screen);
        Assert.Contains("   ?  (disabled)", screen);                                 // SP1 hidden: a secret is missing
        Assert.Contains("[LevelSelectScreen] WORLD 1", g.Run("tap e; wait 2"));
        // Two upArrows and enter reach the list's WORLD 2 entry, which opens world 2.
        Assert.Contains("[LevelSelectScreen] WORLD 2\n  GREEN CIRCUIT", g.Run("tap upArrow; wait 2; tap upArrow; wait 2; tap enter; wait 2"));

        seed.progression.secrets[3] = true;
        // The file is rewritten under the running game and only takes effect through the restart.
        System.IO.File.WriteAllText(g.File, JsonUtility.ToJson(seed));
        g.Restart();
        // With the fourth secret found, q from world 1 first lands on SP1, so a second q is needed
        // to reach world 4.
        screen = g.Run("tap enter; wait 2; tap q; wait 2; tap q; wait 2");
        Assert.Contains("[LevelSelectScreen] WORLD 4\n  THE EDGE  /  SECRET FOUND", screen);
        Assert.Contains("   SPECIAL WORLD  >\n", screen);
        screen = g.Run("tap upArrow; wait 2; tap upArrow; wait 2; tap enter; wait 2");
        // SP1-1 opens first; SP1-2 stays locked.
        Assert.Contains("[LevelSelectScreen] SP1\n  SPECIAL WORLD 1\n > SP1-1  [OPEN | --:--.--- | 0]\n   SP1-2  [LOCKED", screen);
    }

    [Fact]
    public void Job08_LevelOptions_ShowRecordsAndRemoveTheDownloadAfterConfirming()
    {
        var seed = new SaveData();
        // A rival ghost of 11 s for W1-1, built by Run.
        seed.performance.records.Add(new Record { levelId = "W1-1", bestTime = 12.5, deaths = 3, previousBestTime = 14.25, downloaded = Run("W1-1", 11, "RIVAL") });
        using var g = new JobTestHost(seed);
        string screen = g.Run("tap enter; wait 2; tap enter; wait 10");
        Assert.Contains("[LevelMenuScreen] W1-1 / LEVEL OPTIONS\n > PLAY LEVEL\n   LEADERBOARD\n   GHOST VISIBILITY\n   REMOVE DOWNLOAD\n   BACK\n" +
            "  00:12.500 | 3 | ! PREVIOUS BEST  00:14.250 / LEVEL UPDATED | RIVAL | 00:11.000 | YOUR GHOST  ON    DOWNLOADED  ON", screen);
        // Three downs from PLAY LEVEL reach REMOVE DOWNLOAD; its confirmation opens with CANCEL
        // focused.
        const string remove = "tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 10";
        screen = g.Run(remove);
        Assert.Contains("[ConfirmationScreen] REMOVE GHOST?\n  Remove the downloaded ghost for W1-1?", screen);
        screen = g.Run("tap enter; wait 10");                                      // CANCEL keeps it
        Assert.Contains("RIVAL | 00:11.000", screen);
        Assert.NotNull(g.SavedRecord("W1-1").downloaded);
        // Right then down moves from CANCEL to CONFIRM.
        screen = g.Run(remove + "; tap rightArrow; wait 2; tap downArrow; wait 2; tap enter; wait 10");   // CONFIRM
        Assert.Contains("   REMOVE DOWNLOAD  (disabled)", screen);
        Assert.Contains("NO GHOST DOWNLOADED", screen);
        var saved = g.SavedRecord("W1-1");
        Assert.Null(saved.downloaded);
        // Only the ghost was removed; the best time and deaths are untouched.
        Assert.Equal((12.5, 3), (saved.bestTime, saved.deaths));
        screen = g.Run("tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 10");
        Assert.Contains("[GhostDataScreen] GHOSTS", screen);
        Assert.Contains("[LevelMenuScreen] W1-1", g.Run("tap escape; wait 10"));  // straight back
        // Focus is back on PLAY LEVEL, which starts the level.
        Assert.StartsWith("scene W1-1 | state Ready", g.Run("tap enter; wait 5"));
    }

    [Fact]
    public void Job09_Leaderboard_ListsTheLocalBestAndSavesTheFilter()
    {
        var seed = new SaveData();
        seed.performance.records.Add(new Record { levelId = "W1-1", bestTime = 12.5 });
        using var g = new JobTestHost(seed);
        // PLAY, then W1-1, then LEADERBOARD, one below PLAY LEVEL.
        string screen = g.Run("tap enter; wait 2; tap enter; wait 10; tap downArrow; wait 2; tap enter; wait 10");
        Assert.Contains("[LeaderboardScreen] W1-1 / LEADERBOARD\n  STEAM NOT CONNECTED / LOCAL BEST ONLY\n > SHOWING: GLOBAL\n" +
            "   YOU (LOCAL BEST)  [01 | 00:12.500 | YOUR BEST]\n   1 / 1   NEXT  (disabled)\n   BACK", screen);
        // Enter on the filter switches it from GLOBAL to FRIENDS, and the save already holds the
        // change.
        Assert.Contains(" > SHOWING: FRIENDS", g.Run("tap enter; wait 10"));
        Assert.True(g.Saved.preferences.leaderboardFriends);
        // The local-best row opens its detail, which needs no download.
        screen = g.Run("tap downArrow; wait 2; tap enter; wait 10");
        Assert.Contains("[LeaderboardScreen] W1-1 / LEADERBOARD\n  YOUR LOCAL BEST / NO DOWNLOAD NEEDED", screen);
        Assert.Contains("[LevelMenuScreen] W1-1 / LEVEL OPTIONS", g.Run("tap escape; wait 10"));
        g.Restart();
        // After a restart the FRIENDS filter comes back from the save.
        Assert.Contains(" > SHOWING: FRIENDS", g.Run("tap enter; wait 2; tap enter; wait 10; tap downArrow; wait 2; tap enter; wait 10"));
    }

    [Fact]
    public void Job10_AudioSettings_SlidersSetTheSourcesAndTheSave()
    {
        using var g = new JobTestHost();
        string screen = g.Run("tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap enter; wait 2");
        // Master starts at 1.
        Assert.Contains("[AudioScreen] AUDIO\n > MASTER = 1  [100%]", screen);
        // One left tap lowers master to 0.9; music is held down for 60 steps; sound effects takes
        // one left tap.
        screen = g.Run("tap leftArrow; wait 2; tap downArrow; wait 2; press leftArrow; wait 60; release leftArrow; wait 2; tap downArrow; wait 2; tap leftArrow; wait 2");
        Assert.Contains("   MASTER = 0.9  [90%]\n   MUSIC = 0.5  [50%]\n > SOUND EFFECTS = 0.9  [90%]", screen);
        var audio = JobTestHost.Session.Audio;
        // Master drives AudioListener.volume and the other two their own sources. Music is rounded
        // to 3 places because it is the sum of many held steps, while the single-step values are
        // compared as they are.
        Assert.Equal((.9f, .5f, .9f), (AudioListener.volume, MathF.Round(audio.musicSource.volume, 3), audio.effectsSource.volume));
        var saved = g.Saved.preferences;
        Assert.Equal((.9f, .5f, .9f), (saved.master, MathF.Round(saved.music, 3), saved.sfx));
        g.Restart();
        g.Run(JobTestHost.PlayFirstLevel);
        // After a restart the music volume is restored from the save once a level plays.
        Assert.Equal(.5f, MathF.Round(JobTestHost.Session.Audio.musicSource.volume, 3));
    }

    [Fact]
    public void Job11_VideoSettings_ApplyRevertsAfter15SecondsUnlessKept()
    {
        using var g = new JobTestHost();
        // Settings, then VIDEO (to the right of AUDIO), then the RESOLUTION list, which opens with
        // 1920 x 1080 ticked.
        string screen = g.Run("tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap rightArrow; wait 2; tap enter; wait 2; tap enter; wait 2");
        Assert.Contains("RESOLUTION: 1920 x 1080 (open)\n   [ ] 960 x 540\n   [ ] 1440 x 810\n > [x] 1920 x 1080\n   [ ] 2880 x 1620\n   [ ] 3840 x 2160\n", screen);
        const string apply = "tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 2";   // fullscreen off, APPLY
        // Up picks 1440 x 810, then fullscreen is turned off and APPLY pressed.
        screen = g.Run("tap upArrow; wait 2; tap enter; wait 2; " + apply);
        Assert.Contains("[KeepDisplayScreen] KEEP DISPLAY?\n  Keep this display setting?\n  Reverting in 15 seconds.\n > REVERT\n   KEEP", screen);
        // The change takes effect at once, before KEEP or REVERT is chosen.
        Assert.Equal((1440, 810, false), (Screen.width, Screen.height, Screen.fullScreen));
        // 880 waits leave 1 s on the 15 s countdown and 40 more pass it, which fits 60 waits a
        // second: 880/60 ≈ 14.7 s and 920/60 ≈ 15.3 s.
        Assert.Contains("Reverting in 1 seconds.", g.Run("wait 880"));
        screen = g.Run("wait 40");
        // With no answer given, the display reverts to 1920 x 1080 fullscreen, both in the game
        // and in the save.
        Assert.Contains("[VideoScreen] VIDEO\n   RESOLUTION: 1920 x 1080\n   [x] FULLSCREEN\n > APPLY", screen);
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal((1920, 1080, true), (g.Saved.preferences.width, g.Saved.preferences.height, g.Saved.preferences.fullscreen));
        // This time 2880 x 1620 is picked, FULLSCREEN is passed over without toggling, APPLY is
        // pressed, and KEEP (below REVERT) is chosen.
        screen = g.Run("tap upArrow; wait 2; tap upArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 2");
        Assert.Contains("[VideoScreen] VIDEO\n   RESOLUTION: 2880 x 1620", screen);          // KEEP
        Assert.Equal((2880, 1620, true), (g.Saved.preferences.width, g.Saved.preferences.height, g.Saved.preferences.fullscreen));
        Assert.Equal((2880, 1620), (Screen.width, Screen.height));
    }

    [Fact]
    public void Job12_ScreenEffect_ToggleSlidersDefaultsAndCurvedPointer()
    {
        using var g = new JobTestHost();
        // Reads the UI Point action, whose value the screen effect bends.
        var point = (Func<Vector2>)(() => JobTestHost.Session.Input.UI.FindAction("Point").ReadValue<Vector2>());
        string screen = g.Run("tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap rightArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2");
        Assert.Contains("[CRTScreen] SCREEN EFFECT\n  Scanlines, curvature, softness and vignette.\n > [x] SCREEN EFFECT\n   SCANLINES = 0.25", screen);
        g.Run("stick <Mouse>/position 1920 1080");
        // Both axes are pushed out by 2.5%: 1920 × 1.025 = 1968 and 1080 × 1.025 = 1107.
        Assert.Equal(new Vector2(1968, 1107), point());                            // curved at curvature 0.05
        // Enter clears SCREEN EFFECT; the pointer then passes through unchanged and the save
        // records the effect as off.
        g.Run("tap enter; wait 2; stick <Mouse>/position 1920 1000");
        Assert.False(g.Saved.preferences.crtEnabled);
        Assert.Equal(new Vector2(1920, 1000), point());                            // straight while off
        // Holding right for 90 steps takes scanlines from 0.25 to 0.5, and the save follows.
        screen = g.Run("tap downArrow; wait 2; press rightArrow; wait 90; release rightArrow; wait 2");
        Assert.Contains(" > SCANLINES = 0.5", screen);
        Assert.Equal(.5f, g.Saved.preferences.crtScanlines);
        screen = g.Run("tap upArrow; wait 2; tap upArrow; wait 2; tap enter; wait 2");   // RESTORE DEFAULTS
        Assert.Contains("[ ] SCREEN EFFECT\n   SCANLINES = 0.25\n   CURVATURE = 0.05\n   SOFTNESS = 0.5\n   VIGNETTE = 0.3", screen);
        var saved = g.Saved.preferences;
        // The save matches the restored screen, field by field.
        Assert.Equal((false, .25f, .05f, .5f, .3f), (saved.crtEnabled, saved.crtScanlines, saved.crtCurvature, saved.crtSoftness, saved.crtVignette));
    }

    [Fact]
    public void Job13_Controls_RebindRefuseCancelResetAndRestoreAtNextStart()
    {
        using var g = new JobTestHost();
        const string controls = "tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 2";
        // Enter on the Jump row starts listening for a new control.
        string screen = g.Run(controls + "; tap downArrow; wait 2; tap enter; wait 2");
        Assert.Contains("[BindingsScreen] CONTROLS\n  CHANGING JUMP\n  Press a new control.", screen);
        // J takes the keyboard slot, Jump 0, and is written into the bindings string of the save.
        screen = g.Run("tap j; wait 3");
        Assert.Contains("  Control updated and saved.", screen);
        Assert.Contains(" > Jump 0: J\n   Jump 1: icon xbox buttonSouth", screen);
        Assert.Contains("<Keyboard>/j", g.Saved.preferences.bindings);
        // D is refused because MOVE RIGHT uses it, and the J binding stays.
        screen = g.Run("tap enter; wait 3; tap d; wait 3");
        Assert.Contains("  Already used by MOVE RIGHT.\n  Choose another control; nothing was changed.", screen);
        Assert.Contains(" > Jump 0: J", screen);
        screen = g.Run("tap enter; wait 3; tap escape; wait 3");
        Assert.Contains("  Change cancelled. Your previous control is unchanged.", screen);
        Assert.Contains("[BindingsScreen]", screen);                               // Esc cancelled the change, not the screen
        // The connected pad changes which icon set the gamepad column uses, as the next assertions
        // show.
        HostInput.ConnectGamepad("DualShock4GamepadHID");
        // Right moves to the gamepad column, where Jump 1 is rebound to buttonNorth.
        screen = g.Run("tap rightArrow; wait 3; tap enter; wait 3; tap <Gamepad>/buttonNorth; wait 3; tap <Gamepad>/leftShoulder; wait 3");
        Assert.Contains(" > Jump 1: icon ps buttonNorth", screen);                // icons follow the PlayStation pad
        Assert.Contains("   Dash 1: icon ps buttonWest", screen);
        // Down to the reset row, then right twice to the controller reset.
        screen = g.Run("tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap rightArrow; wait 2; tap rightArrow; wait 2; tap enter; wait 3");
        Assert.Contains("[ConfirmationScreen] RESET CONTROLLER?", screen);
        // Down then enter confirms the reset.
        screen = g.Run("tap downArrow; wait 2; tap enter; wait 3");
        Assert.Contains("  Default controls restored for this device.", screen);
        Assert.Contains("   Jump 0: J\n   Jump 1: icon ps buttonSouth", screen);   // the keyboard keeps its change
        // The gamepad override is gone from the save as well.
        Assert.DoesNotContain("buttonNorth", g.Saved.preferences.bindings);
        Assert.Contains(" > Peek 2: I", g.Run("tap enter; wait 3; tap i; wait 3"));                 // CAMERA LOOK UP

        g.Restart();
        screen = g.Run(controls);
        Assert.Contains("   Jump 0: J\n", screen);
        Assert.Contains("   Peek 2: I\n", screen);
        g.Restart();
        g.Run(JobTestHost.PlayFirstLevel + "; tap space; wait 10");
        Assert.Equal(GameSession.AttemptState.Ready, JobTestHost.Session.State);   // Space no longer jumps
        // J starts the run; Space afterwards leaves vertical speed at 0.
        g.Run("tap j; wait 30; press space; wait 3");
        Assert.Equal((GameSession.AttemptState.Running, 0f), (JobTestHost.Session.State, JobTestHost.Player.Velocity.y));
        g.Run("release space; press j; wait 3");
        // Holding J jumps.
        Assert.True(JobTestHost.Player.Velocity.y > 0);
    }

    [Fact]
    public void Job14_GhostSettings_ToggleShowNoticeAndRemoveAllAfterConfirming()
    {
        var seed = new SaveData();
        // W1-1 has both a personal ghost and a rival's, W1-2 has only a rival's, and W1-3's rival
        // was made for revision 2.
        seed.performance.records.Add(new Record { levelId = "W1-1", bestTime = 2.5, best = Run("W1-1", 2.5, "YOU"), downloaded = Run("W1-1", 2, "RIVAL") });
        seed.performance.records.Add(new Record { levelId = "W1-2", downloaded = Run("W1-2", 3, "ACE") });
        seed.performance.records.Add(new Record { levelId = "W1-3", downloaded = Run("W1-3", 3, "OLD", 2) });   // made for another revision
        using var g = new JobTestHost(seed);
        string screen = g.Run("tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap rightArrow; wait 2; tap enter; wait 2");
        // Only W1-3's ghost was removed for its revision, and the notice names that level.
        Assert.Contains("[GhostDataScreen] GHOSTS\n  W1-3: Level updated: downloaded ghost removed.\n > [x] YOUR GHOST\n   [x] DOWNLOADED GHOST\n   [x] GHOST NAMES", screen);
        // Downloaded ghost off, then ghost names off.
        screen = g.Run("tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 2");
        Assert.Contains("   [ ] DOWNLOADED GHOST\n > [ ] GHOST NAMES", screen);
        var saved = g.Saved.preferences;
        // The unticked GHOST NAMES row is saved as hideGhostNames true.
        Assert.Equal((true, false, true), (saved.personalGhost, saved.downloadedGhost, saved.hideGhostNames));
        // Back out to the main menu and start W1-1.
        screen = g.Run("tap escape; wait 2; tap escape; wait 2; tap upArrow; wait 2; tap upArrow; wait 2; " + JobTestHost.PlayFirstLevel);
        Assert.Equal("ghost (no name) (2.00, 0.50)", screen.Split('\n').Single(l => l.StartsWith("ghost")));   // personal only, unnamed
        // From the level, back to the ghost settings and down to the remove-all row.
        screen = g.Run("tap escape; wait 5; tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap downArrow; wait 2; tap rightArrow; wait 2; tap enter; wait 2; " +
            "tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2");
        // Two ghosts remain, W1-1's and W1-2's, because W1-3's was already removed at start.
        Assert.Contains("[ConfirmationScreen] REMOVE GHOSTS?\n  Remove 2 downloaded ghosts?", screen);
        g.Run("tap downArrow; wait 2; tap enter; wait 2");
        Assert.DoesNotContain(g.Saved.performance.records, r => r.downloaded != null);
        Assert.NotNull(g.SavedRecord("W1-1").best);                                // personal ghosts stay
    }

    [Fact]
    public void Job15_SaveFile_MigratesFallsBackRotatesAndRefusesNewer()
    {
        // A version 3 save: 16 completion flags, 3 secrets and a revision-2 best on W1-1.
        var v3 = new SaveData { version = 3 };
        v3.progression.completed = new bool[16]; v3.progression.completed[0] = true; v3.progression.secrets = new[] { true, true, true };
        v3.performance.records.Add(new Record { levelId = "W1-1", levelRevision = 2, bestTime = 12.5, deaths = 2 });
        // Kept to compare with the pre-migration backup.
        string original = JsonUtility.ToJson(v3);
        using var g = new JobTestHost(v3);
        string screen = g.Run("tap enter; wait 2");
        Assert.Contains(" > 1-1  [CLEAR | --:--.--- | 2 | ! PREV 00:12.500]\n   1-2  [OPEN", screen);   // best moved aside
        Assert.Contains(" > 4-1  [OPEN", g.Run("tap q; wait 2"));                 // legacy world 4 unlock
        // The untouched version 3 text is kept in .pre-v4.bak.
        Assert.Equal(original, System.IO.File.ReadAllText(g.File + ".pre-v4.bak"));
        var saved = g.Saved;
        // Migrated to version 4, with 20 completion flags and 4 secrets.
        Assert.Equal((4, 20, 4), (saved.version, saved.progression.completed.Length, saved.progression.secrets.Length));

        string good = System.IO.File.ReadAllText(g.File);
        // A broken main file with a good .bak beside it.
        System.IO.File.WriteAllText(g.File, "{ not json");
        System.IO.File.WriteAllText(g.File + ".bak", good);
        g.Restart();
        Assert.Contains(" > 1-1  [CLEAR | --:--.--- | 2 |", g.Run("tap enter; wait 2"));   // read from the backup
        g.Run("tap enter; wait 10; tap enter; wait 5; press d; wait 60");          // die: the save is written
        // Deaths went from the 2 read out of the backup to 3.
        Assert.Equal(3, g.SavedRecord("W1-1").deaths);
        Assert.Equal("{ not json", System.IO.File.ReadAllText(g.File + ".bak"));  // the old file rotated to .bak
        // No .tmp file is left once the write finishes.
        Assert.False(System.IO.File.Exists(g.File + ".tmp"));

        // Version 5 is newer than the 4 this game writes.
        string newer = JsonUtility.ToJson(new SaveData { version = 5 });
        System.IO.File.WriteAllText(g.File, newer);
        g.Restart();
        screen = g.Run("tap enter; wait 2; tap enter; wait 10");
        // The level menu reports the save failure.
        Assert.Contains("[LevelMenuScreen] W1-1 / LEVEL OPTIONS\n  SAVE FAILED - CHECK STORAGE", screen);
        // A death writes the save, as earlier in this test; here the file must stay as it was.
        g.Run("tap enter; wait 5; press d; wait 60");
        Assert.Equal(GameSession.AttemptState.Dead, JobTestHost.Session.State);
        Assert.Equal(newer, System.IO.File.ReadAllText(g.File));                   // never overwritten
    }

    [Fact]
    public void Job16_Ghosts_RecordThePersonalBestAndPlayDownloadsBack()
    {
        using var g = new JobTestHost();
        g.Run(JobTestHost.PlayFirstLevel + "; " + JobTestHost.FinishFirstLevel);
        var best = g.SavedRecord("W1-1").best;
        Assert.True(best.samples.Count > 100 && best.Compatible("W1-1", 1), "the winning run is saved as a replay");
        string screen = g.Run("tap downArrow; wait 2; tap enter; wait 5");       // RETRY
        Assert.Contains("\nghost YOU (2.0", screen);                                // at the start of the first run
        g.Run("press d; wait 30");
        var ghost = JobTestHost.Named("Ghost YOU").Single().transform.position;
        Assert.True(ghost.x > 4 && Mathf.Abs(ghost.x - JobTestHost.Player.Position.x) < .2f, $"ghost {ghost} follows the first run beside {JobTestHost.Player.Position}");
        g.Run("wait 10; tap space; wait 150; release d");
        Assert.Contains("[ResultScreen] LEVEL CLEAR", ScreenText.Show());

        var saves = JobTestHost.Session.Saves;
        Assert.False(saves.ImportDownloaded("W1-1", JsonUtility.ToJson(Run("W1-1", 2, "STALE", 2))));   // another revision
        // Broken JSON is refused as well.
        Assert.False(saves.ImportDownloaded("W1-1", "{ broken"));
        Assert.True(saves.ImportDownloaded("W1-1", JsonUtility.ToJson(Run("W1-1", 2, "RIVAL"))));
        // The accepted import becomes W1-1's downloaded ghost in the save.
        Assert.Equal("RIVAL", g.SavedRecord("W1-1").downloaded.ownerName);
        // RETRY, then 30 steps to the right with both ghosts out.
        screen = g.Run("tap downArrow; wait 2; tap enter; wait 5; press d; wait 30");
        Assert.Contains("\nghost YOU (", screen);
        var rival = JobTestHost.Named("Ghost RIVAL").Single().transform.position;
        // Run("W1-1", 2, ...) puts x at 2 + 10·t/2 = 2 + 5t, so the rival's x is read off the
        // clock to within 0.01.
        Assert.Equal(2 + JobTestHost.Session.Clock * 5, rival.x, .01);             // on the download's samples at the run clock
        // The prefix catches exactly the two ghosts, YOU and RIVAL.
        Assert.Equal(2, JobTestHost.Named("Ghost ").Length);
    }

    [Fact]
    public void Job17_HudNotices_GhostRemovalFor8SecondsAndSaveFailed()
    {
        var seed = new SaveData();
        seed.performance.records.Add(new Record { levelId = "W1-2", downloaded = Run("W1-2", 3, "OLD", 2) });
        using var g = new JobTestHost(seed);
        // Shown for W1-2, whose downloaded ghost was built for revision 2.
        const string notice = "| status: W1-2: Level updated: downloaded ghost removed.";
        // 460 waits still show the notice and 30 more do not: at 60 waits a second, 8 s is 480,
        // between the two.
        Assert.Contains(notice, g.Run("wait 460"));
        // Not marked seen while it is still on screen.
        Assert.False(g.SavedRecord("W1-2").downloadedRemovalNoticeSeen);
        Assert.DoesNotContain("status:", g.Run("wait 30"));                       // acknowledged after 8 s
        Assert.True(g.SavedRecord("W1-2").downloadedRemovalNoticeSeen);
        g.Restart();
        // Seen is saved, so the notice does not return after a restart.
        Assert.DoesNotContain("status:", g.Run("wait 2"));

        Directory.CreateDirectory(g.File + ".tmp");                                 // the next write fails
        string screen = g.Run(JobTestHost.PlayFirstLevel);
        // The failure is not shown yet when the level starts.
        Assert.DoesNotContain("SAVE FAILED", screen);
        // The death triggers a write, which fails, and the HUD reports it.
        screen = g.Run("press d; wait 60");
        Assert.Contains("state Dead | W1-1 00:00.", screen);
        Assert.Contains("| status: SAVE FAILED - CHECK STORAGE", screen);
    }

    [Fact]
    public void Job18_Sound_WorldMusicAndCuesQuieterWithDistance()
    {
        // Indexes 0-5 cleared, so W2-3 (index 6) is open.
        using var g = new JobTestHost(Seed(0, 1, 2, 3, 4, 5));
        // e to world 2, then two downs to row 3.
        g.Run("tap enter; wait 2; tap e; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 10; tap enter; wait 5");
        var audio = JobTestHost.Session.Audio;
        // The scene plays the World 2 music clip from the start.
        Assert.Equal(("W2-3", "World 2", true), (Host.CurrentScene, audio.musicSource.clip.name, audio.musicSource.isPlaying));
        // Names of the clips played on the effects source, skipping the first from of them.
        string[] Cues(int from = 0) => Host.PlayedClips(audio.effectsSource).Skip(from).Select(c => c.clip.name).ToArray();
        float Launch() => Host.PlayedClips(audio.effectsSource).Last(c => c.clip.name == "PitLaunch").volume;
        g.Run("tap a; wait 150");                                                   // beside the pit jumper
        // Standing near the pit jumper, three PitLaunch cues have played by now.
        Assert.Equal(3, Cues().Count(c => c == "PitLaunch"));
        float near = Launch();
        g.Run("press d; wait 35; " + JobTestHost.FullJump + "; wait 110; release d; wait 30");
        // Far along at x > 25.5 and still running.
        Assert.True(JobTestHost.Player.Position.x > 25.5f && JobTestHost.Session.State == GameSession.AttemptState.Running);
        // The cue count at this point, so that only later cues are checked below.
        int heard = Cues().Length;
        Assert.InRange(Launch(), .01f, near - .1f);                                 // farther away, quieter
        g.Run("wait 150");                                                          // beyond hearing distance
        Assert.DoesNotContain("PitLaunch", Cues(heard));
    }

    [Fact]
    public void Job19_Effects_AnimationSquashTrailsAfterimagesTilingAndDoor()
    {
        using var g = new JobTestHost();
        g.Run(JobTestHost.PlayFirstLevel);
        var player = JobTestHost.Player;
        var animator = player.GetComponent<Animator>();
        var visual = JobTestHost.Named("Animated Sprite (visual only)").Single().transform;
        var trail = player.GetComponentInChildren<TrailRenderer>(true);
        var door = JobTestHost.Named("Exit").Single().GetComponent<SpriteRenderer>();
        var platform = JobTestHost.Named("One-Way Platform").Single().GetComponent<OneWayPlatformVisual>();
        Assert.Equal((1f, 1f, 1f), (platform.left.size.x, platform.center.size.x, platform.right.size.x));   // 3 wide: end, middle, end
        // The platform's own renderer is off; its three pieces draw it.
        Assert.False(platform.GetComponent<SpriteRenderer>().enabled);
        // The exit starts closed.
        Assert.Equal("door closed", door.sprite.name);
        g.Run("press d; wait 25");
        // Running right plays the run state and emits the trail.
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("run"));
        Assert.True(trail.emitting);
        g.Run("tap escape; wait 2");
        Assert.False(trail.emitting);
        Assert.True(JobTestHost.Named("Paused Trail trail").Any(o => o.activeSelf), "play stopped: the trail freezes as a baked ribbon");
        g.Run("tap escape; wait 3; release d; press space; wait 2");
        Assert.True(visual.localScale.y > 1.1f && visual.localScale.x < .9f, "stretched on the jump");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("jump"));
        g.Run("release space; tap leftShift");
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("dash"));
        Assert.NotEmpty(JobTestHost.Session.Effects.GetComponentsInChildren<TransientEffect>());   // afterimages
        g.Run("wait 60; tap r; wait 2");
        Assert.Empty(JobTestHost.Session.Effects.GetComponentsInChildren<TransientEffect>());      // cleared on retry
        g.Run(JobTestHost.FinishFirstLevel);
        Assert.Equal(GameSession.AttemptState.Completed, JobTestHost.Session.State);
        Assert.Equal("door open", door.sprite.name);                               // opens with the player beside it
    }

    [Fact]
    public void Job20_Camera_FollowsPeeksAndCutsBackOnRetry()
    {
        using var g = new JobTestHost();
        g.Run(JobTestHost.PlayFirstLevel + "; press d; wait 25; release d; wait 20");
        Transform camera = JobTestHost.Session.virtualCamera.transform;
        var player = JobTestHost.Player.Position;
        Assert.True(player.x > 5);
        // After 20 still steps the camera sits on the player's x, 1.5 above the player, at z -10.
        Assert.Equal((player.x, player.y + 1.5f, -10f), (camera.position.x, camera.position.y, camera.position.z));
        g.Run("press upArrow; wait 20; release upArrow");
        // The 1.5 follow offset plus the 4-unit peek gives 5.5; the range leaves room for the
        // camera still easing.
        Assert.InRange(camera.position.y - player.y, 5.2f, 5.5f);                  // Peek looks 4 units up
        g.Run("wait 90");
        // 90 steps after release, the camera is back at the plain offset, to 3 decimals.
        Assert.Equal(player.y + 1.5f, camera.position.y, 3);
        JobTestHost.Session.Retry();                                                // before any frame: only the game's cut
        // The cut lands on the spawn (2, 2) itself, not 1.5 above it as in the follow checks.
        Assert.Equal(new Vector3(2, 2, -10), camera.position);
    }

    [Fact]
    public void Job21_Tiles_TerrainAndMetalPickSpritesFromNeighbours()
    {
        var seed = Seed(0);
        seed.progression.secrets = new[] { true, true, true, true };
        using var g = new JobTestHost(seed);
        // Seed(0) opens W1-2, one row below 1-1.
        g.Run("tap enter; wait 2; tap downArrow; wait 2; tap enter; wait 10; tap enter; wait 5");
        Assert.Equal("W1-2", Host.CurrentScene);
        // The level holds a single tilemap.
        var map = UnityEngine.Object.FindObjectsByType<UnityEngine.Tilemaps.Tilemap>(FindObjectsSortMode.None).Single();
        // Row names the sprites on row y from x from to x to inclusive, without their World01_
        // prefix, with .. for an empty cell.
        string Row(int y, int from, int to) => string.Join(" ", Enumerable.Range(from, to - from + 1).Select(x => map.GetSprite(new Vector3Int(x, y, 0))?.name.Replace("World01_", "") ?? ".."));
        // Fifteen cells from x -2 to 12: 01 at -2, 02 through 7, 03 at 8, nothing at 9 and 10,
        // then 01 and 02 again.
        Assert.Equal("01 02 02 02 02 02 02 02 02 02 03 .. .. 01 02", Row(-1, -2, 12));   // corners and edges; the pit at x 9-10
        Assert.Equal("07 08 08 08 08 08 08 08 08 08 09 .. .. 07 08", Row(-2, -2, 12));
        // Back out to level select, q to SP1, and open its first level.
        g.Run("tap escape; wait 5; tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap downArrow; wait 2; tap enter; wait 2; tap q; wait 2; tap enter; wait 10; tap enter; wait 5");
        Assert.Equal("SP1-1", Host.CurrentScene);
        map = UnityEngine.Object.FindObjectsByType<UnityEngine.Tilemaps.Tilemap>(FindObjectsSortMode.None).Single();
        var metal = map.GetTile(new Vector3Int(5, -1, 0));
        // With only two rows, both show the surface sprite.
        Assert.Equal(("metal surface", "metal surface"), (map.GetSprite(new Vector3Int(5, -1, 0)).name, map.GetSprite(new Vector3Int(5, -2, 0)).name));
        for (int x = 0; x < 10; x++) map.SetTile(new Vector3Int(x, -3, 0), metal);  // a third row makes the middle row interior
        Assert.Equal("metal interior", map.GetSprite(new Vector3Int(5, -2, 0)).name);
        Assert.Equal("metal surface", map.GetSprite(new Vector3Int(10, -2, 0)).name);  // nothing under it
        // The interior cell is tinted away from white.
        Assert.NotEqual(Color.white, map.GetColor(new Vector3Int(5, -2, 0)));
    }

    [Fact]
    public void Job22_TitleAndTutorial_AnimateAndShowTheCurrentBinding()
    {
        using var g = new JobTestHost();
        // The title screen's running character, a decorative tile and the strip's runner.
        var runner = JobTestHost.Named("Running character").Single().GetComponent<UnityEngine.UI.Image>();
        var tile = JobTestHost.Named("Decorative tile 0").Single().GetComponent<RectTransform>();
        var stripRunner = JobTestHost.Named("Runner").Single().GetComponent<UnityEngine.UI.Image>();
        float x = tile.anchoredPosition.x;
        Assert.Equal("title run 0", runner.sprite.name);
        g.Run("wait 8");
        // Eight steps later both runners show the next frame.
        Assert.Equal(("title run 1", "title run 1"), (runner.sprite.name, stripRunner.sprite.name));
        Assert.True(tile.anchoredPosition.x < x, "title tiles scroll");
        g.Run(JobTestHost.PlayFirstLevel + "; tap d; wait 15");
        var sign = UnityEngine.Object.FindObjectsByType<TutorialSign>(FindObjectsSortMode.None).Single();
        // With the keyboard, the sign's prompts show key names and the jump icon is hidden.
        Assert.Equal(("D", "SPACE"), (sign.prompts[0].fallback.text, sign.prompts[1].fallback.text));
        Assert.False(sign.prompts[1].icon.enabled);
        // A gamepad press switches the jump prompt to an icon and empties its text.
        g.Run("connect gamepad; tap <Gamepad>/buttonSouth; wait 15");
        Assert.Equal(("xbox buttonSouth", ""), (sign.prompts[1].icon.sprite.name, sign.prompts[1].fallback.text));
        // The move prompt switches to the stick's name.
        Assert.Equal("LEFT STICK", sign.prompts[0].fallback.text);
        g.Run("tap leftShift; wait 15");
        Assert.Equal("SPACE", sign.prompts[1].fallback.text);                     // back to the keyboard
    }

    [Fact]
    public void Job23_MovementLab_PracticeRunRecordsNothing()
    {
        using var g = new JobTestHost();
        string screen = g.Run("tap downArrow; wait 2; tap enter; wait 10; press d; wait 55; " + JobTestHost.FullJump + "; wait 150; release d");
        // The lab finishes like a level, in the Completed state.
        Assert.Contains("scene MovementLab | state Completed", screen);
        Assert.Contains("[ResultScreen] PRACTICE COMPLETE\n  Practice only: times and replays are not saved.\n > RETRY", screen);
        // The records panel of the result view is hidden.
        Assert.False(JobTestHost.View.result.records.activeSelf);
        var saved = g.Saved;
        // No movement-lab record carries a time or a replay.
        Assert.DoesNotContain(saved.performance.records, r => r.levelId == "movement-lab" && (r.bestTime > 0 || r.best != null));
        // No level is marked as cleared either.
        Assert.DoesNotContain(true, saved.progression.completed);
    }
}
