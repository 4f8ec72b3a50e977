/*
 * Provides shared checks. UiBlocksInput reports whether any open UI owns the keyboard. KeyDown and
 * KeyHeld treat KeyCode.None as an unbound key that never fires. LocalBuilder returns the local
 * player only while alive, outside cutscenes and not teleporting, and null otherwise.
 */
using UnityEngine;

namespace BuilderToolkit;

internal static class GameState
{
    /// <summary>True when chat, console, menus or a dialog own the keyboard.</summary>
    public static bool UiBlocksInput()
    {
        if (Chat.instance != null && Chat.instance.HasFocus()) return true;
        if (Console.IsVisible()) return true;
        if (Menu.IsVisible()) return true;
        if (TextInput.IsVisible()) return true;
        if (InventoryGui.IsVisible()) return true;
        if (Minimap.IsOpen()) return true;
        if (StoreGui.IsVisible()) return true;

        // The Hud instance is checked first because the piece-picker check is static.
        if (Hud.instance != null && Hud.IsPieceSelectionVisible()) return true;

        return false;
    }

    public static bool KeyDown(KeyCode key) => key != KeyCode.None && ZInput.GetKeyDown(key, false);

    public static bool KeyHeld(KeyCode key) => key != KeyCode.None && ZInput.GetKey(key, false);

    public static Player LocalBuilder()
    {
        var player = Player.m_localPlayer;
        if (player == null || player.IsDead() || player.InCutscene() || player.IsTeleporting()) return null;
        return player;
    }
}
