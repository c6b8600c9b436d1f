/*
 * Shared constants plus single-point reads and writes of game state for the economy: the coroutine
 * tag, the resource slot count and index lists, display names, the EconomyLive gate, wave and
 * difficulty reads, stockpile and treasury access, and two maths helpers. Each game read checks
 * its manager for null and returns a neutral value (false, 0 or Medium) rather than throwing, so
 * the coroutines calling it need no null checks of their own.
 */
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public static class Rt
    {
        // ---------------------------------------------------------------- identity

        public const string CoTag = "ULE";
        /// <summary>
        /// The size of Econ.Slots, which is indexed by the integer value of ResourceType; Econ.Get
        /// returns null for any index outside 0..13.
        /// </summary>
        public const int ResourceSlots = 14;

        /// <summary>Every ResourceType member this mod understands, in index order.</summary>
        public static readonly ResourceType[] AllResources =
        {
            ResourceType.gold,
            ResourceType.wood,
            ResourceType.stone,
            ResourceType.iron,
            ResourceType.food,
            ResourceType.grain,
            ResourceType.flour,
            ResourceType.skins,
            ResourceType.hops,
            ResourceType.ale,
            ResourceType.weapons,
            ResourceType.lightArmour,
            ResourceType.heavyArmour,
        };

        /// <summary>Everything except gold and none. Gold is money, the rest are stock.</summary>
        public static readonly ResourceType[] Commodities =
        {
            ResourceType.wood,
            ResourceType.stone,
            ResourceType.iron,
            ResourceType.food,
            ResourceType.grain,
            ResourceType.flour,
            ResourceType.skins,
            ResourceType.hops,
            ResourceType.ale,
            ResourceType.weapons,
            ResourceType.lightArmour,
            ResourceType.heavyArmour,
        };

        /// <summary>
        /// Display names for the listed members; any other value reads as "None".
        /// </summary>
        public static string Name(ResourceType t)
        {
            switch (t)
            {
                case ResourceType.gold: return "Gold";
                case ResourceType.wood: return "Wood";
                case ResourceType.stone: return "Stone";
                case ResourceType.iron: return "Iron";
                case ResourceType.food: return "Food";
                case ResourceType.grain: return "Grain";
                case ResourceType.flour: return "Flour";
                case ResourceType.skins: return "Skins";
                case ResourceType.hops: return "Hops";
                case ResourceType.ale: return "Ale";
                case ResourceType.weapons: return "Weapons";
                case ResourceType.lightArmour: return "Light Armour";
                case ResourceType.heavyArmour: return "Heavy Armour";
                default: return "None";
            }
        }

        // ---------------------------------------------------------------- game state (one rule per read)

        public static bool AttackInProgress
        {
            get
            {
                InvasionManager im = InvasionManager.instance;
                return im != null && im.attackInProgress;
            }
        }

        /// <summary>
        /// The single gate for the whole simulation. A town is economically alive when a world is loaded,
        /// the game is not stopped or in battle tester mode, and the town and entity managers exist.
        /// </summary>
        public static bool EconomyLive
        {
            get
            {
                GameManager gm = GameManager.instance;
                // A world that is loaded but stopped, or running in battle tester mode, counts as
                // not live, so every gated loop idles.
                if (gm == null || !gm.gameInProgress || gm.gameStopped || gm.battleTesterMode)
                {
                    return false;
                }

                // The stockpile must exist, since Stock, AddStock and AddGold all go through
                // TownManager.resources.
                if (TownManager.instance == null || TownManager.instance.resources == null)
                {
                    return false;
                }

                if (EntityManager.instance == null)
                {
                    return false;
                }

                return true;
            }
        }

        public static int CurrentWave
        {
            get
            {
                InvasionManager im = InvasionManager.instance;
                return im != null ? im.currentWave : 0;
            }
        }

        public static bool EndlessMode
        {
            get
            {
                InvasionManager im = InvasionManager.instance;
                return im != null && im.endlessMode;
            }
        }

        public static DifficultyLevel Difficulty
        {
            get
            {
                InvasionManager im = InvasionManager.instance;
                // Medium is the default when there is no invasion manager, so DifficultyMultiplier
                // then uses the Medium setting.
                return im != null ? im.difficulty : DifficultyLevel.Medium;
            }
        }

        // ---------------------------------------------------------------- stockpile access

        public static int Stock(ResourceType t)
        {
            TownManager tm = TownManager.instance;
            if (tm == null || tm.resources == null)
            {
                // Returns zero when there is no town, so stock ratios computed from it read as
                // empty.
                return 0;
            }

            return tm.resources.GetResourceAmount(t);
        }

        public static void AddStock(ResourceType t, int amount)
        {
            // Zero is a no-op and returns before any manager lookup.
            if (amount == 0)
            {
                return;
            }

            TownManager tm = TownManager.instance;
            if (tm == null || tm.resources == null)
            {
                return;
            }

            if (amount < 0)
            {
                // Withdrawals are capped at what is held, so stock never goes below zero. Example:
                // with 5 held, a request for -8 removes 5; with 0 held, the method returns without
                // touching the stockpile.
                int have = tm.resources.GetResourceAmount(t);
                if (have + amount < 0)
                {
                    amount = -have;
                }
                if (amount == 0)
                {
                    return;
                }
            }

            tm.resources.AddResource(t, amount);
        }

        /// <summary>Hard gold control. Writes the treasury directly, clamped to a floor and a ceiling.</summary>
        public static void AddGold(float amount)
        {
            // When no town is loaded the change is dropped, not deferred.
            TownManager tm = TownManager.instance;
            if (tm == null || tm.resources == null)
            {
                return;
            }

            // Writes the gold field directly rather than through AddResource, and may go negative
            // down to GoldFloor and up to GoldCeiling. Example: 100 gold, floor -500 and -800 leaves -500.
            tm.resources.gold = Mathf.Clamp(tm.resources.gold + amount, C.GoldFloor.Value, C.GoldCeiling.Value);
        }

        public static float Gold
        {
            get
            {
                TownManager tm = TownManager.instance;
                // Returns zero when there is no town, so a MinGoldCondition with a minimum of 0 or
                // less still passes.
                return tm != null && tm.resources != null ? tm.resources.gold : 0f;
            }
        }

        // ---------------------------------------------------------------- maths

        public static float Clamp01(float v)
        {
            // NaN fails both tests and is returned unchanged.
            if (v < 0f) return 0f;
            if (v > 1f) return 1f;
            return v;
        }

        /// <summary>
        /// Frame-rate independent smoothing toward a target, expressed as a half life.
        /// </summary>
        public static float Ema(float current, float target, float halfLifeSeconds, float dt)
        {
            // A non-positive half-life or dt snaps straight to the target.
            if (halfLifeSeconds <= 0f || dt <= 0f)
            {
                return target;
            }

            // The fraction of the gap closed in dt. Example: a dt equal to the half-life gives
            // 0.5, so 10 toward 20 becomes 15, and twice the half-life gives 0.75 and 17.5; two
            // steps of one half-life each land on the same 17.5.
            float blend = 1f - Mathf.Pow(0.5f, dt / halfLifeSeconds);
            return current + ((target - current) * blend);
        }
    }
}
