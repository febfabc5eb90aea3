/*
 * Controls one physical television set. Place drops it at a point with a random tilt and yaw from
 * the room random and lets physics run. Update keeps the separate screen quad on the set's
 * position until the rigidbody sleeps, then freezes the set as kinematic and stops updating. Sets
 * that leave the height band are hidden, and Check hides any set not yet settled. Trigger entry
 * borrows a pooled TelevisionAudio tied to the room station's channel at channelNum, and exit or
 * hiding returns it.
 */
using UnityEngine;
using SharpNeatLib.Maths;

public class Television : MonoBehaviour {
    public static int[] activeRigidbodies;

    Rigidbody tvRigidbody;
    Transform tvQuad;
    GameObject tvQuadGameObject;
    Material tvQuadMaterial;

    public GameObject screen;
    public MeshRenderer screenMeshRenderer;

    public float minQuadScale;
    public float maxQuadScale;

    bool isSleeping;
    Room room;
    public int channelNum;

    float inputValue;
    float inputEvents;

    TelevisionAudio televisionAudio;


    void Awake() {
        enabled = false;
    }


    public void Initialize(Transform q, int channel) {
        channelNum = channel;
        tvQuad = q;
        tvQuadGameObject = q.gameObject;
        tvRigidbody = GetComponent<Rigidbody>();
        // Reading .material gives this quad its own material instance, so SetScale changes only
        // this set.
        tvQuadMaterial = tvQuadGameObject.GetComponent<MeshRenderer>().material;
    }



    public void SetScale(float scale) {
        // scale runs from 0 to 1 across the quad range. For example, with min 0.5 and max 1.5, a
        // scale of 0.25 sets 0.75.
        tvQuadMaterial.SetFloat("_Scale", Mathf.Lerp(minQuadScale, maxQuadScale, scale));
    }


    void Update() {
        tvQuad.position = transform.position;

        // Once asleep, the set is frozen and Update stops, so the quad stays where the set came to
        // rest.
        if (tvRigidbody.IsSleeping()) {
            isSleeping = true;
            tvRigidbody.isKinematic = true;
            enabled = false;
        }

        // A set below -10 or above 35 in y is hidden.
        if (transform.position.y < -10 || transform.position.y > 35) {
            gameObject.SetActive(false);
            if (televisionAudio != null) OnTriggerExit();
        }
    }


    public void SetMaterialInput(float f) {
        inputValue += f;
        inputEvents++;
    }

    public void SetRoom(Room r) {
        room = r;
        // This uses the room's shared material for this channel index, so every set on the same
        // channel shows the same screen.
        screenMeshRenderer.sharedMaterial = r.tvScreenMaterials[channelNum];
    }

    public void Place(Vector3 pos) {
        tvRigidbody.isKinematic = false;
        gameObject.SetActive(true);
        tvQuadGameObject.SetActive(true);
        transform.position = pos;
        // Pitch is drawn from -90 to 90 and yaw from 10 to 350. Both come from
        // RoomGenerator.roomRand, so the draw count depends on how many sets are placed.
        transform.rotation = Quaternion.Euler(RoomGenerator.roomRand.Range(-90, 90), RoomGenerator.roomRand.Range(10, 350), 0);
        isSleeping = false;
        enabled = true;
    }

    public void Check() {
        // A set still moving when checked is turned off.
        if (!isSleeping) {
            TurnOff();
        }
    }
    public void TurnOff() {
        tvQuadGameObject.SetActive(false);
        gameObject.SetActive(false);
        if (televisionAudio != null) OnTriggerExit();
    }

    /// <summary>
    /// Takes pooled audio on entry and gives it back on exit, so entry and exit calls have to pair
    /// up. A hidden set hears no exit, so hiding it gives the audio back too.
    /// </summary>
    void OnTriggerEnter() {
        televisionAudio = Pooler.GetAudioSource();
        // Uses the same channelNum index that SetRoom used for the screen material.
        televisionAudio.Place(transform.position, room.tvStation.channels[channelNum]);
    }

    void OnTriggerExit() {
        televisionAudio.DeActivate();
        televisionAudio = null;
    }

}
