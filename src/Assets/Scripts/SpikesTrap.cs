/*
 * Springs spikes when a collider on the Player layer enters the trigger, unless the waves-finished
 * event has disabled the trap. The trigger stays off for the length of the appear animation. An
 * alert sound plays at once and the hit sound 0.2 seconds later.
 */
using UnityEngine;
using Dorradex.Managers;

public class SpikesTrap : MonoBehaviour
{
    [SerializeField] Animator anim;
    [SerializeField] BoxCollider trigger;
    bool disabled=false;
    AudioEntity audioEntity;

    // Start is called before the first frame update
    void Start()
    {
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(OnWavesFinished);
        audioEntity = GetComponent<AudioEntity>();
    }

    void OnWavesFinished(OnWavesFinished eventData)
    {
        disabled = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (disabled) return;

        if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            trigger.enabled = false;
            audioEntity.Play("spikesAlert");
            Invoke("PlaySpikesSound", 0.2f);
            SpawnSpikes();
        }
    }

    void SpawnSpikes()
    {
        anim.Play("SpikesAppear",-1,0);
        // A zero-delta update applies the Play call now, so the length read next belongs to the
        // newly played state.
        anim.Update(0f);
        Invoke("SpikesFinished", anim.GetCurrentAnimatorStateInfo(0).length);
    }

    void SpikesFinished()
    {
        // Re-arms the trap once the animation length has passed.
        trigger.enabled = true;
    }

    void PlaySpikesSound()
    {
        audioEntity.Play("spikesHit");
    }
}
