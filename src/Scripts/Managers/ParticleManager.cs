/*
 * Pools and plays visual effects in response to gameplay events from an event bus: enemy death
 * bursts, projectile impacts, sample pickups, parry combos, reward counters, floating damage
 * numbers, world ambience and the active-skill effect. Awake gets the bus and the player root and
 * subscribes the handlers. Start then fills the particle pool, where every instance made by one
 * AddParticleSystem call shares one integer id. Handlers ask GetParticleSystem for an idle
 * instance of an id, position it and call Play, so a system that is still playing counts as busy.
 * Room and world unload events stop effects, prune pool entries and trim the damage-number pool
 * back to its base size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dorradex.Managers
{
    public class ParticleManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; each subscription made there has a matching Unsubscribe in OnDestroy.
        /// </summary>
        private IEventBus eventBus;

        /// <summary>
        /// Flat pool of the pooled particle instances. Entries are grouped only by their id, so
        /// every lookup scans the whole list. Awake replaces whatever the inspector serialized with
        /// an empty list.
        /// </summary>
        [SerializeField] private List<PoolItem<ParticleSystem>> particles;
        /// <summary>
        /// playerRoot parents the pooled effects created in Start. enemyRoot is set only when a
        /// world loads, and OnRoomUnloaded uses it to find entries parented under it.
        /// </summary>
        private Transform playerRoot, enemyRoot;

        // --- IDs ---
        private int particleId;

        /// <summary>
        /// A single clone of comboText under playerRoot, made in Start and reused for each combo
        /// display.
        /// </summary>
        private DamageNumber comboParticle;
        /// <summary>
        /// Parries counted during the current 0.1 second window; countingCombo is true while that
        /// window's coroutine is waiting.
        /// </summary>
        private int comboCounter;
        private bool countingCombo;

        [Header("UI")]
        [SerializeField] private ParticleSystem revivePS;

        /// <summary>
        /// Pool ids handed out by AddParticleSystem; they are assigned in Start, so handlers need
        /// Start to have run before they fetch effects.
        /// </summary>
        private int cellsSamplesId, dnaSamplesId, virusSamplesId;
        private int bulletDestroyedId, stoneDestroyedId;
        private int enemyDeathBloodId, enemyDeathPoisonId, enemyDeathLaserId, enemyDeathNestId, robobotDeathId;

        // --- PSs ---
        [Header("COMBAT")]
        [SerializeField] private GameObject enemyDeathBloodPS;
        [SerializeField] private GameObject enemyDeathPoisonPS, enemyDeathLaserPS, enemyDeathNestPS, robobotDeathPS;
        [SerializeField] private DamageNumber comboText;

        [SerializeField] private GameObject cellsSamplesPS, dnaSamplesPS, virusSamplesPS, bulletDestroyPS, stoneDestroyPS;

        [SerializeField] private ParticleSystem rewardSpawnPS;
        /// <summary>
        /// A fixed set of reward counters; none are created when all are busy.
        /// </summary>
        [SerializeField] private List<RewardQuantityNum> rewardNums;

        [Header("WORLD AMBIENCES")]
        [SerializeField] private GameObject bloodAmbiencePS;
        [SerializeField] private GameObject poisonAmbiencePS, laserAmbiencePS, nestAmbiencePS;

        [Header("ACTIVE PARTICLES")]
        [SerializeField] private CharacterType currentCharacter;
        /// <summary>
        /// Indexed by the integer value of CharacterType, so the list order must follow that enum's
        /// order.
        /// </summary>
        [SerializeField] private List<ParticleSystem> activeSkillParticles;


        /// <summary>
        /// Base size of the damage-number pool. Extra numbers created under load are destroyed on
        /// world unload until the pool is back to this count.
        /// </summary>
        [SerializeField] private int damageNumAmount = 15;
        [SerializeField] private GameObject damageNumPrefab;

        private List<DamageNumber> damageNumPool;


        void Awake()
        {
            // Singletons are read in Awake, so AppController and RunManager must already exist
            // when this component awakes.
            eventBus = AppController.Instance.GetEventManager();

            playerRoot = RunManager.Instance.GetPlayerRoot();

            particles = new List<PoolItem<ParticleSystem>>();

            eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
            eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
            eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
            eventBus.Subscribe<OnRewardSpawned>(OnRewardSpawned);
            eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Subscribe<OnPlayerActiveReach>(OnPlayerActiveReach);
            eventBus.Subscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
            eventBus.Subscribe<OnPlayerHeal>(OnPlayerHeal);
        }


        void Start()
        {
            // Ids start at 1 and grow by one per AddParticleSystem call, so with no earlier call
            // the ten calls below get ids 1 through 10 in order.
            particleId = 1;

            comboParticle = Instantiate(comboText, playerRoot);
            comboParticle.gameObject.SetActive(false);

            // Each call makes that many stopped copies under playerRoot. All are expandable, so a
            // busy pool grows instead of dropping the effect.
            enemyDeathBloodId = AddParticleSystem(enemyDeathBloodPS, 10, true, playerRoot);
            enemyDeathPoisonId = AddParticleSystem(enemyDeathPoisonPS, 10, true, playerRoot);
            enemyDeathLaserId = AddParticleSystem(enemyDeathLaserPS, 10, true, playerRoot);
            enemyDeathNestId = AddParticleSystem(enemyDeathNestPS, 10, true, playerRoot);
            robobotDeathId = AddParticleSystem(robobotDeathPS, 2, true, playerRoot);

            cellsSamplesId = AddParticleSystem(cellsSamplesPS, 2, true, playerRoot);
            dnaSamplesId = AddParticleSystem(dnaSamplesPS, 2, true, playerRoot);
            virusSamplesId = AddParticleSystem(virusSamplesPS, 2, true, playerRoot);

            bulletDestroyedId = AddParticleSystem(bulletDestroyPS, 15, true, playerRoot);
            stoneDestroyedId = AddParticleSystem(stoneDestroyPS, 5, true, playerRoot);

            // Read once here, so OnPlayerActiveReach keeps using this character's list entry for
            // the rest of this object's life.
            currentCharacter = RunManager.Instance.GetActivePlayer().GetCharacterType();

            damageNumPool = new List<DamageNumber>();
            // Prewarms damageNumAmount inactive numbers parented to this object.
            for (int i=0; i<damageNumAmount; i++)
            {
                CreateDmgNum();
            }

        }

        void OnDestroy()
        {
            eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
            eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
            eventBus.Unsubscribe<OnRewardSpawned>(OnRewardSpawned);
            eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Unsubscribe<OnPlayerActiveReach>(OnPlayerActiveReach);
            eventBus.Unsubscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
            eventBus.Unsubscribe<OnPlayerHeal>(OnPlayerHeal);
        }


        /// <summary>
        /// Instantiates amount copies of prefab under parent, stops each and tags all of them with
        /// the current particleId, then returns that id and advances the counter. Example: with
        /// particleId at 4 and amount 2, two entries with id 4 are added, 4 is returned and the
        /// next call gets 5. An amount of 0 still uses up an id but adds nothing, so
        /// GetParticleSystem returns null for it. The prefab root must carry a ParticleSystem.
        /// </summary>
        public int AddParticleSystem(GameObject prefab, int amount, bool expandable, Transform parent)
        {
            for (int i = 0; i < amount; i++)
            {
                PoolItem<ParticleSystem> particle = new PoolItem<ParticleSystem>
                {
                    item = Instantiate(prefab, parent).GetComponent<ParticleSystem>(),
                    id = particleId,
                    shouldExpand = expandable
                };
                particle.item.Stop();

                particles.Add(particle);
            }

            return particleId++;
        }

        /// <summary>
        /// Scans the pool for entries with the id, keeps the first as a template and returns the
        /// first one not playing. If every match is playing and the template is expandable, it
        /// clones the template under the same parent, stops the clone, adds it with the same id and
        /// returns it. With no matching entry or no expansion it returns null, and callers then
        /// skip the effect.
        /// </summary>
        public ParticleSystem GetParticleSystem(int particleId)
        {
            // Each field is set by hand so the struct is fully assigned before the loop; a null
            // item means no match has been found yet.
            PoolItem<ParticleSystem> poolItem;
            poolItem.item = null;
            poolItem.shouldExpand = false;
            poolItem.id = 0;

            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].id == particleId)
                {
                    if (poolItem.item == null)
                    {
                        poolItem = particles[i];
                    }

                    if (!particles[i].item.isPlaying)
                    {
                        return particles[i].item;
                    }
                }
            }


            // Can Expand
            if (poolItem.item != null && poolItem.shouldExpand)
            {
                PoolItem<ParticleSystem> expandingParticle = new PoolItem<ParticleSystem>
                {
                    item = Instantiate(poolItem.item.gameObject, poolItem.item.transform.parent).GetComponent<ParticleSystem>(),
                    id = poolItem.id,
                    shouldExpand = poolItem.shouldExpand
                };
                expandingParticle.item.Stop();

                particles.Add(expandingParticle);
                return expandingParticle.item;
            }



            return null;
        }

        /// <summary>
        /// Stops matching instances without clearing them, so particles already emitted finish on
        /// screen.
        /// </summary>
        public void StopAllParticleSystems(int particleId)
        {
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].id == particleId)
                {
                    particles[i].item.Stop();
                }
            }
        }

        /// <summary>
        /// Stops and clears every playing instance, so live particles vanish at once.
        /// </summary>
        public void StopAllParticleSystems()
        {
            for (int i = 0; i < particles.Count; i++)
            {
                if (particles[i].item.isPlaying)
                {
                    particles[i].item.Stop();
                    particles[i].item.Clear();
                }
            }
        }


        /// <summary>
        /// Destroys each instance with the id and removes its entry; walking backward keeps
        /// RemoveAt from shifting entries not yet visited. Later GetParticleSystem calls for that
        /// id return null.
        /// </summary>
        public void ClearParticleSystem(int particleId)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                if (particles[i].id == particleId)
                {
                    if (particles[i].item != null)
                    {
                        Destroy(particles[i].item.gameObject);
                    }

                    particles.RemoveAt(i);
                }
            }
        }

        public void StopPlayerActiveParticle()
        {
            activeSkillParticles[((int)currentCharacter)].Stop();
        }

        /// <summary>
        /// Runs once per burst of parries. OnPlayerParry starts it only while countingCombo is
        /// false, and further parries in the next 0.1 seconds just raise comboCounter. The total is
        /// then shown at the player only if it reached 3. Example: parries at 0, 0.03 and 0.08
        /// seconds show a combo of 3 once, while a lone parry shows nothing. The counter resets
        /// either way.
        /// </summary>
        private IEnumerator DisplayDeflectCombo()
        {
            countingCombo = true;
            yield return new WaitForSeconds(0.1f);
            countingCombo = false;
            if (comboCounter >= 3)
            {
                comboParticle.gameObject.SetActive(true);
                comboParticle.DisplayCombo(comboCounter, RunManager.Instance.GetActivePlayer().GetPosition(), 3.2f);
            }

            comboCounter = 0;
        }


        /// <summary>
        /// Shows nothing when every reward counter is busy.
        /// </summary>
        public void DisplayRewardQuantity(int quantity, RewardItemType type, Vector3 location)
        {
            RewardQuantityNum rewardNum = GetAvailableRewardNum(location);
            if (rewardNum != null)
            {
                rewardNum.DisplayRewardQuantity(quantity, type);
            }
        }

        public void DisplayCurrencyQuantity(int quantity, CurrencyType type, Vector3 location)
        {
            RewardQuantityNum rewardNum = GetAvailableRewardNum(location);
            if (rewardNum != null)
            {
                rewardNum.DisplayCurrencyQuantity(quantity, type);
            }
        }

        /// <summary>
        /// Picks the first counter reporting IsAvailable, moves it to location and passes its list
        /// index along; returns null when none is free.
        /// </summary>
        private RewardQuantityNum GetAvailableRewardNum(Vector3 location)
        {
            for (int i = 0; i < rewardNums.Count; i++)
            {
                if (rewardNums[i].IsAvailable())
                {
                    rewardNums[i].SetLocation(location, i);
                    return rewardNums[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Plays a pooled DNA burst at pos and hands rewardNum to the ParticlesDNA component on
        /// that instance, so the prefab must carry that component. The virus and cell versions
        /// below follow the same steps with their own pools and the same component.
        /// </summary>
        public void SpawnDNAParticles(Vector3 pos, int rewardNum)
        {
            var ps = GetParticleSystem(dnaSamplesId);
            if (ps != null)
            {
                ps.transform.position = pos;
                ps.Play();
                ps.gameObject.GetComponent<ParticlesDNA>().Activate(rewardNum);
            }
        }

        public void SpawnVirusParticles(Vector3 pos, int rewardNum)
        {
            var ps = GetParticleSystem(virusSamplesId);
            if (ps != null)
            {
                ps.transform.position = pos;
                ps.Play();
                ps.gameObject.GetComponent<ParticlesDNA>().Activate(rewardNum);

            }
        }

        public void SpawnCellParticles(Vector3 pos, int rewardNum)
        {
            var ps = GetParticleSystem(cellsSamplesId);
            if (ps != null)
            {
                ps.transform.position = pos;
                ps.Play();
                ps.gameObject.GetComponent<ParticlesDNA>().Activate(rewardNum);
            }
        }

        /// <summary>
        /// Reuses the first inactive pooled number. When all are active, CreateDmgNum adds one
        /// more, so the pool grows as needed until the next world unload trims it.
        /// </summary>
        public void DisplayDamageNumber(MutationFamily damageFamily, int dmg, Vector3 pos, float offset)
        {
            foreach (DamageNumber num in damageNumPool)
            {
                if (!num.gameObject.activeSelf)
                {
                    ShowDamageNum(num, damageFamily, dmg, pos, offset);
                    return;
                }
            }

            ShowDamageNum(CreateDmgNum(), damageFamily, dmg, pos, offset);
        }

        /// <summary>
        /// Activates the object before placing and filling it, so a reused number shows at the new
        /// position with the new value.
        /// </summary>
        private void ShowDamageNum(DamageNumber num, MutationFamily damageFamily, int dmg, Vector3 pos, float offset)
        {
            num.gameObject.SetActive(true);
            num.gameObject.transform.position = pos;
            num.SetHeightOffset(offset);
            num.DisplayDamageNum(dmg, damageFamily);
        }

        /// <summary>
        /// Creates an inactive number under this object and appends it to the pool, so the caller
        /// gets a number that is already tracked.
        /// </summary>
        private DamageNumber CreateDmgNum()
        {
            DamageNumber dmgNum = Instantiate(damageNumPrefab, transform).GetComponent<DamageNumber>();
            dmgNum.gameObject.SetActive(false);

            damageNumPool.Add(dmgNum);
            return dmgNum;
        }

        /// <summary>
        /// Destroys entries beyond the first damageNumAmount, starting from the end. Example: with
        /// damageNumAmount 15 and 18 pooled, indices 17, 16 and 15 are destroyed and 15 remain.
        /// </summary>
        private void CleanAdditionalInstancedNums()
        {
            for (int i = damageNumPool.Count - 1; i > damageNumAmount-1 ; i--)
            {
                Destroy(damageNumPool[i].gameObject);
                damageNumPool.RemoveAt(i);
            }
        }


        /// <summary>
        /// Skips every boss except RoboBoss, and every miniboss, then chooses a death burst by the
        /// current world. A champion's burst plays at 1.5 times scale and any other enemy's is
        /// reset to 1; the reset is needed because pooled instances keep the scale of their last
        /// use.
        /// </summary>
        private void OnEnemyDeath(OnEnemyDeath eventData)
        {
            ParticleSystem currentParticle = null;
            if ((eventData.Enemy.IsBoss() && eventData.Enemy.GetEnemyType() != EnemyType.RoboBoss) || eventData.Enemy.IsMiniboss()) return;

            switch (RunManager.Instance.GetCurrentWorld())
            {
                case World.Training:
                    // In Training, RoboBoss gets the robobot burst and every other enemy uses the
                    // laser one.
                    currentParticle = (eventData.Enemy.GetEnemyType() == EnemyType.RoboBoss) ? GetParticleSystem(robobotDeathId) : GetParticleSystem(enemyDeathLaserId);
                    break;
                case World.Blood:
                    currentParticle = GetParticleSystem(enemyDeathBloodId);
                    break;
                case World.Poison:
                    currentParticle = GetParticleSystem(enemyDeathPoisonId);
                    break;
                case World.Laser:
                    currentParticle = GetParticleSystem(enemyDeathLaserId);
                    break;
                case World.Nest:
                    currentParticle = GetParticleSystem(enemyDeathNestId);
                    break;
                case World.Final:
                    currentParticle = GetParticleSystem(enemyDeathBloodId);
                    break;
                default:
                    currentParticle = GetParticleSystem(enemyDeathBloodId);
                    break;
            }

            if (currentParticle != null)
            {
                currentParticle.transform.localScale = (eventData.Enemy.IsChampion()) ? Vector3.one * 1.5f : Vector3.one;
                currentParticle.transform.position = eventData.Enemy.GetParticlesRoot().position;
                currentParticle.Play();
            }

            
        }


        /// <summary>
        /// Only Normal and Big projectile types have an impact burst; any other type plays nothing.
        /// </summary>
        private void OnProjectileDestroy(OnProjectileDestroy eventData)
        {
            ParticleSystem currentParticle = null;
            
            if (eventData.Projectile.GetProjectileType() == ProjCollisionFX.Normal)
            {
                currentParticle = GetParticleSystem(bulletDestroyedId);
            }
            else if (eventData.Projectile.GetProjectileType() == ProjCollisionFX.Big)
            {
                currentParticle = GetParticleSystem(stoneDestroyedId);
            }

            if (currentParticle != null)
            {
                // DestroyPos is applied as a local position, so it is read relative to the
                // instance's parent, which is playerRoot for the pools made in Start and their
                // clones.
                currentParticle.transform.localPosition = eventData.DestroyPos;
                currentParticle.Play();
            }
        }


        /// <summary>
        /// Moves the single shared system to the player's current position and plays it.
        /// </summary>
        private void OnRewardSpawned(OnRewardSpawned eventData)
        {
            rewardSpawnPS.transform.position = RunManager.Instance.GetActivePlayer().GetPosition();
            rewardSpawnPS.Play();
        }


        /// <summary>
        /// Stops death bursts so none carry over into the next room, then prunes the pool.
        /// </summary>
        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            StopAllParticleSystems(enemyDeathBloodId);
            StopAllParticleSystems(enemyDeathPoisonId);
            StopAllParticleSystems(enemyDeathLaserId);
            StopAllParticleSystems(robobotDeathId);

            // Walks the pool backward. Entries parented under enemyRoot are destroyed and removed,
            // and entries under other parents stay. When enemyRoot is not yet set or an item is
            // already destroyed, the entry is only removed from the list and its object is left in
            // place.
            for (int i = particles.Count - 1; i > 0; i--)
            {
                if (enemyRoot != null && particles[i].item != null)
                {
                    if(particles[i].item.transform.parent == enemyRoot)
                    {
                        Destroy(particles[i].item.gameObject);
                        particles.RemoveAt(i);
                    }
                }
                else
                {
                    particles.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Caches the world's enemy root for OnRoomUnloaded and turns on the matching ambience;
        /// worlds without a case, such as Training and Final, get none.
        /// </summary>
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            enemyRoot = WorldManager.Instance.GetEnemyRoot();

            switch (eventData.WorldLoaded)
            {
                case World.Blood:
                    bloodAmbiencePS.SetActive(true);
                    break;
                case World.Poison:
                    poisonAmbiencePS.SetActive(true);
                    break;
                case World.Laser:
                    laserAmbiencePS.SetActive(true);
                    break;
                case World.Nest:
                    nestAmbiencePS.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns off that world's ambience, then trims damage numbers created beyond the base pool
        /// size.
        /// </summary>
        private void OnWorldUnloaded(OnWorldUnloaded eventData)
        {
            switch (eventData.WorldUnloaded)
            {
                case World.Blood:
                    bloodAmbiencePS.SetActive(false);
                    break;
                case World.Poison:
                    poisonAmbiencePS.SetActive(false);
                    break;
                case World.Laser:
                    laserAmbiencePS.SetActive(false);
                    break;
                case World.Nest:
                    nestAmbiencePS.SetActive(false);
                    break;
                default:
                    break;
            }

            CleanAdditionalInstancedNums();
        }

        /// <summary>
        /// The first parry of a window starts the combo coroutine; later parries only add to the
        /// count it reads when the window ends.
        /// </summary>
        private void OnPlayerParry(OnPlayerParry eventData)
        {
            comboCounter += 1;
            if (!countingCombo)
            {
                StartCoroutine(DisplayDeflectCombo());
            }
        }

        /// <summary>
        /// Plays the active-skill particle whose list index equals the numeric value of the
        /// character type read in Start.
        /// </summary>
        public void OnPlayerActiveReach(OnPlayerActiveReach eventData)
        {
            activeSkillParticles[((int)currentCharacter)].Play();
        }

        public void OnPlayerActiveFinished(OnPlayerActiveFinished eventData)
        {
            StopPlayerActiveParticle();
        }

        /// <summary>
        /// Only revives play the effect; ordinary heals show nothing here.
        /// </summary>
        private void OnPlayerHeal(OnPlayerHeal eventData)
        {
            if (eventData.Revive)
            {
                revivePS.Play();
            }
        }

    }
}
