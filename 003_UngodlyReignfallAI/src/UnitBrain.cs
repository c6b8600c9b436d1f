using System;
using HarmonyLib;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Troop target and style selection.
    /// </summary>
    public static class UnitBrain
    {
        /// <summary>The game's own target gatherer and ranged-retarget code.</summary>
        private static readonly Action<CharacterAI> UpdateAvailableTargets =
            AccessTools.MethodDelegate<Action<CharacterAI>>(AccessTools.Method(typeof(CharacterAI), "UpdateAvailableTargets"));
        /// <summary>
        /// Bound once when the class is first used; the start-up check lists the same member names.
        /// </summary>
        private static readonly Action<CharacterAI> CheckRangedTarget =
            AccessTools.MethodDelegate<Action<CharacterAI>>(AccessTools.Method(typeof(CharacterAI), "CheckRangedTarget"));
        /// <summary>
        /// Public so RangedScheduler can fire a due shot through the game's own ranged attack.
        /// </summary>
        public static readonly Action<CharacterAI> RangedAttack =
            AccessTools.MethodDelegate<Action<CharacterAI>>(AccessTools.Method(typeof(CharacterAI), "RangedAttack"));

        #region considerations

        /// <summary>Scratch context. The game is single threaded and the pick never re-enters itself.</summary>
        private static readonly TargetCtx _ctx = new TargetCtx();

        /// <summary>Each consideration's weight becomes the exponent of its curve, above a floor.</summary>
        private static ResponseCurve Weighted(float weight, float floor) =>
            new ResponseCurve(CurveType.Polynomial, 1f - floor, Mathf.Max(0f, weight), 0f, floor);

        /// <summary>
        /// Rebuilt on every pick so edited settings apply at once. Weighted gives y = (1 - floor) *
        /// x^weight + floor, so each factor stays within [floor, 1] and one poor factor never
        /// zeroes a target. Closeness with weight 2 at x = 0.5: 0.9 * 0.25 + 0.1 = 0.325.
        /// </summary>
        private static void RefreshCurves()
        {
            // A weight of 0 makes x^0 = 1, so that factor always scores 1 and drops out of the
            // product.
            Close.Curve = Weighted(C.W_Distance.Value, 0.10f);
            Wounded.Curve = Weighted(C.W_Wounded.Value, 0.35f);
            Threat.Curve = Weighted(C.W_Threat.Value, 0.50f);
            Crowd.Curve = Weighted(C.W_Crowding.Value, 0.20f);
            Matchup.Curve = Weighted(C.W_Matchup.Value, 0.60f);
            PlayerFocus.Curve = Weighted(C.PlayerPriority.Value, 0.70f);
        }

        /// <summary>Closer targets score higher.</summary>
        private static readonly Consideration<TargetCtx> Close = new Consideration<TargetCtx>(
            "closeness",
            c => 1f - Mathf.Clamp01(c.Dist / 20f),
            0f, 1f, ResponseCurve.Identity);
        /// <summary>
        /// Full health gives 0 and half health 0.5; the clamp keeps odd health values inside [0,1].
        /// </summary>
        private static readonly Consideration<TargetCtx> Wounded = new Consideration<TargetCtx>(
            "wounded",
            c => 1f - Mathf.Clamp01(c.Target.stats.healthPercentage),
            0f, 1f, ResponseCurve.Identity);
        /// <summary>The target that is currently fighting this troop.</summary>
        private static readonly Consideration<TargetCtx> Threat = new Consideration<TargetCtx>(
            "threat",
            c => c.Target.target == c.Self ? 1f : 0f,
            0f, 1f, ResponseCurve.Identity);
        /// <summary>Less crowded targets score higher.</summary>
        private static readonly Consideration<TargetCtx> Crowd = new Consideration<TargetCtx>(
            "uncrowded",
            c => 1f - Mathf.Clamp01(c.Attackers / 6f),
            0f, 1f, ResponseCurve.Identity);
        /// <summary>
        /// Scores 1 when self.stats.HasBonus(target) holds, otherwise 0, which the 0.60 floor lifts
        /// to 0.60.
        /// </summary>
        private static readonly Consideration<TargetCtx> Matchup = new Consideration<TargetCtx>(
            "matchup",
            c => c.Self.stats.HasBonus(c.Target) ? 1f : 0f,
            0f, 1f, ResponseCurve.Identity);
        /// <summary>The game's isPlayer flag.</summary>
        private static readonly Consideration<TargetCtx> PlayerFocus = new Consideration<TargetCtx>(
            "player",
            c => c.Target.isPlayer ? 1f : 0f,
            0f, 1f, ResponseCurve.Identity);

        /// <summary>
        /// Six considerations and weight 1, so the compensation factor is 1 - 1/6 and the score
        /// never exceeds 1 before the per-target weight.
        /// </summary>
        private static readonly Decision<TargetCtx> Attack = new Decision<TargetCtx>(
            "attack", 0, 1f, Close, Wounded, Threat, Crowd, Matchup, PlayerFocus);

        #endregion

        /// <summary>
        /// Utility target selection.
        ///
        /// The score for each candidate combines response curves in [0,1] with the configured
        /// compensation method. Dividing the best score so far by a candidate's weight yields a
        /// break-even threshold, and any candidate that cannot beat a threshold is skipped by the bail-out.
        /// </summary>
        public static Character PickMeleeTarget(CharacterAI ai, Character self)
        {
            // These refresh the attacker and target lists the loop reads, and they run even when
            // the current target is kept below.
            ai.UpdateAttackers();
            UpdateAvailableTargets(ai);
            CheckRangedTarget(ai);

            // Make sure a resolved target is not thrown away before we even get a score.
            if (ai.target != null && self.status.isAttacking)
            {
                return ai.target;
            }

            RefreshCurves();

            var method = C.Compensation.Value;
            var jitter = C.TargetJitter.Value;
            var momentum = C.TargetMomentum.Value;
            // CaptainPenalty 0.3 scales a captain's weight by 0.7; at 1 or above the weight
            // reaches 0 or less and captains are skipped.
            var captainPenalty = 1f - C.CaptainPenalty.Value;

            Character best = null;
            // A candidate must score above 0 to be picked, so when every score is 0 the result is
            // null.
            var bestScore = 0f;

            var targets = ai.availableTargets;
            // The context is shared static scratch; Self is set once here and cleared after the
            // loop.
            _ctx.Self = self;
            for (var index = 0; index < targets.Count; index++)
            {
                var target = targets[index];
                if (target == null || !target.canBeTargeted)
                {
                    continue;
                }

                _ctx.Target = target;
                _ctx.Dist = self.DistanceFromCharacter(target);
                // Counts the target's other living attackers, leaving this troop out so its own
                // engagement does not make the target look crowded.
                var attackers = 0;
                if (target.charAI != null)
                {
                    var others = target.charAI.attackers;
                    for (var j = 0; j < others.Count; j++)
                    {
                        if (others[j] != null && others[j] != self && others[j].status.isAlive)
                        {
                            attackers++;
                        }
                    }
                }
                _ctx.Attackers = attackers;

                // Per target weight.
                var weight = 1f + (jitter > 0f ? UnityEngine.Random.Range(-jitter, jitter) : 0f);
                if (target.traits.isCaptain)
                {
                    weight *= captainPenalty;
                }
                if (target == ai.target)
                {
                    // Momentum above 1 favours keeping the current target, below 1 favours
                    // switching.
                    weight *= momentum;
                }
                // Also keeps the threshold division below from dividing by zero.
                if (weight <= 0f)
                {
                    continue;
                }

                // Break even threshold. The decision is only kept if it beats this score.
                var needed = bestScore / weight;
                // Attack has weight 1, so Score returns the raw product or 0 on bail-out. With
                // bestScore 0.4 and weight 0.8, needed is 0.5, and a raw 0.5 times 0.8 only ties
                // 0.4, which the strict comparison rejects.
                var score = Attack.Score(_ctx, needed, method) * weight;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = target;
                }
            }

            // Cleared so the static context holds no characters between picks.
            _ctx.Self = null;
            _ctx.Target = null;
            if (best != null)
            {
                Telemetry.TargetPicks++;
            }
            return best;
        }

        /// <summary>
        /// Replaces the game's constant 50/50 strafe with a decision. Returns false when the
        /// game's own code should run instead.
        /// </summary>
        public static bool DecideCombatMove(CharacterAI ai, Character self, StrafeStyle style)
        {
            if (style == StrafeStyle.Vanilla)
            {
                return false;
            }

            var backstep = C.BackstepChance.Value;
            var target = ai.target;
            // Sentinel distance: with no target neither the close-range backstep nor the press
            // check can match.
            var dist = 999f;
            if (target != null)
            {
                dist = self.DistanceFromCharacter(target);
                var queued = ai.queuedAttack;
                // Within 2 units, or inside the queued attack's range, the close backstep chance
                // applies.
                if (dist <= 2f || (queued != null && dist <= queued.range))
                {
                    backstep = C.BackstepChanceClose.Value;
                }
            }

            // Returns true with movementDirection left as it was, so the game's strafe is still
            // skipped.
            if (ai.aiWeights.noSideMovement)
            {
                return true;
            }
            // A target already down is an ideal moment to step forward - the game otherwise sidesteps.
            if (C.PressStunnedTargets.Value && target != null && dist > 1f && (target.status.isStunned || target.status.isGrounded))
            {
                ai.movementDirection = AIMovementDirection.MoveForward;
                return true;
            }

            // The integer overload rolls 0 to 99, so a value of 25 passes on 25 of 100 rolls, 0
            // never backsteps and 100 or more always does.
            if (backstep > UnityEngine.Random.Range(0, 100))
            {
                ai.movementDirection = AIMovementDirection.MoveBackward;
                return true;
            }

            // Flanking needs a target to measure sides against; otherwise this is a coin flip.
            var goLeft = style == StrafeStyle.Flanking && target != null
                ? LessCrowdedIsLeft(self, target)
                : UnityEngine.Random.value < 0.5f;
            ai.movementDirection = goLeft ? AIMovementDirection.MoveLeft : AIMovementDirection.MoveRight;
            if (goLeft) Telemetry.StrafeLeft++; else Telemetry.StrafeRight++;
            return true;
        }

        /// <summary>Picks the orbit side with fewer of the target's other attackers, to spread the squad.</summary>
        private static bool LessCrowdedIsLeft(Character self, Character t)
        {
            var from = self.myTransform.position;
            var at = t.myTransform.position;
            // Reference is the flat direction from this troop to the target.
            var reference = MathX.FlatDir(from, at);
            var left = 0;
            var right = 0;

            if (t.charAI != null)
            {
                var attackers = t.charAI.attackers;
                for (var i = 0; i < attackers.Count; i++)
                {
                    var x = attackers[i];
                    if (x == null || x == self)
                    {
                        continue;
                    }
                    var toward = x.myTransform.position - from;
                    // Y part of the XZ cross product. Facing +z, an attacker at -x gives cross = 1
                    // and counts as left.
                    var cross = reference.x * toward.z - reference.z * toward.x;
                    // Attackers exactly on the line count as right.
                    if (cross > 0f) left++; else right++;
                }
            }

            // Ties, including no other attackers, fall back to a coin flip.
            if (left == right)
            {
                return UnityEngine.Random.value < 0.5f;
            }
            return left < right;
        }

        /// <summary>
        /// A navigable point on a wide arc around the target. Zero when nothing is reachable.
        /// </summary>
        public static Vector3 FlankPosition(CharacterAI ai, Character self)
        {
            var target = ai.target;
            if (target == null)
            {
                // Callers take Vector3.zero as no point.
                return Vector3.zero;
            }

            var at = target.myTransform.position;
            var from = self.myTransform.position;
            var outward = MathX.Flat(from - at);
            // A squared length of 0.01 means less than 0.1 units apart.
            if (outward.sqrMagnitude < 0.01f)
            {
                // Same spot: go behind the target.
                outward = -target.myTransform.forward;
            }

            var distance = ai.aiWeights.useCustomRelocation ? ai.aiWeights.customRelocationDistance : 3.0f;
            // Never closer than the troop already is, then clamped to 1.5..6. With the 3 default,
            // a troop 4.5 units away keeps 4.5 and one 8 units away gets 6.
            distance = Mathf.Clamp(Mathf.Max(distance, outward.magnitude), 1.5f, 6f);

            // The sign of the arc follows the side LessCrowdedIsLeft chose.
            var side = LessCrowdedIsLeft(self, target) ? 1f : -1f;
            // FlankArc 90 gives a rotation of 54 to 90 degrees about the vertical axis.
            var arc = C.FlankArc.Value * UnityEngine.Random.Range(0.6f, 1.0f) * side;
            var wanted = Quaternion.Euler(0f, arc, 0f) * outward.normalized;
            var candidate = at + wanted * distance;

            Vector3 point;
            // -1 allows every NavMesh area when the troop has no agent.
            var mask = self.navAgent != null ? self.navAgent.areaMask : -1;
            // A candidate with no sampled navigable point gives zero.
            if (!PathService.Sample(candidate, 2.0f, mask, out point))
            {
                return Vector3.zero;
            }
            Telemetry.FlankMoves++;
            return point;
        }

        /// <summary>Ranged target selection by a weighted score over the squad's ranged targets.</summary>
        public static Character PickRangedTarget(Character self)
        {
            var squad = self.squad;
            if (squad == null || squad.availableRangedTargets.Count <= 0)
            {
                return null;
            }
            var preferred = squad.command.attackTargetRanged;
            var at = self.myTransform.position;

            Character best = null;
            // Every live target scores at least 0.85, so the first one always beats -1.
            var bestScore = -1f;
            var targets = squad.availableRangedTargets;
            for (var i = 0; i < targets.Count; i++)
            {
                var t = targets[i];
                if (t == null || !t.status.isAlive)
                {
                    continue;
                }

                var score = 1f;
                if (preferred != null && t.squad == preferred)
                {
                    // Base 1 plus 3 puts the commanded squad at 4 before other terms, against at
                    // most 4.2 for any other target, so the random factor can still let another
                    // win.
                    score += 3f;
                }
                score += (1f - Mathf.Clamp01(t.stats.healthPercentage)) * 0.8f;
                if (t.traits.isSiege)
                {
                    score += 0.9f;
                }
                if (t.squad != null && t.squad.traits.isRanged)
                {
                    score += 0.6f;
                }
                if (t.charAI != null && t.charAI.targetBuilding != null)
                {
                    score += 0.5f;
                }
                // Closer targets add up to 0.4; the range is floored at 1 so a zero range cannot
                // divide by zero.
                score += (1f - Mathf.Clamp01(MathX.FlatDist(at, t.myTransform.position) / Mathf.Max(1f, squad.stats.rangedDistance))) * 0.4f;
                // A ±15% factor so equally scored targets do not always resolve the same way.
                score *= UnityEngine.Random.Range(0.85f, 1.15f);

                if (score > bestScore)
                {
                    bestScore = score;
                    best = t;
                }
            }

            if (best != null)
            {
                Telemetry.RangedPicks++;
            }
            return best;
        }
    }
}
