// Stand-in for the game's troops (Assembly-CSharp): a character with its AI, movement and nav
// agent, and the arrows towers and archers shoot. The AI's loop, each frame: AILogic (warp a troop
// that lost its squad back to it, then TroopLogic: find targets, pick one, fight it with footwork,
// shoot, hit the squad's target building, or walk to the squad's goal or the troop's formation slot),
// then UpdateNavAgent.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Each Character, on Awake, takes its own copies of its stats and traits, refills its health, and
/// attaches a NavMeshAgent, a CharacterMovement and a CharacterAI in that order; on Start it
/// registers with EntityManager. The AI acts only while game time runs and its unit is alive, and
/// it re-picks the nearest foe in sight every 0.5 s. It writes that choice into Character.target,
/// which other units' UpdateAttackers read to tell who fights whom. Melee hits, building hits and
/// arrows all end in TakeDamage, which destroys the unit once its health reaches zero. Arrows fly
/// at 30 per second along a fixed heading, hit within 1 m of their target and vanish after 60.
/// </summary>
public enum AIMovementDirection { MoveForward, MoveBackward, MoveLeft, MoveRight }

public partial class CharacterTraits
{
    public bool isBoss, isSiege, noFight, isHero, isCaptain;
    public CharacterTraits Copy() { return (CharacterTraits)MemberwiseClone(); }
}

public partial class CharacterStats
{
    public float maxHealth = 100f, health = 100f, damage = 10f, range = 2f, sight = 20f;
    public float runSpeed = 4f, baseMoveSpeed = 3f, turnSpeed = 360f, attackInterval = 1f;
    public bool bonusVsSiege;
    public float healthPercentage { get { return maxHealth > 0f ? health / maxHealth : 0f; } }
    public bool HasBonus(Character other) { return bonusVsSiege && other != null && other.traits.isSiege; }
    public CharacterStats Copy() { return (CharacterStats)MemberwiseClone(); }
}

public class CharacterStatus { public bool isAlive = true, isInCombat, isAttacking, isStunned, isGrounded; }

public partial class Character : MonoBehaviour
{
    public Team team;
    public Squad squad;
    public Object neutralCamp;
    public CharacterTraits traits = new CharacterTraits();
    public CharacterStats stats = new CharacterStats();
    public CharacterStatus status = new CharacterStatus();
    public string characterName;
    public float characterRadius = 0.5f;
    public bool customCollider, isSquadLeader, isPlayer, canMove = true, canBeTargeted = true;
    public List<Collider> hitColliders = new List<Collider>();
    public Transform myTransform;
    public CharacterAI charAI;
    public CharacterMovement charMove;
    public NavMeshAgent navAgent;
    /// <summary>Whom the unit fights (its AI's target).</summary>
    public Character target;

    /// <summary>Each unit gets its own copy of the prefab's stats and traits, as Unity's copy of a
    /// prefab does, and its agent, movement and AI.</summary>
    void Awake()
    {
        traits = traits.Copy();
        stats = stats.Copy();
        stats.health = stats.maxHealth;
        status = new CharacterStatus();
        myTransform = transform;
        navAgent = gameObject.AddComponent<NavMeshAgent>();
        navAgent.radius = characterRadius;
        charMove = gameObject.AddComponent<CharacterMovement>();
        charAI = gameObject.AddComponent<CharacterAI>();
    }

    void Start()
    {
        var em = EntityManager.instance;
        if (em != null && !em.allCharacters.Contains(this)) em.allCharacters.Add(this);
    }

    public static bool IsEnemyTeam(Team a, Team b) { return a != b; }

    /// <summary>Distance to the other unit's edge.</summary>
    public float DistanceFromCharacter(Character other)
    {
        return Mathf.Max(0f, Vector3.Distance(myTransform.position, other.myTransform.position) - other.characterRadius);
    }

    /// <summary>Sets max health by difficulty for the invaders.</summary>
    public void InitDifficultyHealth()
    {
        var im = InvasionManager.instance;
        if (team == Team.Enemy && im != null && !traits.isBoss)
        {
            if (im.difficulty == DifficultyLevel.Easy) stats.maxHealth = Mathf.CeilToInt(stats.maxHealth * 0.8f);
            if (im.difficulty == DifficultyLevel.Brutal) stats.maxHealth = Mathf.CeilToInt(stats.maxHealth * 1.5f);
        }
    }

    public void PlayBossEntranceSound() { Debug.Log("[Game] Boss entrance sound: " + name); }

    public void TakeDamage(float amount)
    {
        if (!status.isAlive) return;
        stats.health -= amount;
        if (stats.health > 0f) return;
        status.isAlive = false;
        Destroy(gameObject);
    }
}

public class QueuedAttack { public float range; }
public class AIWeights { public bool noSideMovement, useCustomRelocation; public float customRelocationDistance = 3f; }

public class CharacterAI : MonoBehaviour
{
    Character character;
    NavMeshAgent navAgent;
    float movementUpdateTimer, targetTimer, attackTimer, combatMoveTimer, rangedTimer;
    bool combatMoving;
    public Character target, rangedTarget;
    public List<Character> availableTargets = new List<Character>(), attackers = new List<Character>();
    public Building targetBuilding;
    public AIMovementDirection movementDirection;
    public QueuedAttack queuedAttack;
    public AIWeights aiWeights = new AIWeights();

    void Awake() { character = GetComponent<Character>(); navAgent = GetComponent<NavMeshAgent>(); }

    void Update()
    {
        if (TimeManager.deltaTime <= 0f || !character.status.isAlive) return;
        AILogic();
        UpdateNavAgent();
    }

    void AILogic()
    {
        SquadWarpLogic();
        TroopLogic();
    }

    /// <summary>A troop off the walk mesh is warped onto it; one 100 m from its slot, to its squad.</summary>
    void SquadWarpLogic()
    {
        if (character.squad == null || character.isSquadLeader) return;
        if (!navAgent.isOnNavMesh) WarpToNavMesh();
        else if (Vector3.Distance(character.myTransform.position, GetFormationPosition()) > 100f) WarpToSquad();
    }

    void TroopLogic()
    {
        float dt = TimeManager.deltaTime;
        if ((targetTimer -= dt) <= 0f)
        {
            targetTimer = 0.5f;
            target = character.target = GetCombatTarget();
        }
        if (target != null && target.status.isAlive) { CombatLogic(dt); return; }
        character.status.isInCombat = character.status.isAttacking = combatMoving = false;
        var squad = character.squad;
        if (squad != null && squad.traits.isRanged && squad.availableRangedTargets.Count > 0)
        {
            StopNavAgent();
            if ((rangedTimer -= dt) <= 0f) { rangedTimer = character.stats.attackInterval * 2f; DoRangedAttack(); }
            return;
        }
        if (targetBuilding != null && !targetBuilding.status.isDestroyed)
        {
            Vector3 at = GetBuildingAttackPosition(targetBuilding);
            if (Vector3.Distance(character.myTransform.position, at) > character.stats.range + 0.5f) MoveToPosition(at, false, true);
            else if ((attackTimer -= dt) <= 0f) { attackTimer = character.stats.attackInterval; targetBuilding.TakeDamage(character.stats.damage); }
            return;
        }
        if (squad == null) return;
        // The game warps anyone whose path fails.
        if (character.isSquadLeader) MoveToPosition(squad.GetGoalPosition(), true, true);
        else if (!MoveToPosition(GetFormationPosition(), false, false)) WarpToSquad();
    }

    /// <summary>Closes in on the target, hits it when in reach, and every two seconds either takes a
    /// step (DecideCombatMove) or, when the target is crowded, relocates around it.</summary>
    void CombatLogic(float dt)
    {
        character.status.isInCombat = true;
        float d = character.DistanceFromCharacter(target);
        if (d > character.stats.range)
        {
            character.status.isAttacking = combatMoving = false;
            MoveToPosition(target.myTransform.position, false, true);
            return;
        }
        attackTimer -= dt;
        character.status.isAttacking = attackTimer > character.stats.attackInterval - 0.3f;
        if (attackTimer <= 0f)
        {
            attackTimer = character.stats.attackInterval;
            queuedAttack = new QueuedAttack { range = character.stats.range };
            target.TakeDamage(character.stats.damage);
            return;
        }
        if ((combatMoveTimer -= dt) > 0f) return;
        combatMoveTimer = 2f;
        combatMoving = true;
        if (target.charAI != null && target.charAI.attackers.Count > 2) { MoveNavAgent(GetRelocationPosition()); return; }
        DecideCombatMove();
        Vector3 pos = character.myTransform.position, to = target.myTransform.position - pos;
        to.y = 0f;
        to = to.normalized;
        Vector3 side = new Vector3(to.z, 0f, -to.x);
        switch (movementDirection)
        {
            case AIMovementDirection.MoveForward: MoveNavAgent(pos + to); break;
            case AIMovementDirection.MoveBackward: MoveNavAgent(pos - to * 1.5f); break;
            case AIMovementDirection.MoveLeft: MoveNavAgent(pos - side); break;
            default: MoveNavAgent(pos + side); break;
        }
    }

    /// <summary>The nearest foe in sight.</summary>
    Character GetCombatTarget()
    {
        UpdateAttackers();
        UpdateAvailableTargets();
        CheckRangedTarget();
        Character best = null;
        float bd = float.MaxValue;
        foreach (var c in availableTargets)
        {
            if (c == null || !c.canBeTargeted) continue;
            float d = character.DistanceFromCharacter(c);
            if (d < bd) { bd = d; best = c; }
        }
        return best;
    }

    void UpdateAvailableTargets() { availableTargets = EntityManager.instance.GetEnemyCharactersInRange(character, character.stats.sight); }

    /// <summary>The foes in sight that fight this unit.</summary>
    public void UpdateAttackers()
    {
        attackers.Clear();
        foreach (var c in availableTargets) if (c != null && c.target == character) attackers.Add(c);
    }

    void CheckRangedTarget() { if (rangedTarget != null && !rangedTarget.status.isAlive) rangedTarget = null; }

    /// <summary>One step in five backwards, else to a side.</summary>
    void DecideCombatMove()
    {
        if (Random.Range(0, 100) < 20) movementDirection = AIMovementDirection.MoveBackward;
        else movementDirection = Random.value < 0.5f ? AIMovementDirection.MoveLeft : AIMovementDirection.MoveRight;
    }

    /// <summary>Three metres behind this unit, away from its target.</summary>
    Vector3 GetRelocationPosition()
    {
        Vector3 pos = character.myTransform.position, away = pos - target.myTransform.position;
        away.y = 0f;
        return pos + (away.sqrMagnitude > 1e-4f ? away.normalized : -character.myTransform.forward) * 3f;
    }

    /// <summary>A random one of the squad's ranged targets.</summary>
    public Character GetRangedTarget()
    {
        var list = character.squad != null ? character.squad.availableRangedTargets : null;
        return list != null && list.Count > 0 ? list[Random.Range(0, list.Count)] : null;
    }

    void DoRangedAttack()
    {
        rangedTarget = GetRangedTarget();
        RangedAttack();
    }

    void RangedAttack()
    {
        if (rangedTarget == null || !rangedTarget.status.isAlive) return;
        Projectile.Shoot(character.myTransform.position, rangedTarget, character.stats.damage);
    }

    public bool MoveToPosition(Vector3 position, bool warpOnInvalid, bool navPos)
    {
        if (movementUpdateTimer > 0f) { movementUpdateTimer -= TimeManager.deltaTime; return true; }
        movementUpdateTimer = 0.5f;
        NavMeshHit hit;
        if (navPos && NavMesh.SamplePosition(position, out hit, 100f, navAgent.areaMask)) position = hit.position;
        if (MoveNavAgent(position)) return true;
        if (warpOnInvalid) WarpToNavMesh();
        return false;
    }

    public bool MoveNavAgent(Vector3 position) { navAgent.isStopped = false; return navAgent.SetDestination(position); }
    public void StopNavAgent() { navAgent.ResetPath(); }
    public void ResetMovementUpdateTimer() { movementUpdateTimer = 0f; }

    void UpdateNavAgent() { navAgent.speed = combatMoving ? character.stats.baseMoveSpeed : character.stats.runSpeed; }

    public void WarpToPosition(Vector3 position) { navAgent.Warp(position); }

    public void WarpToNavMesh()
    {
        NavMeshHit hit;
        if (NavMesh.SamplePosition(character.myTransform.position, out hit, 25f, navAgent.areaMask)) WarpToPosition(hit.position);
    }

    public void WarpToSquad() { WarpToPosition(GetFormationPosition()); }

    /// <summary>The troop's slot in its squad's formation (the leader's position without one).</summary>
    public Vector3 GetFormationPosition()
    {
        var sq = character.squad;
        if (sq == null) return character.myTransform.position;
        int i = sq.troops.IndexOf(character);
        if (i >= 0 && sq.formationPositions != null && i < sq.formationPositions.Count) return sq.formationPositions[i];
        return sq.leader != null ? sq.leader.myTransform.position : character.myTransform.position;
    }

    /// <summary>The point on the building's edge nearest this unit.</summary>
    public Vector3 GetBuildingAttackPosition(Building b)
    {
        Vector3 d = character.myTransform.position - b.centerPosition;
        d.y = 0f;
        if (d.sqrMagnitude < 1e-4f) d = Vector3.forward;
        return b.centerPosition + d.normalized * (b.footprint + character.characterRadius);
    }

    /// <summary>The length of the walk between two points, -1 when there is no complete path.</summary>
    public static float GetPathDistance(Vector3 fromPos, Vector3 toPos, NavMeshAgent filterAgent)
    {
        var path = new NavMeshPath();
        NavMesh.CalculatePath(fromPos, toPos, filterAgent != null ? filterAgent.areaMask : NavMesh.AllAreas, path);
        if (path.status != NavMeshPathStatus.PathComplete) return -1f;
        float d = 0f;
        for (int i = 1; i < path.corners.Length; i++) d += Vector3.Distance(path.corners[i - 1], path.corners[i]);
        return d;
    }
}

/// <summary>Measures the unit's velocity and its forward and side speeds for the animations.</summary>
public class CharacterMovement : MonoBehaviour
{
    Transform myTransform;
    Vector3 lastPosition;
    public Vector3 curMovementVelocity, curInverseMovementVelocity, impactMomentum;
    public float currentForwardSpeed, currentSideSpeed;

    void Awake() { myTransform = transform; lastPosition = myTransform.position; }

    void FixedUpdate()
    {
        float dt = TimeManager.deltaTime;
        if (dt <= 0f) return;
        Vector3 now = myTransform.position;
        curMovementVelocity = (lastPosition - now) / dt;
        curInverseMovementVelocity = (now - lastPosition) / dt;
        lastPosition = now;
        Vector3 local = myTransform.InverseTransformDirection(curMovementVelocity);
        currentForwardSpeed = local.z * -1f;
        currentSideSpeed = local.x * -1f;
    }

    public void TurnTowardsPosition(Vector3 position, float turnSpeed, bool instant)
    {
        Vector3 d = position - myTransform.position;
        d.y = 0f;
        if (d.sqrMagnitude > 1e-6f) myTransform.rotation = Quaternion.LookRotation(d);
    }
}

/// <summary>An arrow: flies straight at where its target stood, hits it on arrival, falls after
/// maxDistance. Its model faces along the velocity measured since the last frame.</summary>
public class Projectile : MonoBehaviour
{
    Transform myTransform;
    Vector3 movementVelocity, lastPosition, direction;
    Character target;
    float damage, travelled, speed = 30f, maxDistance = 60f;

    public static Projectile Shoot(Vector3 from, Character target, float damage)
    {
        var p = new GameObject("Arrow").AddComponent<Projectile>();
        p.myTransform.position = p.lastPosition = from;
        p.target = target;
        p.damage = damage;
        Vector3 d = target.myTransform.position - from;
        p.direction = d.sqrMagnitude > 1e-6f ? d.normalized : Vector3.forward;
        return p;
    }

    void Awake() { myTransform = transform; }

    void Update()
    {
        float dt = TimeManager.deltaTime;
        if (dt <= 0f) return;
        movementVelocity = (lastPosition - myTransform.position) / dt;
        lastPosition = myTransform.position;
        ProjectileModelLogic();
        StraightMovementLogic();
        DistanceLogic();
    }

    void ProjectileModelLogic() { if (movementVelocity.sqrMagnitude > 1e-6f) myTransform.rotation = Quaternion.LookRotation(-movementVelocity); }

    void StraightMovementLogic() { myTransform.position += direction * speed * TimeManager.deltaTime; }

    void DistanceLogic()
    {
        travelled += speed * TimeManager.deltaTime;
        if (target != null && target.status.isAlive && Vector3.Distance(myTransform.position, target.myTransform.position) <= 1f)
        {
            target.TakeDamage(damage);
            Destroy(gameObject);
        }
        else if (travelled >= maxDistance) Destroy(gameObject);
    }
}
