/*
 * Audits the running game from inside the process by reflection: it checks that the
 * type-and-method pairs and type-and-member pairs in two tables resolve, counts the methods
 * patched by the given Harmony instance, and compares counts taken from Production, Cfg, Econ,
 * Events, Engine and GameClock with fixed expectations. Every failed check goes through Warn,
 * which records it in Problems and also adds an indented line to the report being built. Run
 * clears Problems and MissingTargets first, so both describe only the latest run. The report also
 * says whether one particular other plugin is loaded and whether the hotkeys clash. It ends with a
 * numbered list of problems and is logged as info when there are none, or as a warning otherwise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// A self-audit. It checks, from inside the running process, that every type and member
    /// the mod relies on resolved against the game at runtime, that the patches attached, and
    /// that configuration, model and engine are in place. The findings are written to the log.
    /// </summary>
    public static class Verify
    {
        /// <summary>
        /// Problems and MissingTargets are reset at the start of each Run, and PatchedMethodCount
        /// just before the Harmony count. MissingTargets counts failed method targets and failed
        /// members together.
        /// </summary>
        public static readonly List<string> Problems = new List<string>();
        public static int PatchedMethodCount;
        public static int MissingTargets;

        /// <summary>Every type and method this mod patches by name.</summary>
        private static readonly string[,] RequiredTargets = new string[,]
        {
            { "TownManager",      "UpdateGold" },
            { "TownManager",      "GoldLogic" },
            { "TownManager",      "Reset" },
            { "VillagerJob",      "DeliverResources" },
            { "BuildingTask",     "QueueTask" },
            { "GameManager",      "EndGame" },
            { "SaveLoad",         "SaveGame" },
            { "SaveLoad",         "DeleteCurrentGame" },
        };

        /// <summary>Members the mod reads or writes by name.</summary>
        private static readonly string[,] RequiredMembers = new string[,]
        {
            { "TimeManager",        "deltaTime" },
            { "TimeManager",        "time" },
            { "TownManager",        "resources" },
            { "TownManager",        "stats" },
            { "TownStats",          "goldIncome" },
            { "TownStats",          "goldTax" },
            { "TownStats",          "goldUpkeepBuilding" },
            { "TownStats",          "goldUpkeepMilitary" },
            { "ResourceData",       "gold" },
            { "EntityManager",      "allBuildings" },
            { "BuildingHousing",    "accessedServices" },
            { "InvasionManager",    "attackInProgress" },
            { "InvasionManager",    "currentWave" },
            { "GameManager",        "gameInProgress" },
            { "GameManager",        "isLoading" },
            { "GameManager",        "loadSavedData" },
        };

        public static void Run(Harmony harmony)
        {
            Problems.Clear();
            MissingTargets = 0;

            var sb = new StringBuilder(2048);
            sb.Append('\n');
            sb.Append("==================== UNGODLY LIVING ECONOMY — SELF AUDIT ====================\n");

            // Reports the engine version and whether pointers are 8 bytes wide, which marks a
            // 64-bit process.
            sb.Append("[env] Unity ").Append(Application.unityVersion)
              .Append("   64-bit process: ").Append(IntPtr.Size == 8)
              .Append("   (expected 2019.3.8f1, 32-bit)\n");

            if (Application.unityVersion != "2019.3.8f1")
                Warn(sb, "Unity version is " + Application.unityVersion + ", not the 2019.3.8f1 this build was verified against.");
            // A pointer size of 4 means a 32-bit process; any other size is reported.
            if (IntPtr.Size != 4)
                Warn(sb, "Process is not 32-bit. Reignfall ships as StandaloneWindows x86; make sure BepInEx 5 x86 is installed, not x64.");

            // ---- targets ----
            int resolved = 0;
            // GetLength(0) is the number of rows, that is, the number of type and name pairs.
            int total = RequiredTargets.GetLength(0);
            for (int i = 0; i < total; i++)
            {
                string typeName = RequiredTargets[i, 0];
                string methodName = RequiredTargets[i, 1];

                // A type that is not found skips the method lookup and adds one to MissingTargets
                // and one problem.
                Type type = AccessTools.TypeByName(typeName);
                if (type == null)
                {
                    Warn(sb, "Type not found: " + typeName);
                    MissingTargets++;
                    continue;
                }

                // This only proves that a method of that name exists on the type; it does not
                // check whether a patch is attached to it.
                MethodInfo mi = AccessTools.Method(type, methodName);
                if (mi == null)
                {
                    Warn(sb, "Method not found: " + typeName + "." + methodName);
                    MissingTargets++;
                    continue;
                }

                resolved++;
            }
            sb.Append("[targets] ").Append(resolved).Append('/').Append(total).Append(" required methods resolved.\n");

            // ---- members (read-only proof) ----
            int memberResolved = 0;
            int memberTotal = RequiredMembers.GetLength(0);
            for (int i = 0; i < memberTotal; i++)
            {
                string typeName = RequiredMembers[i, 0];
                string memberName = RequiredMembers[i, 1];

                Type type = AccessTools.TypeByName(typeName);
                if (type == null)
                {
                    Warn(sb, "Type not found: " + typeName);
                    MissingTargets++;
                    continue;
                }

                // The field is tried first and the property only when no field exists, so the
                // member passes if either one is found.
                FieldInfo fi = AccessTools.Field(type, memberName);
                PropertyInfo pi = fi == null ? AccessTools.Property(type, memberName) : null;

                if (fi == null && pi == null)
                {
                    Warn(sb, "Member not found: " + typeName + "." + memberName);
                    MissingTargets++;
                    continue;
                }

                memberResolved++;
            }
            sb.Append("[members] ").Append(memberResolved).Append('/').Append(memberTotal)
              .Append(" required fields/properties resolved.\n");

            // ---- Harmony ----
            PatchedMethodCount = 0;
            // If enumerating the patched methods throws, the error is logged, the count keeps
            // whatever was reached, and the audit goes on.
            try
            {
                var patched = harmony.GetPatchedMethods();
                foreach (var m in patched) PatchedMethodCount++;
            }
            catch (Exception e)
            {
                Log.Ex("Verify.GetPatchedMethods", e);
            }

            sb.Append("[harmony] ").Append(PatchedMethodCount).Append(" method(s) patched by this mod's Harmony instance.\n");

            // expected: one per required target + one per production method the transpiler attached to
            int expected = 8 + Production.PatchedMethods;
            // The 8 matches the number of rows in RequiredTargets, so the check expects one patch
            // for each target plus one for each production method the transpiler attached to.
            if (PatchedMethodCount < expected)
                Warn(sb, "Expected at least " + expected + " patched methods, found " + PatchedMethodCount + ". Some patch did not attach.");

            sb.Append("[speed] transpiler attached to ").Append(Production.PatchedMethods)
              .Append("/23 production methods, rewrote ")
              .Append(Production.RewrittenSites).Append(" deltaTime site(s) (27 expected).\n");

            if (Production.PatchedMethods < 23)
                Warn(sb, "Only " + Production.PatchedMethods + " of 23 production methods were patched. Production speed control will be partial.");
            if (Production.RewrittenSites < 27)
                Warn(sb, "Transpiler rewrote " + Production.RewrittenSites + " of the 27 expected TimeManager.deltaTime load sites.");

            // ---- configuration ----
            sb.Append("[config] ").Append(Cfg.All.Count).Append(" settings registered across ")
              .Append(Cfg.Sections.Count).Append(" sections.\n");

            int nullEntries = 0;
            // Counts settings whose Entry is null; each registered setting is checked once.
            for (int i = 0; i < Cfg.All.Count; i++)
                if (Cfg.All[i].Entry == null) nullEntries++;
            if (nullEntries > 0) Warn(sb, nullEntries + " setting(s) registered with a null entry.");

            int priceGaps = 0, targetGaps = 0, yieldGaps = 0, spoilGaps = 0, policyGaps = 0;
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                // The enum value cast to int indexes the per-commodity config arrays, so each
                // commodity is checked against the same slot in all five arrays.
                int idx = (int)Rt.Commodities[i];
                if (C.BasePrice[idx] == null) priceGaps++;
                if (C.TargetStock[idx] == null) targetGaps++;
                if (C.YieldMultiplier[idx] == null) yieldGaps++;
                if (C.SpoilPercentPerDay[idx] == null) spoilGaps++;
                if (C.Policy[idx] == null) policyGaps++;
            }
            if (priceGaps + targetGaps + yieldGaps + spoilGaps + policyGaps > 0)
                Warn(sb, "Per-commodity config gaps: price " + priceGaps + ", target " + targetGaps
                    + ", yield " + yieldGaps + ", spoil " + spoilGaps + ", policy " + policyGaps);
            else
                sb.Append("[config] all 12 commodities have price, target, yield, spoilage and policy entries.\n");

            // ---- economic model ----
            int slots = 0;
            // Counts the non-null slots in Econ.Slots over the first Rt.ResourceSlots entries;
            // fewer than 13 adds a problem.
            for (int i = 0; i < Rt.ResourceSlots; i++) if (Econ.Slots[i] != null) slots++;
            sb.Append("[model] ").Append(slots).Append("/13 commodity slots allocated (12 goods + gold).\n");

            if (slots < 13) Warn(sb, "Commodity slots are incomplete.");

            sb.Append("[rules] ").Append(Events.Rules.Count).Append(" economic rules built.\n");
            if (Events.Rules.Count < 9) Warn(sb, "Expected 9 economic rules, found " + Events.Rules.Count + ".");

            int emptyRules = 0;
            // A rule with an empty Effects list is counted here, even if the total number of rules
            // meets the expectation above.
            for (int i = 0; i < Events.Rules.Count; i++)
                if (Events.Rules[i].Effects.Count == 0) emptyRules++;
            if (emptyRules > 0) Warn(sb, emptyRules + " rule(s) have no effects and would do nothing.");

            // ---- engine ----
            sb.Append("[engine] ").Append(Engine.Running ? "running" : "NOT RUNNING").Append(", ")
              .Append(Engine.ActiveLoops).Append(" coroutine handle(s), segment ")
              .Append(GameClock.WorkSegment).Append(".\n");

            if (!Engine.Running) Warn(sb, "Economy engine is not running; no simulation will occur.");
            if (Engine.ActiveLoops < 8) Warn(sb, "Expected 8 engine coroutines, found " + Engine.ActiveLoops + ".");

            sb.Append("[mec] game-clock bridge ").Append(GameClock.Installed ? "installed" : "NOT INSTALLED")
              .Append(" (MEC Pro 3.17.0, ManualTimeframe follows TimeManager).\n");

            if (!GameClock.Installed) Warn(sb, "MEC game-clock bridge is not installed; economy coroutines will not follow the game's pause and fast-forward.");

            // ---- compatibility ----
            bool sharedMec = false;
            try
            {
                // Chainloader.PluginInfos holds only the plugins loaded so far. A plugin that
                // loads later is not seen here, which the report line says.
                foreach (var kvp in Chainloader.PluginInfos)
                    if (kvp.Key == "com.jalvarix.torrenex") { sharedMec = true; break; }
            }
            catch (Exception e)
            {
                Log.Ex("Verify.Chainloader", e);
            }

            sb.Append("[compat] TorreNex (at this moment; mods loading later are reported by the cross-mod link): ")
              .Append(sharedMec ? "DETECTED" : "not loaded").Append('\n');

            if (sharedMec)
            {
                sb.Append("[compat] no shared patch targets — that mod owns InvasionManager and Squad.GetMaxHealth; this one owns TownManager, VillagerJob, BuildingTask and the production methods.\n");
                sb.Append("[compat] separate MEC Timing GameObject and separate config file; ")
                  .Append("hotkey here is ").Append(C.GuiKey.Value)
                  .Append(" vs its F7.\n");
                // Reports a problem only when the other plugin was found and this hotkey setting
                // is F7.
                if (C.GuiKey.Value == KeyCode.F7)
                    Warn(sb, "Your configuration hotkey is F7, which TorreNex also uses by default. Change one of them in section 14.");
            }

            sb.Append("----------------------------------------------------------------------------\n");

            // The overall result depends only on whether Warn added anything during this run.
            if (Problems.Count == 0)
                sb.Append("RESULT: clean. Everything resolved, patched, configured and running.\n");
            else
            {
                sb.Append("RESULT: ").Append(Problems.Count).Append(" problem(s) found:\n");
                for (int i = 0; i < Problems.Count; i++)
                    sb.Append("   ").Append(i + 1).Append(". ").Append(Problems[i]).Append('\n');
            }

            sb.Append("============================================================================\n");

            // The whole report goes out as one log entry, at a level chosen by whether any problem
            // was found.
            if (Problems.Count == 0) Log.Info(sb.ToString());
            else Log.Warn(sb.ToString());
        }

        /// <summary>
        /// Records the message and writes it into the report at the point where the check ran. The
        /// same message appears again in the numbered list at the end.
        /// </summary>
        private static void Warn(StringBuilder sb, string message)
        {
            Problems.Add(message);
            sb.Append("  ! ").Append(message).Append('\n');
        }
    }
}
