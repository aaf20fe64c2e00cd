/*
 * Floating eye that owns its own crystal pool and moves between points. SetNewDestination sends it
 * to a point and reports arrival with an event. ComeBack makes it chase a transform at a fixed 45
 * units per second and hide on reaching it. While still, it turns toward the last aim unless a
 * shot has paused turning for half a second. ShootCrystal fires a pooled crystal or, when
 * skipAttack is set, publishes a skip event instead.
 */
using UnityEngine;
using System.Collections;
using Dorradex.Managers;

public class CorruptedEye : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private DamageSource corruptedCrystal;

    private const float currBackSpeed = 45f;
    private float currSpeed;
    private bool canRotate;
    private bool moving;
    private Vector3 target;
    private Transform toFollow;
    private bool comeBack;
    private int crystalId;
    private bool useLerp;
    private Quaternion targetRotation;
    private bool skipAttack;
    private Coroutine disableRotation;

    #region Mono Methods
    private void Awake()
    {
        DamageSource crystal = Instantiate(corruptedCrystal, transform.parent).GetComponent<DamageSource>();
        // Five crystals are pooled. Corrupted reads the id through GetCrystalId.
        crystalId = RunManager.Instance.GetPoolManager().AddDamageSource(crystal.gameObject, 5, false);
    }

    private void FixedUpdate()
    {
        Vector3 trgt = comeBack ? toFollow.position : target;
        // A recall finishes within 1 unit of the followed transform, a normal move within 0.2
        // units.
        float distFromTarget = comeBack ? 1 : 0.2f;
        if (moving)
        {
            if (Vector3.Distance(transform.position, trgt) > distFromTarget)
            {
                if (useLerp)
                {
                    // Lerp moves by currSpeed times the step as a fraction of the gap, so the eye
                    // decelerates. Without decelerate, even SetNewDestination ignores currSpeed
                    // and uses 45.
                    transform.position = Vector3.Lerp(transform.position, trgt, Time.deltaTime * currSpeed);
                }
                else
                {
                    transform.position = Vector3.MoveTowards(transform.position, trgt, Time.deltaTime * currBackSpeed);
                }
            }
            else
            {
                moving = false;
                if (comeBack)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    AppController.Instance.GetEventManager().Publish<OnEyeReachedDestination>(new OnEyeReachedDestination(this));
                }
            }
        }
        else if(canRotate)
        {
            // Turning happens only when not moving and not paused by a shot.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 6);
        }
    }

    #endregion

    public void ShootCrystal(Vector3 direction, float distance, float speed, float damage, Source source)
    {
        if (!skipAttack)
        {
            DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(crystalId);
            ds.SetInitialSource(source);
            ds.gameObject.SetActive(true);
            ds.SetLifeTime(distance/speed);
            ProjectileBehaviour crystal = (ProjectileBehaviour)ds;
            crystal.Shoot(transform.position, direction.normalized, speed, damage, MutationFamily.Damage);
        }
        else
        {
            AppController.Instance.GetEventManager().Publish<OnEyeSkipAttack>(new OnEyeSkipAttack(this));

        }

        //stun rotation
        if(disableRotation != null) 
        {
            // Restarting the timer makes overlapping shots pause rotation for 0.5 s from the
            // latest shot.
            StopCoroutine(disableRotation);
        }

        disableRotation = StartCoroutine(DisableRotation(0.5f));
        anim.Play("Shoot", -1, 0);
    }

    public void UpdateRotation(Vector3 position, bool rotateDirectly = false)
    {
        // While moving, the call is ignored and targetRotation keeps its last value.
        if (moving) return;

        Vector3 toTarget = (position - transform.position).normalized;
        toTarget.y = 0;
        targetRotation = Quaternion.LookRotation(toTarget, Vector3.up);

        if (rotateDirectly)
        {
            transform.rotation = Quaternion.LookRotation(toTarget, Vector3.up);
        }
    }

    public void SetNewDestination(Vector3 position, bool decelerate, float speed = 8)
    {
        target = position;
        moving = true;
        comeBack = false;
        toFollow = null;
        useLerp = decelerate;
        currSpeed = speed;
        canRotate = true;
        // The eye faces its new destination immediately instead of turning gradually.
        UpdateRotation(target, true);
    }

    public void ComeBack(Transform trans)
    {
        moving = true;
        comeBack = true;
        toFollow = trans;
        useLerp = false;
    }

    public void Stop()
    {
        moving = false;
        comeBack = false;
        toFollow = null;
    }

    public void PlayStrikeAnim()
    {
        anim.Play("Strike", -1, 0);
    }

    private IEnumerator DisableRotation(float time)
    {
        canRotate = false;
        yield return new WaitForSeconds(time);
        canRotate = true;
    }

    #region Getters/Setters

    public Vector3 GetDestination() 
    { 
        return target;
    }

    public bool IsMoving() 
    {
        return moving;
    }

    public int GetCrystalId()
    {
        return crystalId;
    }

    public void SetSkipAttack(bool state)
    {
        skipAttack = state;
    }
    #endregion
}
