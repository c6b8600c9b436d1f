using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// Ungodly Living Economy — plugin entry point: builds the settings and the economic model,
    /// patches the game, starts the engine and the settings GUI, and drives the per-frame
    /// housekeeping. The Guid is also the Harmony id, so UnpatchSelf removes only this mod's
    /// patches.
    /// </summary>
    [BepInPlugin(Plugin.Guid, Plugin.Title, Plugin.Version)]
    [BepInProcess("Reignfall.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.jalvarix.ungodlylivingeconomy";
        public const string Title = "Ungodly Living Economy";
        public const string Version = "1.1.1";
        public const string Author = "JalvaRix (MelvaTec)";

        public static Plugin Instance;
        private Harmony _harmony;
        private float _nextLive;

        private void Awake()
        {
            Instance = this;
            Log.Src = Logger;
            // One try covers all startup steps, so a throw stops the steps after it but never
            // escapes Awake; OnDestroy copes with a null _harmony.
            try
            {
                C.Build(Config);
                Cfg.Save();
                Econ.Init();
                Events.BuildRules();
                // Before the engine, so the manual segment has its clock.
                GameClock.Install();
                _harmony = new Harmony(Guid);
                _harmony.PatchAll(typeof(Patches));
                Production.ApplySpeedPatches(_harmony);
                Engine.Start();
                GuiController.Init();
                Log.Info(Title + " " + Version + " by " + Author + " loaded: " + Cfg.All.Count + " settings.");
                if (C.SelfAuditOnStart.Value)
                {
                    Verify.Run(_harmony);
                }
            }
            catch (Exception e)
            {
                Log.Ex("Plugin.Awake", e);
            }
        }

        private void Update()
        {
            try { GuiController.Tick(); } catch (Exception e) { Log.Ex("GuiController.Tick", e); }
            try { LinkBridge.Tick(); } catch (Exception e) { Log.Ex("LinkBridge.Tick", e); }
            // Live MEC settings are applied about once a second, on real time.
            if (Time.realtimeSinceStartup >= _nextLive)
            {
                _nextLive = Time.realtimeSinceStartup + 1f;
                GameClock.ApplyLiveSettings();
            }
        }

        private void OnGUI()
        {
            try { GuiController.Draw(); } catch (Exception e) { Log.Ex("GuiController.Draw", e); }
        }

        private void OnDestroy()
        {
            try
            {
                Engine.Stop();
                Link.ReleasePause();
                Cfg.Save();
                if (_harmony != null) _harmony.UnpatchSelf();
            }
            catch (Exception e)
            {
                Log.Ex("Plugin.OnDestroy", e);
            }
        }
    }

    /// <summary>
    /// The game patches. Each handler hands on to the part that does the work, inside its own
    /// guard; a prefix that fails lets the game's own method run.
    /// </summary>
    [HarmonyPatch]
    public static class Patches
    {
        /// <summary>The treasury's accrual replaces the game's when it has done it.</summary>
        [HarmonyPatch(typeof(TownManager), "GoldLogic"), HarmonyPrefix]
        static bool GoldLogic_Prefix(TownManager __instance)
        {
            try { return !Treasury.GoldLogicReplacement(__instance); }
            catch (Exception e) { Log.Ex("GoldLogic_Prefix", e); return true; }
        }

        /// <summary>Rebuilds the tax and upkeep figures the game has just computed.</summary>
        [HarmonyPatch(typeof(TownManager), "UpdateGold"), HarmonyPostfix]
        static void UpdateGold_Postfix(TownManager __instance)
        {
            try { Treasury.AdjustTownStats(__instance); } catch (Exception e) { Log.Ex("UpdateGold_Postfix", e); }
        }

        /// <summary>A delivery is already in the store; the yield adjustment follows it.</summary>
        [HarmonyPatch(typeof(VillagerJob), "DeliverResources"), HarmonyPostfix]
        static void DeliverResources_Postfix(VillagerJob __instance, Building building)
        {
            try { Production.OnDelivered(__instance, building); } catch (Exception e) { Log.Ex("DeliverResources_Postfix", e); }
        }

        /// <summary>The world is closing: the economy of the game just left is saved first.</summary>
        [HarmonyPatch(typeof(GameManager), "EndGame"), HarmonyPrefix]
        static void EndGame_Prefix()
        {
            Engine.OnGameEnd();
        }

        /// <summary>Every game save keeps the economy's file beside it.</summary>
        [HarmonyPatch(typeof(SaveLoad), "SaveGame"), HarmonyPostfix]
        static void SaveGame_Postfix()
        {
            try { if (C.PersistEconomyState.Value) Persist.Save(); } catch (Exception e) { Log.Ex("SaveGame_Postfix", e); }
        }
    }
}
