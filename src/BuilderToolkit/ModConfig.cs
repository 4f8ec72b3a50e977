/*
 * Declares every setting of the mod as a static BepInEx config entry and binds each one, with its
 * default, description and, for most numbers, an allowed range, into the plugin's config file.
 * Bind must run once before any entry is read, because every field stays null until then; the
 * plugin calls it first thing in Awake. Other code reads each entry's Value whenever it needs it,
 * so a changed value is picked up on the next read without rebinding. GridSizes is the one setting
 * kept as text, and ParseGridSizes turns it into the list of sizes the grid key steps through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using UnityEngine;

namespace BuilderToolkit
{
	// All tunables, grouped by section so BepInEx writes a readable .cfg.
	internal static class ModConfig
	{
		/// <summary>
		/// Checked by Plugin.Update, Plugin.OnGUI and the placement postfix; while it is false none
		/// of the mod's per-frame work runs and the builder cam is exited every frame.
		/// </summary>
		public static ConfigEntry<bool> Enabled;

		public static ConfigEntry<float> NudgeStep;
		public static ConfigEntry<float> FineMultiplier;
		public static ConfigEntry<float> FineRotationStep;
		public static ConfigEntry<string> GridSizes;
		public static ConfigEntry<bool> GridSnapsHeight;
		public static ConfigEntry<bool> ResetOffsetsOnPieceChange;

		public static ConfigEntry<float> CamMaxDistance;
		public static ConfigEntry<float> CamReachBonus;
		public static ConfigEntry<float> CamSpeed;
		public static ConfigEntry<float> CamFastMultiplier;
		public static ConfigEntry<float> CamSensitivity;
		public static ConfigEntry<bool> CamRequireBuildMode;
		public static ConfigEntry<bool> CamCollision;
		public static ConfigEntry<float> CamEnemyCheckRange;
		public static ConfigEntry<bool> CamExitOnDamage;

		public static ConfigEntry<bool> HudVisible;
		public static ConfigEntry<bool> HudShowKeys;
		public static ConfigEntry<Vector2> HudPosition;

		public static ConfigEntry<KeyCode> KeyNudgeForward;
		public static ConfigEntry<KeyCode> KeyNudgeBack;
		public static ConfigEntry<KeyCode> KeyNudgeLeft;
		public static ConfigEntry<KeyCode> KeyNudgeRight;
		public static ConfigEntry<KeyCode> KeyNudgeUp;
		public static ConfigEntry<KeyCode> KeyNudgeDown;
		public static ConfigEntry<KeyCode> KeyFineModifier;
		public static ConfigEntry<KeyCode> KeyRotateLeft;
		public static ConfigEntry<KeyCode> KeyRotateRight;
		public static ConfigEntry<KeyCode> KeyResetOffsets;
		public static ConfigEntry<KeyCode> KeyGridCycle;
		public static ConfigEntry<KeyCode> KeyHeightLock;
		public static ConfigEntry<KeyCode> KeyMatchRotation;
		public static ConfigEntry<KeyCode> KeyBuilderCam;
		public static ConfigEntry<KeyCode> KeyCamUp;
		public static ConfigEntry<KeyCode> KeyCamDown;
		public static ConfigEntry<KeyCode> KeyCamFast;
		public static ConfigEntry<KeyCode> KeyToggleHud;

		public static void Bind(ConfigFile cfg)
		{
			// The section and key together identify the saved value, so renaming either one leaves
			// a previously saved setting unread and falls back to the default.
			Enabled = cfg.Bind("1 - General", "Enabled", true, "Master switch for the whole mod.");

			// Entries bound with a ConfigDescription carrying an AcceptableValueRange are clamped
			// into that range by BepInEx, so NudgeStep can be no smaller than 0.01 m and no larger
			// than 2 m.
			NudgeStep = cfg.Bind("2 - Placement", "NudgeStep", 0.1f,
				new ConfigDescription("Meters moved per nudge key press.", new AcceptableValueRange<float>(0.01f, 2f)));
			// With both defaults a fine nudge moves 0.1 × 0.1 = 0.01 m and a fine rotation turns 5
			// × 0.1 = 0.5°.
			FineMultiplier = cfg.Bind("2 - Placement", "FineMultiplier", 0.1f,
				new ConfigDescription("Nudge/rotation step multiplier while holding the fine modifier key.", new AcceptableValueRange<float>(0.01f, 1f)));
			FineRotationStep = cfg.Bind("2 - Placement", "FineRotationStep", 5f,
				new ConfigDescription("Degrees added per fine-rotate key press (on top of vanilla scroll rotation).", new AcceptableValueRange<float>(0.1f, 90f)));
			// Kept as free text rather than a range-checked number, so bad items are filtered
			// later by ParseGridSizes; PlacementTweaks caches the parsed list and reparses it only
			// on first use or when the grid key is pressed.
			GridSizes = cfg.Bind("2 - Placement", "GridSizes", "0.25,0.5,1,2,4",
				"Comma separated grid sizes in meters. The grid key cycles Off -> each size -> Off.");
			GridSnapsHeight = cfg.Bind("2 - Placement", "GridSnapsHeight", false, "Also snap the vertical position to the grid.");
			ResetOffsetsOnPieceChange = cfg.Bind("2 - Placement", "ResetOffsetsOnPieceChange", true,
				"Clear nudge/rotation offsets when you select a different piece.");

			CamMaxDistance = cfg.Bind("3 - Builder Cam", "MaxDistance", 30f,
				new ConfigDescription("How far the builder cam may fly from your character (meters).", new AcceptableValueRange<float>(5f, 64f)));
			CamReachBonus = cfg.Bind("3 - Builder Cam", "ReachBonus", 6f,
				new ConfigDescription("Extra build/remove reach (meters, measured from your character) while the builder cam is on. Vanilla reach is about 8 m.", new AcceptableValueRange<float>(0f, 16f)));
			CamSpeed = cfg.Bind("3 - Builder Cam", "Speed", 8f,
				new ConfigDescription("Fly speed in meters per second.", new AcceptableValueRange<float>(1f, 30f)));
			CamFastMultiplier = cfg.Bind("3 - Builder Cam", "FastMultiplier", 2.5f,
				new ConfigDescription("Speed multiplier while holding the fast key.", new AcceptableValueRange<float>(1f, 5f)));
			CamSensitivity = cfg.Bind("3 - Builder Cam", "MouseSensitivity", 1f,
				new ConfigDescription("Mouse look multiplier.", new AcceptableValueRange<float>(0.1f, 5f)));
			CamRequireBuildMode = cfg.Bind("3 - Builder Cam", "RequireBuildMode", true,
				"Only allow the builder cam while a build tool (hammer, hoe, cultivator) is in place mode.");
			CamCollision = cfg.Bind("3 - Builder Cam", "Collision", true,
				"Stop the camera from passing through terrain, rocks and building pieces.");
			CamEnemyCheckRange = cfg.Bind("3 - Builder Cam", "EnemyCheckRange", 25f,
				new ConfigDescription("Builder cam refuses to start / exits if an enemy is this close to your character.", new AcceptableValueRange<float>(0f, 60f)));
			CamExitOnDamage = cfg.Bind("3 - Builder Cam", "ExitOnDamage", true,
				"Snap back to your character the moment it takes damage.");

			HudVisible = cfg.Bind("4 - HUD", "Visible", true, "Show the build info panel while in build mode.");
			HudShowKeys = cfg.Bind("4 - HUD", "ShowKeybinds", true, "Show the keybind cheat sheet under the info panel.");
			HudPosition = cfg.Bind("4 - HUD", "Position", new Vector2(20f, 220f), "Top-left corner of the HUD panel in screen pixels.");

			KeyNudgeForward = cfg.Bind("5 - Keys", "NudgeForward", KeyCode.UpArrow, "Nudge ghost away from the camera (snapped to the nearest world axis).");
			KeyNudgeBack = cfg.Bind("5 - Keys", "NudgeBack", KeyCode.DownArrow, "Nudge ghost toward the camera.");
			KeyNudgeLeft = cfg.Bind("5 - Keys", "NudgeLeft", KeyCode.LeftArrow, "Nudge ghost left.");
			KeyNudgeRight = cfg.Bind("5 - Keys", "NudgeRight", KeyCode.RightArrow, "Nudge ghost right.");
			KeyNudgeUp = cfg.Bind("5 - Keys", "NudgeUp", KeyCode.PageUp, "Nudge ghost up.");
			KeyNudgeDown = cfg.Bind("5 - Keys", "NudgeDown", KeyCode.PageDown, "Nudge ghost down.");
			// Tested as held each frame, while the other placement keys react only on the frame
			// they go down.
			KeyFineModifier = cfg.Bind("5 - Keys", "FineModifier", KeyCode.RightShift, "Hold for smaller nudge/rotation steps.");
			KeyRotateLeft = cfg.Bind("5 - Keys", "FineRotateLeft", KeyCode.Comma, "Fine rotate counter-clockwise.");
			KeyRotateRight = cfg.Bind("5 - Keys", "FineRotateRight", KeyCode.Period, "Fine rotate clockwise.");
			KeyResetOffsets = cfg.Bind("5 - Keys", "ResetOffsets", KeyCode.Home, "Clear nudge offset, fine rotation and height lock.");
			KeyGridCycle = cfg.Bind("5 - Keys", "GridCycle", KeyCode.G, "Cycle grid snapping size.");
			// The locked height is stored without the current vertical nudge, so later Up/Down
			// nudges still shift a locked ghost.
			KeyHeightLock = cfg.Bind("5 - Keys", "HeightLock", KeyCode.H, "Lock the ghost to its current height (great for floors and roofs).");
			KeyMatchRotation = cfg.Bind("5 - Keys", "MatchRotation", KeyCode.T, "Match the rotation of the building piece under the crosshair.");
			KeyBuilderCam = cfg.Bind("5 - Keys", "BuilderCam", KeyCode.F6, "Toggle the limited builder cam.");
			KeyCamUp = cfg.Bind("5 - Keys", "CamUp", KeyCode.Space, "Builder cam: fly up.");
			KeyCamDown = cfg.Bind("5 - Keys", "CamDown", KeyCode.LeftControl, "Builder cam: fly down.");
			KeyCamFast = cfg.Bind("5 - Keys", "CamFast", KeyCode.LeftAlt, "Builder cam: hold to fly faster.");
			KeyToggleHud = cfg.Bind("5 - Keys", "ToggleHud", KeyCode.F7, "Show/hide the HUD panel.");
		}

		public static float[] ParseGridSizes()
		{
			var sizes = new List<float>();
			// Split on commas only, so decimals must use a dot; parsing with the invariant culture
			// keeps "0.5" meaning half a meter whatever the system locale.
			foreach (var piece in GridSizes.Value.Split(','))
			{
				float size;
				// Items that fail to parse or are not above 0.01 are dropped silently: " 0.25,
				// x,0,1" yields {0.25, 1}, since spaces are trimmed, "x" fails and 0 is too small.
				if (float.TryParse(piece.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out size) && size > 0.01f)
				{
					sizes.Add(size);
				}
			}
			// An empty or fully invalid string falls back to 0.5, 1 and 2 m, so callers always get
			// at least one size and the grid key never cycles through an empty list.
			return sizes.Count > 0 ? sizes.ToArray() : new[] { 0.5f, 1f, 2f };
		}
	}
}
