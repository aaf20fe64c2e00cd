/*
 * A bomb for the survival room. Init aims it from a spawn point at the nexus. Each physics step,
 * an enemy-sourced bomb within 3 units of the nexus is destroyed and calls HitNexus. Every
 * destroyed bomb places a pooled explosion at its position.
 */
using UnityEngine;

public class SurvivalBomb : ProjectileBehaviour {
    [Header("SURVIVAL BOMB")]
    [SerializeField] GameObject playerExplosionDS;

    Vector3 nexusPos;
    int explosionId;
    SurvivalChamber survivalChamber;
    bool collidedWithNexus;
    float explosionDamage;

    #region UNITY CALLBACKS
    protected override void Awake() {
        base.Awake();

        GameObject explosionGO = Instantiate(playerExplosionDS, Dorradex.Managers.RunManager.Instance.GetPlayerRoot());
        DamageSource explosionDS = explosionGO.GetComponent<DamageSource>();
        // Each bomb adds its own explosion to the pool and keeps the id that Destroy uses.
        explosionId = Dorradex.Managers.RunManager.Instance.GetPoolManager().AddDamageSource(explosionDS.gameObject, 1, true);
    }
    #endregion

    #region BASIC METHODS
    public void Init(SurvivalChamber chamber, Vector3 position, Vector3 nexusPosition, float speed, float explosionDmg) {
        survivalChamber = chamber;
        nexusPos = nexusPosition;
        // This is reset on every Init because pooled bombs are reused.
        collidedWithNexus = false;
        explosionDamage = explosionDmg;

        SetSize(1.4f);
        Shoot(position, nexusPos - position, speed, 0, MutationFamily.None, true);
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();

        CheckNexusCollision();
    }
    #endregion

    void CheckNexusCollision() {
        if(GetSource() == Source.Enemy && Vector3.Distance(transform.position, nexusPos) < 3) {
            collidedWithNexus = true;
            // The flag is set before Destroy runs, so the explosion at the nexus is given zero
            // damage.
            Destroy();
            survivalChamber.HitNexus();
        }
    }

    #region INTERFACE IMPLEMENTATION
    public override void Destroy() {
        base.Destroy();

        DamageSource explosionDS = Dorradex.Managers.RunManager.Instance.GetPoolManager().GetDamageSource(explosionId);
        explosionDS.gameObject.SetActive(true);
        explosionDS.SetSize(4);
        explosionDS.SetPosition(transform.position);
        // Explosions away from the nexus deal explosionDamage; explosions at the nexus deal none.
        explosionDS.SetDamage(collidedWithNexus ? 0 : explosionDamage, MutationFamily.None);
    }

    public override void SetDeflectedByPlayer(bool state) {
        base.SetDeflectedByPlayer(state);

        eventBus.Publish(new OnSurvivalBombDeflected());
    }
    #endregion
}
