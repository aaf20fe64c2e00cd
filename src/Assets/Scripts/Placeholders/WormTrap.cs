/*
 * Runs a repeating worm attack until the waves finish. After a random delay it plays an alert and
 * a roar, waits two seconds, and starts rocks and a camera shake. It then lunges toward endPoint,
 * retreats toward its starting position and schedules the next attack. The finished event only
 * stops the next cycle; an attack already under way completes.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class WormTrap : MonoBehaviour
{
    [SerializeField]
    private float forwardSpeed = 1;
    [SerializeField]
    private float backwardSpeed = 1;
    [SerializeField]
    private Transform endPoint;
    [SerializeField]
    private ParticleSystem alertEffect;
    [SerializeField]
    private Vector2 minMaxAppearTime = new Vector2(5, 10);
    [SerializeField]
    private ParticleSystem rocksPS;
    [SerializeField]
    private AudioEntity audioEntity;
    private Vector3 originPos;
    private IEventBus eventBus;
    private bool roomOnGoing;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWavesFinished>(this.OnWavesFinished);

        roomOnGoing = true;
        originPos = transform.position;
        // Random.Range with float bounds picks the delay inside minMaxAppearTime, which is 5 to 10
        // seconds by default.
        StartCoroutine(Move(Random.Range(minMaxAppearTime.x, minMaxAppearTime.y)));
    }

    private IEnumerator Move(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (roomOnGoing)
        {
            alertEffect.Play();
            audioEntity.Play("wormRoar");
            yield return new WaitForSeconds(2);
            rocksPS.Play();
            RunManager.Instance.GetEffectManager().ShakeCamera(1, 0.5f, 40);

            float distance = 0;

            do
            {
                // Lerp covers a fixed share of the remaining distance per frame, so the lunge
                // slows near endPoint and ends once within 1 unit.
                transform.position = Vector3.Lerp(transform.position, endPoint.position, forwardSpeed * Time.deltaTime);
                distance = Vector3.Distance(transform.position, endPoint.position);
                yield return null;
            } while (distance > 1);

            rocksPS.Stop();

            do
            {
                // MoveTowards retreats at a constant backwardSpeed units per second and stops
                // within 1 unit of originPos without snapping to it.
                transform.position = Vector3.MoveTowards(transform.position, originPos, backwardSpeed * Time.deltaTime);
                distance = Vector3.Distance(transform.position, originPos);
                yield return null;
            } while (distance > 1);

            if (roomOnGoing)
            {
                StartCoroutine(Move(Random.Range(minMaxAppearTime.x, minMaxAppearTime.y)));
            }
        }
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        roomOnGoing = false;
    }


    void OnDestroy()
    {
        if (eventBus != null)
            eventBus.Unsubscribe<OnWavesFinished>(this.OnWavesFinished);
    }
}
