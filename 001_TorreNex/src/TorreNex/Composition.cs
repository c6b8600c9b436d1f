/*
 * Builds the list of enemy squads for one invasion wave. BuildForce picks the regular tier counts
 * in one of three ways: VanillaCounts' fixed formulas, a threat budget from ThreatBudget spent by
 * SpendBudget's weighted random draws, or a hybrid where vanilla counts are topped up from the
 * budget. In the non-vanilla modes the counts are then capped and floored, and AddTier turns them
 * into squads through GlobalCharacters. Scripted appended squads, final-wave filler, bosses and
 * escorts are added after that. The counts and budget are recorded in a ForceTally that each call
 * stores in the static LastTally, replacing the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorreNex
{
    /// <summary>
    /// Squad counts and threat budget of one composed wave.
    /// </summary>
    public struct ForceTally
    {
        /// <summary>
        /// Requested counts per tier. Appended squads, final-wave filler and boss escorts all go
        /// into Scripted. Only picked bosses go into Boss.
        /// </summary>
        public int Basic, Advanced, Elite, Siege, Boss, Scripted;
        /// <summary>
        /// Both stay 0 in Vanilla mode, because BuildForce only sets them from ThreatBudget and
        /// SpendBudget.
        /// </summary>
        public float BudgetTotal, BudgetSpent;

        /// <summary>
        /// Covers only the four budgeted tiers, so Total minus Regular is everything added outside
        /// the tier counts.
        /// </summary>
        public int Regular { get { return Basic + Advanced + Elite + Siege; } }
        public int Total { get { return Regular + Boss + Scripted; } }

        public override string ToString()
        {
            return "basic=" + Basic + " adv=" + Advanced + " elite=" + Elite + " siege=" + Siege + " boss=" + Boss + " scripted=" + Scripted +
                   " (total " + Total + ") budget " + BudgetSpent.ToString("0.0") + "/" + BudgetTotal.ToString("0.0");
        }
    }

    public static class Composition
    {
        /// <summary>
        /// BuildForce writes this on both exits, including the early return with an empty tally
        /// when characters are unavailable.
        /// </summary>
        public static ForceTally LastTally;

        // ------------------------------------------------------------------
        // VANILLA COUNTS
        // ------------------------------------------------------------------
        public static void VanillaCounts(int wave, DifficultyLevel difficulty, bool bossWave, int stage,
            out int basic, out int advanced, out int elite, out int siege)
        {
            // This scale only affects the basic count. Hard and Brutal keep 1.
            float diffScale = 1f;
            if (difficulty == DifficultyLevel.Medium) diffScale = 0.7f;
            if (difficulty == DifficultyLevel.Easy) diffScale = 0.4f;

            float sizeDiv = 1.5f;
            if (difficulty == DifficultyLevel.Hard || difficulty == DifficultyLevel.Brutal) sizeDiv = 1.25f;

            // Example, wave 10 on Hard: 10 / 1.25 = 8, so basic = 2 + 8 = 10.
            basic = Mathf.Clamp(2 + Mathf.FloorToInt((wave / sizeDiv) * diffScale), 2, int.MaxValue);
            advanced = Mathf.Clamp(1 + Mathf.FloorToInt(wave / 2), 0, int.MaxValue);
            elite = Mathf.Clamp(Mathf.FloorToInt(wave / 5), 0, int.MaxValue);

            siege = 0;
            if (difficulty == DifficultyLevel.Brutal)
            {
                // Brutal ignores bossWave. Wave 14 gives floor(14/3) = 4, and wave 15 is forced to
                // the cap of 6.
                siege = Mathf.Clamp(Mathf.FloorToInt(wave / 3f), 0, 6);
                if (wave == 15) siege = 6;
            }
            else if (bossWave)
            {
                // On other difficulties, siege only appears on boss waves and grows with stage.
                // Stage 1 gives none.
                siege = Mathf.Clamp(stage - 1, 0, 6);
            }

            if (difficulty == DifficultyLevel.Medium) siege -= 1;
            if (difficulty == DifficultyLevel.Easy) siege -= 2;

            // Raise the share of advanced squads, then elites.
            float advancedPercent = Mathf.Clamp((wave * 16f) / 100f, 0f, 0.8f);
            // This is zero through wave 8 and reaches the 0.6 cap from wave 13, since (13-8)*13 =
            // 65%.
            float elitePercent = Mathf.Clamp(((wave - 8) * 13f) / 100f, 0f, 0.6f);
            if (difficulty == DifficultyLevel.Medium) elitePercent *= 0.7f;
            if (difficulty == DifficultyLevel.Easy) elitePercent *= 0.5f;

            // Continuing wave 10 on Hard: advancedPercent is 0.8, so floor(10*0.8) = 8 basics move
            // over. That leaves basic 2 and advanced 6 + 8 = 14.
            int addToAdv = Mathf.FloorToInt(basic * advancedPercent);
            basic -= addToAdv;
            advanced += addToAdv;

            // This rounds up, unlike the floor above, so any positive elitePercent promotes at
            // least one advanced squad. For wave 10: ceil(14*0.26) = 4, giving advanced 10 and
            // elite 2 + 4 = 6.
            int addToElite = Mathf.CeilToInt(advanced * elitePercent);
            advanced -= addToElite;
            elite += addToElite;

            // Wave 2 gets an extra basic on Hard, an extra advanced on Brutal.
            if (wave == 2 && difficulty == DifficultyLevel.Hard) basic += 1;
            if (wave == 2 && difficulty == DifficultyLevel.Brutal) advanced += 1;

            // Difficulty offsets on the first wave.
            if (wave == 1)
            {
                if (difficulty == DifficultyLevel.Easy) advanced -= 1;
                if (difficulty == DifficultyLevel.Medium) basic -= 1;
            }

            // The first-wave offsets and the siege subtractions above can leave negatives, so
            // every count is clamped to zero here.
            if (basic < 0) basic = 0;
            if (advanced < 0) advanced = 0;
            if (elite < 0) elite = 0;
            if (siege < 0) siege = 0;
        }

        // ------------------------------------------------------------------
        // THREAT BUDGET MODEL
        // ------------------------------------------------------------------
        public static float DifficultyBudgetMultiplier(DifficultyLevel d)
        {
            // Any level besides Easy, Medium and Brutal falls through to the Hard multiplier.
            switch (d)
            {
                case DifficultyLevel.Easy: return C.BudgetMultEasy.Value;
                case DifficultyLevel.Medium: return C.BudgetMultMedium.Value;
                case DifficultyLevel.Brutal: return C.BudgetMultBrutal.Value;
                default: return C.BudgetMultHard.Value;
            }
        }

        public static float ThreatBudget(int wave, DifficultyLevel difficulty, bool endless, float directorScalar)
        {
            // Wave 1 or lower maps to w = 0, so with a positive exponent the wave-driven part is
            // zero and the budget is just the base before multipliers.
            float w = Mathf.Max(0f, wave - 1f);
            float raw = C.BudgetPerWave.Value * Mathf.Pow(w, C.BudgetExponent.Value);
            if (endless)
            {
                // Endless growth multiplies only the wave-driven part, not BudgetBase. The 0.01
                // floor keeps it from zeroing or negating that part.
                raw *= Mathf.Max(0.01f, C.EndlessBudgetGrowth.Value);
            }

            float budget = C.BudgetBase.Value + raw;
            budget *= DifficultyBudgetMultiplier(difficulty);

            // The scalar (AdaptiveDirector.BudgetScalar) already gates the director and carries
            // the cross-mod factor. The floor of 0.05 keeps a very low scalar from zeroing the wave.
            budget *= Mathf.Max(0.05f, directorScalar);
            // The final clamp keeps a negative base or multiplier from producing a negative
            // budget.
            return Mathf.Max(0f, budget);
        }

        // ------------------------------------------------------------------
        // TIER WEIGHTS / COSTS / UNLOCKS
        // ------------------------------------------------------------------
        private static float TierWeight(SquadTier tier, int wave)
        {
            // At least 1 to avoid dividing by zero. With ramp 10, wave 6 gives t = 0.5, halfway
            // between the start and end weights, and wave 11 onward sits at the end weight.
            int ramp = Mathf.Max(1, C.WeightRampWaves.Value);
            float t = Mathf.Clamp01((wave - 1f) / ramp);
            switch (tier)
            {
                case SquadTier.Basic: return Mathf.Lerp(C.WeightBasicStart.Value, C.WeightBasicEnd.Value, t);
                case SquadTier.Advanced: return Mathf.Lerp(C.WeightAdvancedStart.Value, C.WeightAdvancedEnd.Value, t);
                case SquadTier.Elite: return Mathf.Lerp(C.WeightEliteStart.Value, C.WeightEliteEnd.Value, t);
                case SquadTier.Siege: return Mathf.Lerp(C.WeightSiegeStart.Value, C.WeightSiegeEnd.Value, t);
                default: return 0f;
            }
        }

        private static float TierCost(SquadTier tier)
        {
            switch (tier)
            {
                // The 0.01 floor ensures every pick lowers the remaining budget, even when a cost
                // is set to zero or below.
                case SquadTier.Basic: return Mathf.Max(0.01f, C.CostBasic.Value);
                case SquadTier.Advanced: return Mathf.Max(0.01f, C.CostAdvanced.Value);
                case SquadTier.Elite: return Mathf.Max(0.01f, C.CostElite.Value);
                case SquadTier.Siege: return Mathf.Max(0.01f, C.CostSiege.Value);
                default: return 1f;
            }
        }

        private static int TierUnlock(SquadTier tier)
        {
            switch (tier)
            {
                case SquadTier.Advanced: return C.UnlockAdvanced.Value;
                case SquadTier.Elite: return C.UnlockElite.Value;
                case SquadTier.Siege: return C.UnlockSiege.Value;
                // Basic, and any tier without its own setting, is available from wave 1.
                default: return 1;
            }
        }

        private static int TierCap(SquadTier tier)
        {
            switch (tier)
            {
                case SquadTier.Elite: return C.MaxElitePerWave.Value;
                case SquadTier.Siege: return C.MaxSiegePerWave.Value;
                // Basic and Advanced have no per-tier cap. Only the total ceiling in SpendBudget
                // and BuildForce limits them.
                default: return int.MaxValue;
            }
        }

        /// <summary>
        /// Randomly spends <paramref name="budget"/> on unlocked tiers, respecting per-tier caps, the
        /// total squad ceiling (counting <paramref name="alreadyCommitted"/> placeholder squads), and
        /// the siege-only-on-boss-waves rule. Never returns more total than <c>MaxSquadsPerWave -
        /// alreadyCommitted</c>.
        /// </summary>
        public static void SpendBudget(float budget, int wave, bool bossWave, int alreadyCommitted,
            out int basic, out int advanced, out int elite, out int siege, out float spent)
        {
            basic = advanced = elite = siege = 0;
            spent = 0f;

            SquadTier[] tiers = { SquadTier.Basic, SquadTier.Advanced, SquadTier.Elite, SquadTier.Siege };
            int[] counts = new int[4];
            int maxTotal = Mathf.Max(1, C.MaxSquadsPerWave.Value);
            // Starting at alreadyCommitted makes placeholder squads use up part of the ceiling. If
            // they already reach maxTotal, the loop never runs and every count stays 0.
            int total = alreadyCommitted;
            float remaining = budget;

            var weights = new float[4];
            while (total < maxTotal)
            {
                // Weighted draw over still-affordable, unlocked, non-capped tiers.
                float sum = 0f;
                // Eligibility is rebuilt on every draw, because remaining and counts change after
                // each pick. A tier drops out once it is capped or costs more than what is left.
                for (int t = 0; t < 4; t++)
                {
                    SquadTier tier = tiers[t];
                    weights[t] = 0f;
                    if (wave < TierUnlock(tier)) continue;
                    if (counts[t] >= TierCap(tier)) continue;
                    if (tier == SquadTier.Siege && C.SiegeOnlyOnBossWaves.Value && !bossWave) continue;
                    float cost = TierCost(tier);
                    if (cost > remaining) continue;

                    float w = TierWeight(tier, wave);
                    if (w <= 0f) continue;
                    weights[t] = w;
                    sum += w;
                }

                // The loop therefore ends when no eligible tier remains or the squad ceiling is
                // reached.
                if (sum <= 0f) break;   // nothing affordable left

                // The float Random.Range can return sum itself, which the <= test below still
                // assigns to the last weighted tier. Example: with weights 2 and 1, a roll of 2.5
                // passes accum 2 and lands on Advanced at accum 3.
                float roll = Random.Range(0f, sum);
                int pick = -1;
                float accum = 0f;
                for (int t = 0; t < 4; t++)
                {
                    if (weights[t] <= 0f) continue;
                    accum += weights[t];
                    if (roll <= accum) { pick = t; break; }
                }
                if (pick < 0) break;

                counts[pick]++;
                total++;
                float c = TierCost(tiers[pick]);
                // This cannot go negative, because only tiers with cost <= remaining were
                // eligible.
                remaining -= c;
                spent += c;
            }

            basic = counts[0];
            advanced = counts[1];
            elite = counts[2];
            siege = counts[3];
        }

        // ------------------------------------------------------------------
        // THE FORCE BUILDER
        // ------------------------------------------------------------------
        public static List<Squad> BuildForce(int wave, DifficultyLevel difficulty, bool endless, bool bossWave, int stage,
            float directorScalar, InvasionManager im)
        {
            var forces = new List<Squad>();
            var tally = new ForceTally();
            GlobalCharacters chars = Global.instance != null ? Global.instance.characters : null;
            if (chars == null)
            {
                // Returns an empty list with a zeroed tally. No squads, bosses or scripted forces
                // are added.
                Log.Warn("GlobalCharacters unavailable; cannot compose wave " + wave + ".");
                LastTally = tally;
                return forces;
            }

            int basic = 0, adv = 0, elite = 0, siege = 0;
            float totalBudget = 0f, spentBudget = 0f;

            CompositionMode mode = C.Composition.Value;

            if (mode == CompositionMode.Vanilla)
            {
                VanillaCounts(wave, difficulty, bossWave, stage, out basic, out adv, out elite, out siege);
            }
            else if (mode == CompositionMode.BudgetCurve)
            {
                totalBudget = ThreatBudget(wave, difficulty, endless, directorScalar);
                SpendBudget(totalBudget, wave, bossWave, 0, out basic, out adv, out elite, out siege, out spentBudget);
            }
            else // Hybrid
            {
                VanillaCounts(wave, difficulty, bossWave, stage, out basic, out adv, out elite, out siege);
                // The vanilla squads are passed as already committed, so the top-up shares one
                // MaxSquadsPerWave ceiling with them.
                int committed = basic + adv + elite + siege;
                float budget = ThreatBudget(wave, difficulty, endless, directorScalar);
                // Every committed squad is priced at Basic cost, whatever its tier. Example: 12
                // committed squads at cost 1 against a budget of 20 leave a top-up of 8.
                float committedCost = committed * TierCost(SquadTier.Basic);
                float topUp = Mathf.Max(0f, budget - committedCost);
                // The tally shows the full budget as its total but only the top-up as spent.
                totalBudget = budget;
                int topUpBasic, topUpAdv, topUpElite, topUpSiege;
                SpendBudget(topUp, wave, bossWave, committed, out topUpBasic, out topUpAdv, out topUpElite, out topUpSiege, out spentBudget);
                basic += topUpBasic; adv += topUpAdv; elite += topUpElite; siege += topUpSiege;
            }

            // Hard guards for non-vanilla modes.
            if (mode != CompositionMode.Vanilla)
            {
                // Vanilla mode skips this whole block, so its counts are not held to these caps,
                // the floor or the ceiling.
                elite = Mathf.Min(elite, Mathf.Max(0, C.MaxElitePerWave.Value));
                siege = Mathf.Min(siege, Mathf.Max(0, C.MaxSiegePerWave.Value));
                // In Hybrid this also zeroes siege that VanillaCounts gave to a non-boss wave.
                if (C.SiegeOnlyOnBossWaves.Value && !bossWave) siege = 0;

                // Floor: at least one squad so a wave is never empty.
                int floor = Mathf.Max(1, C.MinSquadsPerWave.Value);
                int total = basic + adv + elite + siege;
                // Padding always adds basic squads.
                while (total < floor) { basic += 1; total += 1; }

                // Ceiling: never exceed MaxSquadsPerWave with the regular force. Trim
                // cheapest-first so the cap removes the least powerful units.
                int cap = Mathf.Max(1, C.MaxSquadsPerWave.Value);
                // The floor is applied before the ceiling, so the ceiling wins when the two
                // conflict. With a minimum of 5 and a maximum of 3, the wave is padded to 5 and
                // then trimmed back to 3.
                while (total > cap)
                {
                    if (basic > 0) basic -= 1;
                    else if (adv > 0) adv -= 1;
                    else if (elite > 0) elite -= 1;
                    else if (siege > 0) siege -= 1;
                    else break;
                    total -= 1;
                }
            }

            // The tally records requested counts. AddTier skips null squads, so the list can end
            // up shorter than these numbers.
            tally.Basic = basic; tally.Advanced = adv; tally.Elite = elite; tally.Siege = siege;
            tally.BudgetTotal = totalBudget; tally.BudgetSpent = spentBudget;

            AddTier(forces, chars, SquadTier.Basic, basic);
            AddTier(forces, chars, SquadTier.Advanced, adv);
            AddTier(forces, chars, SquadTier.Elite, elite);
            AddTier(forces, chars, SquadTier.Siege, siege);

            // ---- Scripted / appended forces ---------------------------------
            if (C.AppendForcesEnabled.Value && im != null && im.appendForces != null)
            {
                // Appended squads are matched to the exact wave number and bypass the caps, the
                // floor and the ceiling.
                for (int ai = 0; ai < im.appendForces.Count; ai++)
                {
                    var append = im.appendForces[ai];
                    if (append == null || append.wave != wave || append.squads == null) continue;
                    for (int si = 0; si < append.squads.Count; si++)
                    {
                        if (append.squads[si] == null) continue;
                        forces.Add(append.squads[si]);
                        tally.Scripted++;
                    }
                }
            }

            if (im != null && im.LastWaveAppendSquad != null && wave == FinalWave(im))
            {
                // Final wave filler: extra copies of the last-wave squad, scaled by difficulty.
                int extra = 3;
                if (difficulty == DifficultyLevel.Medium) extra = 2;
                if (difficulty == DifficultyLevel.Easy) extra = 1;
                if (difficulty == DifficultyLevel.Brutal) extra = 4;
                // Mathf.RoundToInt rounds halves to the even number, so Hard's 3 at a multiplier
                // of 1.5 gives 4.5, which becomes 4. A multiplier of 0 or below adds none. Every
                // copy is the same squad reference.
                extra = Mathf.RoundToInt(extra * Mathf.Max(0f, C.LastWaveAppendMult.Value));
                for (int i = 0; i < extra; i++)
                {
                    forces.Add(im.LastWaveAppendSquad);
                    tally.Scripted++;
                }
            }

            if (bossWave)
            {
                // With boss rules off, exactly one boss is attempted. A null pick is skipped, so
                // Boss can end up lower than this count.
                int bosses = C.MasterEnable.Value && C.EnableBossRules.Value ? Mathf.Max(1, C.BossesPerBossWave.Value) : 1;
                for (int i = 0; i < bosses; i++)
                {
                    // The index lets PickBoss return the current boss for the first slot and draw
                    // the rest from the pool.
                    Squad b = PickBoss(im, chars, i);
                    if (b == null) continue;
                    forces.Add(b);
                    tally.Boss++;
                }

                int escorts = C.MasterEnable.Value && C.EnableBossRules.Value ? Mathf.Max(0, C.BossEscortCount.Value) : 0;
                if (escorts > 0)
                {
                    // Give the boss a small escort of ordinary squads.
                    SquadTier escortTier = wave >= TierUnlock(SquadTier.Advanced) ? SquadTier.Advanced : SquadTier.Basic;
                    for (int i = 0; i < escorts; i++)
                    {
                        Squad s = chars.GetSquadOfTier(escortTier);
                        if (s != null) { forces.Add(s); tally.Scripted++; }
                    }
                }
            }

            // Drop any nulls that slipped in.
            forces.RemoveAll(delegate(Squad s) { return s == null; });

            // Stored only after all appends, so LastTally includes Scripted and Boss counts.
            LastTally = tally;
            if (C.DiagLogComposition.Value)
                Log.Info("Wave " + wave + " [" + difficulty + (endless ? "/endless" : "") + (bossWave ? "/BOSS" : "") + "] composed: " + tally + " director x" + directorScalar.ToString("0.00"));
            return forces;
        }

        /// <summary>
        /// A count of zero or below adds nothing.
        /// </summary>
        private static void AddTier(List<Squad> into, GlobalCharacters chars, SquadTier tier, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Squad s = chars.GetSquadOfTier(tier);
                if (s != null) into.Add(s);
            }
        }

        /// <summary>The wave whose bosses + last-wave filler we treat as the "end" wave(s).</summary>
        public static int FinalWave(InvasionManager im)
        {
            // With pacing on, the override is floored at 1. Otherwise the manager's endWave is
            // used, or 15 when there is no manager.
            if (C.MasterEnable.Value && C.EnablePacing.Value) return Mathf.Max(1, C.EndWaveOverride.Value);
            return im != null ? im.endWave : 15;
        }

        private static Squad PickBoss(InvasionManager im, GlobalCharacters chars, int index)
        {
            if (im == null || chars == null) return null;
            // The first boss slot reuses the wave's current boss when one is set, without
            // consulting the pool.
            if (index == 0 && im.currentBoss != null) return im.currentBoss;

            var pool = new List<Squad>();
            // The pool is a fresh list, so removing nulls here does not change bossSquadPrefabs.
            if (chars.bossSquadPrefabs != null) pool.AddRange(chars.bossSquadPrefabs);
            pool.RemoveAll(delegate(Squad s) { return s == null; });
            if (pool.Count == 0) return null;

            // Without repeats, used bosses and the primary boss are excluded. If that leaves
            // nothing, the full pool is used again, so a repeat is returned rather than null.
            // Picks made here are not added to usedBosses, so extra bosses in one wave can match
            // each other.
            if (!C.AllowBossRepeat.Value)
            {
                var fresh = new List<Squad>(pool);
                if (im.usedBosses != null) fresh.RemoveAll(delegate(Squad s) { return im.usedBosses.Contains(s); });
                // Keep the already-chosen primary boss out of the extra boss picks.
                if (index > 0 && im.currentBoss != null) fresh.RemoveAll(delegate(Squad s) { return s == im.currentBoss; });
                if (fresh.Count > 0) pool = fresh;
            }
            // The integer Random.Range excludes its upper bound, so the index always falls within
            // the pool.
            return pool[Random.Range(0, pool.Count)];
        }
    }
}
