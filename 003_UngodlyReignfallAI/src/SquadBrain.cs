using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;


namespace UngodlyReignfallAI;



/// <summary> The squad layer: decides each squad's *intent*, which every member then reads.
/// Cohesion converts the vanilla per-unit "charge everything" into coordinated squads: the
/// squad holds while stragglers close, pushes together once they are in reach, and the morale
/// model can tell the whole squad to break and run. Invaders get an intent too, so a squad
/// escorting a siege engine stays beside it. </summary>
public static class SquadBrain
{

	/// <summary>
	/// Shared scratch buffers reused by every squad and every call, so Think must not run on two
	/// threads at once or re-enter itself.
	/// </summary>
	static readonly List<Character> _near = new List<Character>(64);
	static readonly SquadGoap _goap = new SquadGoap();
	static readonly PlanRequest _req = new PlanRequest();

	public static void Think(Squad sq, SquadState ss, float dt)
	{
		// Counted before the early return, so squads with no leader or no troops still add to
		// SquadThinks.
		Telemetry.SquadThinks++;

		Character lead = sq.leader;
		if (lead == null || sq.troops.Count == 0)
		{
			ss.Intent = SquadIntent.None;
			return;
		}

		// The sweep runs first so StragglerFraction is fresh when the intent logic below reads it.
		StragglerSweep(sq, ss);
		Morale.Update(sq, ss, dt);

		// Captured before any branch so a change of intent can be counted and logged once at the
		// end.
		SquadIntent prev = ss.Intent;
		string why;

		// Broken morale wins over every setting: the squad retreats even with tactics switched
		// off.
		if (ss.Broken)
		{
			ss.Intent = SquadIntent.Retreat;
			why = "morale broke";
		}
		else if (!C.On || !C.EnableSquadTactics.Value)
		{
			ss.Intent = SquadIntent.None;
			why = "tactics off";
		}
		else if (sq.team == Team.Enemy)
		{
			why = InvaderThink(sq, ss);
		}
		else if (sq.team == Team.Defenders)
		{
			why = DefenderThink(sq, ss);
		}
		else
		{
			ss.Intent = SquadIntent.None;
			why = "neutral";
		}

		ss.LastWhy = why;
		if (prev != ss.Intent)
		{
			Telemetry.DecisionChanges++;
			if (C.LogDecisions.Value)
				Log.Info("Squad " + sq.name + ": " + prev + " -> " + ss.Intent + " (" + why + ")");
		}
	}

	/// <summary> Count who is with the squad and who is dragging behind. A soldier in combat
	/// always counts as here. </summary>
	static void StragglerSweep(Squad sq, SquadState ss)
	{
		float regroup = C.RegroupDistance.Value;

		int counted = 0;
		int outside = 0;
		for (int i = 0; i < sq.troops.Count; i++)
		{
			Character ch = sq.troops[i];
			// The leader, null entries, the dead and soldiers without an AI are neither counted
			// nor checked.
			if (ch == null || ch == sq.leader || !ch.status.isAlive || ch.charAI == null) continue;

			AgentState ag = Registry.Agent(ch);
			counted++;

			if (ch.status.isInCombat)
			{
				ag.Regrouping = false;
				continue;
			}

			float d = MathX.FlatDist(ch.myTransform.position, ch.charAI.GetFormationPosition());
			// Hysteresis, so a straggler at the exact regroup distance does not flicker between
			// "here" and "not here" while the squad holds still.
			ag.Regrouping = ag.Regrouping ? d > regroup * 0.6f : d > regroup;
			if (ag.Regrouping) outside++;
		}

		// No counted soldiers gives 0, not a division by zero. Example: 3 of 5 outside gives 0.6.
		ss.StragglerFraction = counted > 0 ? (float)outside / counted : 0f;
	}

	/// <summary> Has the player actually given this squad an order worth overriding? </summary>
	public static bool HasOrder(Squad sq)
	{
		SquadCommand c = sq.command;
		// A movePosition of exactly Vector3.zero reads as no move order, so an order to the world
		// origin is not seen.
		return c.movePosition != Vector3.zero || c.attackTarget != null || c.attackTargetRanged != null
			|| c.followTarget != null || c.castAbility != null;
	}

	static string InvaderThink(Squad sq, SquadState ss)
	{
		// Kiting is checked before the combat test, so ranged squads step back even mid-fight.
		if (KiteCheck(sq, ss)) return "archers step back";

		// Already swinging at something. Leave it be - redirecting mid-fight is how squads dissolve.
		if (sq.status.isInCombat && ss.Intent != SquadIntent.Escort)
		{
			ss.Intent = SquadIntent.None;
			return "fighting";
		}

		Character lead = sq.leader;
		Vector3 leadPos = lead.myTransform.position;
		float now = GameClock.Now;

		// Push on without waiting when cohesion is off, when few enough are straggling, or
		// when a regroup has already gone on for more than six seconds.
		bool pushOnAlone = !C.Cohesion.Value
			|| ss.StragglerFraction < C.LeaderWaitFraction.Value
			|| (ss.Intent == SquadIntent.Regroup && (now - ss.BrokenAt) > 0f && (now - ss.RegroupStart) > 6f);

		// Once a regroup is under way, half the wait fraction is enough to move on.
		if (ss.Intent == SquadIntent.Regroup && ss.StragglerFraction < C.LeaderWaitFraction.Value * 0.5f)
			pushOnAlone = true;

		// Escort: a siege engine of another squad near the lead gets a guard beside it.
		Character escortee = null;
		float escorteeCrowding = 0f;    // 0 in the clear, up to 1 when outmatched
		if (C.EscortSiege.Value && !lead.traits.isSiege)
		{
			// The engine has to be near the lead, not near whichever soldier saw it first.
			Spatial.Near(leadPos, C.EscortRadius.Value * 2f, sq.team, true, _near);
			for (int i = 0; i < _near.Count; i++)
			{
				Character c = _near[i];
				if (c.traits.isSiege && c.isSquadLeader && c.squad != sq) { escortee = c; break; }
			}

			if (escortee != null)
			{
				float allied, hostile;
				// Example: 6 hostile against 3 allied clamps to 1; 2 against 4 gives 0.5. Max(1,
				// allied) keeps a lone engine from dividing by zero.
				Spatial.Strength(escortee.myTransform.position, 14f, sq.team, out allied, out hostile);
				escorteeCrowding = hostile > 0f ? Mathf.Clamp01(hostile / Mathf.Max(1f, allied)) : 0f;
			}
		}

		// ---- the plan ----
		// A node carries two flags: bit 0 for pushing on, bit 1 for having no engine to
		// escort. The bits the first step of the plan flips say what to do next.
		int startNode = (pushOnAlone ? 1 : 0) | (escortee == null ? 2 : 0);

		float keep = C.DecisionMomentum.Value;

		// Ranges from 1.2 with nobody straggling down to 0.7 with everyone straggling.
		_goap.CostRegroup = 1.2f - ss.StragglerFraction * 0.5f;
		// Crowding 1 gives 0.25 and crowding 0.5 gives 0.75. With no threat the cost is 1.5, above
		// CostLeave, so escort is chosen only if momentum brings it down to 1 or less.
		_goap.CostEscort = escorteeCrowding > 0f ? 0.25f + (1f - escorteeCrowding) : 1.5f;
		_goap.CostLeave = 1f;

		// Momentum: the current intent is cheaper to keep.
		if (ss.Intent == SquadIntent.Escort) _goap.CostEscort /= keep;
		// A DecisionMomentum of 1.5, for example, turns 1.5 into 1.0.
		if (ss.Intent == SquadIntent.Regroup) _goap.CostRegroup /= keep;

		_goap.CostAdvance = 1f;

		_req.Problem = _goap;
		_req.Start = startNode;
		Planning.Sync.Solve(_req, 64);

		// No usable plan, or a plan already at its goal, means the squad simply advances.
		if (!_req.Usable || _req.Path.Count < 2)
		{
			ss.Intent = SquadIntent.None;
			return "advance";
		}

		// XOR of the first two nodes gives the flags the first step flips. Example: start 0, next
		// node 1, changed is 1, which means regroup.
		int changed = _req.Path[1] ^ _req.Path[0];
		bool wantRegroup = (changed & 1) != 0 && !sq.status.isInCombat;
		bool wantEscort = (changed & 2) != 0 && escortee != null;

		if (wantRegroup)
		{
			// The regroup start time is kept in RegroupStart. The six-second timeout above measures
			// from it.
			if (ss.Intent != SquadIntent.Regroup) ss.RegroupStart = now;
			ss.Intent = SquadIntent.Regroup;
			return "regroup stragglers (" + (ss.StragglerFraction * 100f).ToString("F0") + "%)";
		}

		if (wantEscort && _goap.CostEscort <= _goap.CostLeave)
		{
			Vector3 ePos = escortee.myTransform.position;

			// Stand beside the engine, on the lead's side of it, not on top of it.
			Vector3 spot = ePos + MathX.FlatDir(ePos, leadPos) * Mathf.Min(4f, C.EscortRadius.Value * 0.30f);

			// The offset is Min(4, 0.3 x EscortRadius). Example: a radius of 10 puts the spot 3
			// units from the engine.
			ss.IntentPoint = spot;

			// Done when we are here and nothing threatens the engine.
			if (MathX.FlatDist(leadPos, ePos) <= C.EscortRadius.Value * 0.5f && escorteeCrowding <= 0f)
			{
				// In position means within half the escort radius and no hostiles near the engine.
				ss.Intent = SquadIntent.None;
				return "escorting (in position)";
			}

			ss.Intent = SquadIntent.Escort;
			return "escort siege engine";
		}

		ss.Intent = SquadIntent.None;
		return "advance";
	}

	static string DefenderThink(Squad sq, SquadState ss)
	{
		Character lead = sq.leader;

		// A player who orders a patrol gets a patrol. Back off and let the order play out.
		if (lead.isPlayer || HasOrder(sq))
		{
			// Remember where the order put them - that is the post to hold afterwards.
			if (sq.command.movePosition != Vector3.zero) { ss.Post = sq.command.movePosition; ss.HasPost = true; }
			ss.Intent = SquadIntent.None;
			return "player order";
		}

		Vector3 pos = lead.myTransform.position;

		// Remember where this squad is standing as its post.
		if (!ss.HasPost) { ss.Post = pos; ss.HasPost = true; }

		// This runs before the stance check, so kiting also happens under Vanilla.
		if (KiteCheck(sq, ss)) return "archers step back";

		PlayerStance stance = C.Stance.Value;
		if (stance == PlayerStance.Vanilla)
		{
			ss.Intent = SquadIntent.None;
			// The post follows the squad every think under this stance. Switching stance later
			// leashes from wherever the squad then stands.
			ss.Post = pos;
			return "vanilla stance";
		}

		if (sq.status.isInCombat)
		{
			ss.Intent = SquadIntent.None;
			return "fighting";
		}

		// ---- guard ----
		// Go for the nearest attacker around the post that is heading for a building.
		float keep = C.DecisionMomentum.Value;

		if (stance == PlayerStance.Guard)
		{
			// While already guarding, the reach is scaled by momentum, so a target at the edge is
			// not dropped at once.
			float guardReach = C.GuardRadius.Value * (ss.Intent == SquadIntent.Guard ? keep : 1f);
			Spatial.Near(ss.Post, guardReach, sq.team, false, _near);

			Character need = null; float needDist = float.MaxValue;
			for (int i = 0; i < _near.Count; i++)
			{
				Character c = _near[i];
				// Only attackers that have a building target draw a guard response.
				if (c.team != Team.Enemy || c.charAI == null || c.charAI.targetBuilding == null) continue;
				float d = MathX.FlatDist(c.myTransform.position, ss.Post);
				if (d < needDist) { needDist = d; need = c; }
			}

			if (need != null)
			{
				// Counts only entries into Guard, not every think spent guarding.
				if (ss.Intent != SquadIntent.Guard) Telemetry.GuardResponses++;
				ss.Intent = SquadIntent.Guard;
				ss.IntentPoint = need.myTransform.position;
				return "defend building";
			}
		}

		// Hold: stay inside the leash of the post, and put the squad back on it if it drifts.
		float leashRange = C.LeashDistance.Value;
		float dist = MathX.FlatDist(pos, ss.Post);

		// A returning squad keeps returning until it is right back at the post, instead of
		// flipping between Return and Hold every time it crosses the leash line.
		if (ss.Intent == SquadIntent.ReturnToPost)
		{
			// 3 units counts as back at the post. Until then the point is re-aimed at the post on
			// every think.
			if (dist <= 3f) ss.Intent = SquadIntent.None; else ss.IntentPoint = ss.Post;
			return dist <= 3f ? "back at post" : "returning to post";
		}

		// Outside the leash: walk back to the post.
		if (dist > leashRange) { ss.Intent = SquadIntent.ReturnToPost; ss.IntentPoint = ss.Post; return "leash: return to post"; }

		ss.Intent = SquadIntent.None;
		return "holding";
	}

	/// <summary> Ranged squads do not want to be fought up close. If a hostile melee fighter is
	/// inside the kite trigger, the squad picks a spot away from the threat and walks to it. </summary>
	static bool KiteCheck(Squad sq, SquadState ss)
	{
		if (!C.RangedKiting.Value || !sq.traits.isRanged) return false;

		Character lead = sq.leader;
		Vector3 pos = lead.myTransform.position;
		// While already kiting, the trigger is scaled by momentum, the same way guard reach is.
		float trigger = C.KiteTrigger.Value * (ss.Intent == SquadIntent.Kite ? C.DecisionMomentum.Value : 1f);

		Spatial.Near(pos, trigger, sq.team, false, _near);

		// Sum the directions away from every hostile that fights and is not itself ranged.
		Vector3 away = Vector3.zero;
		// Hostiles without a squad count as closing. Non-fighters and members of ranged squads are
		// skipped.
		int closing = 0;
		for (int i = 0; i < _near.Count; i++)
		{
			Character c = _near[i];
			if (c.traits.noFight) continue;
			if (c.squad != null && c.squad.traits.isRanged) continue;
			away += MathX.Flat(pos - c.myTransform.position);
			closing++;
		}

		if (closing == 0)
		{
			if (ss.Intent == SquadIntent.Kite) ss.Intent = SquadIntent.None;
			return false;
		}

		// When the away vectors cancel out, for example hostiles on opposite sides, the squad
		// backs up against its facing.
		Vector3 dir = away.sqrMagnitude > 0.001f ? away.normalized : -lead.myTransform.forward;
		Vector3 target = pos + dir * C.KiteStep.Value;

		// Never step onto blocked ground: stop where the navmesh ends.
		int mask = lead.navAgent != null ? lead.navAgent.areaMask : -1;
		// Raycast returns true when blocked, and the hit position is where walkable ground ends. A
		// mask of -1 means all areas when there is no nav agent.
		if (UnityEngine.AI.NavMesh.Raycast(pos, target, out UnityEngine.AI.NavMeshHit blk, mask))
			target = blk.position;

		if (MathX.FlatDist(target, pos) < 1.5f)   // cornered - no good place to go
		{
			if (ss.Intent == SquadIntent.Kite) ss.Intent = SquadIntent.None;
			return false;
		}

		// Counts only entries into Kite.
		if (ss.Intent != SquadIntent.Kite) Telemetry.KiteMoves++;
		ss.Intent = SquadIntent.Kite;
		ss.IntentPoint = target;
		return true;
	}

}
