using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Chooses and shapes the follower marching formation: a line, a column,
    /// a wedge, a loose spread or a box. With projection on, slots that fall
    /// behind a wall are pulled back onto the navmesh.
    ///
    /// Spacing follows the troops' radius.
    /// </summary>
    public static class FormationPlanner
    {
        /// <summary>True when this mod shapes marching formations at all.</summary>
        public static bool Handles
        {
            get
            {
                // True for the Vanilla style too when projection is on, since projection still
                // reshapes the slots.
                return C.On && C.EnableFormations.Value
                       && (C.Formation.Value != FormationStyle.Vanilla || C.FormationProjection.Value);
            }
        }

        /// <summary>Resolves the style for a squad this frame. Explicit choices are literal; only Adaptive reads state.</summary>
        public static FormationStyle Resolve(Squad sq)
        {
            var choice = C.Formation.Value;
            if (choice != FormationStyle.Adaptive)
                return choice == FormationStyle.Vanilla ? FormationStyle.Box : choice;

            // Assumes a non-null leader; Update checks this before calling.
            var leader = sq.leader;
            if (leader.traits.isSiege) return FormationStyle.Box;
            if (sq.status.isInCombat) return FormationStyle.Box;

            // Archers gain nothing from contact discipline; spread them.
            if (sq.traits.isRanged) return FormationStyle.Loose;

            // A long remaining path reads as the approach march.
            var agent = leader.navAgent;
            // remainingDistance is only meaningful with a finished path on the navmesh, hence the
            // preceding checks.
            if (agent != null && agent.enabled && agent.isOnNavMesh && agent.hasPath && !agent.pathPending
                && agent.remainingDistance > C.ColumnMarchDistance.Value)
                return FormationStyle.Column;

            return FormationStyle.Box;
        }

        /// <summary>
        /// Binds the game's private CleanTroops once, so each call avoids reflection.
        /// </summary>
        private static readonly System.Action<Squad> CleanTroops =
            AccessTools.MethodDelegate<System.Action<Squad>>(
                AccessTools.Method(typeof(Squad), "CleanTroops"), null, true);

        /// <summary>Computes the formation slots for one squad this frame.</summary>
        public static void Update(Squad sq)
        {
            // Runs before troops is read, so the count and slots below follow its result.
            CleanTroops(sq);

            var leader = sq.leader;
            var troops = sq.troops;
            if (leader == null || troops.Count <= 0) return;
            int count = troops.Count;

            // A siege leader keeps its own room: rows start behind it and the
            // spacing follows the next troop instead.
            float back = 0f;
            float width = leader.characterRadius;
            if (leader.traits.isSiege && count > 1)
            {
                if (troops[1] != null) width = troops[1].characterRadius;
                back = leader.characterRadius + 1f;
            }

            var style = Resolve(sq);
            var sp = C.FormationSpacingMult.Value;
            // Example: radius 0.5 with multiplier 1 gives spacing 1.5; Loose multiplies it again.
            var spacing = (width + 1f) * sp;
            if (style == FormationStyle.Loose) spacing *= C.LooseRangedSpacing.Value;

            int perRow;
            switch (style)
            {
                case FormationStyle.Line: perRow = C.LineWidth.Value; break;
                case FormationStyle.Column: perRow = C.ColumnWidth.Value; break;
                case FormationStyle.Wedge: perRow = 1; break;
                // Roughly square, capped at 10 per row: 20 troops give 5 per row, 150 give 10.
                default: perRow = Mathf.Min(10, Mathf.CeilToInt(Mathf.Sqrt(count))); break;
            }
            if (perRow < 1) perRow = 1;

            var tr = leader.myTransform;
            var pos = tr.position;
            var right = tr.right;
            var back3 = -tr.forward;

            // Written straight into the squad's own list rather than allocating
            // a new one every frame.
            var slots = sq.formationPositions;
            if (slots == null) { slots = new List<Vector3>(count + 1); sq.formationPositions = slots; }
            slots.Clear();

            int row = 0, col = 0, need = style == FormationStyle.Wedge ? 1 : perRow;
            float rowBack = back;
            for (int i = 0; i < count; i++)
            {
                // Columns fan out from the centre: col 0 at 0, col 1 at +1 spacing, col 2 at -1,
                // col 3 at +2, col 4 at -2.
                int step = (col + 1) / 2;
                float side = col == 0 ? 0f : ((col & 1) == 1 ? spacing * step : -spacing * step);
                if (style == FormationStyle.Wedge) side *= 0.9f;

                slots.Add(pos + right * side + back3 * rowBack);

                col++;
                if (col >= need)
                {
                    col = 0; row++;
                    rowBack += spacing;
                    // Wedge rows hold 1, 3, 5, 7, 9, then 10 for every later row.
                    if (style == FormationStyle.Wedge) need = Mathf.Min(10, need + 2);
                }
            }

            // The finished list holds one slot per troop plus the leader's position last, count +
            // 1 entries.
            if (C.FormationProjection.Value)
            {
                // Uses the leader's own area mask, so slots are tested against the areas its agent
                // may walk.
                int mask = leader.navAgent != null ? leader.navAgent.areaMask : NavMesh.AllAreas;
                NavMeshHit hit;
                // Leader snapped to the navmesh within 2; off the mesh the raw position is used.
                Vector3 anchor = NavMesh.SamplePosition(pos, out hit, 2f, mask) ? hit.position : pos;
                // Slot 0 lies on the leader's centre line and is never projected.
                for (int i = 1; i < slots.Count; i++)
                {
                    Vector3 s = slots[i];
                    bool adjusted = false;
                    if (NavMesh.Raycast(anchor, s, out hit, mask))
                    {
                        // Stay on the approach side of the wall, clear of the surface.
                        Vector3 toward = MathX.FlatDir(s, anchor);
                        // Backs off by 0.35 or the troop radius, whichever is smaller.
                        s = hit.position + toward * Mathf.Min(0.35f, width);
                        adjusted = true;
                    }
                    Vector3 on;
                    // If nothing is found within 1, the slot keeps its raw or wall-adjusted
                    // position.
                    if (PathService.Sample(s, 1f, mask, out on)) s = on;
                    if (adjusted) Telemetry.FormationSlotsProjected++;
                    slots[i] = s;
                }
            }

            // The leader's own position goes last.
            slots.Add(pos);
        }
    }
}
