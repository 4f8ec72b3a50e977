/*
 * Bootstraps the mod: Awake binds the config before applying every Harmony patch in the assembly,
 * since the patches read config entries that are null until bound. Each frame Update routes input
 * to the placement, cam and HUD handlers, or only exits the cam while disabled; OnDestroy exits
 * the cam and removes the patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace BuilderToolkit
{
	// Client-side only quality-of-life mod for building.
	[BepInPlugin(ModGuid, ModName, ModVersion)]
	[BepInProcess("valheim.exe")]
	public class Plugin : BaseUnityPlugin
	{
		public const string ModGuid = "com.buildertoolkit.valheim";
		public const string ModName = "Builder Toolkit";
		public const string ModVersion = "0.1.1";

		internal static ManualLogSource Log;
		private Harmony _harmony;

		private void Awake()
		{
			Log = Logger;
			ModConfig.Bind(Config);
			_harmony = new Harmony(ModGuid);
			_harmony.PatchAll(typeof(Plugin).Assembly);
			Log.LogInfo(ModName + " " + ModVersion + " loaded (client-side only).");
		}

		private void Update()
		{
			if (!ModConfig.Enabled.Value)
			{
				BuilderCam.Exit(null);
				return;
			}

			PlacementTweaks.HandleInput();
			BuilderCam.HandleInput();
			BuildHud.HandleInput();
		}

		private void OnGUI()
		{
			if (ModConfig.Enabled.Value)
			{
				BuildHud.Draw();
			}
		}

		private void OnDestroy()
		{
			BuilderCam.Exit(null);
			if (_harmony != null)
			{
				_harmony.UnpatchSelf();
			}
		}
	}
}
