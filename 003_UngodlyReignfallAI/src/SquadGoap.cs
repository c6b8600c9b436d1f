/*
 * Models one squad's tick as a search over 3-bit states 0 to 7: any state without Objective is a
 * valid start, and any state with it is a goal. The Objective bit becomes reachable only once both
 * Cohesive and SiegeSafe are set. From state 0 the cheapest plan costs CostRegroup +
 * min(CostEscort, CostLeave) + CostAdvance, which is 3 with the defaults.
 */
using UnityEngine;

namespace UngodlyReignfallAI {
    // One squad this tick: regroup and make the siege safe, then advance on the objective. 2^3 states.
    public sealed class SquadGoap : IPlanProblem {
        public const int Cohesive = 1;
        public const int SiegeSafe = 2;
        public const int Objective = 4;

        public float CostRegroup = 1f;
        public float CostEscort = 1.5f;
        public float CostLeave = 1f;
        public float CostAdvance = 1f;

        public SquadGoap() {
        }

        public int Capacity { get { return 8; } }
        public bool IsValidStart(int s) { return (s & Objective) == 0; }
        public bool IsGoal(int n) { return (n & Objective) != 0; }
        /// <summary>
        /// Every non-goal state still needs the Advance step, so min(1, CostAdvance) never
        /// overestimates the remaining cost.
        /// </summary>
        public float Heuristic(int n) { return (n & Objective) != 0 ? 0 : Mathf.Min(1f, CostAdvance); }  // admissible

        /// <summary>
        /// Emits at most 3 successors, so succ and cost need room for 3.
        /// </summary>
        public int Expand(int n, int[] succ, float[] cost) {
            int count = 0;
            if ((n & Cohesive) == 0) { succ[count] = n | Cohesive; cost[count] = CostRegroup; count++; }
            // Escort and leave are folded into one edge priced at the cheaper of the two.
            if ((n & SiegeSafe) == 0) { succ[count] = n | SiegeSafe; cost[count] = Mathf.Min(CostEscort, CostLeave); count++; }
            if ((n & Cohesive) != 0 && (n & SiegeSafe) != 0) { succ[count] = n | Objective; cost[count] = CostAdvance; count++; }
            return count;
        }
    }
}
