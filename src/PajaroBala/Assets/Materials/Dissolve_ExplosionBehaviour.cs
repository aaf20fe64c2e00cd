/*
 * Drives a shockwave and explosion effect from keyboard input. Space restarts the wave radius from
 * waveStartPoint and plays the explosion particles. FixedUpdate then grows the radius at
 * explosionSpeed and publishes it, with a fixed world-origin centre, as global shader values. A
 * separate key limits the main camera to two layers.
 */
using UnityEngine;

public class ChangeMaterial : MonoBehaviour
{
    public GameObject player;
    /// <summary>
    /// currentPoint starts equal to maxDIstance, so FixedUpdate publishes nothing until Explode
    /// lowers it.
    /// </summary>
    float currentPoint = 20;
    float maxDIstance = 20;
    public Renderer mainMat;
    public Rigidbody rb;
    public float dissolveAmount;
    private float hitAmount;
    public Material waveMT;
    
    public float explosionSpeed;
    private float waveStartPoint;

    public ParticleSystem explosionWave;
    public ParticleSystem spawnAnim;

    
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space))
        {
            Explode();
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            // Sets the mask to the bitwise OR of the two layers' bits, so only objects on the
            // Player or VFX_FRONT layers are drawn.
            Camera.main.cullingMask = (1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("VFX_FRONT"));
        }


    }

    void ActivatePLayer()
    {
        player.SetActive(true);
    }

    private void FixedUpdate()
    {
        if(currentPoint < maxDIstance)
        {
            // Inside FixedUpdate, Time.deltaTime gives the fixed step. Growth stops once the
            // radius reaches or passes maxDIstance.
            currentPoint += Time.deltaTime * explosionSpeed;
            Shader.SetGlobalFloat("Schockwave_Distance", currentPoint);
            Shader.SetGlobalVector("Schockwave_Position", Vector3.zero);
            
        }
    }
    
    void Push()
    {
    }

    void Explode()
    {
        // Rewinding the radius below maxDIstance is what restarts the growth in FixedUpdate.
        currentPoint = waveStartPoint;
        explosionWave.Play();
    }
}
