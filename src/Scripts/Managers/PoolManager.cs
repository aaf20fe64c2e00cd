/*
 * Pools DamageSource objects under integer ids handed out by AddDamageSource, which makes the
 * given object the first pool entry and clones it for the rest. Callers keep the returned id and
 * call GetDamageSource to fetch an inactive instance, which is cloned when all are active and the
 * pool is expandable. An instance counts as free when its GameObject is inactive, and ids are
 * matched through each DamageSource's own GetId. When a room unloads, entries under the world's
 * enemy root are destroyed unless their id was registered to be kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorradex.Managers
{
    public class PoolManager : MonoBehaviour
    {
        /// <summary>
        /// Last id handed out; it is incremented before use, so the first id is 1.
        /// </summary>
        private int poolId;

        private EventManager eventManager;
        private Transform enemyRoot;

        [SerializeField] private List<PoolItem<DamageSource>> damageSources;
        /// <summary>
        /// Ids whose entries OnRoomUnloaded skips; AddDamageSource fills it when ignoreParent is
        /// true.
        /// </summary>
        private readonly HashSet<int> keptOnRoomUnload = new HashSet<int>();

        void Awake()
        {
            eventManager = AppController.Instance.GetEventManager();
            damageSources = new List<PoolItem<DamageSource>>();

            eventManager.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        }

        void OnDestroy()
        {
            eventManager.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        }


        /// <summary>
        /// go becomes the first entry, and stackAmount minus one clones are made beside it under
        /// the same parent, all sharing the new id. Example: stackAmount 3 gives go plus two
        /// clones, all with id n. pierce is set on go before the clones are made. Each clone is
        /// disabled on its own, and go is disabled only after all cloning is done. A stackAmount of
        /// 0 or 1 still yields the single original entry.
        /// </summary>
        public int AddDamageSource(GameObject go, int stackAmount, bool expandable = true, bool pierce = false, bool ignoreParent = false)
        {
            poolId++;
            if (pierce) go.GetComponent<ProjectileBehaviour>().SetInitialPierce(true);
            if (ignoreParent) keptOnRoomUnload.Add(poolId);

            PoolItem<DamageSource> damageSource;
            damageSource.item = go.GetComponent<DamageSource>();
            damageSource.id = poolId;
            damageSource.shouldExpand = expandable;

            damageSource.item.SetId(damageSource.id);
            damageSources.Add(damageSource);

            for (int i = 1; i < stackAmount; i++)
            {
                PoolItem<DamageSource> instancedSource;
                instancedSource.item = Instantiate(go, go.transform.parent).GetComponent<DamageSource>();
                instancedSource.id = damageSource.id;
                instancedSource.shouldExpand = expandable;

                instancedSource.item.SetId(instancedSource.id);
                instancedSource.item.Disable();

                damageSources.Add(instancedSource);
            }

            damageSource.item.Disable();
            return damageSource.id;
        }


        /// <summary>
        /// Returns the first matching instance whose GameObject is inactive. Otherwise, if the
        /// first match is expandable, it adds a clone of that match with the same id and returns
        /// the clone. With no match or no expansion it returns null.
        /// </summary>
        public DamageSource GetDamageSource(int damageSourceId)
        {
            PoolItem<DamageSource> poolItem;
            poolItem.item = null;
            poolItem.id = 0;
            poolItem.shouldExpand = false;

            for (int i = 0; i < damageSources.Count; i++)
            {
                // Matching uses the id stored on the DamageSource, which SetId keeps equal to the
                // entry id.
                if (damageSources[i].item.GetId() == damageSourceId)
                {
                    if (poolItem.item == null)
                    {
                        poolItem = damageSources[i];
                    }

                    if (!damageSources[i].item.gameObject.activeSelf)
                    {
                        return damageSources[i].item;
                    }
                }
            }


            // Can Expand
            if (poolItem.item != null && poolItem.shouldExpand)
            {
                PoolItem<DamageSource> expandingSource = new PoolItem<DamageSource>
                {
                    item = Instantiate(poolItem.item.gameObject, poolItem.item.transform.parent).GetComponent<DamageSource>(),
                    id = poolItem.id,
                    shouldExpand = poolItem.shouldExpand
                };

                expandingSource.item.SetId(damageSourceId);
                damageSources.Add(expandingSource);

                return expandingSource.item;
            }

            return null;
        }

        /// <summary>
        /// Collects every instance with the id, active or not, into a new list; the list is empty
        /// when none match.
        /// </summary>
        public List<DamageSource> GetAllDamageSources(int damageSourceId)
        {
            List<DamageSource> retrievedSources = new List<DamageSource>();

            for (int i = 0; i < damageSources.Count; i++)
            {
                if (damageSources[i].item.GetId() == damageSourceId)
                {
                    retrievedSources.Add(damageSources[i].item);
                }
            }


            return retrievedSources;
        }


        /// <summary>
        /// Calls Disable on every instance with the id but keeps them in the pool.
        /// </summary>
        public void DisableDamageSource(int id)
        {
            for (int i = 0; i < damageSources.Count; i++)
            {
                if (damageSources[i].item.GetId() == id)
                {
                    damageSources[i].item.Disable();
                }
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt does not skip entries. Inactive instances are destroyed at
        /// once, while active ones get DestroyOnDisable set instead of being destroyed while in
        /// use. Entries are removed from the list either way, and the id stays in keptOnRoomUnload.
        /// </summary>
        public void RemoveDamageSource(int id)
        {
            for (int i = damageSources.Count - 1; i >= 0; i--)
            {
                if (damageSources[i].item.GetId() == id)
                {
                    if (damageSources[i].item != null)
                    {
                        if (damageSources[i].item.gameObject.activeSelf)
                        {
                            damageSources[i].item.DestroyOnDisable = true;
                        }
                        else { Destroy(damageSources[i].item.gameObject); }
                    }

                    damageSources.RemoveAt(i);
                }
            }
        }

        // The only Pool Object that gets unloaded after new room is the damage source
        private void OnRoomUnloaded(OnRoomUnloaded eventData)
        {
            // Walks backward so removals do not shift entries not yet visited. Entries parented
            // under enemyRoot are destroyed and removed, and others stay. If enemyRoot is not yet
            // set or the item is already destroyed, the entry is only dropped from the list.
            for (int i = damageSources.Count - 1; i>= 0; i--)
            {
                if (keptOnRoomUnload.Contains(damageSources[i].id)) continue;
                if (enemyRoot != null && damageSources[i].item != null)
                {
                    if(damageSources[i].item.transform.parent == enemyRoot)
                    {
                        Destroy(damageSources[i].item.gameObject);
                        damageSources.RemoveAt(i);
                    }
                }
                else
                {
                    damageSources.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Caches the enemy root that OnRoomUnloaded compares parents against.
        /// </summary>
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            enemyRoot = WorldManager.Instance.GetEnemyRoot();
        }

    }
}
