/*
 * Draws a translucent rich-text panel during place mode showing the selected piece, the ghost's
 * position, rotation, status and reach, and the grid, height-lock, nudge and builder-cam state
 * read from PlacementTweaks and BuilderCam. HandleInput flips the HudVisible config entry, and
 * Draw reads that entry each call. Draw builds its text in one shared StringBuilder. It creates
 * its styles lazily on first use, then measures the wrapped text to size the box.
 */
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BuilderToolkit;

internal static class BuildHud
{
    private static GUIStyle _box;
    private static GUIStyle _label;
    private static GUIStyle _dim;
    /// <summary>
    /// Shared buffer, cleared at the start of each Draw and turned into one string per call.
    /// </summary>
    private static readonly StringBuilder Sb = new StringBuilder(512);

    public static void HandleInput()
    {
        // Skipped while chat, menus or other UI own the keyboard, so typing the key there does not
        // toggle the panel.
        if (GameState.KeyDown(ModConfig.KeyToggleHud.Value) && !GameState.UiBlocksInput())
            ModConfig.HudVisible.Value = !ModConfig.HudVisible.Value;
    }

    public static void Draw()
    {
        if (!ModConfig.HudVisible.Value) return;
        var evType = Event.current.type;
        // Draw may be called for every GUI event, and only Layout and Repaint build the panel, so
        // input events return before any work.
        if (evType != EventType.Repaint && evType != EventType.Layout) return;

        var player = GameState.LocalBuilder();
        // LocalBuilder is null while dead, in a cutscene or teleporting; the panel also hides
        // under the piece picker and the menu.
        if (player == null || !player.InPlaceMode() || Hud.IsPieceSelectionVisible() || Menu.IsVisible())
            return;

        EnsureStyles();

        var piece = player.GetSelectedPiece();
        var ghost = player.m_placementGhost;

        var pieceName = piece != null ? Localize(piece.m_name) : "-";

        Sb.Clear();
        Sb.Append("<b>Builder Toolkit</b>\n");
        Sb.Append("Piece: ").Append(pieceName).Append('\n');

        // Without an active ghost, only the piece, grid, height-lock, nudge and cam lines appear.
        if (ghost != null && ghost.activeSelf)
        {
            var t = ghost.transform;
            var pos = t.position;
            var rot = t.rotation.eulerAngles;
            Sb.AppendFormat("Pos: {0:0.00}  {1:0.00}  {2:0.00}\n", pos.x, pos.y, pos.z);
            // Wrap maps 0..360 euler angles to signed form for pitch and roll, so 350 shows as -10
            // while yaw stays 0..360.
            Sb.AppendFormat("Rot: {0:0.#}°  (pitch {1:0.#}°, roll {2:0.#}°)\n",
                rot.y, Wrap(rot.x), Wrap(rot.z));
            Sb.Append("Status: ").Append(StatusText(player)).Append('\n');
            // Compares eye-to-ghost distance with EffectiveReach, which includes the builder-cam
            // bonus when read outside a placement update.
            Sb.AppendFormat("Reach: {0:0.0} / {1:0.0} m\n",
                Vector3.Distance(player.m_eye.position, pos), BuilderCam.EffectiveReach(player));
        }

        var grid = PlacementTweaks.GridSize;
        // A grid size of zero or less shows "off"; 0.5 shows "0.5 m".
        Sb.Append("Grid: ").Append(grid > 0f ? grid.ToString("0.##") + " m" : "off");
        Sb.Append("   Height lock: ").Append(PlacementTweaks.HeightLocked ? PlacementTweaks.LockedHeight.ToString("0.00") : "off").Append('\n');

        var off = PlacementTweaks.NudgeOffset;
        Sb.AppendFormat("Nudge: {0:0.00}  {1:0.00}  {2:0.00}   Fine yaw: {3:0.#}°\n",
            off.x, off.y, off.z, PlacementTweaks.YawOffset);

        if (BuilderCam.Active)
            Sb.AppendFormat("<color=#8fd3ff>Builder cam: {0:0}/{1:0} m   reach +{2:0.#} m</color>\n",
                BuilderCam.DistanceFromPlayer, ModConfig.CamMaxDistance.Value, BuilderCam.ReachBonus);

        // The trailing newline is trimmed so CalcHeight does not count an empty last line.
        var text = Sb.ToString().TrimEnd('\n');

        string help = null;
        if (ModConfig.HudShowKeys.Value)
            help = KeyHelp();

        var content = new GUIContent(text);
        // Measured at 324 px because word wrap is on and the label sits in the 340 px box with 8
        // px on each side.
        var height = _label.CalcHeight(content, 324f);
        var helpHeight = help != null ? _dim.CalcHeight(new GUIContent(help), 324f) + 6f : 0f;

        var panelPos = ModConfig.HudPosition.Value;
        // Box height is text plus help plus 16 px padding; text 90 and help 40 (+6 gap) give 152.
        var rect = new Rect(panelPos.x, panelPos.y, 340f, height + helpHeight + 16f);

        GUI.Box(rect, GUIContent.none, _box);
        GUI.Label(new Rect(rect.x + 8f, rect.y + 8f, 324f, height), text, _label);
        if (help != null)
            GUI.Label(new Rect(rect.x + 8f, rect.y + 8f + height + 6f, 324f, helpHeight), help, _dim);
    }

    private static string StatusText(Player player)
    {
        // The mod's own block reason wins over the game's placement status.
        if (PlacementTweaks.LastBlockReason != null)
            return "<color=#ff7a7a>" + PlacementTweaks.LastBlockReason + "</color>";

        var status = player.m_placementStatus;
        if (status != Player.PlacementStatus.Valid)
            return "<color=#ff7a7a>" + status + "</color>";

        return "<color=#9cff9c>OK</color>";
    }

    private static string KeyHelp()
    {
        // Rebuilt from the current bindings on every draw, so rebinding a key shows at once.
        return K(ModConfig.KeyNudgeForward) + "/" + K(ModConfig.KeyNudgeBack) + "/" + K(ModConfig.KeyNudgeLeft) + "/" + K(ModConfig.KeyNudgeRight) + " nudge   " +
               K(ModConfig.KeyNudgeUp) + "/" + K(ModConfig.KeyNudgeDown) + " up/down\n" +
               K(ModConfig.KeyRotateLeft) + "/" + K(ModConfig.KeyRotateRight) + " fine rotate   hold " + K(ModConfig.KeyFineModifier) + " = fine\n" +
               K(ModConfig.KeyGridCycle) + " grid   " + K(ModConfig.KeyHeightLock) + " height lock   " + K(ModConfig.KeyMatchRotation) + " match rot\n" +
               K(ModConfig.KeyResetOffsets) + " reset   " + K(ModConfig.KeyBuilderCam) + " builder cam   " + K(ModConfig.KeyToggleHud) + " hide HUD";
    }

    private static string K(ConfigEntry<KeyCode> e)
    {
        // Arrow, punctuation and page keys get short symbols; all others show the KeyCode name.
        switch (e.Value)
        {
            case KeyCode.UpArrow: return "↑";
            case KeyCode.DownArrow: return "↓";
            case KeyCode.LeftArrow: return "←";
            case KeyCode.RightArrow: return "→";
            case KeyCode.Comma: return ",";
            case KeyCode.Period: return ".";
            case KeyCode.PageUp: return "PgUp";
            case KeyCode.PageDown: return "PgDn";
            default: return e.Value.ToString();
        }
    }

    private static float Wrap(float a) => a > 180f ? a - 360f : a;

    private static string Localize(string token) =>
        Localization.instance != null ? Localization.instance.Localize(token) : token;

    private static void EnsureStyles()
    {
        // _box stands for all three styles, since they are only ever created together here.
        if (_box != null) return;

        // A 1x1 texture that the box style stretches as its background.
        var bg = new Texture2D(1, 1);
        bg.SetPixel(0, 0, new Color(0.06f, 0.05f, 0.04f, 0.78f));
        bg.Apply();

        _box = new GUIStyle(GUI.skin.box) { normal = { background = bg } };
        _label = new GUIStyle(GUI.skin.label)
            { richText = true, fontSize = 14, wordWrap = true, normal = { textColor = new Color(0.95f, 0.9f, 0.8f) } };
        // Copies _label so the help text keeps rich text and wrapping at a smaller size.
        _dim = new GUIStyle(_label) { fontSize = 12, normal = { textColor = new Color(0.75f, 0.72f, 0.65f) } };
    }
}
