// The rules, branches and error paths that the jobs rest on, related cases grouped.
using System;
using System.Reflection;
using BuilderToolkit;
using UnityEngine;
using Xunit;
using static JobTests;

/// <summary>
/// Checks the rules behind the jobs, one group at a time. The groups cover parsing and clamping of
/// settings, the axis a nudge follows, yaw wrap and grid cycling, the order in which snap, nudge
/// and height lock apply, and offsets across piece changes. They also cover the order of placement
/// rechecks, when the builder cam refuses or ends, flight limits, restoring the reach bonus, and
/// which conditions block every key. Tests set the game's static zones, wards, enemies and UI flags
/// directly and rely on Run to clear them. Private members are reached by reflection.
/// </summary>
public class RuleTests
{
    [Fact]
    public void GridSizesDropBadEntriesAndFallBackAndRangesHold()
    {
        using var run = new Run();
        ModConfig.GridSizes.Value = "0.5, x, 0, 2";
        // Both "x" and "0" are dropped, and the valid sizes keep their order.
        Assert.Equal(new[] { 0.5f, 2f }, ModConfig.ParseGridSizes());
        ModConfig.GridSizes.Value = "";
        // An empty list falls back to the default sizes.
        Assert.Equal(new[] { 0.5f, 1f, 2f }, ModConfig.ParseGridSizes());
        ModConfig.CamMaxDistance.Value = 100f;
        // 100 is clamped to the maximum of 64 as soon as it is set.
        Assert.Equal(64f, ModConfig.CamMaxDistance.Value);
    }

    [Fact]
    public void NudgeFollowsTheCamerasNearestWorldAxis()
    {
        using var run = new Run();
        // Each rotation is set for the frame's input; the game's camera update puts it back after.
        run.Camera.rotation = new Quaternion(0f, 0.25f, 0f, 1.75f); // forward (0.875, 0, 0.875): a tie
        // With forward equally near +X and +Z, the tie goes to +Z.
        run.Press(KeyCode.UpArrow, 1);
        Near(new Vector3(0f, 0f, 0.1f), PlacementTweaks.NudgeOffset);
        run.Camera.rotation = new Quaternion(0.5f, 0.5f, -0.5f, 0.5f); // straight down
        // Looking straight down, forward still maps to +Z, which brings the total to 0.2.
        run.Press(KeyCode.UpArrow, 1);
        Near(new Vector3(0f, 0f, 0.2f), PlacementTweaks.NudgeOffset);
        run.Camera.rotation = Quaternion.Euler(0f, 90f, 0f);
        // At yaw 90 the camera's right is −Z, so Right takes the 0.1 back off.
        run.Press(KeyCode.RightArrow, 1);
        Near(new Vector3(0f, 0f, 0.1f), PlacementTweaks.NudgeOffset);
        run.Camera.rotation = Quaternion.Euler(10f, 200f, 0f);
        // At yaw 200 with pitch 10, forward is nearest to −Z, so Up subtracts 0.1, leaving 0.
        run.Press(KeyCode.UpArrow, 1);
        Near(new Vector3(0f, 0f, 0f), PlacementTweaks.NudgeOffset);
    }

    [Fact]
    public void FineYawWrapsGridCyclesAndTheOffsetsApplyInOrder()
    {
        using var run = new Run("[2 - Placement]\nGridSizes = 1, 2\nGridSnapsHeight = true\n");
        run.Press(KeyCode.Comma, 1);
        // One comma at −5° wraps from 0 to 355.
        Assert.Equal(355f, PlacementTweaks.YawOffset, 3);

        var seen = new int[3];
        for (var i = 0; i < 3; i++)
        {
            run.Press(KeyCode.G, 1);
            seen[i] = PlacementTweaks.GridIndex;
        }
        // With two sizes, three presses go to index 0, then 1, then −1 (off).
        Assert.Equal(new[] { 0, 1, -1 }, seen);
        // The list is read again on each press: from off, the next two presses show 1 m and then
        // the newly added 0.5 m.
        ModConfig.GridSizes.Value = "1, 0.5";
        run.Press(KeyCode.G, 1);
        Assert.Contains("Grid snap: 0.5 m", run.Press(KeyCode.G, 1));

        // Looking along +X from x 0.282, the ghost is at x 3.4: snapped to 3, then nudged to 3.1.
        run.Press(KeyCode.G, 2);
        run.Player.m_eye.position = new Vector3(0.2823f, 1.8f, 0f);
        run.Player.m_lookYaw = 90f;
        run.Frame();
        run.Press(KeyCode.UpArrow, 1);
        Assert.Equal(3.1f, run.Ghost.position.x, 3);

        // The lock overrides the snapped height: looking at the built wall, y 0.66 would snap to 1.
        run.Press(KeyCode.H, 1);
        // The lock is taken with the ghost on the ground at y 0. Turning to the wall then needs a
        // second frame before the ghost is read.
        run.Player.m_lookYaw = 60f;
        run.Frame();
        run.Frame();
        Assert.Equal(0f, run.Ghost.position.y, 3);
    }

    [Fact]
    public void OffsetsSurviveTheFirstGhostAndClearOnAnotherPiece()
    {
        // Both settings run in a fresh Run, so the first piece name seen each time starts unset.
        foreach (var reset in new[] { true, false })
        {
            using var run = new Run("[2 - Placement]\nResetOffsetsOnPieceChange = " + reset + "\n");
            run.Press(KeyCode.UpArrow, 1);
            // The nudge survives the first ghost the plugin sees.
            Assert.Equal(Ahead + 0.1f, run.Ghost.position.z, 3);
            // A ghost object with another name counts as a change of piece.
            run.Player.m_placementGhost = new GameObject("stone_wall");
            run.Frame();
            Assert.Equal(reset ? Ahead : Ahead + 0.1f, run.Ghost.position.z, 3);
        }
    }

    [Fact]
    public void RecheckGivesReachThenZoneThenWardAndKeepsTheGamesOwnBlock()
    {
        using var run = new Run("[2 - Placement]\nNudgeStep = 2\n");
        // The zone (r 3) and the ward (r 5) share a centre at z 9, so the checks' order decides
        // the status.
        Location.m_noBuildZones.Add((new Vector3(0f, 0f, 9f), 3f));
        PrivateArea.m_wards.Add((new Vector3(0f, 0f, 9f), 5f));
        // z 9.1177 lies in both the zone and the ward but is about 9.29 m from the eye, so reach
        // is reported first.
        Assert.Contains("Status: <color=#ff7a7a>Out of reach</color>", run.Press(KeyCode.UpArrow, 3));
        // At z 7.1177 the ghost is within reach and 1.88 m from the centre, so the zone wins over
        // the ward.
        Assert.Contains("Status: <color=#ff7a7a>No-build zone</color>", run.Press(KeyCode.DownArrow, 1));
        // At z 5.1177 it is 3.88 m out, past the zone but inside the ward, and the player gets
        // PrivateZone.
        Assert.Contains("Status: <color=#ff7a7a>Protected by a ward</color>", run.Press(KeyCode.DownArrow, 1));
        Assert.Equal(Player.PlacementStatus.PrivateZone, run.Player.m_placementStatus);

        // The game's own spot is in a ward, the moved one in a no-build zone: the game's status stays.
        Location.m_noBuildZones[0] = (new Vector3(0f, 0f, 5f), 1f);
        PrivateArea.m_wards[0] = (new Vector3(0f, 0f, 3f), 1f);
        // The status is the game's own enum name, not the plugin's wording.
        Assert.Contains("Status: <color=#ff7a7a>PrivateZone</color>", run.Frame());
        Assert.False(run.Player.m_placementGhostValid);
    }

    [Fact]
    public void BuilderCamRefusesWithAReason()
    {
        using (var run = new Run())
        {
            void Refused(string reason)
            {
                Assert.Contains("[TopLeft] Builder cam unavailable: " + reason, run.Press(KeyCode.F6, 1));
                Assert.False(BuilderCam.Active);
            }

            // Each flag is cleared before the next is set, so each refusal has a single cause.
            run.Player.m_attachedToShip = true;
            Refused("dismount first");
            run.Player.m_attachedToShip = false;
            run.Player.m_debugFly = true;
            Refused("debug fly is on");
            run.Player.m_debugFly = false;
            run.Player.m_placeMode = false;
            Refused("equip a build tool");
            run.Player.m_placeMode = true;
            // An enemy 20 m away is close enough to refuse.
            BaseAI.m_enemies.Add(new Vector3(0f, 0f, 20f));
            Refused("enemies nearby");
        }
        using (var run = new Run("[3 - Builder Cam]\nRequireBuildMode = false\n"))
        {
            run.Player.m_placeMode = false;
            Assert.Contains("[TopLeft] Builder cam on", run.Press(KeyCode.F6, 1));
        }
    }

    [Fact]
    public void BuilderCamEndsOnDamageLeavingPlaceModeAndEnemiesCheckedEveryHalfSecond()
    {
        using (var run = new Run())
        {
            run.Press(KeyCode.F6, 1);
            // 0.1 damage leaves the cam on, while 0.2 ends it.
            run.Player.ApplyDamage(new HitData { m_damage = 0.1f });
            run.Frame();
            Assert.True(BuilderCam.Active);
            run.Player.ApplyDamage(new HitData { m_damage = 0.2f });
            Assert.Contains("[TopLeft] Builder cam: you're taking damage!", run.Frame());
            Assert.False(BuilderCam.Active);

            run.Press(KeyCode.F6, 1);
            // Leaving place mode ends the cam with the plain off message.
            run.Player.m_placeMode = false;
            Assert.Contains("[TopLeft] Builder cam off", run.Frame());
            run.Player.m_placeMode = true;

            run.Press(KeyCode.F6, 1);
            BaseAI.m_enemies.Add(new Vector3(0f, 0f, 20f));
            // After four frames the enemy has not yet been noticed. Two more frames end the cam.
            run.Press(KeyCode.None, 2);
            Assert.True(BuilderCam.Active);
            Assert.Contains("[TopLeft] Builder cam: enemies nearby!", run.Press(KeyCode.None, 1));
        }
        using (var run = new Run("[3 - Builder Cam]\nExitOnDamage = false\n"))
        {
            run.Press(KeyCode.F6, 1);
            run.Player.ApplyDamage(new HitData { m_damage = 5f });
            run.Frame();
            // Turning the setting on afterwards does not act on damage already taken.
            ModConfig.CamExitOnDamage.Value = true;
            run.Frame();
            Assert.True(BuilderCam.Active);
        }
    }

    [Fact]
    public void FlightIsEvenLeashedAboveGroundAndStopsAtWalls()
    {
        using (var run = new Run("[3 - Builder Cam]\nMaxDistance = 5\n"))
        {
            run.Press(KeyCode.F6, 1);
            run.Frame(KeyCode.W, KeyCode.D);
            // W+D together move 0.8 m, the same as one key, because the direction is normalised.
            Assert.Equal(0.8f, Vector3.Distance(run.Player.m_eye.position, run.Camera.position), 3);
            run.Frame(new Vector2(0f, -200f));
            // Pitch is clamped to 89° in either direction. The value of 271 is −89.
            Assert.Equal(89f, run.Camera.rotation.eulerAngles.x, 2);
            run.Frame(new Vector2(0f, 400f));
            Assert.Equal(271f, run.Camera.rotation.eulerAngles.x, 2);

            run.Frame(KeyCode.S, KeyCode.A);
            // Looking almost straight up, W still moves level along Z. Three 2 m steps would reach
            // 6 m, but the camera stops at the 5 m leash.
            for (var i = 0; i < 3; i++) run.Frame(KeyCode.W, KeyCode.LeftAlt);
            Near(new Vector3(0f, 1.8f, 5f), run.Camera.position);
            ZoneSystem.instance.m_groundHeight = 1.5f;
            run.Frame(KeyCode.LeftControl);
            // Raising the ground to 1.5 pushes the camera up to 1.9, even while it is flying down.
            Assert.Equal(1.9f, run.Camera.position.y, 3);
        }
        using (var run = new Run())
        {
            var wall = new GameObject("wall");
            // The box spans x −5 to 1 and z 1.9 to 2.1.
            wall.transform.position = new Vector3(-2f, 2f, 2f);
            wall.AddComponent<BoxCollider>().size = new Vector3(6f, 4f, 0.2f);
            run.Press(KeyCode.F6, 1);
            run.Frame(new Vector2(-45f, 0f));
            for (var i = 0; i < 5; i++) run.Frame(KeyCode.W);
            // The camera's sphere stops short of the wall's face at z 1.9 and slides along it.
            Assert.InRange(run.Camera.position.z, 1.5f, 1.55f);
            // The x part of the 4 m diagonal, 4 × sin 45° ≈ 2.83, is kept while z is stopped.
            Assert.InRange(run.Camera.position.x, -2.83f, -2.8f);
            ModConfig.CamCollision.Value = false;
            run.Frame(KeyCode.W);
            // With collision off, the next step passes through the wall.
            Assert.True(run.Camera.position.z > 2f);
        }
    }

    [Fact]
    public void ReachBonusIsAddedOnceAndAlwaysRestored()
    {
        using var run = new Run();
        // The ground 17 m ahead: past base + bonus, within base + twice the bonus.
        run.Player.m_lookPitch = 6f;
        // At pitch 6 the ground is about 17.1 m ahead of the eye.
        run.Frame();
        run.Press(KeyCode.F6, 1);
        // With the single bonus, the ghost is still out of reach.
        Assert.False(run.Player.m_placementGhost.activeSelf);
        run.Frame(new Vector2(0f, -4f));
        run.Frame();
        Assert.True(run.Player.m_placementGhost.activeSelf);

        // An end with no begin is ignored, so a lone ghost update still stretches reach.
        typeof(BuilderCam).GetMethod("EndReach", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { run.Player });
        run.Player.m_placementGhost.SetActive(false);
        run.Player.UpdatePlacementGhost(false);
        // The ghost update alone stretches reach and shows the ghost.
        Assert.True(run.Player.m_placementGhost.activeSelf);

        var ghost = run.Player.m_placementGhost;
        run.Player.m_placementGhost = null;
        // A throwing update still leaves m_maxPlaceDistance at 8, so the bonus is restored even on
        // failure.
        Assert.Throws<NullReferenceException>(() => run.Player.UpdatePlacement(true, 0.1f));
        Assert.Equal(8f, run.Player.m_maxPlaceDistance);
        run.Player.m_placementGhost = ghost;
        ghost.SetActive(false);
        run.Frame();
        // With the ghost put back, the next frame still stretches reach.
        Assert.True(ghost.activeSelf);
    }

    [Fact]
    public void NoKeyActsWhileUiHasTheKeyboardUnboundOrThePlayerCannotAct()
    {
        // NudgeForward is unbound, so the idle KeyCode.None presses below never nudge.
        using var run = new Run("[5 - Keys]\nNudgeForward = None\n");
        var chat = new GameObject("Chat").AddComponent<Chat>();
        Action<bool>[] uiHolds =
        {
            on => chat.m_hasFocus = on, on => Console.m_visible = on, on => Menu.m_visible = on, on => TextInput.m_visible = on,
            on => InventoryGui.m_visible = on, on => Minimap.m_open = on, on => StoreGui.m_visible = on,
            on => Hud.instance.m_pieceSelectionVisible = on
        };
        foreach (var hold in uiHolds)
        {
            hold(true);
            // Each UI state blocks the nudge, cam and HUD keys alike, and each is released before
            // the next.
            run.Frame(KeyCode.DownArrow, KeyCode.F6, KeyCode.F7);
            run.Frame();
            hold(false);
        }
        Action<bool>[] playerHolds =
        {
            on => run.Player.m_health = on ? 0f : 25f, on => run.Player.m_inCutscene = on, on => run.Player.m_teleporting = on
        };
        foreach (var hold in playerHolds)
        {
            hold(true);
            run.Frame(KeyCode.DownArrow, KeyCode.F6);
            run.Frame();
            hold(false);
        }
        run.Press(KeyCode.None, 1);
        Assert.Equal(Vector3.zero, PlacementTweaks.NudgeOffset);
        Assert.False(BuilderCam.Active);
        Assert.True(ModConfig.HudVisible.Value);

        // With nothing holding them, the same keys act. This shows the conditions above were what
        // blocked them.
        run.Frame(KeyCode.DownArrow, KeyCode.F6);
        Assert.True(BuilderCam.Active);
        Assert.NotEqual(Vector3.zero, PlacementTweaks.NudgeOffset);
    }
}
