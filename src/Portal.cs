using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One door of a room. The two portals of a door are linked both ways; standing at one shows the
/// far side through a pooled camera, and crossing its plane moves the player to the other.
/// </summary>
public class Portal : MonoBehaviour
{
    public static Queue<PortalCamera> portalCameraPool = new Queue<PortalCamera>();

    public Room room;
    public Rigidbody door;
    public Material doorMaterial;
    public RenderTexture portalIconTexture;
    public int iconSeed1;
    public int iconSeed2;
    public bool inUse;
    public Portal targetPortal;
    public int portalNum;

    MeshRenderer surfaceRenderer;
    PortalCamera currentCamera;
    bool playerInside;
    float lastSide;

    void Awake()
    {
        surfaceRenderer = GetComponent<MeshRenderer>();
    }

    public void Initialize(Room r)
    {
        room = r;
        inUse = true;

        // Both rooms of a door reach the same point, this room's coordinates plus the door's
        // offset, so both sides draw the same icon. Rounding to hundredths absorbs the float error
        // of reaching it from either side.
        Vector2 doorPoint = r.roomCoordinates + r.doorCheckDistances[portalNum];
        iconSeed1 = Mathf.RoundToInt(doorPoint.x * 100);
        iconSeed2 = Mathf.RoundToInt(doorPoint.y * 100);

        door.transform.position = transform.position;
        door.transform.rotation = transform.rotation;

        // The later of the two rooms to be generated makes the link; Room clears it.
        Room neighbour = r.connectedRooms[portalNum];
        if (neighbour != null)
        {
            Portal other = neighbour.roomPortals[Room.ReversePortalIndex(portalNum)];
            if (other != null && other.inUse)
            {
                targetPortal = other;
                other.targetPortal = this;
            }
        }
    }

    /// <summary>
    /// Only the player meets portal triggers. The room behind the door is prepared and a camera
    /// shows it.
    /// </summary>
    void OnTriggerEnter()
    {
        if (targetPortal == null)
        {
            return;
        }

        playerInside = true;
        lastSide = Side(Player.instance.transform.position);

        TelevisionGenerator.PortalEntered(targetPortal.room);
        TelevisionGenerator.StartSecondary();
        RoomGenerator.instance.HideMovingTelevisions(targetPortal.room.roomNum);

        if (portalCameraPool.Count > 0)
        {
            currentCamera = portalCameraPool.Dequeue();
            currentCamera.portalCamera.enabled = true;
            surfaceRenderer.material.SetTexture("_MainTex", currentCamera.portalCamera.targetTexture);
            PlaceCamera();
        }
    }

    void OnTriggerExit()
    {
        if (playerInside)
        {
            Leave();
        }
    }

    void Update()
    {
        if (!playerInside)
        {
            return;
        }

        // A door torn down while the player stands in it shows nothing more.
        if (targetPortal == null)
        {
            Leave();
            return;
        }

        // The portal faces into its room, so the player crosses from in front to behind.
        float side = Side(Player.instance.transform.position);
        if (lastSide > 0 && side <= 0)
        {
            Teleport();
            return;
        }
        lastSide = side;

        PlaceCamera();
    }

    float Side(Vector3 position)
    {
        return Vector3.Dot(position - transform.position, transform.forward);
    }

    /// <summary>
    /// From this portal's frame to the target's, turned half round so that walking in at one door
    /// walks out of the other.
    /// </summary>
    Quaternion Turn()
    {
        return targetPortal.transform.rotation * Quaternion.Euler(0, 180, 0) * Quaternion.Inverse(transform.rotation);
    }

    void PlaceCamera()
    {
        if (currentCamera == null)
        {
            return;
        }

        Transform playerCamera = Player.instance.playerCamera.transform;
        Quaternion turn = Turn();
        currentCamera.transform.position = targetPortal.transform.position + turn * (playerCamera.position - transform.position);
        currentCamera.transform.rotation = turn * playerCamera.rotation;
    }

    void Teleport()
    {
        Quaternion turn = Turn();
        Transform player = Player.instance.transform;
        Vector3 position = targetPortal.transform.position + turn * (player.position - transform.position);
        Transform playerCamera = Player.instance.playerCamera.transform;
        Vector3 cameraPosition = targetPortal.transform.position + turn * (playerCamera.position - transform.position);

        player.position = position;
        Player.playerRigidbody.position = position;
        Player.playerRigidbody.velocity = turn * Player.playerRigidbody.velocity;
        playerCamera.position = cameraPosition;
        Player.instance.lookHorizontal += turn.eulerAngles.y;

        Leave();
    }

    void Leave()
    {
        playerInside = false;
        TelevisionGenerator.StopSecondary();
        if (currentCamera != null)
        {
            currentCamera.portalCamera.enabled = false;
            portalCameraPool.Enqueue(currentCamera);
            currentCamera = null;
        }
    }
}
