// The host's part, as BepInEx and the game would do it, on the stand-ins: a small scene (flat
// ground, the local player in place mode with the wood wall selected, a wall built earlier), the
// plugin loaded on a GameObject of its own, and the game's frame in Unity's order.
using System.Collections.Generic;
using BuilderToolkit;
using UnityEngine;

public class Scene
{
    public readonly Player Player;
    public readonly PlayerController Controller;
    public readonly GameCamera Camera;
    public readonly Piece Built;
    public GameObject Host;

    public Scene()
    {
        var ground = new GameObject("ground").AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(200f, 1f, 200f);

        // Built earlier, turned 30°, ahead and to the right.
        Built = new GameObject("wood_wall(Clone)").AddComponent<Piece>();
        Built.m_name = "$piece_woodwall";
        Built.transform.SetPositionAndRotation(new Vector3(2.5f, 1f, 2.5f), Quaternion.Euler(0f, 30f, 0f));
        Built.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);

        var piece = new GameObject("wood_wall").AddComponent<Piece>();
        piece.m_name = "$piece_woodwall";
        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_eye = new GameObject("eye").transform;
        Player.m_eye.position = new Vector3(0f, 1.8f, 0f);
        // Ahead and down, so that the camera's ray meets the ground 3.1 m ahead.
        Player.m_lookPitch = 30f;
        Player.m_placeMode = true;
        Player.m_selectedPiece = piece;
        Player.m_placementGhost = new GameObject(piece.name);
        Player.m_placeRayMask = LayerMask.GetMask("Default", "piece", "terrain");
        Player.m_localPlayer = Player;
        Controller = Player.gameObject.AddComponent<PlayerController>();
        Controller.m_character = Player;

        Camera = new GameObject("GameCamera").AddComponent<GameCamera>();
        Camera.UpdateCamera(0f);
        new GameObject("Hud").AddComponent<Hud>();
        new GameObject("MessageHud").AddComponent<MessageHud>();
        new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        Localization.instance = new Localization();
        Localization.instance.m_words["piece_woodwall"] = "Wood wall";
    }

    /// <summary>Loads the plugin as BepInEx does; its config goes to BepInEx.Paths.ConfigPath.</summary>
    public void Load()
    {
        Host = new GameObject("BepInEx_Manager");
        Host.AddComponent<Plugin>();
    }

    /// <summary>One frame of 0.1 s with these keys held and this mouse movement.</summary>
    public void Frame(IEnumerable<KeyCode> held, Vector2 mouse)
    {
        ZInput.SetFrame(held, mouse);
        Host.SendMessage("Update");
        Controller.UpdateControls(0.1f);
        Player.UpdatePlacement(true, 0.1f);
        Camera.UpdateCamera(0.1f);
        Event.current.type = EventType.Repaint;
        Host.SendMessage("OnGUI");
    }

    /// <summary>The game quits.</summary>
    public void Quit() => Host.SendMessage("OnDestroy");
}
