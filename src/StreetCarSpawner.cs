/*
 * Spawns decorative street cars in the scenario editor's set-up and drives them straight ahead
 * until they leave the park. eventFixedUpdate counts down a random 1 to 10 second timer, spawns a
 * random prefab at the spawner, advances every car along the spawner's forward, and destroys cars
 * outside valid park positions. Update smooths the rendering by interpolating each car between its
 * last two fixed-step positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class StreetCarSpawner : ScenarioEditorOnlyDeco, IFixedUpdateEvent {
    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }
    public GameObject[] carGOs;

    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)] 
    float spawnCountdown;
    
    private List<CarInstance> carInstances = new List<CarInstance>();
    private float lastFixedUpdate;

    protected override void Awake() {
        base.Awake();
        // The spawner does not register tile listeners.
        this.registerTileListeners = false;
    }
    
    
    public override void Initialize() {
        base.Initialize();

        if (!GameController.Instance.isInScenarioEditor) {
            foreach (var render in GetComponentsInChildren<MeshRenderer>()) {
                render.enabled = false;            
            }
        }
        setCanBeDestroyedByPlayer(GameController.Instance.isInScenarioEditor);

        // A countdown restored from a multiplayer save is kept as it was, so that game resumes in
        // step. Every other non-preview spawner starts a fresh random countdown.
        if (!isPreview && (!isDeserialized || !this.deserializedFromContext.isContext(SerializationContext.Context.Multiplayer))) {
            this.resetCountdown();
        }
    }

    public override bool canBeSelected() {
        return GameController.Instance != null && GameController.Instance.isInScenarioEditor == true;
    }

    private void Update() {
        updateLogicTransform();

        if (this.isPreview) {
            return;
        }

        // This is the fraction of a fixed step elapsed since the last tick. For example, 0.01 s
        // into a 0.02 s step gives 0.5, and the result is clamped so it never goes past the
        // current position.
        float inter = Mathf.Clamp01((Time.time - this.lastFixedUpdate) / Time.fixedDeltaTime);
        foreach (var car in this.carInstances) {
            car.car.transform.position = Vector3.Lerp(car.previousPosition, car.currentPosition, inter);
        }
    }
    

    public void eventFixedUpdate() {
        if (this.isPreview) {
            return;
        }

        // This timestamp is the reference Update interpolates from.
        this.lastFixedUpdate = Time.time;
        
        spawnCountdown -= Time.deltaTime;
        if (spawnCountdown < 0)
        {
            resetCountdown();
            var carInstance = new CarInstance();
            carInstance.car = Instantiate(carGOs[RandomGenerator.Instance().Range(0, carGOs.Length)]);
            carInstance.car.transform.position = this.transform.position;
            carInstance.car.transform.forward = this.transform.forward;
            carInstance.velocity = 22.2222231f;
            carInstance.currentPosition = this.transform.position;
            this.carInstances.Add(carInstance);
        }

        // Walking backwards lets RemoveAt drop a car without skipping the next one.
        for (var i = this.carInstances.Count - 1; i >= 0; i--) {
            var carInstance = this.carInstances[i];
            carInstance.previousPosition = carInstance.currentPosition;
            // Each car moves 22.2222231 × 0.333333343, about 7.41 units per second, along the
            // spawner's current forward rather than its own.
            carInstance.currentPosition += this.transform.forward * (carInstance.velocity * 0.333333343f * Time.deltaTime);
            if (!GameController.Instance.park.isValidPosition(carInstance.currentPosition)) {
                Destroy(carInstance.car);
                this.carInstances.RemoveAt(i);
            }
        }
    }

    void resetCountdown()
    {
        spawnCountdown = RandomGenerator.Instance().Range(1f, 10f);
    }

    private class CarInstance
    {
        public GameObject car;
        public float velocity;
        public Vector3 previousPosition;
        public Vector3 currentPosition;
    }
}
