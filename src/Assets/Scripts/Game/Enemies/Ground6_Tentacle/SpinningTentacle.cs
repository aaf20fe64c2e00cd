/*
 * A spinning arm that lays a line of stationary, non-deflectable bullets along its forward
 * direction and sweeps them by rotating a CurveRotation root. Start places its damage source under
 * that root and registers it with the pool manager, keeping the returned id for later lookups.
 * StopSpinBullets paces its removals with the spawnBulletsTime stored by SpawnBullets, so
 * SpawnBullets needs to run before StopSpin.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpinningTentacle : MonoBehaviour
{
    [SerializeField] private GameObject damageSource;
    [SerializeField] private Animator anim;
    [SerializeField] private CurveRotation rotationRoot;

    private float spawnBulletsTime;

    private int damageSourceId;

    private void Start()
    {
        DamageSource ds = Instantiate(damageSource, rotationRoot.transform).GetComponent<DamageSource>();
        RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, 5, true);
        damageSourceId = ds.GetId();
    }

    public void Spawn() 
    {
        gameObject.SetActive(true);
        anim.Play("Appear");
    }

    public void SpawnBullets(float spawnTime, float lineNumBullets, float lineLength, float damage) 
    {
        spawnBulletsTime = spawnTime;
        StartCoroutine(SpawnSpinBullets(lineNumBullets, lineLength, damage));
    }

    private IEnumerator SpawnSpinBullets(float lineNumBullets, float lineLength, float damage)
    {
        // For example, spawnTime 2 with 10 bullets places one every 0.2 s. Because lineNumBullets
        // is a float, 7.5 still yields 8 bullets.
        float bulletSpawnDuration = spawnBulletsTime / lineNumBullets;
        for (int i = 0; i < lineNumBullets; i++) 
        {
            DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                // For example, lineLength 20 over 10 bullets spaces them 2 units apart. Bullet i
                // sits 2·i ahead, so the first one is at the tentacle itself.
                float projDistance = lineLength / lineNumBullets;
                Vector3 pos = transform.position + transform.forward * projDistance * i;
                pos.y = 2;

                ProjectileBehaviour bullet = (ProjectileBehaviour)ds;
                // Zero speed keeps each bullet fixed in place.
                bullet.Shoot(pos, transform.forward, 0, damage, MutationFamily.None, false);
                bullet.ChangeDeflectable(false);
            }

            yield return new WaitForSeconds(bulletSpawnDuration);
        }
    }

    public void Spin(float speed, float duration) 
    {
        rotationRoot.SetDuration(duration);
        rotationRoot.SetSpeed(speed);
    }

    public void StopSpin() 
    {
        StartCoroutine(StopSpinBullets());
    }

    private IEnumerator StopSpinBullets() 
    {
        rotationRoot.SetSpeed(0);

        // Bullets are disabled in reverse list order, with the spawn time spread evenly across
        // however many the pool returns.
        List<DamageSource> bullets = RunManager.Instance.GetPoolManager().GetAllDamageSources(damageSourceId);

        float bulletSpawnDuration = spawnBulletsTime / bullets.Count;
        for (int i = bullets.Count - 1; i >= 0; i--) 
        {
            bullets[i].Disable();
            yield return new WaitForSeconds(bulletSpawnDuration);
        }
    }

    public void Hide()
    {
        anim.Play("Hide");
        // Invoke calls the private DisableEntity by name after 1.5 s.
        Invoke("DisableEntity", 1.5f);
    }

    private void DisableEntity()
    {
        gameObject.SetActive(false);
    }
}
