/*
 * Runs a self audit and logs the outcome. It checks process bitness, the Unity version prefix,
 * whether every patch applied and whether each game member in Members can still be found by
 * reflection. It then checks the coroutine controller, game clock, engine, cross-mod hub, field
 * access, projectile batching and settings. Each check appends an [ok] or [FAIL] line to a shared
 * buffer and bumps a counter, and Run resets both so repeated runs don't accumulate.
 */
using System;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UngodlyReignfallAI
{
    /// <summary>A little verification code.</summary>
    public static class Verify
    {
        /// <summary>Every member the patches and reflection use.</summary>
        public static readonly string[][] Members = new[]
        {
            // type, member kind (m|f), name
            new[] { "CharacterAI", "m", "TroopLogic" },
            new[] { "CharacterAI", "m", "UpdateAvailableTargets" },
            new[] { "CharacterAI", "m", "CheckRangedTarget" },
            new[] { "CharacterAI", "m", "RangedAttack" },
            new[] { "CharacterAI", "f", "movementUpdateTimer" },
            new[] { "CharacterAI", "f", "navAgent" },
            new[] { "CharacterAI", "f", "character" },
            new[] { "CharacterAI", "f", "combatMoving" },
            new[] { "Squad", "m", "CleanTroops" },
            new[] { "Squad", "m", "IsValidInvaderAttackBuilding" },
            new[] { "Squad", "m", "HasPathToBuilding" },
            new[] { "Squad", "m", "HasLineOfSight" },
            new[] { "Squad", "m", "InvaderAttackBuildingCallback" },
            new[] { "Squad", "m", "GetInvaderAttackBuilding" },
            new[] { "Projectile", "m", "ProjectileModelLogic" },
            new[] { "Projectile", "m", "StraightMovementLogic" },
            new[] { "Projectile", "m", "DistanceLogic" },
            new[] { "Projectile", "f", "movementVelocity" },
            new[] { "Projectile", "f", "myTransform" },
            new[] { "CharacterMovement", "f", "myTransform" },
            new[] { "Turret", "m", "isValidTarget" },
        };

        /// <summary>
        /// Stays "not run" until Run finishes, then holds the pass and fail counts.
        /// </summary>
        public static string Summary = "not run";

        private static int _ok;
        private static int _bad;
        private static StringBuilder _sb;

        /// <summary>
        /// Both helpers need Run to have created _sb first.
        /// </summary>
        private static void Ok(string m) { _ok++; _sb.Append("  [ok]   ").Append(m).Append('\n'); }
        private static void Bad(string m) { _bad++; _sb.Append("  [FAIL] ").Append(m).Append('\n'); }

        /// <summary>
        /// Awake calls this when SelfAuditOnStart is set. It can run again later because its state
        /// is reset at the top.
        /// </summary>
        public static void Run()
        {
            _ok = 0;
            _bad = 0;
            _sb = new StringBuilder(4096);

            try
            {
                // 32-bit process
                if (IntPtr.Size == 4) Ok("32-bit (x86) process, matching BepInEx 5 x86");
                else Bad("process is " + (IntPtr.Size * 8) + "-bit; this build targets the x86 game");

                // Unity build
                var version = Application.unityVersion;
                // Only the major and minor version prefix is compared, so any release in that line
                // passes.
                if (version.StartsWith("2019.3", StringComparison.Ordinal)) Ok("Unity " + version);
                else Bad("Unity " + version + " (built and verified against 2019.3.8f1)");

                // Harmony patches
                var expectedPatches = PatchTable.All.Length;
                // Passes only when every PatchTable entry landed in PatchesApplied and none
                // failed, so the result is meaningful only after Plugin.ApplyPatches.
                if (Plugin.PatchesApplied.Count == expectedPatches && Plugin.PatchesFailed.Count == 0)
                    Ok("all " + expectedPatches + " Harmony patches applied");
                else
                    Bad(Plugin.PatchesApplied.Count + " of " + expectedPatches + " patches applied; failed: " +
                        string.Join("; ", Plugin.PatchesFailed.ToArray()));

                // members referenced
                var asm = typeof(CharacterAI).Assembly;
                // Each Members row holds the type name, the kind and the member name. A missing
                // type is reported and its member check is skipped.
                for (var i = 0; i < Members.Length; i++)
                {
                    var t = asm.GetType(Members[i][0]);
                    var name = Members[i][0] + "." + Members[i][2];
                    if (t == null)
                    {
                        Bad("type " + Members[i][0] + " missing");
                        continue;
                    }
                    // AccessTools also finds non-public members. Any kind other than "m" is
                    // checked as a field.
                    bool found = Members[i][1] == "m"
                        ? AccessTools.Method(t, Members[i][2]) != null
                        : AccessTools.Field(t, Members[i][2]) != null;
                    if (found) Ok((Members[i][1] == "m" ? "method " : "field ") + name);
                    else Bad((Members[i][1] == "m" ? "method " : "field ") + name + " NOT FOUND (game updated?)");
                }

                // MEC Pro controller
                var mec = MEC.Timing.Instance;
                // The controller's GameObject name is printed to show which instance was found.
                if (mec != null) Ok("MEC Pro controller \"" + mec.gameObject.name + "\"");
                else Bad("MEC Pro controller missing");

                // game clock
                if (GameClock.Installed) Ok("MEC ManualTimeframe follows TimeManager (game clock)");
                else Bad("game-clock bridge not installed; AI timing falls back to Unity time");

                // coroutines
                if (Engine.Running) Ok("AI coroutines running on " + GameClock.WorkSegment);
                else Bad("AI coroutines not running");

                // cross mod hub
                if (Link.Hub != null) Ok("cross-mod hub JalvaRix.Reignfall.Link.v1" +
                    (Link.Present("wave") ? " (+Wave Spawner)" : string.Empty) +
                    (Link.Present("econ") ? " (+Living Economy)" : string.Empty));
                else Bad("cross-mod hub unavailable");

                // object layout probe
                FieldAccess.ProbeOnce();
                // Both branches pass, so this line only reports which field-access path is in use.
                if (FieldAccess.EmitAvailable) Ok("Reflection.Emit available; using generated field setters");
                else Ok("Reflection.Emit not available on this runtime (" + FieldAccess.ProbeError + "); using reflection field access");

                // projectile batching
                ProjectileSampler.EnsureInit();
                if (ProjectileSampler.Ready) Ok("arrow batching: " + ProjectileSampler.Status);
                else Bad("arrow batching off: " + ProjectileSampler.Status + " (the game's own projectile update runs)");

                // settings
                Ok(Cfg.All.Count + " settings in " + Cfg.Sections.Count + " sections; " +
                   Cfg.CountChangedFromDefault() + " changed from default");

                // A disabled no-teleport setting counts as a failure, even though the message
                // calls it a choice.
                if (!C.NoTeleport) Bad("EnforceNoTeleport is OFF: the game's warps are allowed (your choice in the config)");
                else Ok("no-teleport enforcement ON");
            }
            catch (Exception e)
            {
                // A throw ends the remaining checks and adds one failure, but the summary and log
                // below still run.
                Bad("self audit threw " + e.GetType().Name + ": " + e.Message);
            }

            Summary = _ok + " passed, " + _bad + " failed";
            var text = "Self audit: " + Summary + "\n" + _sb;
            // The whole report goes out at Info level when nothing failed, and at Warn level
            // otherwise.
            if (_bad == 0) Log.Info(text); else Log.Warn(text);
        }
    }
}
