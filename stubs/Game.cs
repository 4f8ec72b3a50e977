// Stand-in for the game's own assembly: plain state, and the game's steps that Builder Toolkit
// patches, written from the plugin's calls. The host (example/ or a test) builds the scene and sets
// each frame's keys and mouse in ZInput. Patched methods are kept from inlining so that Harmony's
// patches are always reached.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 25f;

    public bool IsDead() => m_health <= 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit) => m_health -= hit.GetTotalDamage();
}

public class HitData
{
    public float m_damage;

    public float GetTotalDamage() => m_damage;
}

public class Player : Character
{
    public enum PlacementStatus { Valid, Invalid, NoBuildZone, PrivateZone }

    public static Player m_localPlayer;

    public Transform m_eye;
    public GameObject m_placementGhost;
    public bool m_placementGhostValid;
    public PlacementStatus m_placementStatus = PlacementStatus.Invalid;
    public float m_maxPlaceDistance = 8f;
    public int m_placeRayMask;
    public int m_placeRotation;
    public bool m_placeMode;
    public Piece m_selectedPiece;
    public float m_lookYaw;
    public float m_lookPitch;
    public bool m_inCutscene, m_teleporting, m_attached, m_attachedToShip, m_debugFly;

    public Piece GetSelectedPiece() => m_selectedPiece;
    public bool InPlaceMode() => m_placeMode;
    public bool InCutscene() => m_inCutscene;
    public bool IsTeleporting() => m_teleporting;
    public bool IsAttached() => m_attached;
    public bool IsAttachedToShip() => m_attachedToShip;
    public bool InDebugFlyMode() => m_debugFly;
    public void SetPlacementGhostValid(bool valid) => m_placementGhostValid = valid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (InPlaceMode()) UpdatePlacementGhost(false);
    }

    /// <summary>
    /// Shows the ghost where the camera's ray meets the world within reach, at the game's own
    /// rotation (steps of 22.5°), and checks no-build zones and wards there; else hides it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        var cam = GameCamera.instance.transform;
        if (!Physics.Raycast(cam.position, cam.forward, out var hit, 50f, m_placeRayMask)
            || Vector3.Distance(m_eye.position, hit.point) > m_maxPlaceDistance)
        {
            m_placementGhost.SetActive(false);
            return;
        }
        m_placementGhost.SetActive(true);
        m_placementGhost.transform.SetPositionAndRotation(hit.point, Quaternion.Euler(0f, 22.5f * m_placeRotation, 0f));
        m_placementStatus = Location.IsInsideNoBuildLocation(hit.point) ? PlacementStatus.NoBuildZone
            : !PrivateArea.CheckAccess(hit.point, 0f, flashGuardStone, false) ? PlacementStatus.PrivateZone
            : PlacementStatus.Valid;
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetMouseLook(Vector2 mouseLook)
    {
        m_lookYaw = Mathf.Repeat(m_lookYaw + mouseLook.x, 360f);
        m_lookPitch = Mathf.Clamp(m_lookPitch - mouseLook.y, -89f, 89f);
    }
}

public class PlayerController : MonoBehaviour
{
    public static float m_mouseSens = 1f;
    public static bool m_invertMouse;

    public Player m_character;
    public float m_walkSpeed = 4f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => true;

    /// <summary>The controller's step of a frame: walks with W/A/S/D while it takes input, and turns the look with the mouse.</summary>
    public void UpdateControls(float dt)
    {
        if (TakeInput())
        {
            var move = Vector3.zero;
            if (ZInput.GetKey(KeyCode.W)) move += Vector3.forward;
            if (ZInput.GetKey(KeyCode.S)) move -= Vector3.forward;
            if (ZInput.GetKey(KeyCode.D)) move += Vector3.right;
            if (ZInput.GetKey(KeyCode.A)) move -= Vector3.right;
            var step = Quaternion.Euler(0f, m_character.m_lookYaw, 0f) * move.normalized * (m_walkSpeed * dt);
            m_character.transform.position += step;
            m_character.m_eye.position += step;
        }
        var mouse = ZInput.GetMouseDelta() * m_mouseSens;
        if (m_invertMouse) mouse.y = -mouse.y;
        m_character.SetMouseLook(mouse);
    }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;

    /// <summary>Puts the camera at the player's eye, looking where the player looks.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        var player = Player.m_localPlayer;
        if (player != null)
            transform.SetPositionAndRotation(player.m_eye.position, Quaternion.Euler(player.m_lookPitch, player.m_lookYaw, 0f));
    }
}

public class Piece : MonoBehaviour
{
    public string m_name;
}

public static class BaseAI
{
    public static readonly List<Vector3> m_enemies = new List<Vector3>();

    public static bool HaveEnemyInRange(Character me, Vector3 point, float range) =>
        m_enemies.Exists(enemy => Vector3.Distance(enemy, point) <= range);
}

public static class Location
{
    public static readonly List<(Vector3 center, float radius)> m_noBuildZones = new List<(Vector3, float)>();

    public static bool IsInsideNoBuildLocation(Vector3 point) =>
        m_noBuildZones.Exists(zone => Vector3.Distance(zone.center, point) < zone.radius);
}

public static class PrivateArea
{
    /// <summary>Other players' wards; inside one there is no access.</summary>
    public static readonly List<(Vector3 center, float radius)> m_wards = new List<(Vector3, float)>();

    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck) =>
        !m_wards.Exists(ward => Vector3.Distance(ward.center, point) < ward.radius + radius);
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_groundHeight;

    private void Awake() => instance = this;

    public float GetGroundHeight(Vector3 point) => m_groundHeight;
}

public static class ZInput
{
    private static HashSet<KeyCode> _held = new HashSet<KeyCode>();
    private static HashSet<KeyCode> _heldBefore = new HashSet<KeyCode>();
    private static Vector2 _mouseDelta;

    /// <summary>The host's input for a new frame: the keys held and the mouse movement.</summary>
    public static void SetFrame(IEnumerable<KeyCode> held, Vector2 mouseDelta)
    {
        _heldBefore = _held;
        _held = new HashSet<KeyCode>(held);
        _mouseDelta = mouseDelta;
    }

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => _held.Contains(key) && !_heldBefore.Contains(key);
    public static bool GetKey(KeyCode key, bool logWarning = true) => _held.Contains(key);
    public static Vector2 GetMouseDelta() => _mouseDelta;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_hasFocus;

    private void Awake() => instance = this;

    public bool HasFocus() => m_hasFocus;
}

public static class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Minimap
{
    public static bool m_open;
    public static bool IsOpen() => m_open;
}

public static class StoreGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public bool m_pieceSelectionVisible;

    private void Awake() => instance = this;

    // Needs a HUD, as its callers know.
    public static bool IsPieceSelectionVisible() => instance.m_pieceSelectionVisible;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft, Center }

    public static MessageHud instance;

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) => System.Console.WriteLine("[" + type + "] " + text);
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>A "$token" becomes its word from the table; unknown tokens stay as they are.</summary>
    public string Localize(string text) =>
        text.StartsWith("$") && m_words.TryGetValue(text.Substring(1), out var word) ? word : text;
}
