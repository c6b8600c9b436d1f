/*
 * Recomputes one squad's morale on each call and decides when the squad routs or rallies. Update
 * folds health loss, casualty and leader-loss shock, local odds, a nearby boss or hero aura and
 * partner-link signals into a target value. It then eases SquadState.Morale toward that target,
 * falling faster than it recovers. Break picks a flee point and marks the squad broken, and Rally
 * clears that state and starts a cooldown. Per-squad memory lives in the SquadState passed in,
 * while the static _near list is a scratch buffer that Update and Break both refill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI
{
    public static class Morale
    {
        /// <summary>
        /// Scratch list reused by every neighbour query; its contents hold only until the next
        /// Spatial.Near call.
        /// </summary>
        static readonly List<Character> _near = new List<Character>(64);

        public static void Update(Squad sq, SquadState ss, float dt)
        {
            var leader = sq.leader;
            if (leader == null) return;
            float now = GameClock.Now;

            // With morale switched off, the squad is pinned at full morale and any rout in
            // progress ends at once.
            if (!C.On || !C.EnableMorale.Value)
            {
                ss.Morale = 1f;
                if (ss.Broken) Rally(ss, now);
                return;
            }

            bool def = sq.team == Team.Defenders;
            bool breakable = def ? C.DefendersCanRout.Value : C.InvadersCanRout.Value;
            // Squads led by a boss, hero, player or siege unit, or whose stats count only leader
            // health, can lose morale but never break, and if already broken they rally on the
            // next call.
            bool immune = leader.traits.isBoss || leader.traits.isHero || leader.isPlayer
                          || leader.traits.isSiege || sq.stats.onlyCountLeaderHealth;

            float health01 = sq.stats.maxHealth > 0f ? Mathf.Clamp01(sq.stats.health / sq.stats.maxHealth) : 1f;

            int troops = sq.troops.Count;
            // A negative LastTroops skips the first comparison. Each troop lost since the last
            // call adds 0.04 × CasualtyWeight shock, so losing 5 troops at weight 1 adds 0.2.
            if (ss.LastTroops >= 0 && troops < ss.LastTroops)
                ss.Shock += (ss.LastTroops - troops) * 0.04f * C.CasualtyWeight.Value;
            ss.LastTroops = troops;

            if (ss.LastLeader != null && ss.LastLeader != leader)
            {
                ss.Shock += C.LeaderLossPenalty.Value;
                ss.LeaderLostAt = now;
            }
            ss.LastLeader = leader;

            Vector3 pos = leader.myTransform.position;
            Spatial.Strength(pos, 20f, sq.team, out float allyAround, out float foeAround);
            // Odds is the foe share of strength within 20 units, and only the part above one half
            // counts, rescaled to 0..1. For example, 10 ally against 30 foe gives odds 0.75 and
            // outnumbered 0.5.
            float odds = foeAround / Mathf.Max(1f, allyAround + foeAround);
            float outnumbered = Mathf.Max(0f, odds - 0.5f) * 2f;

            float aura = 0f;
            Spatial.Near(pos, 25f, sq.team, true, _near);
            for (int i = 0; i < _near.Count; i++)
            {
                var n = _near[i];
                if (n.traits.isBoss || n.traits.isHero) { aura = C.BossAura.Value; break; }
            }

            float linkBonus = 0f;
            if (C.LinkEnable.Value)
            {
                float w = C.LinkMaxEffect.Value;
                if (def)
                {
                    float sat = Link.Partner("econ", "satisfaction", 0.5f);
                    // Satisfaction 0.5 is neutral, and 0.75 gives +0.5 × LinkEconToMorale ×
                    // LinkMaxEffect; starving subtracts one full unit of that weight.
                    linkBonus += Mathf.Clamp((sat - 0.5f) * 2f, -1f, 1f) * C.LinkEconToMorale.Value * w;
                    if (Link.PartnerB("econ", "starving", false))
                        linkBonus -= C.LinkEconToMorale.Value * w;
                }
                else
                {
                    float density = Link.Partner("wave", "director", 1f);
                    linkBonus += Mathf.Clamp(density - 1f, -1f, 1f) * C.LinkWavesToAggression.Value * w;
                    if (Link.PartnerB("wave", "isBoss", false))
                        linkBonus += 0.5f * C.LinkWavesToAggression.Value * w;
                }
                linkBonus = Mathf.Clamp(linkBonus, -w, w);
            }

            float target = 1f
                - (1f - health01) * 0.6f * C.CasualtyWeight.Value
                - outnumbered * 0.5f * C.OutnumberedWeight.Value
                + aura + linkBonus;
            // Shock is subtracted after all other terms and then decays by 0.05 per second, so 0.2
            // shock fades over about 4 seconds.
            target = Mathf.Clamp01(target - ss.Shock);
            ss.Shock = Mathf.MoveTowards(ss.Shock, 0f, dt * 0.05f);

            float rec = C.RecoveryPerSecond.Value;
            // Morale drops at rec × 4 + 0.1 per second but climbs at only rec; with rec 0.05 that
            // is 0.3 down and 0.05 up.
            ss.Morale = target < ss.Morale
                ? Mathf.MoveTowards(ss.Morale, target, dt * (rec * 4f + 0.1f))
                : Mathf.MoveTowards(ss.Morale, target, dt * rec);

            if (!ss.Broken)
            {
                bool check = breakable && !immune && sq.status.isInCombat
                             && ss.Morale < C.BreakThreshold.Value && now >= ss.CanBreakAfter;
                if (check)
                    Break(sq, ss, now);
            }
            else
            {
                bool over = now - ss.BrokenAt >= C.RoutSeconds.Value && ss.Morale >= C.RecoverThreshold.Value;
                // A rout ends early once routing is disallowed or the squad is immune; otherwise
                // it needs both RoutSeconds elapsed and morale back at RecoverThreshold.
                if (!breakable || immune || over)
                    Rally(ss, now);
            }
        }

        static void Break(Squad sq, SquadState ss, float now)
        {
            var leader = sq.leader;
            Vector3 pos = leader.myTransform.position;
            Vector3 away = Vector3.zero;
            Spatial.Near(pos, 25f, sq.team, false, _near);
            // The call with false refills _near, and each found character pushes the flee
            // direction by its unnormalised offset, so farther characters weigh more.
            for (int i = 0; i < _near.Count; i++)
                away += MathX.Flat(pos - _near[i].myTransform.position);
            if (sq.team == Team.Defenders && TownManager.instance != null && TownManager.instance.keep != null)
                away += MathX.FlatDir(pos, TownManager.instance.keep.entrancePosition) * 5f;
            // If the pushes cancel or nothing was found, the squad flees straight back from the
            // leader's facing.
            if (away.sqrMagnitude < 0.01f)
                away = -leader.myTransform.forward;
            Vector3 dir = MathX.Flat(away).normalized;
            Vector3 dest = pos + dir * C.RallyDistance.Value;
            int mask = leader.navAgent != null ? leader.navAgent.areaMask : -1;
            NavMeshHit hit;
            // Raycast cuts the destination short where the navmesh is blocked, then Sample snaps
            // it onto the mesh within 4 units; if either call fails, the previous point stands.
            if (NavMesh.Raycast(pos, dest, out hit, mask))
                dest = hit.position;
            Vector3 snapped;
            if (PathService.Sample(dest, 4f, mask, out snapped))
                dest = snapped;
            ss.Broken = true;
            ss.BrokenAt = now;
            ss.IntentPoint = dest;
            Telemetry.Routs++;
            if (C.LogDecisions.Value)
                Log.Info("Morale: " + sq.name + " breaks (morale " + ss.Morale.ToString("F2") + ")");
        }

        /// <summary>
        /// CanBreakAfter blocks another break for RoutCooldown seconds, and morale is lifted to at
        /// least RecoverThreshold.
        /// </summary>
        static void Rally(SquadState ss, float now)
        {
            ss.Broken = false;
            ss.CanBreakAfter = now + C.RoutCooldown.Value;
            ss.Morale = Mathf.Max(ss.Morale, C.RecoverThreshold.Value);
            Telemetry.Rallies++;
            if (C.LogDecisions.Value && ss.Sq != null)
                Log.Info("Morale: " + ss.Sq.name + " rallies");
        }
    }
}
