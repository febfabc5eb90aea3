/*
 * Drives a first-person character whose physics body and camera are separate rigidbodies. Update
 * runs per frame: it tracks how long the left mouse button is held to switch between zoom and a
 * jump request, and eases the field of view. FixedUpdate runs per physics step in a fixed order:
 * probes for obstacles ahead, the ceiling and the ground, auto-crouches, computes head bob, reads
 * keys and mouse, then applies one impulse (walk, gravity, step-up or jump), scales velocity by
 * drag and moves the camera rigidbody to the head. Most state is static and shared between these
 * methods, including rayHit, which each probe overwrites in turn. Initialize must run before
 * FixedUpdate, because it assigns the rigidbodies and zeroVertical.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    //  PUBLIC STATIC FIELDS
    //
    public static Player instance;

    //  PUBLIC FIELDS
    //
    public bool isPaused;

    /// <summary>
    /// Rewritten by CheckGrounded on every unpaused physics step; it picks the grounded or airborne
    /// branch for gravity, drag and slope alignment.
    /// </summary>
    public bool isGrounded;

    //  PRIVATE STATIC FIELDS
    //
    private static bool jumpRequested;
    /// <summary>
    /// True from a successful jump until the next landing. While true, grounded drag and slope
    /// alignment are skipped and no second airborne jump is allowed.
    /// </summary>
    private static bool jumped;
    /// <summary>
    /// Time.time of the latest accepted request; on landing it decides whether a buffered request
    /// survives.
    /// </summary>
    private static float jumpRequestedTime;
    /// <summary>
    /// Time.time at which the ground probe last changed from hit to miss; CheckJump measures the
    /// coyote window from it.
    /// </summary>
    private static float leftGroundTime;
    public static Rigidbody playerRigidbody;                                        //  A reference to the player's rigidbody.
    public static Rigidbody playerCameraRigidbody;                                  //  A reference to the player camera's rigidbody.

    

    //  Movement
    //      MISC
    public Camera playerCamera;                                                                     //  A reference to the player's camera.
    public CapsuleCollider playerCapsuleCollider;                                                   //  A reference to the player's collider.
    public LayerMask checkGroundedLayerMask;                                                            //  A mask used to determine what is considered groundworld.
    public float checkGroundedDistance;                                                             //  The distance to check if not crouching.
    public float checkCrouchGroundedDistance;                                                       //  The distance to check if crouching.
    /// <summary>
    /// Crouch blends it between checkCrouchGroundedDistance and checkGroundedDistance by
    /// currentCrouchFactor; CheckGrounded uses it as the sphere-cast length.
    /// </summary>
    private static float currentCheckGroundedDistance;

    //  Acceleration and Forward/Backward checking.
    public float normalAcceleration;                                                                //  The base acceleration.
    public float slowAcceleration;                                                                  //  The deceleration while pushing against a surface.
    /// <summary>
    /// Set by CheckForward to slowAcceleration or normalAcceleration, then pulled toward 1.5 as the
    /// player crouches.
    /// </summary>
    private static float currentTargetAcceleration;                                                 //  The value we move towards for acceleration.
    /// <summary>
    /// Eases toward currentTargetAcceleration by forwardSmoothing on each step and scales the
    /// movement impulse.
    /// </summary>
    private static float currentAcceleration;                                                       //  The current acceleration value.

    public float forwardCheckModifier;                                                              //  A value to modify how far we check when checking push against surfaces.
    public float forwardSmoothing;                                                                  //  The smoothing on the lerp for currentAcceleration.
    public LayerMask forwardCheckLayerMask;                                                             //  A mask used to determine what is forward of the player.


    //  Drag and Gravity Values
    public Vector3 ungroundedDragForce;                                                             //  The drag force when not grounded.
    public Vector3 groundedDragForce;                                                               //  The drag force when grounded.
    public Vector3 gravityForce;                                                                    //  The force of gravity attracting the player.

    //  Jumping
    public Vector3 jumpForce;                                                                       //  The force of the player jump.
    /// <summary>
    /// Multiplier (1,0,1) used with Vector3.Scale to zero vertical velocity before a jump; it is
    /// assigned in Initialize, not Awake.
    /// </summary>
    private static Vector3 zeroVertical;
    public float jumpLeeway;                                                                        //  The leeway of the jump. Time in seconds before and after being grounded to jump.

    //  Looking
    //      Control
    public float minSensitivity;                                                                    //  The minimum sensitivity.
    public float maxSensitivity;                                                                    //  The maximum sensitivity.
    public float minSmoothing;                                                                      //  The minimum smoothing.
    public float maxSmoothing;                                                                      //  The maximum smoothing.
    public float mouseSensitivity;                                                                  //  The modifier for mouse sensitivity.
    public float mouseSmoothing;                                                                    //  The modifier for mouse smoothing.
    public float verticalLookLimit;                                                                 //  The limit for y axis looking.
    //      Head Bob
    public float headBobSpeed;                                                                      //  The speed of the headBob.
    public float headBobAmount;                                                                     //  The amount of the headBob.
    /// <summary>
    /// Lerp factor per step that moves bobMod toward bobModTarget.
    /// </summary>
    public float bobModSmoothing;
    public float headWobbleAmount;                                                                  //  The amount of headwobble.
    public float headBobFadeModifer;                                                                //  The value used to control how the head bob is modified by current velocity.
    /// <summary>
    /// Used as the exponent applied to velocityMagnitude * headBobFadeModifer to get the bob fade.
    /// </summary>
    public float headBobFadeModifer2;
    public float landBobAmount;                                                                     //  The amount of head bob from landing from falling.
    public float landBobSpeed;                                                                      //  The speed of the landbob.
    public float minLandForce;                                                                      //  The minimum force for falling to land.
    public float maxLandForce;                                                                      //  The max force for falling to land.
    /// <summary>
    /// Head bob phase in radians, kept in 0..2π. It starts at π, where the sine is zero, so the
    /// head begins at rest.
    /// </summary>
    private static float headBobIncrement;
    /// <summary>
    /// Grows with speed; each time it passes π while grounded, one footstep plays and π is
    /// subtracted.
    /// </summary>
    private static float footStepIncrement;
    /// <summary>
    /// Roll angle in degrees that CalculateHeadRotation applies around the body's forward axis.
    /// </summary>
    private static float headWobble;
    //      Input
    public float inputSmoothing;                                                                    //  The amount of smoothing on movement.
    private static Vector2 mouseInput;                                                                      //  Non smoothed mouse input.
    private static Vector2 mouseInputSmoothed;                                                              //  Smoothed mouse input.
    //      Output
    public Vector3 playerForward;                                                                   //  The current forward direction of the player.
    public Vector3 playerRight;                                                                     //  The current right direction of the player.
    /// <summary>
    /// Only its y component is written in this class, by Crouch. RequestJump compares it, and
    /// DoHeadBob builds the camera offset from it.
    /// </summary>
    public static Vector3 headPosition;                                                                     //    wherever we decide the head should be
    public float headHeight;
    public float crouchHeight;
    private static float currentHeight;
    public float autoCrouchMax;
    public float autoCrouchMin;
    public float autoCrouchSmooth;
    public float crouchCheckRadius;
    /// <summary>
    /// 0 when the ceiling is at or below autoCrouchMin, 1 at or above autoCrouchMax. It scales head
    /// height, ground check distance, acceleration and bob size.
    /// </summary>
    private float currentCrouchFactor;
    /// <summary>
    /// Camera offset from the body position; its x and z stay zero because only y is assigned.
    /// </summary>
    private static Vector3 headBobPosition;                                                                 //  The position the head bob wants the camera.
    private static Vector3 currentHeadPosition;
    public bool doHeadBob;                                                                          //  Whether or not to do the HeadBob effect.

    //  Keys
    
    //      input keys
    public KeyCode forwardKey;                                                                      //  The key for forwards.
    public KeyCode backwardKey;                                                                     //  The key for backwards.
    public KeyCode leftKey;                                                                         //  The key for left.
    public KeyCode rightKey;                                                                        //  The key for right.
    public KeyCode jumpKey;                                                                         //  The key for jump.
    public KeyCode sprintKey;                                                                       //  The key for sprinting.
    /// <summary>
    /// Smoothed forward/back input in about -1..1, produced by ReadInput and forced to 1 by the
    /// right mouse button.
    /// </summary>
    private static float moveVertical;
    private static float moveHorizontal;
    //      output keys
    public float lookHorizontal;                                                                  //  The current look value for the y axis.
    /// <summary>
    /// Pitch in degrees, clamped to ±verticalLookLimit.
    /// </summary>
    public float lookVertical;                                                                    //  The Current look value for the x axis.
    //player input
    public Quaternion headRotation;
    private static Quaternion headRotationHorizontal;
    private static Quaternion headRotationVertical;
    /// <summary>
    /// Any value above zero passes raw Mouse Y through; zero or below negates it.
    /// </summary>
    public float invertMouse;                                                                       //  Whether or not we should invert mouse input.
    /// <summary>
    /// Shared hit result. CheckCeiling, CheckGrounded and the step probe overwrite it in that
    /// order, and CalculateHeadRotation reads the normal left by CheckGrounded's final raycast.
    /// </summary>
    private static RaycastHit rayHit;
    /// <summary>
    /// Reused by CheckForward and CheckGrounded, each of which sets both origin and direction
    /// before casting.
    /// </summary>
    private static Ray ray;


    //  Steps
    public LayerMask stepLayerMask;
    /// <summary>
    /// Upward impulse added on a step that climbs a ledge.
    /// </summary>
    public float stepForce;

    public float stepDistance;
    public float stepHeight;
    public float stepRadius;
    /// <summary>
    /// Factor applied to the horizontal impulse while stepping up.
    /// </summary>
    public float stepSmooth;


    
    //  Footsteps
    public int footstepSurface;
    public AudioClip[] indoorSteps;
    public AudioClip[] structureSteps;
    public AudioClip[] plasticSteps;
    public AudioClip[] earthSteps;
    public AudioClip[] waterSteps;
    /// <summary>
    /// Jagged array indexed by surface index, filled in Awake with one clip set per surface.
    /// </summary>
    private static AudioClip[][] footsteps;
    /// <summary>
    /// Per-surface-index flag deciding whether music switches to indoor or outdoor.
    /// </summary>
    private static bool[] indoor;
    private static bool isIndoor;
    private static AudioSource footstepsAudioSource;
    /// <summary>
    /// Index of the last clip played; PlayFootstep wraps it into the current surface's array.
    /// </summary>
    private static int currentFootstep;
    /// <summary>
    /// Land-bob timer. Landing sets it to 1, and DoHeadBob reduces it by landBobSpeed each step
    /// until it reaches zero or below.
    /// </summary>
    private static float impact;
    /// <summary>
    /// Landing strength from 0 to 1, taken from downward speed between minLandForce and
    /// maxLandForce.
    /// </summary>
    private static float impactForce;

    //  Crouching
    public float bobModTarget = 1;
    /// <summary>
    /// Starts at 0 and eases toward bobModTarget, so head bob fades in rather than starting at full
    /// size.
    /// </summary>
    private static float bobMod = 0;
    //  CEILING
    private static float ceilingHeight;
    public LayerMask ceilingLayerMask;
    public float minHeight;
    public float maxHeight;
    /// <summary>
    /// jumpForce.y is blended from minJump to maxJump as ceilingHeight goes from minHeight to
    /// maxHeight.
    /// </summary>
    public float minJump;
    public float maxJump;

    //
    //  ZOOM
    public float normalFOV;
    public float zoomFOV;
    public float zoomSmoothingIn;
    public float zoomSmoothingOut;
    public float zoomHoldTime;

    /// <summary>
    /// True once the left button has been held longer than zoomHoldTime; releasing the button then
    /// clears it instead of jumping.
    /// </summary>
    private static bool zooming;


    /// <summary>
    /// Maps colliders to a surface index. CheckGrounded's TryGetValue leaves 0 (the indoor index)
    /// for colliders not in the map.
    /// </summary>
    public static Dictionary<Collider, int> surfaces = new Dictionary<Collider, int>();
    /// <summary>
    /// These five indices are also the slots of the footsteps and indoor arrays, which are sized 5
    /// in Awake.
    /// </summary>
    public static int surfaceIndexIndoor = 0;
    public static int surfaceIndexTelevision = 1;
    public static int surfaceIndexStructure = 3;
    public static int surfaceIndexEarth = 2;
    public static int surfaceIndexWater = 4;
    /// <summary>
    /// Seconds the left mouse button has been held; reset on release.
    /// </summary>
    private static float currentZoomHoldTime = 0f;

    //
    //
    //  MISC
    private static Vector3 checkStepPosition;


    public float velocityMagnitude;





    //
    //
    //  AWAKE, INITIALIZE, UPDATE, FIXED UPDATE

    private void Awake()
    {
        // Starts with the standing ground check distance until Crouch first blends it.
        currentCheckGroundedDistance = checkGroundedDistance;
        instance = this;

        // At phase π the sine is zero, so the first bob frame adds no offset.
        headBobIncrement = Mathf.PI;

        // Five slots, one for each surface index from 0 to 4.
        footsteps = new AudioClip[5][];
        indoor = new bool[5];

        footsteps[surfaceIndexIndoor] = indoorSteps;
        // The television surface index uses the plastic clip set.
        footsteps[surfaceIndexTelevision] = plasticSteps;
        footsteps[surfaceIndexEarth] = earthSteps;
        footsteps[surfaceIndexStructure] = structureSteps;
        footsteps[surfaceIndexWater] = waterSteps;

        // The indoor and television surfaces count as indoor; earth, structure and water count as
        // outdoor.
        indoor[surfaceIndexIndoor] = true;
        indoor[surfaceIndexTelevision] = true;
        indoor[surfaceIndexEarth] = false;
        indoor[surfaceIndexStructure] = false;
        indoor[surfaceIndexWater] = false;


        // PlayFootstep and the step-up sound play through the AudioSource on this same GameObject.
        footstepsAudioSource = GetComponent<AudioSource>();

        // Calculated once here, so changing stepHeight after Awake does not move the probe origin.
        checkStepPosition = Vector3.up * stepHeight;
    }
    public void Initialize()
    {
        zeroVertical = new Vector3(1, 0, 1);

        // Replaces any key choices set in the Inspector.
        forwardKey = KeyCode.W;
        backwardKey = KeyCode.S;
        leftKey = KeyCode.A;
        rightKey = KeyCode.D;
        jumpKey = KeyCode.Space;
        sprintKey = KeyCode.LeftShift;

        playerRigidbody = GetComponent<Rigidbody>();
        // The first child holds the camera rigidbody. It is unparented so its own MovePosition and
        // MoveRotation calls place it, rather than the body's transform.
        playerCameraRigidbody = transform.GetChild(0).GetComponent<Rigidbody>();
        playerCameraRigidbody.transform.parent = null;
    }
    private void Update()
    {


        if(!isPaused)
        {
            // Holding the left button counts up time; once zoomHoldTime is passed, the hold
            // becomes a zoom.
            if (Input.GetMouseButton(0))
            {
                currentZoomHoldTime += Time.deltaTime;
                if (currentZoomHoldTime > zoomHoldTime)
                {
                    zooming = true;
                }
            }
            // On release, a short click (no zoom started) becomes a jump request, and a long hold
            // only ends the zoom.
            if (Input.GetMouseButtonUp(0))
            {
                currentZoomHoldTime = 0;
                if (!zooming)
                {
                    RequestJump();
                }
                else
                    zooming = false;
            }

            if (zooming)
            {
                // Each frame closes the given fraction of the gap to the target field of view. For
                // example, a factor of 0.1 going from 60 toward 30 gives 57 after one frame.
                playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, zoomFOV, zoomSmoothingIn);
            }
            else
            {
                playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, normalFOV, zoomSmoothingOut);
            }
            if (Input.GetKeyDown(jumpKey))
            {
                RequestJump();
            }
        }

        // Checked outside the pause test, so screenshots also work while paused. The name is the
        // current Time.time, and the capture is at twice the screen resolution.
        if(Input.GetKeyDown(KeyCode.R))
        {
            Application.CaptureScreenshot(Time.time + ".png", 2);
        }
    }
    private void RequestJump()
    {
        // Rejects jumps while crouched low. With crouchHeight 0.5 and headHeight 1.5, the
        // threshold is 0.5 + 0.35 * 1.0 = 0.85.
        if(headPosition.y > Mathf.Lerp(crouchHeight, headHeight, 0.35f))
        {
            jumpRequestedTime = Time.time;
            jumpRequested = true;
        }
    }

    private void FixedUpdate()
    {
        if (!isPaused)
        {
            // The order matters: CheckCeiling must precede Crouch and the jump-force use, and
            // CheckGrounded must precede CalculateHeadRotation so the slope normal in rayHit comes
            // from the ground.
            CheckForward();

            CheckCeiling();


            CheckGrounded();
            Crouch();

            DoHeadBob();
            ReadInput();
            ReadMouseInput();
            CalculateHeadRotation();


            // Runs after ReadInput, so holding the right button overrides the keys for this step,
            // and the next ReadInput smooths from 1.
            if (Input.GetMouseButton(1))
            {
                moveVertical = 1;
            }

            // Limits diagonal input to length 1. Forward 1 plus right 1 gives about 1.414, which
            // is cut to 1.
            Vector3 accel = Vector3.ClampMagnitude((playerForward * moveVertical + playerRight * moveHorizontal), 1);
            // Gravity is added only while airborne; on the ground the impulse has no gravity term.
            accel = isGrounded ? accel * currentAcceleration : (accel * currentAcceleration) + gravityForce;

            bool didStep = false;
            // Step probe: when there is headroom and enough push, a sphere is cast down from
            // stepHeight above a point up to stepDistance along the push.
            if (ceilingHeight > 2f && accel.magnitude > 1f && Physics.SphereCast(transform.position + checkStepPosition + (Vector3.ClampMagnitude(accel, stepDistance)), stepRadius, Vector3.down, out rayHit, stepHeight, stepLayerMask))
            {
                // A hit above the body's pivot height counts as a ledge to climb.
                if(rayHit.point.y - transform.position.y > 0f)
                {
                    // About one step-up in five plays a plastic clip at a random volume and pitch.
                    if(Random.value < 0.2f)
                    {
                        footstepsAudioSource.volume = Random.Range(0.75f, 1f);
                        footstepsAudioSource.pitch = Random.Range(0.8f, 1.1f);
                        footstepsAudioSource.PlayOneShot(plasticSteps[Random.Range(0, plasticSteps.Length)]);
                    }

                    // Vertical push is dropped and replaced by a fixed upward stepForce, while the
                    // horizontal push is scaled by stepSmooth.
                    accel.y = 0;
                    accel = (accel * stepSmooth) + (Vector3.up * stepForce);
                    didStep = true;
                }

            }
            // No jump fires on a step-up step, and jumpRequested stays set for a later step.
            if (!didStep && jumpRequested && CheckJump())
            {
                // Clears vertical velocity first, so the jump height does not depend on how fast
                // the player was falling.
                playerRigidbody.velocity = Vector3.Scale(playerRigidbody.velocity, zeroVertical);
                accel.y = 0;
                accel += jumpForce;
            }

            // The combined vector is applied once per physics step as an impulse.
            playerRigidbody.AddForce(accel, ForceMode.Impulse);
            //DragForce
            playerRigidbody.velocity = isGrounded && !jumped ? Vector3.Scale(playerRigidbody.velocity, groundedDragForce) : Vector3.Scale(playerRigidbody.velocity, ungroundedDragForce);

            //Head Look and Bob,
            currentHeadPosition = headBobPosition;

            // The camera follows the body plus the bob offset; headRotation comes from
            // CalculateHeadRotation earlier in this step.
            playerCameraRigidbody.MovePosition(playerRigidbody.position + currentHeadPosition);
            playerCameraRigidbody.MoveRotation(headRotation);


        }




    }
    
    //
    //
    //  INPUT
    private void ReadInput()
    {
        // Opposite keys held together cancel to 0.
        float vertical = 0;

        if (Input.GetKey(forwardKey))
        {
            vertical++;
        }
        if (Input.GetKey(backwardKey))
        {
            vertical--;
        }

        float horizontal = 0;

        if (Input.GetKey(rightKey))
        {
            horizontal++;
        }
        if (Input.GetKey(leftKey))
        {
            horizontal--;
        }

        //Smooth our input
        moveVertical = Mathf.Lerp(vertical, moveVertical, inputSmoothing);
        // Like moveVertical above, this weights the previous value by inputSmoothing. With 0.8 and
        // a key newly held, the value goes 0 → 0.2 → 0.36, and 0 smoothing gives instant response.
        moveHorizontal = Mathf.Lerp(horizontal, moveHorizontal, inputSmoothing);
    }

    private bool CheckJump()
    {

        // && binds tighter than ||. A grounded player can always jump, while an airborne one can
        // jump only if the request came less than jumpLeeway after leaving the ground and no jump
        // is in progress. For example, leaving at 10.0 and requesting at 10.1 with a leeway of
        // 0.15 passes.
        if (isGrounded || (jumpRequestedTime - leftGroundTime) < jumpLeeway && !jumped)
        {
            jumped = true;
            jumpRequested = false;


            return true;
        }

        return false;
    }
    private void ReadMouseInput()
    {
        mouseInput.x = Input.GetAxisRaw("Mouse X");
        // Vertical mouse movement is negated unless invertMouse is above zero.
        mouseInput.y = invertMouse > 0 ? Input.GetAxisRaw("Mouse Y") : Input.GetAxisRaw("Mouse Y") * -1;


        // Raw axis deltas are scaled before smoothing.
        mouseInput *= mouseSensitivity;

        //mouse Smoothing
        mouseInputSmoothed = Vector2.Lerp(mouseInput, mouseInputSmoothed, mouseSmoothing);

        //mouseLook
        lookHorizontal += mouseInputSmoothed.x;

        // Pitch is clamped, and the sum is clamped before it is stored.
        lookVertical = Mathf.Clamp(lookVertical + mouseInputSmoothed.y, -verticalLookLimit, verticalLookLimit);
    }
    public void CalculateHeadRotation()
    {
        //THIS is what determines our forward vector and right vector from our current camera rotation.
        playerForward = playerCamera.transform.forward;
        // The camera forward is flattened and renormalized, so looking up or down does not slow
        // horizontal movement.
        playerForward.y = 0;
        playerForward.Normalize();

        // Up × forward gives the right-hand direction in Unity's left-handed axes.
        playerRight = Vector3.Cross(Vector3.up, playerForward);


        // On the ground, the movement vectors are tilted into the slope plane using the normal
        // from CheckGrounded's final raycast.
        if (isGrounded && !jumped)
        {
            playerForward = Quaternion.FromToRotation(Vector3.up, rayHit.normal) * playerForward;
            playerRight = Quaternion.FromToRotation(Vector3.up, rayHit.normal) * playerRight;
        }

        // Yaw, pitch and roll are combined as Euler angles around the body's own axes, then
        // applied on top of the body rotation.
        headRotation = Quaternion.Euler(lookHorizontal * transform.up + lookVertical * transform.right + headWobble * transform.forward) * transform.rotation;

    }

    private void Crouch()
    {
        // InverseLerp clamps to 0..1. With autoCrouchMin 1 and autoCrouchMax 2, a ceiling at 1.5
        // gives 0.5.
        currentCrouchFactor = Mathf.InverseLerp(autoCrouchMin, autoCrouchMax, ceilingHeight);


        currentCheckGroundedDistance = Mathf.Lerp(checkCrouchGroundedDistance, checkGroundedDistance, currentCrouchFactor);

        // The head eases toward a height between crouchHeight and headHeight by autoCrouchSmooth
        // each step.
        headPosition.y = Mathf.Lerp(headPosition.y, Mathf.Lerp(crouchHeight, headHeight, currentCrouchFactor), autoCrouchSmooth);

        // The collider height tracks the head height plus 0.5.
        playerCapsuleCollider.height = headPosition.y + 0.5f;
    }
    private void CheckCeiling()
    {
        //Head
        float headClearance = maxHeight;
        // The sphere starts a little more than one radius above the pivot. Clearance is the hit
        // distance plus the sphere's diameter.
        if (Physics.SphereCast(transform.position + (Vector3.up * crouchCheckRadius * 1.1f), crouchCheckRadius, Vector3.up, out rayHit, maxHeight, ceilingLayerMask))
        {
            headClearance = rayHit.distance + (crouchCheckRadius * 2f);
        }


        //Body
        float armsHeight = maxHeight;
        // A thin ray from 0.5 above the pivot catches ceilings that the sphere misses.
        if (Physics.Raycast(transform.position + (Vector3.up * 0.5f), Vector3.up, out rayHit, maxHeight, ceilingLayerMask))
        {
            armsHeight = rayHit.distance + 0.5f;
        }


        // The lower clearance wins. If nothing is hit, both stay at maxHeight and the jump is
        // full.
        ceilingHeight = Mathf.Min(headClearance, armsHeight);
        // With minHeight 2, maxHeight 4 and a ceiling at 3, the factor is 0.5, so jumpForce.y lies
        // halfway between minJump and maxJump.
        jumpForce.y = Mathf.Lerp(minJump, maxJump, Mathf.InverseLerp(minHeight, maxHeight, ceilingHeight));
    }
    private void CheckForward()
    {
        // Only horizontal velocity sets the probe direction and length.
        Vector3 horizontalVelocity = playerRigidbody.velocity;
        horizontalVelocity.y = 0;

        ray.direction = horizontalVelocity;
        ray.origin = playerCamera.transform.position;


        // The probe starts at the camera and reaches further the faster the player moves; its
        // length is zero when standing still.
        if (Physics.SphereCast(ray, 0.4f, horizontalVelocity.magnitude * forwardCheckModifier, forwardCheckLayerMask))
        {
            // Something ahead in the direction of motion lowers the push to slowAcceleration.
            currentTargetAcceleration = slowAcceleration;
        }
        else
        {
            currentTargetAcceleration = normalAcceleration;
        }
        // Full crouch gives 1.5, no crouch keeps the chosen value, and values between are blended.
        currentTargetAcceleration = Mathf.Lerp(1.5f, currentTargetAcceleration, currentCrouchFactor);

        currentAcceleration = Mathf.Lerp(currentAcceleration, currentTargetAcceleration, forwardSmoothing);
    }
    private void CheckGrounded()
    {
        ray.direction = Vector3.down;
        // Starts one unit above the pivot and casts down.
        ray.origin = transform.position + Vector3.up;


        // The sphere is 90% of the capsule radius, so walls touching the capsule's sides are less
        // likely to count as ground.
        if (Physics.SphereCast(ray, playerCapsuleCollider.radius * 0.9f, out rayHit, currentCheckGroundedDistance, checkGroundedLayerMask))
        {
            footstepSurface = 0;
            // Colliders not in surfaces leave footstepSurface at 0, the indoor index.
            surfaces.TryGetValue(rayHit.collider, out footstepSurface);

            // The water effect is switched on or off on every grounded step, according to the
            // surface.
            if(footstepSurface == surfaceIndexWater)
            {
                WaterEffect.instance.TurnOn();
            }
            else
            {
                WaterEffect.instance.TurnOff();
            }

            // Music is changed only when the indoor state flips.
            if(isIndoor != indoor[footstepSurface])
            {
                isIndoor = indoor[footstepSurface];

                if (isIndoor)
                {
                    MusicController.instance.SetIndoor();
                }
                else
                {
                    MusicController.instance.SetOutdoor();
                }
            }
            // Landing logic runs only on the step that changes from airborne to grounded.
            if (!isGrounded)
            {
                //Landing
                float yvelocity = playerRigidbody.velocity.y;
                // Example: with minLandForce 5 and maxLandForce 15, falling at 10 gives 0.5. That
                // starts the land bob but, since it is not above 0.5, plays no footstep.
                impactForce = Mathf.InverseLerp(minLandForce, maxLandForce, -yvelocity);

                if (impactForce > 0.5f)
                {
                    //Footstep from landing.
                    PlayFootstep();
                }
                if (impactForce > 0f)
                {
                    impact = 1f;
                }

                jumped = false;
                // A jump pressed shortly before touching down stays queued and fires on landing;
                // older requests are dropped.
                jumpRequested = jumpRequested && (Time.time - jumpRequestedTime) < jumpLeeway;
                //End of landing
            }

            isGrounded = true;
        }
        else
        {
            if (isGrounded)
            {
                // Records the moment of leaving the ground only on the grounded-to-airborne
                // change, and CheckJump uses it.
                leftGroundTime = Time.time;
            }
            isGrounded = false;
        }

        // A longer ray refreshes rayHit so CalculateHeadRotation can read the ground normal; its
        // return value is not checked.
        Physics.Raycast(ray, out rayHit, currentCheckGroundedDistance * 2, checkGroundedLayerMask);
    }

    private void DoHeadBob()
    {
        // The footstep phase grows in proportion to speed, reaching the full headBobSpeed per step
        // at speeds of 1/0.15 ≈ 6.67 and above.
        footStepIncrement += (headBobSpeed * Mathf.Clamp01(playerRigidbody.velocity.magnitude * 0.15f));

        velocityMagnitude = playerRigidbody.velocity.magnitude;
        float impactBobOffset = 0;
        if (impact > 0)
        {
            impact -= landBobSpeed;
            // As impact falls from 1 toward 0, -|sin(impact·π)| dips to -1 and back, for example
            // -0.31 at 0.9 and -1 at 0.5.
            impactBobOffset = -Mathf.Abs(Mathf.Sin(impact * Mathf.PI));
        }
        //      HEAD BOB EFFECT
        if (doHeadBob)
        {
            bobMod = Mathf.Lerp(bobMod, bobModTarget, bobModSmoothing);
            // Advances every step whatever the speed; the fade below then pulls it back toward π
            // when the player is slow.
            headBobIncrement += headBobSpeed;

            if (headBobIncrement > Mathf.PI * 2f)
            {
                headBobIncrement -= Mathf.PI * 2f;
            }

            // Mathf.Lerp clamps its factor, so a fade of 0 (standing still) pins the phase at π,
            // and a fade of 1 or more leaves it free.
            float headBobFade = Mathf.Pow(velocityMagnitude * headBobFadeModifer, headBobFadeModifer2);
            headBobIncrement = Mathf.Lerp(Mathf.PI, headBobIncrement, headBobFade);


            float sinStepIncrement = Mathf.Sin(headBobIncrement);


            headWobble = sinStepIncrement * headWobbleAmount * bobMod;


            // Crouching shrinks the bob, but never below a quarter of its full size.
            float currentAmount = Mathf.Lerp(0, headBobAmount, headBobFade) * bobMod * Mathf.Max(currentCrouchFactor, 0.25f);


            float absSinStepIncrement = Mathf.Abs(sinStepIncrement);


            // |sin| gives two upward bumps per 2π cycle. The land dip here is scaled by
            // impactForce, while the no-bob branch below uses the unscaled dip.
            headBobPosition.y = headPosition.y + (absSinStepIncrement * currentAmount) + (impactBobOffset * landBobAmount * impactForce);
        }
        else
        {
            headBobPosition.y = headPosition.y + impactBobOffset * landBobAmount;
        }



        //footsteps

        if (footStepIncrement > Mathf.PI && isGrounded)
        {
            footStepIncrement -= Mathf.PI;


            // Volume is 0 at speed 0.5 or below and full at 1 or above.
            footstepsAudioSource.volume = Mathf.InverseLerp(0.5f, 1f, velocityMagnitude);
            footstepsAudioSource.pitch = Random.Range(0.8f, 0.95f);
            PlayFootstep();
        }




    }
    private void PlayFootstep()
    {
        if(footstepSurface == surfaceIndexWater)
        {
            WaterEffect.instance.Footstep();
        }

        // Adds a random offset from 1 to Length-1 and wraps, so the same clip never plays twice in
        // a row. For example, with Length 4, index 2 and offset 3, the next index is 1.
        currentFootstep = (int)Mathf.Repeat(currentFootstep + Random.Range(1, footsteps[footstepSurface].Length), footsteps[footstepSurface].Length);

        footstepsAudioSource.PlayOneShot(footsteps[footstepSurface][currentFootstep]);
    }

    public void TogglePause()
    {
        isPaused = !isPaused;
        // A timeScale of 0 stops FixedUpdate; Update still runs, and its own isPaused check guards
        // zoom and jumps.
        Time.timeScale = isPaused ? 0 : 1;

        if(!isPaused)
        {
            // The render textures are refreshed only on resume.
            Game.instance.UpdateRenderTextures();
        }
    }
}
