/*
 * Runs a free-flying build camera that replaces the game's camera update while Active. HandleInput
 * toggles it. TryEnter checks the entry conditions and seeds position, yaw and pitch from the
 * current game camera. Each frame, the UpdateCamera prefix runs StillAllowed and then Fly, which
 * reads mouse and keys, sweeps for collisions and leashes the camera to the player's eye. Damage
 * is flagged by an ApplyDamage postfix and handled on the next camera frame. Further patches stop
 * the player body taking input or turning its look, and they widen placement reach around
 * UpdatePlacement and UpdatePlacementGhost.
 */
using HarmonyLib;
using UnityEngine;

namespace BuilderToolkit;

/// <summary>
/// Spectator build camera. Only moves and rotates the game camera; placement reach is stretched
/// while it is active.
/// </summary>
[HarmonyPatch]
internal static class BuilderCam
{
    private const float CollisionRadius = 0.35f; // ~camera near-clip, so walls can't be seen through
    /// <summary>
    /// Minimum height kept above the ground height by ApplyLeash.
    /// </summary>
    private const float GroundClearance = 0.4f;
    /// <summary>
    /// Seconds between enemy scans while the camera is active.
    /// </summary>
    private const float EnemyCheckInterval = 0.5f;

    /// <summary>
    /// The camera's own state, seeded on entry and written to the game camera by Fly each frame.
    /// </summary>
    private static Vector3 _pos;
    private static float _yaw;
    private static float _pitch;
    /// <summary>
    /// Set by the damage postfix and cleared by StillAllowed on the next camera update.
    /// </summary>
    private static bool _tookDamage;
    private static float _enemyCheckTimer;
    /// <summary>
    /// Zero means not yet built; TryEnter builds it once on first entry.
    /// </summary>
    private static int _collisionMask;

    // While the cam is active, the local player's placement reach is stretched for the duration
    // of the placement updates and restored afterwards.
    private static int _reachDepth;
    /// <summary>
    /// Begin and End are counted so that, if one bracketed update runs inside another, only the
    /// outermost Begin saves the base reach and only the last End restores it.
    /// </summary>
    private static float _savedReach;

    public static bool Active { get; private set; }

    /// <summary>Metres from the player body — drives the HUD readout.</summary>
    public static float DistanceFromPlayer
    {
        get
        {
            // Reads 0 when the camera is off, which the HUD shows only while Active anyway.
            if (!Active || Player.m_localPlayer == null) return 0f;
            return Vector3.Distance(_pos, Player.m_localPlayer.m_eye.position);
        }
    }

    public static void HandleInput()
    {
        // Edge-triggered, so holding the key toggles once; UI focus suppresses it.
        if (!GameState.KeyDown(ModConfig.KeyBuilderCam.Value) || GameState.UiBlocksInput()) return;

        if (Active)
        {
            Exit("Builder cam off");
            return;
        }

        TryEnter();
    }

    private static void TryEnter()
    {
        var player = GameState.LocalBuilder();
        var gameCamera = GameCamera.instance;
        if (player == null || gameCamera == null) return;

        var blocked = CheckBlocked(player);
        if (blocked != null)
        {
            PlacementTweaks.ShowMessage("Builder cam unavailable: " + blocked);
            return;
        }

        if (_collisionMask == 0)
            _collisionMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");

        var t = gameCamera.transform;
        _pos = t.position;
        var euler = t.rotation.eulerAngles;
        _yaw = euler.y;
        // Pitch becomes signed so Fly's ±89 clamp works: euler 350 becomes -10, where an unsigned
        // 350 would clamp to 89 and snap the view straight down.
        _pitch = euler.x > 180f ? euler.x - 360f : euler.x;
        // Clears damage taken before entry, which would otherwise end the camera on its first
        // frame.
        _tookDamage = false;
        // A zero timer makes the first active frame scan for enemies immediately.
        _enemyCheckTimer = 0f;
        Active = true;
        PlacementTweaks.ShowMessage("Builder cam on");
    }

    public static void Exit(string message)
    {
        // Calling Exit again does nothing; a null message exits silently.
        if (!Active) return;
        Active = false;
        if (message != null) PlacementTweaks.ShowMessage(message);
    }

    private static string CheckBlocked(Player player)
    {
        // Returns the first failing reason as text for the message, or null when entry is allowed.
        if (player.IsAttached() || player.IsAttachedToShip()) return "dismount first";
        if (player.InDebugFlyMode()) return "debug fly is on";
        if (ModConfig.CamRequireBuildMode.Value && !player.InPlaceMode()) return "equip a build tool";
        // A range of zero or less turns the enemy check off.
        if (ModConfig.CamEnemyCheckRange.Value > 0f
            && BaseAI.HaveEnemyInRange(player, player.transform.position, ModConfig.CamEnemyCheckRange.Value))
            return "enemies nearby";
        return null;
    }

    // --- per-frame camera control --------------------------------------------------------------

    [HarmonyPatch(typeof(GameCamera), "UpdateCamera"), HarmonyPrefix]
    private static bool UpdateCamera_Prefix(GameCamera __instance, float dt)
    {
        // Returning true runs the game's own camera update; returning false skips it, leaving Fly
        // as the only thing moving the camera this frame.
        if (!Active) return true;

        var player = GameState.LocalBuilder();
        if (player == null) { Exit(null); return true; }

        // Every false return from StillAllowed has already called Exit, so the game's camera takes
        // over in the same frame.
        if (!StillAllowed(player, dt)) return true;

        Fly(player, __instance.transform, dt);
        return false;
    }

    private static bool StillAllowed(Player player, float dt)
    {
        if (_tookDamage)
        {
            // The flag is cleared either way, so one hit is handled once; with exit-on-damage off,
            // damage is ignored.
            _tookDamage = false;
            if (ModConfig.CamExitOnDamage.Value) { Exit("Builder cam: you're taking damage!"); return false; }
        }

        if (ModConfig.CamRequireBuildMode.Value && !player.InPlaceMode())
        {
            Exit("Builder cam off");
            return false;
        }

        if (player.IsAttached() || player.InDebugFlyMode())
        {
            Exit(null);
            return false;
        }

        // The scan is throttled: with a 0.5 s interval at 60 fps, it runs about every 30 frames.
        _enemyCheckTimer -= dt;
        if (_enemyCheckTimer <= 0f)
        {
            _enemyCheckTimer = EnemyCheckInterval;
            if (ModConfig.CamEnemyCheckRange.Value > 0f
                && BaseAI.HaveEnemyInRange(player, player.transform.position, ModConfig.CamEnemyCheckRange.Value))
            {
                Exit("Builder cam: enemies nearby!");
                return false;
            }
        }

        return true;
    }

    private static void Fly(Player player, Transform camT, float dt)
    {
        // While UI is open, mouse and keys are ignored, but the leash still applies and the camera
        // transform is still written.
        var blocked = GameState.UiBlocksInput();

        if (!blocked)
        {
            var delta = ZInput.GetMouseDelta() * PlayerController.m_mouseSens * ModConfig.CamSensitivity.Value;
            _yaw += delta.x;
            _pitch += PlayerController.m_invertMouse ? delta.y : -delta.y;
            // The clamp stays short of ±90 so the view never passes straight up or down and flips.
            _pitch = Mathf.Clamp(_pitch, -89f, 89f);
        }

        var rot = Quaternion.Euler(_pitch, _yaw, 0f);

        var move = Vector3.zero;
        if (!blocked)
        {
            // Movement uses yaw only, so W stays level whatever the pitch; height changes come
            // only from the up and down keys.
            var forward = Quaternion.Euler(0f, _yaw, 0f) * Vector3.forward;
            var right = Quaternion.Euler(0f, _yaw, 0f) * Vector3.right;
            if (GameState.KeyHeld(KeyCode.W)) move += forward;
            if (GameState.KeyHeld(KeyCode.S)) move -= forward;
            if (GameState.KeyHeld(KeyCode.D)) move += right;
            if (GameState.KeyHeld(KeyCode.A)) move -= right;
            if (GameState.KeyHeld(ModConfig.KeyCamUp.Value)) move += Vector3.up;
            if (GameState.KeyHeld(ModConfig.KeyCamDown.Value)) move -= Vector3.up;
        }

        if (move.sqrMagnitude > 0f)
        {
            var speed = ModConfig.CamSpeed.Value;
            if (GameState.KeyHeld(ModConfig.KeyCamFast.Value)) speed *= ModConfig.CamFastMultiplier.Value;

            // Normalised so diagonals are not faster: speed 10 at dt 0.02 moves 0.2 m whatever
            // keys are held.
            _pos = MoveWithCollision(_pos, move.normalized * speed * dt);
        }

        // Applied every frame, not only when moving, so the camera always stays within range of
        // the player's eye.
        _pos = ApplyLeash(player, _pos);

        camT.SetPositionAndRotation(_pos, rot);
    }

    // sphere sweep, then one slide of the leftover along the hit surface if that path is clear
    private static Vector3 MoveWithCollision(Vector3 from, Vector3 delta)
    {
        // With collision off, the camera passes through geometry.
        if (!ModConfig.CamCollision.Value) return from + delta;

        var dist = delta.magnitude;
        var dir = delta / dist;
        if (Physics.SphereCast(from, CollisionRadius, dir, out var hit, dist, _collisionMask, QueryTriggerInteraction.Ignore))
        {
            // Stops 1 cm short of the hit so the next sweep does not start touching the surface.
            var travel = Mathf.Max(0f, hit.distance - 0.01f);
            var stop = from + dir * travel;
            // The unused part of the move is projected onto the hit surface. Moving 1 m into a
            // wall hit at 0.3 m travels 0.29 m, and the sideways share of the remaining 0.71 m
            // becomes the slide.
            var slide = Vector3.ProjectOnPlane(delta - (stop - from), hit.normal);
            // The slide is taken only if a second sweep along it is clear; otherwise the camera
            // stays at the contact point, and there is never more than one slide.
            if (slide.sqrMagnitude > 1e-06f
                && !Physics.SphereCast(stop, CollisionRadius, slide.normalized, out _, slide.magnitude, _collisionMask, QueryTriggerInteraction.Ignore))
                stop += slide;
            return stop;
        }

        return from + delta;
    }

    private static Vector3 ApplyLeash(Player player, Vector3 pos)
    {
        var eye = player.m_eye.position;
        var max = ModConfig.CamMaxDistance.Value;
        var toCam = pos - eye;
        // Clamps to a sphere around the eye: with a maximum of 30 m, a camera 40 m away is pulled
        // back to 30 m along the same line.
        if (toCam.sqrMagnitude > max * max) pos = eye + toCam.normalized * max;

        if (ZoneSystem.instance != null)
        {
            // Ground height is read at the already-leashed position, and the floor is enforced
            // only when ZoneSystem exists.
            var minY = ZoneSystem.instance.GetGroundHeight(pos) + GroundClearance;
            if (pos.y < minY) pos.y = minY;
        }

        return pos;
    }

    // --- placement reach stretch ----------------------------------------------------------------

    public static float ReachBonus => Active ? ModConfig.CamReachBonus.Value : 0f;

    /// <summary>
    /// Inside a bracketed update, m_maxPlaceDistance already holds the bonus, so adding it again
    /// would count it twice.
    /// </summary>
    public static float EffectiveReach(Player player) =>
        _reachDepth > 0 ? player.m_maxPlaceDistance : player.m_maxPlaceDistance + ReachBonus;

    private static void BeginReach(Player player)
    {
        if (player != Player.m_localPlayer) return;
        // The post-increment means only the 0→1 step saves the base reach.
        if (_reachDepth++ == 0)
        {
            _savedReach = player.m_maxPlaceDistance;
            // ReachBonus is 0 while the camera is off, so reach is written back unchanged.
            player.m_maxPlaceDistance = _savedReach + ReachBonus;
        }
    }

    private static void EndReach(Player player)
    {
        // Ignores other players and an End with no matching Begin, so depth never goes below zero.
        if (player != Player.m_localPlayer || _reachDepth == 0) return;
        if (--_reachDepth == 0) player.m_maxPlaceDistance = _savedReach;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
    [HarmonyPrefix]
    private static void UpdatePlacement_Prefix(Player __instance) => BeginReach(__instance);

    // Finalizer, not Postfix: the restore also runs if the original throws.
    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
    [HarmonyFinalizer]
    private static void UpdatePlacement_Finalizer(Player __instance) => EndReach(__instance);

    /// <summary>
    /// The ghost update is bracketed too, so the ghost is placed with the same stretched reach.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
    [HarmonyPrefix]
    private static void UpdatePlacementGhost_Prefix(Player __instance) => BeginReach(__instance);

    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacementGhost))]
    [HarmonyFinalizer]
    private static void UpdatePlacementGhost_Finalizer(Player __instance) => EndReach(__instance);

    // --- exit triggers --------------------------------------------------------------------------

    [HarmonyPatch(typeof(Character), nameof(Character.ApplyDamage))]
    [HarmonyPostfix]
    private static void ApplyDamage_Postfix(Character __instance, HitData hit)
    {
        // Only the local player while active; hits of 0.1 total damage or less are ignored.
        if (!Active || __instance != Player.m_localPlayer || hit == null) return;
        if (hit.GetTotalDamage() > 0.1f) _tookDamage = true;
    }

    // --- global input blocking ------------------------------------------------------------------

    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
    [HarmonyPostfix]
    private static void PlayerControllerTakeInput_Postfix(ref bool __result)
    {
        // Forcing false keeps the player body from acting on the movement keys that fly the
        // camera.
        if (Active) __result = false;
    }

    // Keep the local player's look direction from following the mouse while the cam is up.
    [HarmonyPatch(typeof(Player), nameof(Player.SetMouseLook))]
    [HarmonyPrefix]
    private static bool SetMouseLook_Prefix(Player __instance)
    {
        return !Active || __instance != Player.m_localPlayer;
    }
}
