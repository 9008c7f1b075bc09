/*
 * Drives a four-wheel WheelCollider vehicle from the input flags on GameManager.Instance
 * (accelerating, currentGear, steer, wheelie) and keeps its wheel visuals, camera, sounds,
 * friction and respawn state in step with it. Start caches the initial friction curves and centre
 * of mass, builds low-stiffness ice curves, places the camera and records the first save pose.
 * Each action-phase frame, Update runs ControlVehicle (torque, brakes, gears, centre of mass,
 * stuck detection), then Brake if held, then CheckAir, which recounts grounded wheels into
 * groundFlag. Because CheckAir runs last, ControlVehicle and the friction block at the top of the
 * next Update both read the grounded count from the previous frame. Respawn only queues a
 * deadline; Update performs the teleport to the pose that CheckpointSave last stored.
 */
using System.Collections;
using UnityEngine;

public class PlayerVehicle : MonoBehaviour {
    #region PUBLIC MEMBERS

    private const float LOOP_SOUND_TIME = 2.7f;
    /// <summary>
    /// Idle brake torque, applied at start, on ReleaseBrake and whenever the player is not
    /// accelerating. SetupWheelFriction also uses this value of 10 as the low-speed multiplier for
    /// forward stiffness.
    /// </summary>
    private const float DEFAULT_BRAKE_TORQUE = 10f;
    private const float MAX_STEER_ANG = 720f;
    //(720f / 360f = 2) => WE CAN ADJUST TURN DISTANCE WITHIN -2f and 2f wheen the value is inc or dec
    private const float STEER_ADJUSTMENT_FACTOR = 0.06f;

    /// <summary>
    /// The torque force on the motor
    /// </summary>
    public float EngineTorque = 300;

    /// <summary>
    /// front left wheel
    /// </summary>
    public WheelCollider FrontLeftWheel;

    /// <summary>
    /// front right wheel
    /// </summary>
    public WheelCollider FrontRightWheel;

    /// <summary>
    /// back left wheel
    /// </summary>
    public WheelCollider BackLeftWheel;

    /// <summary>
    /// back right wheel
    /// </summary>
    public WheelCollider BackRightWheel;

    /// <summary>
    /// Layers hit by the downward raycasts in Update that place the visual wheels and detect ground
    /// tagged "Ice".
    /// </summary>
    public LayerMask wheelCastMask;

    public float maxBrakeForce = 1f;

    /// <summary>
    /// max rpm of the engine
    /// </summary>
    public float MaxEngineRPM = 3000;

    /// <summary>
    /// Ice curves have near-zero stiffness (.001) and are applied per wheel while that wheel's
    /// raycast hits an "Ice" surface.
    /// </summary>
    private WheelFrictionCurve iceSidewaysFriction;
    private WheelFrictionCurve iceForwardFriction;

    /// <summary>
    /// min rpm of the engine
    /// </summary>
    public float MinEngineRPM = 1000;

    /// <summary>
    /// The wheel transforms..
    /// </summary>
    public Transform[] wheelTransforms;

    /// <summary>
    /// Copies of FrontLeftWheel's curves taken in Start, which are treated as the baseline for all
    /// four wheels. Friction eases back to these values and respawn restores them.
    /// </summary>
    private WheelFrictionCurve initialSidewaysFriction;
    private WheelFrictionCurve initialForwardFriction;

    private float lastAirTime;

    /// <summary>
    /// Set by AttachTrailer. While it is non-null, the camera offsets, motor torque, wheel-rpm
    /// limit and checkpoint save all change.
    /// </summary>
    private Transform trailer;
    /// <summary>
    /// Child named "CenterOfMass" of the trailer. It may be null, in which case the vehicle's
    /// centre of mass ignores the trailer.
    /// </summary>
    private Transform trailerCenterOfMass;

    //GEARS
    /// <summary>
    /// The gear ratio.
    /// </summary>
    public float[] GearRatio;

    /// <summary>
    /// The current gear.
    /// </summary>
    public int CurrentGear = 0;

    /// <summary>
    /// The engine rpm.
    /// </summary>
    public float EngineRPM = 0;

    /// <summary>
    /// Ensures the brake sound in the reverse-braking branch plays once. It is cleared again
    /// whenever forward gear 0 is driven.
    /// </summary>
    private bool brakeSoundPlayed = false;

    /// <summary>
    /// The center of mass.
    /// </summary>
    public Transform centerOfMass;

    private bool playingSound = false;

    //TIMER
    private float soundTimer;

    //AUDIO SOURCE FOR SOUND ENGINE
    private AudioSource audioSource;

    private bool startSoundPlayed = false;

    //FLAG IF ENGINE START SOUND IS PLAY, WILL USED TO PLAY LOOOPED SOUND ON ENGINE START
    private bool engineStarted = false;

    private int soundGear;

    //FOR BRAKING THE VEHICLE
    private float brakePower;

    /// <summary>
    /// Set by PressBrake and cleared by ReleaseBrake; while set, Update calls Brake after
    /// ControlVehicle each action-phase frame.
    /// </summary>
    private bool brakePressed = false;

    //HOLD THE TIME THAT THE VEHICLE RESPANS IN THE AIR
    private float lastAirTimer = 0f;

    /// <summary>
    /// True after CheckAir reports airborne; cleared only when three or four wheels are grounded.
    /// While true, forward friction does not recover.
    /// </summary>
    private bool lastAir = false;

    /// <summary>
    /// Count of grounded wheels (0 to 4) from CheckAir. lastGroundFlag holds the count already
    /// handled by the landing-friction block in Update.
    /// </summary>
    private int groundFlag = 0;
    private int lastGroundFlag = 0;

    /// <summary>
    /// Public and rewritten by every CheckAir call. It is compared there with the front grounded
    /// count to detect rear-only contact.
    /// </summary>
    public int wheelieFlag = 0;
    private float lastWheelieTimer = 0f;
    private bool lastWheelie = false;

    //FLAG RESPWAN
    private bool respawnQueue = false;

    //TIMER
    private float respawnTimer = 0f;

    private int soundState = 0;

    /// <summary>
    /// The Vehicle on the object tagged "VEHICLE"; it supplies the camera targets, the reverse
    /// camera target, the fixed camera pose and the chassisCollision flag.
    /// </summary>
    private Vehicle vehicle;

    private float noStuntTimer;
    /// <summary>
    /// Disabled at once by Respawn and enabled again by Update 0.2 s after the respawn deadline.
    /// </summary>
    private DontGoThroughThings physProtector;

    //PRIVATES MEMBERS
    //SAVE OFF THE FIRST CENTER OF MASS VALUE
    private Vector3 initialCOM = Vector3.zero;

    /// <summary>
    /// Switched off at the start of each ControlVehicle call and on only in the two branches that
    /// brake a reversing or forward-rolling vehicle, so it lights for one frame per such frame.
    /// </summary>
    public Renderer backLight;
    /// <summary>
    /// Stuck detection: lastMagnitudeTimer is a Time.time deadline, and magnitudeTimerLeft is the
    /// time still left before it, kept so the countdown can be frozen while not accelerating.
    /// </summary>
    private float magnitudeTimerLeft = 4f;
    private float lastMagnitudeTimer = 3f;

    // THIS WIL CONTAIN THE LAST CHECKPOINT IN THE LEVEL
    private Vector3 savePoint = Vector3.zero;
    private Quaternion saveRot = Quaternion.identity;
    /// <summary>
    /// The trailer pose is captured with the vehicle's and restored on respawn only when a trailer
    /// is attached.
    /// </summary>
    private Vector3 trailerSavePoint = Vector3.zero;
    private Quaternion trailerSaveRot = Quaternion.identity;

    private Vector3 lastSavePoint = Vector3.zero;
    private Quaternion lastSaveRot = Quaternion.identity;

    /// <summary>
    /// SmoothFollow on the main camera; Update rewrites its offset every frame.
    /// </summary>
    private SmoothFollow camFollow;
    /// <summary>
    /// Initial camera height set in Start. Update moves offset.y toward idealCameraHeight, or
    /// idealTrailerCameraHeight with a trailer, at 20 units per second.
    /// </summary>
    public float startCameraHeight = 15f;
    public float idealCameraHeight = 3f;
    public float idealTrailerCameraHeight = 10f;

    // TWEAKABLES ====================================================
    private float MaxWheelRPM = 500; //SO WE CAN CONTROL THE RPM OF THE WHEELS AND SLOW DOWN THE SPEED OF THE VEHICLE
    /// <summary>
    /// Coasting with front-left rpm inside ±20 stops the looped sound. Ten times this (200 rpm) is
    /// the front-right rpm needed for the brake sound.
    /// </summary>
    private float MinWheelRPMForSound = 20f;
    //CONTROLS THE AIRTIME THAT THE VEHICLE ALLOWNED TO BE SPEND IN AIR
    private float airTimer = -1;
    //vehicle's wheelie to raise front wheels
    private float wheelieTimer = -1;
    private Vector3 airRotation = Vector3.zero;
    private Vector3 lastEulerRotation = Vector3.zero;

    #endregion PUBLIC MEMBERS

    /// <summary>
    /// Use this for initialization
    /// </summary>
    private void Start() {
        // Both components are used without null checks later (Respawn, StopSoundCoroutine), so
        // they are expected on this object.
        physProtector = gameObject.GetComponent<DontGoThroughThings>();
        audioSource = gameObject.GetComponent<AudioSource>();
        //VEIHICLE FRICTION TO SIMULATE ICE WHEN THE VEHA TAG IS ICE
        initialSidewaysFriction = FrontLeftWheel.sidewaysFriction;
        // Only the front-left curves are read; all four wheels are assumed to start with the same
        // friction.
        initialForwardFriction = FrontLeftWheel.forwardFriction;

        // The ice curve keeps the baseline sideways slip shape and only drops the stiffness.
        // SetupWheelFriction copies just the stiffness from the curves it is given.
        iceSidewaysFriction = new WheelFrictionCurve();
        iceSidewaysFriction.asymptoteSlip = initialSidewaysFriction.asymptoteSlip;
        iceSidewaysFriction.extremumSlip = initialSidewaysFriction.extremumSlip;
        iceSidewaysFriction.extremumValue = initialSidewaysFriction.extremumValue;
        iceSidewaysFriction.stiffness = .001f;

        // WheelFrictionCurve is a struct, so this assignment copies the sideways ice curve rather
        // than sharing it.
        iceForwardFriction = iceSidewaysFriction;
        iceForwardFriction.stiffness = .001f;

        //BEGNIN PLAYING ENGINE_LOOP WILL BE USED AS MUSIC FOR NOW
        SoundManager.Instance.PlayMusic("engine_loop", GameManager.Instance.soundVolume * 2);

        camFollow = Camera.mainCamera.GetComponent<SmoothFollow>();

        //HANDLE AND CONTROLS THE TORQUE OF THE VEHICLE
        rigidbody.centerOfMass = centerOfMass.localPosition;
        // Kept as the base for the centre of mass that ControlVehicle shifts each frame, and
        // restored by Update while airborne.
        initialCOM = centerOfMass.localPosition;

        // Requires an object tagged "VEHICLE" with a Vehicle component, or this call throws.
        vehicle = GameObject.FindGameObjectWithTag("VEHICLE").GetComponent<Vehicle>();

        // Only the front wheels get the idle brake here; the back wheels get it on the first
        // non-accelerating ControlVehicle or ReleaseBrake.
        FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;

        //SOUND UPDATE, MOST BECOME DEPRECATED
        soundTimer = LOOP_SOUND_TIME;
        playingSound = false;

        //CAMERA UPDATE

        camFollow.offset.y = startCameraHeight;
        // Puts the camera offset.z behind the vehicle and then forces it to startCameraHeight,
        // from which Update lowers it to the ideal height.
        Camera.mainCamera.transform.position = transform.position;
        Camera.mainCamera.transform.position -= transform.forward * camFollow.offset.z;

        Camera.main.GetComponent<SmoothFollow>().target = vehicle.cameraTarget.transform;
        Vector3 vPos = Camera.mainCamera.transform.position;
        vPos.y = startCameraHeight;
        Camera.mainCamera.transform.position = vPos;

        // Seeds the save pose with the spawn pose so a respawn before any checkpoint returns to
        // the start.
        savePoint = lastSavePoint = transform.position;
        saveRot = lastSaveRot = transform.rotation;

        GameManager.Instance.currentGoals = -1;
        GameManager.Instance.goalAreas.Clear();

        //Set the state to ingame music
        soundState = -1;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update() {
        // Runs only when the grounded count from the last CheckAir changed, and cuts grip only
        // when it rose, that is, on landing. With dot = |forward·velocity direction|, sideways
        // slip = (1.05 − last/4)·(1 − dot/4) and forward slip = (1.05 − last/4)·(1 − dot/2)·4.
        // Landing straight from 0 wheels: sideways 0.7875, keeping 21% stiffness; forward 2.1,
        // which Lerp clamps to 1, so 0. From 3 wheels straight: sideways 0.225 and forward 0.6.
        if(lastGroundFlag != groundFlag) {
            if(groundFlag > lastGroundFlag) {
                WheelFrictionCurve sideways = FrontLeftWheel.sidewaysFriction;
                float slip = (1.05f - Mathf.Clamp01(lastGroundFlag / 4.0f)) * (1.0f - (Mathf.Abs(Vector3.Dot(Vector3.Normalize(rigidbody.velocity), transform.forward)) / 4.0f));
                sideways.stiffness = Mathf.Lerp(initialSidewaysFriction.stiffness, 0, slip);
                FrontLeftWheel.sidewaysFriction = sideways;
                FrontRightWheel.sidewaysFriction = sideways;
                BackLeftWheel.sidewaysFriction = sideways;
                BackRightWheel.sidewaysFriction = sideways;

                WheelFrictionCurve forward = FrontLeftWheel.forwardFriction;
                slip = (1.05f - Mathf.Clamp01(lastGroundFlag / 4.0f)) * (1.0f - (Mathf.Abs(Vector3.Dot(Vector3.Normalize(rigidbody.velocity), transform.forward)) / 2.0f));
                forward.stiffness = Mathf.Lerp(initialForwardFriction.stiffness, 0, slip * 4);
                FrontLeftWheel.forwardFriction = forward;
                FrontRightWheel.forwardFriction = forward;
                BackLeftWheel.forwardFriction = forward;
                BackRightWheel.forwardFriction = forward;
            }
            lastGroundFlag = groundFlag;
        }

        // Forward stiffness climbs back toward the baseline at 1 per second, but not while the
        // lastAir flag is set.
        WheelFrictionCurve friction = FrontLeftWheel.forwardFriction;
        if(!lastAir) {
            friction.stiffness = Mathf.MoveTowards(friction.stiffness, initialForwardFriction.stiffness, Time.deltaTime);
            FrontLeftWheel.forwardFriction = friction;
            FrontRightWheel.forwardFriction = friction;
            BackLeftWheel.forwardFriction = friction;
            BackRightWheel.forwardFriction = friction;
        }

        friction = FrontLeftWheel.sidewaysFriction;
        // Sideways stiffness recovers at only 0.2 per second, and only on frames when no wheel has
        // brake torque, i.e. after ControlVehicle released every brake.
        if(FrontLeftWheel.brakeTorque + FrontRightWheel.brakeTorque + BackLeftWheel.brakeTorque + BackRightWheel.brakeTorque <= 0) {
            friction.stiffness = Mathf.MoveTowards(friction.stiffness, initialSidewaysFriction.stiffness, Time.deltaTime * .2f);
            FrontLeftWheel.sidewaysFriction = friction;
            FrontRightWheel.sidewaysFriction = friction;
            BackLeftWheel.sidewaysFriction = friction;
            BackRightWheel.sidewaysFriction = friction;
        }

        // With a trailer the camera sits higher and farther back and slides sideways against the
        // steer: steerAngle −5 gives offset.x = 6·5/30 = 1.
        if(trailer != null) {
            camFollow.offset.y = Mathf.MoveTowards(camFollow.offset.y, idealTrailerCameraHeight, Time.deltaTime * 20);
            if(EngineRPM > 1) {
                camFollow.offset.x = 6 * -FrontLeftWheel.steerAngle / 30;
            }
            camFollow.offset.z = 15;
        } else {
            camFollow.offset.y = Mathf.MoveTowards(camFollow.offset.y, idealCameraHeight, Time.deltaTime * 20);
            camFollow.offset.z = 8;
            camFollow.offset.x = 0;
        }
        //UPDATE VEHICLE ONLY ON ACTION PHASE

        if(GameManager.Instance.stateManager.GetCurrentState() == GameManager.Instance.gameStates.actionPhase) {
            // The respawn deadline has passed: the body is frozen (kinematic, no collider) and
            // moved to the save pose along with the trailer. Drive torque is zeroed so nothing
            // carries over.
            if(respawnQueue && respawnTimer < Time.time) {
                respawnQueue = false;
                rigidbody.velocity = Vector3.zero;
                collider.enabled = false;
                rigidbody.isKinematic = true;
                transform.position = savePoint;
                transform.rotation = saveRot;
                if(trailer != null) {
                    trailer.position = trailerSavePoint;
                    trailer.rotation = trailerSaveRot;
                }
                FrontLeftWheel.motorTorque = 0;
                BackRightWheel.motorTorque = 0;
                BackLeftWheel.motorTorque = 0;
                FrontRightWheel.motorTorque = 0;

                // Velocity was just zeroed, so SetupWheelFriction's below-5 branch applies and
                // forward stiffness starts at ten times the baseline. The recovery step at the top
                // of Update then eases it back down.
                SetupWheelFriction(FrontLeftWheel, initialForwardFriction, initialSidewaysFriction);
                SetupWheelFriction(FrontRightWheel, initialForwardFriction, initialSidewaysFriction);
                SetupWheelFriction(BackLeftWheel, initialForwardFriction, initialSidewaysFriction);
                SetupWheelFriction(BackRightWheel, initialForwardFriction, initialSidewaysFriction);
            } else {
                // Physics and collisions return 0.2 s after the deadline. Outside a pending
                // respawn this condition stays true, so these flags are simply re-asserted every
                // frame.
                if(Time.time - respawnTimer >= .2f) {
                    rigidbody.isKinematic = false;
                    physProtector.enabled = true;
                    collider.enabled = true;
                    rigidbody.isKinematic = false;
                }
            }
            // ControlVehicle runs before CheckAir, so it reads the groundFlag from the previous
            // frame.
            ControlVehicle();
            if(brakePressed) {
                Brake();
            }

            // While airborne, the centre of mass snaps back to its initial value, undoing the
            // sideways shift ControlVehicle applies.
            if(CheckAir()) { //if the vehicle is on air
                rigidbody.centerOfMass = initialCOM;
                lastAir = true;
                lastAirTimer = airTimer;
            } else if(lastAir && groundFlag > 2) {
                lastAir = false;
            }
            lastEulerRotation = transform.localEulerAngles;

            //PLAY THE START ENGINE SOUND FOR ONCE FOR ONCE
            if(!startSoundPlayed) {
                if(!engineStarted) {
                    SoundManager.Instance.PlaySound("sfx_engineStartNew", gameObject);

                    SoundManager.Instance.PlayMusic("engine_loop", GameManager.Instance.soundVolume);
                    engineStarted = true;
                }

                startSoundPlayed = true;
            }
        } else {
            // Leaving the action phase stops the engine loop that Start began.
            if(SoundManager.Instance.GetMusicState()) {
                SoundManager.Instance.StopMusic();
            }
        }

        // Steering multipliers, set to 2 on ice.
        float frontLeftSteerScale = 1.0f, frontRightSteerScale = 1.0f, backLeftSteerScale = 1.0f, backRightSteerScale = 1.0f;
        // Each wheel casts along the vehicle's down axis for suspension·2 + radius. A hit places
        // the visual wheel at the hit point raised by suspension + radius. A miss hangs it
        // suspension·dot below its anchor, which flips above it when upside down. Both move at 20
        // per second. Front casts start at the collider and back casts at the visual wheel's
        // parent.
        RaycastHit hit = new RaycastHit();
        float dot = Vector3.Dot(Vector3.up, transform.up);
        if(Physics.Raycast(FrontLeftWheel.transform.position, -transform.up, out hit, FrontLeftWheel.suspensionDistance * 2 + FrontLeftWheel.radius, wheelCastMask)) {
            wheelTransforms[0].position = Vector3.Lerp(wheelTransforms[0].position, hit.point + transform.up * (FrontLeftWheel.suspensionDistance + FrontLeftWheel.radius), Time.deltaTime * 20);
            // The ice friction is set on this wheel only, and its steering doubles. Recovery at
            // the top of the next Update starts pulling the friction back, so it is re-applied
            // every frame on ice.
            if(hit.transform.tag == "Ice") {
                SetupWheelFriction(FrontLeftWheel, iceForwardFriction, iceSidewaysFriction);
                frontLeftSteerScale = 2.0f;
            }
        } else {
            wheelTransforms[0].position = Vector3.Lerp(wheelTransforms[0].position, FrontLeftWheel.transform.position - transform.up * FrontLeftWheel.suspensionDistance * dot, Time.deltaTime * 20);
        }

        if(Physics.Raycast(FrontRightWheel.transform.position, -transform.up, out hit, FrontRightWheel.suspensionDistance * 2 + FrontRightWheel.radius, wheelCastMask)) {
            wheelTransforms[1].position = Vector3.Lerp(wheelTransforms[1].position, hit.point + transform.up * (FrontRightWheel.suspensionDistance + FrontRightWheel.radius), Time.deltaTime * 20);
            if(hit.transform.tag == "Ice") {
                SetupWheelFriction(FrontRightWheel, iceForwardFriction, iceSidewaysFriction);
                frontRightSteerScale = 2.0f;
            }
        } else {
            wheelTransforms[1].position = Vector3.Lerp(wheelTransforms[1].position, FrontRightWheel.transform.position - transform.up * FrontRightWheel.suspensionDistance * dot, Time.deltaTime * 20);
        }

        if(Physics.Raycast(wheelTransforms[2].parent.position, -transform.up, out hit, BackLeftWheel.suspensionDistance * 2 + BackLeftWheel.radius, wheelCastMask)) {
            wheelTransforms[2].position = Vector3.Lerp(wheelTransforms[2].position, hit.point + transform.up * (BackLeftWheel.suspensionDistance + BackLeftWheel.radius), Time.deltaTime * 20);
            if(hit.transform.tag == "Ice") {
                SetupWheelFriction(BackLeftWheel, iceForwardFriction, iceSidewaysFriction);
                backLeftSteerScale = 2.0f;
            }
        } else {
            wheelTransforms[2].position = Vector3.Lerp(wheelTransforms[2].position, wheelTransforms[2].parent.position - transform.up * BackLeftWheel.suspensionDistance * dot, Time.deltaTime * 20);
        }

        if(Physics.Raycast(wheelTransforms[3].parent.position, -transform.up, out hit, BackRightWheel.suspensionDistance * 2 + BackRightWheel.radius, wheelCastMask)) {
            wheelTransforms[3].position = Vector3.Lerp(wheelTransforms[3].position, hit.point + transform.up * (BackRightWheel.suspensionDistance + BackRightWheel.radius), Time.deltaTime * 20);
            if(hit.transform.tag == "Ice") {
                SetupWheelFriction(BackRightWheel, iceForwardFriction, iceSidewaysFriction);
                backRightSteerScale = 2.0f;
            }
        } else {
            wheelTransforms[3].position = Vector3.Lerp(wheelTransforms[3].position, wheelTransforms[3].parent.position - transform.up * BackRightWheel.suspensionDistance * dot, Time.deltaTime * 20);
        }

        // Visual wheels 4 and 5 reuse the back colliders' sizes and have no ice check, so
        // wheelTransforms must hold at least six entries.
        if(Physics.Raycast(wheelTransforms[4].parent.position, -transform.up, out hit, BackLeftWheel.suspensionDistance * 2 + BackLeftWheel.radius, wheelCastMask)) {
            wheelTransforms[4].position = Vector3.Lerp(wheelTransforms[4].position, hit.point + transform.up * (BackLeftWheel.suspensionDistance + BackLeftWheel.radius), Time.deltaTime * 20);
        } else {
            wheelTransforms[4].position = Vector3.Lerp(wheelTransforms[4].position, wheelTransforms[4].parent.position - transform.up * BackLeftWheel.suspensionDistance * dot, Time.deltaTime * 20);
        }

        if(Physics.Raycast(wheelTransforms[5].parent.position, -transform.up, out hit, BackRightWheel.suspensionDistance * 2 + BackRightWheel.radius, wheelCastMask)) {
            wheelTransforms[5].position = Vector3.Lerp(wheelTransforms[5].position, hit.point + transform.up * (BackRightWheel.suspensionDistance + BackRightWheel.radius), Time.deltaTime * 20);
        } else {
            wheelTransforms[5].position = Vector3.Lerp(wheelTransforms[5].position, wheelTransforms[5].parent.position - transform.up * BackRightWheel.suspensionDistance * dot, Time.deltaTime * 20);
        }

        // Rolling forward, steering fades with engine speed: power = clamp(0.8 − |EngineRPM|/3000,
        // 0.1, 0.8). At EngineRPM 1500 with steer 100, the front wheels get −(0.06·100·0.3) =
        // −1.8° and the rear +0.9°, turning the opposite way at half angle. The rear wheels use
        // the front wheels' ice scales in this branch.
        if(FrontLeftWheel.rpm >= 0) {
            float steeringPower = Mathf.Clamp(.8f - Mathf.Clamp01(Mathf.Abs(EngineRPM) / 3000), .1f, .8f);
            FrontLeftWheel.steerAngle = -(STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * steeringPower * frontLeftSteerScale);
            FrontRightWheel.steerAngle = -(STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * steeringPower * frontRightSteerScale);
            BackLeftWheel.steerAngle = (STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * steeringPower * frontLeftSteerScale) * 0.5f;
            BackRightWheel.steerAngle = (STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * steeringPower * frontRightSteerScale) * 0.5f;
        } else {
            // Rolling backward there is no speed fade, every wheel gets half the angle, and the
            // rear ice scales are used.
            FrontLeftWheel.steerAngle = -(STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * backLeftSteerScale) * 0.5f;
            FrontRightWheel.steerAngle = -(STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * backRightSteerScale) * 0.5f;
            BackLeftWheel.steerAngle = (STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * backLeftSteerScale) * 0.5f;
            BackRightWheel.steerAngle = (STEER_ADJUSTMENT_FACTOR * GameManager.Instance.steer * backRightSteerScale) * 0.5f;
        }
    }

    /// <summary>
    /// Shifts the gears.
    /// </summary>
    private void ShiftGears() {
        // Uses the front-left wheel rpm alone, while EngineRPM is the four-wheel average. If no
        // gear fits, CurrentGear is left unchanged.
        int AppropriateGear = CurrentGear;
        // Upshift picks the lowest gear whose wheel rpm times ratio stays under MaxEngineRPM. With
        // ratios 4, 2, 1, wheel rpm 900 and max 3000: gear 0 gives 3600 and gear 1 gives 1800, so
        // gear 1 is chosen.
        if(EngineRPM >= MaxEngineRPM) {
            AppropriateGear = CurrentGear;
            for(int i = 0; i < GearRatio.Length; i++) {
                //THE WHEEL RPM IS HIGHER THEN THE ENGINE RPM
                if(FrontLeftWheel.rpm * GearRatio[i] < MaxEngineRPM) {
                    AppropriateGear = i;
                    break;
                }
            }
            CurrentGear = AppropriateGear;
        }

        // Downshift scans from the last gear down and picks the first whose wheel rpm times ratio
        // is above MinEngineRPM.
        if(EngineRPM <= MinEngineRPM) {
            AppropriateGear = CurrentGear;
            for(int j = GearRatio.Length - 1; j >= 0; j--) {
                if(FrontLeftWheel.rpm * GearRatio[j] > MinEngineRPM) {
                    AppropriateGear = j;
                    break;
                }
            }
            CurrentGear = AppropriateGear;
        }
    }

    #region PUBLIC METHODS

    /// <summary>
    /// Presses the brake.
    /// </summary>
    public void PressBrake() {
        // Stopping the looped sound here pairs with clearing playingSound, so the forward-drive
        // branch can restart its sound state.
        SoundManager.Instance.PlaySound("brakes", gameObject);
        SoundManager.Instance.StopLoopedSound();
        playingSound = false;

        brakePressed = true;
    }

    /// <summary>
    /// Brake this instance.
    /// </summary>
    private void Brake() {
        // Torque uses the brakePower from the previous frame, so the first frame after
        // ReleaseBrake brakes with 0. Because Update calls this after ControlVehicle, these
        // torques replace the ones ControlVehicle set this frame.
        FrontLeftWheel.brakeTorque = 140 * brakePower;
        FrontRightWheel.brakeTorque = 140 * brakePower;
        BackLeftWheel.brakeTorque = 140 * brakePower;
        BackRightWheel.brakeTorque = 140 * brakePower;
        // brakePower ramps from 0 to 1 over one second. Gear is 1 while power is below 0.5 and 0
        // from there on: power 0.3 gives Lerp 0.7, which rounds to 1.
        brakePower = Mathf.MoveTowards(brakePower, 1f, Time.deltaTime);
        CurrentGear = Mathf.RoundToInt(Mathf.Lerp(1f, 0f, brakePower));
    }

    /// <summary>
    /// Applies the current brakePower as it stands, without ramping it, and forces gear 0.
    /// </summary>
    public void FullStop() {
        FrontLeftWheel.brakeTorque = 140 * brakePower;
        FrontRightWheel.brakeTorque = 140 * brakePower;
        BackLeftWheel.brakeTorque = 140 * brakePower;
        BackRightWheel.brakeTorque = 140 * brakePower;
        CurrentGear = 0;
    }

    /// <summary>
    /// Save the state position at certain points
    /// </summary>
    public void CheckpointSave() {
        // Saves only when the vehicle's up axis is within about 72.5° of world up (dot ≥ 0.3), so
        // a tipped pose is not stored.
        if(Vector3.Dot(transform.up, Vector3.up) >= .3f) {
            savePoint = transform.position;
            saveRot = transform.rotation;
            if(trailer != null) {
                trailerSavePoint = trailer.position;
                trailerSaveRot = trailer.rotation;
            }
        }
    }
    /// <summary>
    /// amount is treated as a rate per second. Front and rear wheels turn opposite ways, and the
    /// direction flips when EngineRPM is not positive. Update assigns each steer angle outright
    /// every frame, so this offset does not carry into later frames.
    /// </summary>
    public void AddWheelTurnSpin(float amount, float max) {
        amount *= Time.deltaTime;

        if(EngineRPM > 0) {
            FrontLeftWheel.steerAngle += amount;
            FrontRightWheel.steerAngle += amount;
            BackLeftWheel.steerAngle -= amount;
            BackRightWheel.steerAngle -= amount;
        } else {
            FrontLeftWheel.steerAngle -= amount;
            FrontRightWheel.steerAngle -= amount;
            BackLeftWheel.steerAngle += amount;
            BackRightWheel.steerAngle += amount;
        }

        FrontLeftWheel.steerAngle = Mathf.Clamp(FrontLeftWheel.steerAngle, -max, max);
        FrontRightWheel.steerAngle = Mathf.Clamp(FrontRightWheel.steerAngle, -max, max);
        BackLeftWheel.steerAngle = Mathf.Clamp(BackLeftWheel.steerAngle, -max, max);
        BackRightWheel.steerAngle = Mathf.Clamp(BackRightWheel.steerAngle, -max, max);
    }

    /// <summary>
    /// Only stiffness is copied; the collider keeps its own slip and extremum values. Below 5 m/s,
    /// forward stiffness is multiplied by 10, so the ice forward value .001 becomes .01.
    /// </summary>
    public void SetupWheelFriction(WheelCollider col, WheelFrictionCurve forward, WheelFrictionCurve sideways) {
        WheelFrictionCurve wfc = col.sidewaysFriction;
        wfc.stiffness = sideways.stiffness;
        col.sidewaysFriction = wfc;
        wfc = col.forwardFriction;
        wfc.stiffness = forward.stiffness;
        if(rigidbody.velocity.magnitude < 5) {
            wfc.stiffness *= DEFAULT_BRAKE_TORQUE;
        }
        col.forwardFriction = wfc;
    }

    /// <summary>
    /// Releases the brake.
    /// </summary>
    public void ReleaseBrake() {
        // Returns all four wheels to the idle brake torque and resets brakePower so the next Brake
        // ramp starts from zero.
        FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        BackLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
        BackRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;

        brakePower = 0f;

        brakePressed = false;
    }

    /// <summary>
    /// Gets the RPM.
    /// </summary>
    /// <returns>
    /// The RPM.
    /// </returns>
    public float GetRPM() {
        return EngineRPM;
    }

    #endregion PUBLIC METHODS

    #region PRIVATE METHODS

    /// <summary>
    /// The do-while lowers the volume by 0.05 at least once, one step per frame, until it is at or
    /// under 0.1. The start volume is then restored before Stop so the next Play is not quiet.
    /// </summary>
    private IEnumerator StopSoundCoroutine() {
        float volumeStart = audioSource.volume;
        do {
            audioSource.volume -= 0.05f;
            yield return null;
        } while(audioSource.volume > 0.1f);
        audioSource.volume = volumeStart;
        audioSource.Stop();
    }

    /// <summary>
    /// Stops the sound.
    /// </summary>
    public void StopSound() {
        // Stops only when the source exists and the NGUI sound volume is above zero.
        if(audioSource != null && NGUITools.soundVolume > 0) {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Only schedules the respawn; the move happens in Update once Time.time passes the deadline
    /// during the action phase. A second call before then pushes the deadline back.
    /// </summary>
    public void Respawn(float time) {
        respawnTimer = Time.time + time;
        respawnQueue = true;
        physProtector.enabled = false;
    }

    /// <summary>
    /// Controls the vehicle.
    /// </summary>
    private void ControlVehicle() {
        backLight.enabled = false;
        //CALCULATE RPM BY DIVIDING THE SUM OF THE WHEELS AND MULTIPLY TO GEAR RATIO TO DETERMINE THE CURRENT GEAR RATIO
        EngineRPM = ((FrontLeftWheel.rpm + FrontRightWheel.rpm + BackLeftWheel.rpm + BackRightWheel.rpm) / 4) * GearRatio[CurrentGear];

        //APPLY WHELL ANIMATION
        for(int i = 0; i < wheelTransforms.Length; i++) {
            // Every entry in wheelTransforms spins EngineRPM·0.8 degrees per second about its
            // local x axis, including the two extra back visuals.
            wheelTransforms[i].Rotate(Vector3.right * EngineRPM * .8f * Time.deltaTime);
        }

        //Change pitch according to the rpm
        SoundManager.Instance.UpdateMusicPitch(0.6f + Mathf.Abs((FrontLeftWheel.rpm) / MaxWheelRPM / 3));

        //Simulate A Boost
        if(GameManager.Instance.wheelie && groundFlag >= 2) {
            rigidbody.AddForceAtPosition(FrontLeftWheel.transform.up * .2f, FrontLeftWheel.transform.position, ForceMode.VelocityChange);
            rigidbody.AddForceAtPosition(FrontRightWheel.transform.up * .2f, FrontRightWheel.transform.position, ForceMode.VelocityChange);
            if(trailer != null) {
                BackLeftWheel.motorTorque = EngineTorque / 1.5f;
                BackRightWheel.motorTorque = EngineTorque / 1.5f;
            } else {
                BackLeftWheel.motorTorque = EngineTorque / 2;
                BackRightWheel.motorTorque = EngineTorque / 2;
            }
            CurrentGear = 1;

            float wheelRPMLimitScale = 1.0f;
            if(HasTrailer()) {
                wheelRPMLimitScale = .75f;
            }
            // The cut triggers when back-left spins forward past 500 rpm or back-right spins
            // backward past it; the limit is 375 with a trailer.
            if(BackLeftWheel.rpm > MaxWheelRPM * wheelRPMLimitScale || BackRightWheel.rpm < -MaxWheelRPM * wheelRPMLimitScale) {
                BackLeftWheel.motorTorque = 0;
                BackRightWheel.motorTorque = 0;
            }
        }

        // Suspension compression ratios, 1 when the wheel is airborne or fully extended.
        float frontLeftCompression = 1.0f, frontRightCompression = 1.0f, backLeftCompression = 1.0f, backRightCompression = 1.0f;

        WheelHit hit;
        if(FrontLeftWheel.GetGroundHit(out hit)) {
            Vector3 point = FrontLeftWheel.transform.InverseTransformPoint(hit.point);
            // The ground hit is measured in wheel space below the wheel centre. Hit 0.7 below,
            // radius 0.4 and suspension 0.3 give (0.7 − 0.4)/0.3 = 1; hit 0.55 below gives 0.5, so
            // lower means more compressed.
            frontLeftCompression = (-point.y - FrontLeftWheel.radius) / FrontLeftWheel.suspensionDistance;
        }

        if(FrontRightWheel.GetGroundHit(out hit)) {
            Vector3 point = FrontRightWheel.transform.InverseTransformPoint(hit.point);
            frontRightCompression = (-point.y - FrontRightWheel.radius) / FrontRightWheel.suspensionDistance;
        }

        if(BackLeftWheel.GetGroundHit(out hit)) {
            Vector3 point = BackLeftWheel.transform.InverseTransformPoint(hit.point);
            backLeftCompression = (-point.y - BackLeftWheel.radius) / BackLeftWheel.suspensionDistance;
        }

        if(BackRightWheel.GetGroundHit(out hit)) {
            Vector3 point = BackRightWheel.transform.InverseTransformPoint(hit.point);
            backRightCompression = (-point.y - BackRightWheel.radius) / BackRightWheel.suspensionDistance;
        }

        float sidewaysMod = -.6f;

        if(trailerCenterOfMass != null) {
            sidewaysMod = -3f;
        }
        // The sideways shift is the average right-minus-left extension times sidewaysMod. Left
        // wheels at 0.5 and right at 1 give (0.5 + 0.5)/2 · −0.6 = −0.3, moving the centre of mass
        // toward the compressed left side. With a trailer the factor is −3, and the result is
        // averaged with the trailer's centre point.
        Vector3 targetCOM = initialCOM + Vector3.right * ((frontRightCompression - frontLeftCompression + (backRightCompression - backLeftCompression)) / 2) * sidewaysMod;
        if(trailerCenterOfMass != null) {
            targetCOM += trailer.InverseTransformPoint(trailerCenterOfMass.position);
            targetCOM /= 2;
        }
        Debug.DrawRay(transform.TransformPoint(targetCOM) + transform.up * 2, transform.forward, Color.red);
        // Eases toward the target at 5 per second rather than snapping, so weight transfer is
        // smoothed.
        rigidbody.centerOfMass = Vector3.Lerp(rigidbody.centerOfMass, targetCOM, Time.deltaTime * 5);
        Debug.DrawRay(transform.TransformPoint(targetCOM), transform.forward * 2, Color.magenta);

        // Each visual front wheel follows its own collider's steer angle.
        wheelTransforms[0].parent.rotation = transform.rotation * Quaternion.AngleAxis(FrontLeftWheel.steerAngle, Vector3.up);
        wheelTransforms[1].parent.rotation = transform.rotation * Quaternion.AngleAxis(FrontRightWheel.steerAngle, Vector3.up);

        // Runs after EngineRPM is refreshed above, so gear changes use this frame's engine speed.
        ShiftGears();

        soundTimer += Time.deltaTime;

        // BEGIN SET HIGH SPEED===========================================================================================
        if(GameManager.Instance.accelerating) {
            float speedMagnitude = rigidbody.velocity.magnitude; // * 3 MPS = MILE PER HOUR
            magnitudeTimerLeft = lastMagnitudeTimer - Time.time;
            if(speedMagnitude <= 0.2f) {
                if(lastMagnitudeTimer < Time.time) {
                    lastMagnitudeTimer = Time.time + 3;
                    Respawn(.2f);
                }
            } else if(groundFlag < 4 && speedMagnitude <= 2f) {
                if(lastMagnitudeTimer < Time.time) {
                    lastMagnitudeTimer = Time.time + 3;
                    Respawn(.2f);
                }
            } else if(Vector3.Dot(transform.up, Vector3.up) < 0 && groundFlag == 0) {
                if(rigidbody.angularVelocity.magnitude < 1.0f && speedMagnitude <= 2.0f) {
                    if(lastMagnitudeTimer < Time.time) {
                        lastMagnitudeTimer = Time.time + 3;
                        Respawn(.2f);
                    }
                } else {
                    lastMagnitudeTimer = Time.time + 3;
                }
            } else {
                lastMagnitudeTimer = Time.time + 3;
            }

            WheelFrictionCurve friction = initialSidewaysFriction;
            // Gear 0 drives forward. With EngineTorque 300 and ratio 2, each front wheel gets 150
            // and each rear wheel 45; a trailer multiplies both by 1.5. The camera's user yaw
            // eases back to 0 at 100° per second.
            if(GameManager.Instance.currentGear == 0) {
                Camera.mainCamera.GetComponent<SmoothFollow>().userRotationY = Mathf.MoveTowards(Camera.mainCamera.GetComponent<SmoothFollow>().userRotationY, 0.0f, Time.deltaTime * 100.0f);
                float enginePower = 1.0f;
                if(trailer != null) {
                    enginePower = 1.5f;
                }
                FrontLeftWheel.motorTorque = (EngineTorque * enginePower / GearRatio[CurrentGear]);
                FrontRightWheel.motorTorque = (EngineTorque * enginePower / GearRatio[CurrentGear]);
                BackLeftWheel.motorTorque = (EngineTorque * enginePower / GearRatio[CurrentGear]) * .3f;
                BackRightWheel.motorTorque = (EngineTorque * enginePower / GearRatio[CurrentGear]) * .3f;
                // Pressing forward while rolling backward lowers sideways grip and brakes the rear
                // to stop the reverse; the faster it rolls backward, the less grip.
                if(FrontLeftWheel.rpm < 0) {
                    // At −300 rpm with steerAngle 4 or more, t = 0.5, so sideways stiffness falls
                    // halfway toward 0.04. With no steer it stays at the baseline.
                    friction.stiffness = Mathf.Lerp(initialSidewaysFriction.stiffness, .04f, (-FrontLeftWheel.rpm / 600) * Mathf.Clamp01(Mathf.Abs(FrontLeftWheel.steerAngle / 4)));
                    FrontLeftWheel.sidewaysFriction = friction;
                    FrontRightWheel.sidewaysFriction = friction;
                    BackLeftWheel.sidewaysFriction = friction;
                    BackRightWheel.sidewaysFriction = friction;
                    BackLeftWheel.brakeTorque = 30;
                    BackRightWheel.brakeTorque = 30;
                    backLight.enabled = true;
                } else {
                    // Rolling forward under drive, every brake is released, which also lets the
                    // sideways recovery in Update run.
                    FrontLeftWheel.brakeTorque = BackRightWheel.brakeTorque = BackLeftWheel.brakeTorque = FrontRightWheel.brakeTorque = 0;
                }

                // soundGear is set to 0 here, so the stop branch only runs if soundGear holds 1.
                if(!playingSound) {
                    playingSound = true;
                    soundGear = 0;
                } else {
                    if(soundGear == 1) {
                        SoundManager.Instance.StopLoopedSound();
                        playingSound = false;
                    }
                }

                // Once rolling forward, the reverse camera views switch back: index 3 returns to
                // the follow camera (0) and index 4 to the fixed camera pose (1).
                if(FrontLeftWheel.rpm >= 0) {
                    if(GameManager.Instance.GetCurrentCameraIndex() == 3) {
                        GameManager.Instance.SetCurrentCameraIndex(0);
                        Camera.mainCamera.GetComponent<SmoothFollow>().target = vehicle.cameraTarget.transform;
                        Camera.mainCamera.transform.parent = null;
                    } else if(GameManager.Instance.GetCurrentCameraIndex() == 4) {
                        GameManager.Instance.SetCurrentCameraIndex(1);
                        Camera.mainCamera.GetComponent<SmoothFollow>().target = null;
                        Camera.mainCamera.transform.position = vehicle.cameraTransform2.position;
                        Camera.mainCamera.transform.rotation = vehicle.cameraTransform2.rotation;
                    }
                }

                brakeSoundPlayed = false;
            } else {
                //MOVING FORWARD
                if(FrontLeftWheel.rpm > 0) {
                    // In the other gear, a vehicle still rolling forward is braked: sideways grip
                    // falls toward .01 by EngineRPM/500 times the steer factor, and the rear
                    // wheels get 50 brake torque. The brake sound plays once, when front-right
                    // exceeds 200 rpm with both fronts grounded. Otherwise the brakes are released
                    // and the camera yaw turns toward 180° at 300° per second.
                    friction = FrontLeftWheel.sidewaysFriction;
                    friction.stiffness = Mathf.Lerp(initialSidewaysFriction.stiffness, .01f, (EngineRPM / 500) * Mathf.Clamp01(Mathf.Abs(FrontLeftWheel.steerAngle / 4)));
                    FrontLeftWheel.sidewaysFriction = friction;
                    FrontRightWheel.sidewaysFriction = friction;
                    BackLeftWheel.sidewaysFriction = friction;
                    BackRightWheel.sidewaysFriction = friction;
                    BackLeftWheel.brakeTorque = 50;
                    BackRightWheel.brakeTorque = 50;
                    backLight.enabled = true;
                    //Play this sound only once
                    if(FrontRightWheel.rpm >= MinWheelRPMForSound * 10 && !brakeSoundPlayed && FrontRightWheel.isGrounded && FrontLeftWheel.isGrounded) {
                        SoundManager.Instance.PlaySound("brakes", gameObject);
                        SoundManager.Instance.StopLoopedSound();
                        brakeSoundPlayed = true;
                    }
                }//BRAKING
                else {
                    FrontLeftWheel.brakeTorque = BackRightWheel.brakeTorque = BackLeftWheel.brakeTorque = FrontRightWheel.brakeTorque = 0;
                    Camera.mainCamera.GetComponent<SmoothFollow>().userRotationY = Mathf.MoveTowards(Camera.mainCamera.GetComponent<SmoothFollow>().userRotationY, 180.0f, Time.deltaTime * 300.0f);
                }

                // Reverse drive puts the full negative torque on all four wheels: 300/2 gives −150
                // each, with no trailer boost.
                FrontLeftWheel.motorTorque = EngineTorque / GearRatio[CurrentGear] * -1;
                FrontRightWheel.motorTorque = EngineTorque / GearRatio[CurrentGear] * -1;
                BackLeftWheel.motorTorque = EngineTorque / GearRatio[CurrentGear] * -1;
                BackRightWheel.motorTorque = EngineTorque / GearRatio[CurrentGear] * -1;

                // Rolling backward switches the follow camera (0) to reverse view 3 and the fixed
                // camera (1) to reverse view 4. Both target the reverse point and are parented to
                // the vehicle.
                if(FrontLeftWheel.rpm < 0) {
                    if(GameManager.Instance.GetCurrentCameraIndex() == 0) {
                        GameManager.Instance.SetCurrentCameraIndex(3);
                        Camera.mainCamera.GetComponent<SmoothFollow>().target = vehicle.cameraTargetReverse.transform;
                        Camera.mainCamera.transform.parent = vehicle.transform;
                    } else if(GameManager.Instance.GetCurrentCameraIndex() == 1) {
                        GameManager.Instance.SetCurrentCameraIndex(4);
                        Camera.mainCamera.GetComponent<SmoothFollow>().target = vehicle.cameraTargetReverse.transform;
                        Camera.mainCamera.transform.parent = vehicle.transform;
                    }
                }
            }

            float wheelRPMLimitScale = 1.0f;
            if(HasTrailer()) {
                wheelRPMLimitScale = .75f;
            }
            // Drive is cut in either direction once front-left exceeds 500 rpm, or 375 with a
            // trailer. This overrides any torque set above.
            if(FrontLeftWheel.rpm > MaxWheelRPM * wheelRPMLimitScale || FrontLeftWheel.rpm < -MaxWheelRPM * wheelRPMLimitScale) {
                FrontLeftWheel.motorTorque = 0;
                FrontRightWheel.motorTorque = 0;
                BackLeftWheel.motorTorque = 0;
                BackRightWheel.motorTorque = 0;
            }
        } else {
            // Coasting slowly in either direction stops the looped sound; exactly 0 rpm matches
            // neither range.
            if(FrontLeftWheel.rpm > 0 && FrontLeftWheel.rpm < MinWheelRPMForSound ||
                FrontLeftWheel.rpm < 0 && FrontLeftWheel.rpm > -MinWheelRPMForSound) {
                SoundManager.Instance.StopLoopedSound();
                playingSound = false;
            }
            BackLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
            FrontRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
            FrontLeftWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
            BackRightWheel.brakeTorque = DEFAULT_BRAKE_TORQUE;
            FrontLeftWheel.motorTorque = 0;
            FrontRightWheel.motorTorque = 0;
            BackLeftWheel.motorTorque = 0;
            BackRightWheel.motorTorque = 0;

            // magnitudeTimerLeft is not updated in this branch, so the deadline keeps sliding
            // forward and the stuck countdown is frozen while not accelerating. For example, 1.2 s
            // left on release means 1.2 s left on resuming.
            lastMagnitudeTimer = Time.time + magnitudeTimerLeft;
        }
    }

    /// <summary>
    /// Check the base of the vehicle for impact
    /// </summary>
    /// <returns></returns>
    private bool CheckAir() {
        bool result = false;
        // frontGrounded is the front wheel count. Because wheelieFlag is reset to zero, it ends up
        // equal to the total grounded count.
        groundFlag = (FrontLeftWheel.isGrounded ? 1 : 0) + (FrontRightWheel.isGrounded ? 1 : 0);
        int frontGrounded = groundFlag;
        wheelieFlag = 0;
        groundFlag += BackLeftWheel.isGrounded ? 1 : 0;
        groundFlag += BackRightWheel.isGrounded ? 1 : 0;
        wheelieFlag = groundFlag - wheelieFlag;
        //IF ALL THE WHEELS ARE IN THE AIR COUNT THE SPEND TIME THAT IT STAYS IN THE AIR
        if(groundFlag == 0) {
            if(rigidbody.velocity.magnitude > 1f && !vehicle.chassisCollision) {
                airTimer += Time.deltaTime;
            }
        } else if(groundFlag > 1) {
            airTimer = 0;
        }

        // Counts as a wheelie only when both front wheels are up and exactly the two rear wheels
        // touch, and it times only above 3 m/s.
        if(frontGrounded == 0 && wheelieFlag == 2) {
            if(rigidbody.velocity.magnitude > 3) {
                wheelieTimer += Time.deltaTime;
            }
        } else {
            wheelieTimer = 0;
        }

        //IF THE VEHICLE STAYS IN THE AIR LONG ENOUGH IT COUNTS AS AIRBORNE
        if(airTimer > .5f) {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Aligns the vehicle with the trailer and moves it so the "TrailerConnector" child sits on the
    /// trailer's pivot, then snaps the trailer to that connector point. The trailer's
    /// ConfigurableJoint is bound to this rigidbody before the trailer stops being kinematic. The
    /// pair's pose is saved as the checkpoint. Requires the connector child and the joint, or this
    /// throws.
    /// </summary>
    public void AttachTrailer(Transform tr) {
        trailer = tr;
        trailerCenterOfMass = trailer.FindChild("CenterOfMass");
        transform.rotation = tr.rotation;
        Transform attachPoint = transform.FindChild("TrailerConnector");
        transform.position = tr.position - transform.TransformDirection(attachPoint.localPosition);
        tr.position = transform.TransformPoint(attachPoint.localPosition);
        ConfigurableJoint joint = tr.gameObject.GetComponent<ConfigurableJoint>();
        joint.connectedBody = rigidbody;
        CheckpointSave();
        tr.rigidbody.isKinematic = false;
    }

    public bool HasTrailer() {
        return trailer != null;
    }
    #endregion PRIVATE METHODS

    #region GET & SET PROPERTIES

    #endregion GET & SET PROPERTIES
}
