/*
 * Lets the player fine-tune the game's placement ghost with keys, keeping offsets in static fields
 * shared by two entry points. HandleInput, called each frame from the plugin's Update, turns key
 * presses into a world-space nudge, an extra yaw, a grid size choice and a height lock. A Harmony
 * postfix on Player.UpdatePlacementGhost applies that state to the local player's ghost after the
 * game has placed it, snapping to the grid, replacing the height if locked and adding the nudge
 * last. Revalidate then re-checks the moved position and can only turn a valid placement invalid,
 * leaving a reason for display.
 */
using HarmonyLib;
using UnityEngine;

namespace BuilderToolkit
{
	// Fine placement ghost control: micro nudge, fine rotation, grid snapping, height lock
	// and match-rotation, all layered on top of vanilla placement snapping.
	[HarmonyPatch]
	internal static class PlacementTweaks
	{
		public static Vector3 NudgeOffset;
		public static float YawOffset;
		public static bool HeightLocked;
		public static float LockedHeight;

		// 0-based index into ModConfig.ParseGridSizes().
		public static int GridIndex = -1;
		/// <summary>
		/// Parses the list on first use; -1 or any index past the list's end means off and yields
		/// 0, e.g. index 2 of the default list gives 1 m.
		/// </summary>
		public static float GridSize
		{
			get
			{
				if (_gridSizes == null)
				{
					_gridSizes = ModConfig.ParseGridSizes();
				}
				if (GridIndex < 0 || GridIndex >= _gridSizes.Length)
				{
					return 0f;
				}
				return _gridSizes[GridIndex];
			}
		}

		// Why the last ghost revalidation blocked placement with our own reason text.
		public static string LastBlockReason;

		private static float[] _gridSizes;
		private static string _lastPieceName;

		public static bool HasOffsets
		{
			// Yaw below 0.001° counts as none; the grid is not part of this test and is checked
			// separately by the postfix.
			get { return NudgeOffset != Vector3.zero || Mathf.Abs(YawOffset) > 0.001f || HeightLocked; }
		}

		public static void ResetOffsets()
		{
			NudgeOffset = Vector3.zero;
			YawOffset = 0f;
			HeightLocked = false;
		}

		public static void HandleInput()
		{
			var player = GameState.LocalBuilder();
			if (player == null || !player.InPlaceMode() || GameState.UiBlocksInput())
			{
				return;
			}
			var ghost = player.m_placementGhost;

			float fine = GameState.KeyHeld(ModConfig.KeyFineModifier.Value) ? ModConfig.FineMultiplier.Value : 1f;
			float step = ModConfig.NudgeStep.Value * fine;
			Vector3 forward = CameraAxisForward();
			// Rotates forward a quarter turn clockwise seen from above: forward +z gives right +x,
			// forward +x gives right −z.
			Vector3 right = new Vector3(forward.z, 0f, -forward.x);

			if (GameState.KeyDown(ModConfig.KeyNudgeForward.Value)) NudgeOffset += forward * step;
			if (GameState.KeyDown(ModConfig.KeyNudgeBack.Value)) NudgeOffset -= forward * step;
			if (GameState.KeyDown(ModConfig.KeyNudgeRight.Value)) NudgeOffset += right * step;
			if (GameState.KeyDown(ModConfig.KeyNudgeLeft.Value)) NudgeOffset -= right * step;
			if (GameState.KeyDown(ModConfig.KeyNudgeUp.Value)) NudgeOffset += Vector3.up * step;
			if (GameState.KeyDown(ModConfig.KeyNudgeDown.Value)) NudgeOffset -= Vector3.up * step;

			float rotStep = ModConfig.FineRotationStep.Value * fine;
			if (GameState.KeyDown(ModConfig.KeyRotateLeft.Value)) YawOffset = Mathf.Repeat(YawOffset - rotStep, 360f);
			if (GameState.KeyDown(ModConfig.KeyRotateRight.Value)) YawOffset = Mathf.Repeat(YawOffset + rotStep, 360f);

			if (GameState.KeyDown(ModConfig.KeyResetOffsets.Value))
			{
				ResetOffsets();
			}

			if (GameState.KeyDown(ModConfig.KeyGridCycle.Value))
			{
				// Reparsing here picks up edits to GridSizes; the index steps −1, 0, …, last, then
				// back to −1, so with five sizes six presses return to off.
				_gridSizes = ModConfig.ParseGridSizes();
				GridIndex++;
				if (GridIndex >= _gridSizes.Length) GridIndex = -1;
				ShowMessage(GridIndex < 0 ? "Grid snap: off" : string.Format("Grid snap: {0:0.##} m", GridSize));
			}

			if (GameState.KeyDown(ModConfig.KeyHeightLock.Value))
			{
				if (HeightLocked)
				{
					HeightLocked = false;
					ShowMessage("Height lock: off");
				}
				else if (ghost != null && ghost.activeSelf)
				{
					HeightLocked = true;
					// The vertical nudge is added on top of the lock, so it is left out of it and
					// the ghost stays at its current height.
					LockedHeight = ghost.transform.position.y - NudgeOffset.y;
					ShowMessage(string.Format("Height lock: {0:0.00} m", ghost.transform.position.y));
				}
			}

			if (GameState.KeyDown(ModConfig.KeyMatchRotation.Value) && ghost != null)
			{
				MatchRotationUnderCrosshair(player, ghost);
			}
		}

		// Runs after vanilla snapping and height handling in UpdatePlacementGhost.
		[HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
		[HarmonyPostfix]
		private static void UpdatePlacementGhost_Postfix(Player __instance)
		{
			if (!ModConfig.Enabled.Value || __instance != Player.m_localPlayer)
			{
				return;
			}
			var ghost = __instance.m_placementGhost;
			if (ghost == null || !ghost.activeSelf)
			{
				return;
			}

			// The first piece seen only records its name, so offsets set before any ghost appeared
			// survive.
			if (ModConfig.ResetOffsetsOnPieceChange.Value && ghost.name != _lastPieceName)
			{
				if (_lastPieceName != null) ResetOffsets();
				_lastPieceName = ghost.name;
			}

			float grid = GridSize;
			// With no grid and no offsets the game's result stands untouched and no stale block
			// reason is kept.
			if (grid <= 0f && !HasOffsets)
			{
				LastBlockReason = null;
				return;
			}

			Transform tr = ghost.transform;
			Vector3 pos = tr.position;
			Quaternion rot = tr.rotation;
			if (Mathf.Abs(YawOffset) > 0.001f)
			{
				// Multiplying on the left turns about the world up axis, so the yaw adds to
				// whatever rotation the game already chose.
				rot = Quaternion.Euler(0f, YawOffset, 0f) * rot;
			}

			if (grid > 0f)
			{
				// Rounds to the nearest multiple: x = 3.37 with a 0.5 m grid gives Round(6.74) =
				// 7, so 3.5.
				pos.x = Mathf.Round(pos.x / grid) * grid;
				pos.z = Mathf.Round(pos.z / grid) * grid;
				if (ModConfig.GridSnapsHeight.Value)
				{
					pos.y = Mathf.Round(pos.y / grid) * grid;
				}
			}
			if (HeightLocked)
			{
				// Overrides any grid-snapped height; the nudge is added after, so Up/Down still
				// move a locked ghost.
				pos.y = LockedHeight;
			}
			pos += NudgeOffset;
			tr.SetPositionAndRotation(pos, rot);

			Revalidate(__instance, pos);
		}

		// Re-check reach, no-build zones and wards at the moved position and stamp a specific
		// reason when placement is blocked.
		private static void Revalidate(Player player, Vector3 pos)
		{
			LastBlockReason = null;
			// Only ever downgrades a valid status, so the game's own reason for a block is never
			// overwritten.
			if (player.m_placementStatus != Player.PlacementStatus.Valid)
			{
				// Vanilla already blocked it.
				return;
			}

			Player.PlacementStatus status = Player.PlacementStatus.Valid;
			// Checks run in this order and the first failure wins; reach is measured from the eye
			// to the final moved position.
			if (Vector3.Distance(player.m_eye.position, pos) > player.m_maxPlaceDistance)
			{
				status = Player.PlacementStatus.Invalid;
				LastBlockReason = "Out of reach";
			}
			else if (Location.IsInsideNoBuildLocation(pos))
			{
				status = Player.PlacementStatus.NoBuildZone;
				LastBlockReason = "No-build zone";
			}
			else if (!PrivateArea.CheckAccess(pos, 0f, false, false))
			{
				status = Player.PlacementStatus.PrivateZone;
				LastBlockReason = "Protected by a ward";
			}

			if (status != Player.PlacementStatus.Valid)
			{
				player.m_placementStatus = status;
				player.SetPlacementGhostValid(false);
			}
		}

		private static void MatchRotationUnderCrosshair(Player player, GameObject ghost)
		{
			if (GameCamera.instance == null)
			{
				return;
			}
			Transform cam = GameCamera.instance.transform;
			RaycastHit hit;
			if (!Physics.Raycast(cam.position, cam.forward, out hit, 50f, player.m_placeRayMask))
			{
				return;
			}
			Piece other = hit.collider.GetComponentInParent<Piece>();
			if (other == null || other.gameObject == ghost)
			{
				ShowMessage("Look at a building piece to match its rotation");
				return;
			}

			// Strips the current offset to get the game's own yaw: a ghost at 100° with offset 10
			// has base 90, so matching a 45° piece sets offset Repeat(−45) = 315, and 90 + 315
			// wraps to 45.
			float ghostYaw = ghost.transform.rotation.eulerAngles.y - YawOffset;
			float targetYaw = other.transform.rotation.eulerAngles.y;
			YawOffset = Mathf.Repeat(targetYaw - ghostYaw, 360f);
			ShowMessage(string.Format("Matched rotation: {0:0.#}°", targetYaw));
		}

		private static Vector3 CameraAxisForward()
		{
			// Snaps the camera's flat direction to the dominant world axis, e.g. (0.6, −0.5, 0.3)
			// gives +x; a tie picks the z axis, and a camera with no x or z picks +z.
			Vector3 f = GameCamera.instance != null ? GameCamera.instance.transform.forward : Vector3.forward;
			f.y = 0f;
			if (Mathf.Abs(f.x) > Mathf.Abs(f.z))
			{
				return new Vector3(Mathf.Sign(f.x), 0f, 0f);
			}
			return new Vector3(0f, 0f, Mathf.Sign(f.z == 0f ? 1f : f.z));
		}

		internal static void ShowMessage(string text)
		{
			if (MessageHud.instance != null)
			{
				MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, text);
			}
		}
	}
}
