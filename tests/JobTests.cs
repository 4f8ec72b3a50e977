// One test a job of JOBS.md, through the plugin as the example's host runs it.
using System.IO;
using System.Linq;
using BuilderToolkit;
using HarmonyLib;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test loads the plugin into a scene through Run, drives it frame by frame with held keys and
/// mouse motion, and checks what the frames print, the ghost and camera transforms, the player's
/// fields and the .cfg file. The numbers are traced from the eye at height 1.8 looking along +Z,
/// with the ghost resting Ahead on the ground. Run.Frame holds the given keys for a single frame.
/// Run.Press holds a key only on alternate frames, so its count is a number of separate presses.
/// </summary>
public class JobTests
{
    // The game puts the ghost where the camera's ray meets the ground: 1.8 / tan 30° ahead.
    internal const float Ahead = 3.1177f;

    /// <summary>
    /// Positions are compared within 1 mm because the traced values are rounded to four decimals.
    /// On failure the message prints all three components.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.001f, $"expected {expected.x} {expected.y} {expected.z}, got {actual.x} {actual.y} {actual.z}");

    [Fact]
    public void J1_LoadBindsPatchesAndLogsUnloadLeavesTheCamAndUnpatches()
    {
        using var run = new Run();
        Assert.Contains("[Info   :Builder Toolkit] Builder Toolkit 0.1.1 loaded (client-side only).", run.Printed);
        Assert.Equal(new[] { "[1 - General]", "[2 - Placement]", "[3 - Builder Cam]", "[4 - HUD]", "[5 - Keys]" },
            File.ReadLines(run.CfgPath).Where(line => line.StartsWith("[")));
        Assert.True(Harmony.HasAnyPatches(Plugin.ModGuid));
        run.Frame(KeyCode.F6);
        Assert.True(BuilderCam.Active);

        // Quitting the scene has to do two things: end the builder cam and remove every patch
        // under the mod's id.
        run.Scene.Quit();
        Assert.False(BuilderCam.Active);
        Assert.False(Harmony.HasAnyPatches(Plugin.ModGuid));
    }

    [Fact]
    public void J2_EditedSettingsAreUsedKeptInRangeAndEnabledFalseStopsAll()
    {
        // NudgeStep 9 is out of range and GridSizes has no usable entry. NudgeForward is unbound,
        // and NudgeBack takes UpArrow, the key that nudges forward in the other tests.
        using (var run = new Run("[2 - Placement]\nNudgeStep = 9\nGridSizes = 0.01, x\n[5 - Keys]\nNudgeForward = None\nNudgeBack = UpArrow\n"))
        {
            run.Frame(KeyCode.UpArrow);
            // Up now nudges back by the clamped step of 2: 3.1177 − 2 = 1.1177.
            Assert.Equal(Ahead - 2f, run.Ghost.position.z, 3);
            // The clamped value is written back into the file, not only used in memory.
            Assert.Contains("NudgeStep = 2", File.ReadAllText(run.CfgPath));
            // With no usable entry, the sizes fall back to a list that starts at 0.5 m and then 1
            // m.
            Assert.Contains("Grid snap: 0.5 m", run.Press(KeyCode.G, 1));
            Assert.Contains("Grid snap: 1 m", run.Press(KeyCode.G, 1));
        }
        using (var run = new Run())
        {
            run.Press(KeyCode.UpArrow, 1);
            run.Frame(KeyCode.F6);
            // The plugin is disabled in the middle of the run, while a nudge is applied and the
            // cam is on.
            ModConfig.Enabled.Value = false;
            // Neither the grid key nor the HUD key prints anything, and the HUD itself is gone.
            Assert.Equal("", run.Frame(KeyCode.G, KeyCode.F7));
            Assert.False(BuilderCam.Active);
            // The earlier 0.1 m nudge is no longer applied to the ghost.
            Assert.Equal(Ahead, run.Ghost.position.z, 3);
        }
    }

    [Fact]
    public void J3_NudgeFineRotateAndReset()
    {
        using var run = new Run();
        // Up and PageUp each add 0.1 m, in z and y. With RightShift down, Right adds the fine step
        // of 0.01 m in x. Two commas turn −5° each, and RightShift+Period adds a fine +0.5°, so
        // yaw = 360 − 10 + 0.5 = 350.5.
        run.Press(KeyCode.UpArrow, 1);
        run.Press(KeyCode.PageUp, 1);
        // Shift is already down in the frame before the arrow is pressed.
        run.Frame(KeyCode.RightShift);
        run.Frame(KeyCode.RightShift, KeyCode.RightArrow);
        run.Press(KeyCode.Comma, 2);
        run.Frame(KeyCode.RightShift, KeyCode.Period);
        // An empty frame releases the keys before the ghost is read.
        run.Frame();
        Near(new Vector3(0.01f, 0.1f, Ahead + 0.1f), run.Ghost.position);
        Assert.Equal(350.5f, run.Ghost.rotation.eulerAngles.y, 2);

        // A single Home press clears both the nudge and the yaw.
        run.Press(KeyCode.Home, 1);
        Near(new Vector3(0f, 0f, Ahead), run.Ghost.position);
        Assert.Equal(0f, run.Ghost.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void J4_GridSnapsThePositionAndCyclesOff()
    {
        // GridSnapsHeight makes the snap round y as well.
        using var run = new Run("[2 - Placement]\nGridSnapsHeight = true\n");
        // Turning 40° right puts the ray on a spot at (1.5, 0.4527, 1.7876). The ghost is read one
        // frame later.
        run.Frame(new Vector2(40f, 0f));
        run.Frame();
        Near(new Vector3(1.5f, 0.4527f, 1.7876f), run.Ghost.position);

        // With a 0.25 m grid, y 0.4527 rounds to 0.5, z 1.7876 rounds to 1.75, and x 1.5 stays as
        // it is.
        Assert.Contains("[TopLeft] Grid snap: 0.25 m", run.Press(KeyCode.G, 1));
        Near(new Vector3(1.5f, 0.5f, 1.75f), run.Ghost.position);
        // Five more presses run through the rest of the sizes and wrap around to off, which brings
        // back the unsnapped position.
        Assert.Contains("[TopLeft] Grid snap: off", run.Press(KeyCode.G, 5));
        Near(new Vector3(1.5f, 0.4527f, 1.7876f), run.Ghost.position);
    }

    [Fact]
    public void J5_HeightLockHoldsTheGhostsHeight()
    {
        using var run = new Run();
        // PageUp lifts the ghost 0.1 m, and H then locks at that height. The HUD shows it to two
        // decimals.
        run.Press(KeyCode.PageUp, 1);
        Assert.Contains("[TopLeft] Height lock: 0.10 m", run.Frame(KeyCode.H));
        Assert.Equal(0.1f, run.Ghost.position.y, 3);
        // Turning to the spot whose own height is 0.5527 leaves y at the locked 0.1.
        run.Frame(new Vector2(40f, 0f));
        run.Frame();
        Assert.Equal(0.1f, run.Ghost.position.y, 3);
        Assert.Contains("[TopLeft] Height lock: off", run.Frame(KeyCode.H));
        // Once unlocked, the ghost takes its spot's own height.
        Assert.Equal(0.5527f, run.Ghost.position.y, 3);

        // Looking up, the ray meets nothing and there is no ghost to lock.
        run.Frame(new Vector2(0f, 40f));
        run.Frame();
        Assert.DoesNotContain("[TopLeft]", run.Frame(KeyCode.H));
        Assert.False(PlacementTweaks.HeightLocked);
    }

    [Fact]
    public void J6_MatchRotationTurnsTheGhostToThePieceUnderTheCrosshair()
    {
        using var run = new Run();
        Assert.Contains("[TopLeft] Look at a building piece to match its rotation", run.Frame(KeyCode.T));
        // The game's own rotation is set to a nonzero value first. The ghost still ends at exactly
        // the piece's 30°.
        run.Player.m_placeRotation = 4;
        run.Frame(new Vector2(40f, 0f));
        Assert.Contains("[TopLeft] Matched rotation: 30°", run.Frame(KeyCode.T));
        Assert.Equal(30f, run.Ghost.rotation.eulerAngles.y, 2);
    }

    [Fact]
    public void J7_PlacementIsCheckedAgainAtTheMovedSpot()
    {
        using var run = new Run("[2 - Placement]\nNudgeStep = 2\n");
        Location.m_noBuildZones.Add((new Vector3(0f, 0f, 5f), 1f));
        // One step of 2 puts the ghost at z 5.1177, 0.12 from the zone's centre. The status is
        // also written into the player's own fields.
        Assert.Contains("Status: <color=#ff7a7a>No-build zone</color>", run.Press(KeyCode.UpArrow, 1));
        Assert.Equal(Player.PlacementStatus.NoBuildZone, run.Player.m_placementStatus);
        Assert.False(run.Player.m_placementGhostValid);

        // Two more steps reach z 9.1177. That is about 9.29 m from the eye, past the 8 m reach,
        // and the game's status for it is Invalid.
        Assert.Contains("Status: <color=#ff7a7a>Out of reach</color>", run.Press(KeyCode.UpArrow, 2));
        Assert.Equal(Player.PlacementStatus.Invalid, run.Player.m_placementStatus);

        // Three steps back return the ghost to Ahead, outside the zone and within reach.
        Assert.Contains("Status: <color=#9cff9c>OK</color>", run.Press(KeyCode.DownArrow, 3));
        Assert.True(run.Player.m_placementGhostValid);
    }

    [Fact]
    public void J8_BuilderCamFliesAndLooksWhileThePlayerStaysPut()
    {
        using var run = new Run("[3 - Builder Cam]\nMouseSensitivity = 2\n");
        Assert.Contains("[TopLeft] Builder cam on", run.Frame(KeyCode.F6));
        run.Frame(KeyCode.W);
        Near(new Vector3(0f, 1.8f, 0.8f), run.Camera.position);
        // Forward plus up is normalised, and LeftAlt raises the step to 2 m, so each axis gains 2
        // / √2 ≈ 1.4142.
        run.Frame(KeyCode.W, KeyCode.Space, KeyCode.LeftAlt);
        Near(new Vector3(0f, 3.2142f, 2.2142f), run.Camera.position);
        run.Frame(new Vector2(10f, 5f));
        // A mouse x of 10 at sensitivity 2 turns the yaw by 20°.
        Assert.Equal(20f, run.Camera.rotation.eulerAngles.y, 2);
        Assert.Equal(20f, run.Camera.rotation.eulerAngles.x, 2);
        PlayerController.m_invertMouse = true;
        // With the game's invert set, a mouse y of 5 still raises the pitch by 10°, from 20 to 30.
        run.Frame(new Vector2(0f, 5f));
        PlayerController.m_invertMouse = false;
        Assert.Equal(30f, run.Camera.rotation.eulerAngles.x, 2);
        Near(Vector3.zero, run.Player.transform.position);
        Assert.Equal(0f, run.Player.m_lookYaw);

        Assert.Contains("[TopLeft] Builder cam off", run.Frame(KeyCode.F6));
        // Turning the cam off puts the camera back at the eye.
        Near(run.Player.m_eye.position, run.Camera.position);
        // Control returns to the player. Mouse x 10 turns the look yaw by 10, with no cam
        // sensitivity applied, and W walks 0.4 m.
        run.Frame(new Vector2(10f, 0f), KeyCode.W);
        Near(new Vector3(0f, 0f, 0.4f), run.Player.transform.position);
        Assert.Equal(10f, run.Player.m_lookYaw);
    }

    [Fact]
    public void J9_ReachStretchesDuringPlacementWhileTheCamIsOn()
    {
        using var run = new Run();
        // At a pitch of 10° down, the ground is hit 1.8 / sin 10° ≈ 10.4 m from the eye. That is
        // beyond the 8 m reach, so the ghost stays hidden.
        run.Player.m_lookPitch = 10f;
        run.Frame();
        run.Frame();
        Assert.False(run.Player.m_placementGhost.activeSelf);

        var hud = run.Frame(KeyCode.F6);
        Assert.True(run.Player.m_placementGhost.activeSelf);
        // With the cam on, 8 + 6 = 14 m covers the spot. After the frame, m_maxPlaceDistance is
        // back at 8, so the bonus does not outlast the frame.
        Assert.Equal(8f, run.Player.m_maxPlaceDistance);
        Assert.Contains("Reach: 10.4 / 14.0 m", hud);
    }

    [Fact]
    public void J10_HudShowsThePlacementAndF7HidesItForGood()
    {
        using var run = new Run();
        // Pos z 3.12 is Ahead rounded. Reach 3.6 = √(3.1177² + 1.8²), the distance from eye to
        // ghost.
        var hud = run.Frame();
        foreach (var line in new[]
                 {
                     "Piece: Wood wall", "Pos: 0.00  0.00  3.12", "Rot: 0°  (pitch 0°, roll 0°)", "Status: <color=#9cff9c>OK</color>",
                     "Reach: 3.6 / 8.0 m", "Grid: off   Height lock: off", "Nudge: 0.00  0.00  0.00   Fine yaw: 0°",
                     "Home reset   F6 builder cam   F7 hide HUD"
                 })
            Assert.Contains(line, hud);
        Assert.Contains("Builder cam: 0/30 m   reach +6 m", run.Frame(KeyCode.F6));

        // F7 prints nothing and stores Visible = false in the .cfg, so the hidden state is kept in
        // the file.
        Assert.Equal("", run.Frame(KeyCode.F7));
        Assert.Contains("Visible = false", File.ReadAllText(run.CfgPath));
        // A release frame makes the next F7 a fresh press.
        run.Frame();
        Assert.Contains("Piece: Wood wall", run.Frame(KeyCode.F7));
        // The HUD also prints nothing while piece selection or the menu is open.
        Hud.instance.m_pieceSelectionVisible = true;
        Assert.Equal("", run.Frame());
        Hud.instance.m_pieceSelectionVisible = false;
        Menu.m_visible = true;
        Assert.Equal("", run.Frame());
    }
}
