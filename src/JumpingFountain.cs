/*
 * Fires particle jets for one fountain tile. Start takes a ParticleSystem from each assigned
 * object, records the tile coordinate and registers with JumpingFountainScheduler, which calls
 * play on each tick while the fountain is on screen; OnDestroy unregisters it.
 */
using UnityEngine;

public class JumpingFountain : MonoBehaviour
{
    /// <summary>
    /// Corners in order around the tile, 0.47 off centre on x and z, so consecutive indices share
    /// an edge.
    /// </summary>
    private static Vector3[] cornerOffsets = new Vector3[4]{
        new Vector3(-0.47f, 0f, -0.47f),
        new Vector3(0.47f, 0f, -0.47f),
        new Vector3(0.47f, 0f, 0.47f),
        new Vector3(-0.47f, 0f, 0.47f)};

public CaldavoEvent triggerSound;

    public GameObject[] fountainParticleObjects;

    private ParticleSystem[] fountainParticles;

    private int prevTime;

    private int fountainTick;

    private int availableParticleSystem;

    private MeshRenderer meshRenderer;

    private int lastAudioTriggerFrame = 0;

    public TileVector3 tilePosition
    {
        get;
        private set;
    }

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Start()
    {
        fountainParticles = new ParticleSystem[fountainParticleObjects.Length];
        for (int i = 0; i < fountainParticleObjects.Length; i++)
        {
            fountainParticles[i] = fountainParticleObjects[i].GetComponentInChildren<ParticleSystem>();
        }
        // The scheduler's patterns stagger fountains by these floored values; for example, x 3.6
        // becomes 3 and x -0.2 becomes -1.
        tilePosition = new TileVector3(Mathf.FloorToInt(this.transform.position.x), MathUtility.roundToTileY(this.transform.position.y), Mathf.FloorToInt(this.transform.position.z));
        JumpingFountainScheduler.Instance.addFountain(this);
    }

    void OnDestroy()
    {
        JumpingFountainScheduler.Instance.removeFountain(this);
    }

    public void play(int fromCorner, int toCorner)
    {
        Vector3 fromPosition = this.transform.position + cornerOffsets[fromCorner];
        Vector3 toPosition = this.transform.position + cornerOffsets[toCorner];
        fountainParticleObjects[availableParticleSystem].transform.position = fromPosition;
        fountainParticleObjects[availableParticleSystem].transform.forward = toPosition - fromPosition;
        fountainParticles[availableParticleSystem].Play();
        // Round-robin over the pool: with three objects the slot goes 0, 1, 2, 0, restarting the
        // oldest jet.
        availableParticleSystem = (availableParticleSystem + 1) % fountainParticleObjects.Length;

        // Patterns can call play up to four times on one fountain in a tick; only the first call
        // in a frame starts the sound.
        if (lastAudioTriggerFrame != Time.frameCount)
        {
            triggerSound.playFlat(this.transform, false);
        }
        lastAudioTriggerFrame = Time.frameCount;
    }

    public bool isVisible()
    {
        return meshRenderer.isVisible;
    }

}
