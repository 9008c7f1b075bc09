/*
 * Level builds the test scene in code and then plays Unity's part in driving it. Every object made
 * through Add lands in objects in creation order, and Send walks that list calling a message by
 * name on each, so parents get each message before their children and the GameManager before all
 * others. The constructor empties the stub scene first, because tag lookups and ray casts search
 * it, and sends Awake then Start only after every reference is wired. Run then repeats frames,
 * setting time, wheel rpm and velocity before each Update and LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Does Unity's part for the game's scripts: builds the level as its scene would hold it, runs
/// Awake and Start, then frames of Update and LateUpdate at a fixed step, giving the physics
/// readings (wheel rpm and the truck's velocity).
/// </summary>
public class Level {
    /// <summary>
    /// Seconds per frame; Run divides its duration by it, so 0.5 s makes 25 frames.
    /// </summary>
    public const float STEP = 0.02f;
    /// <summary>
    /// Shared by the wheel colliders and Run's rpm-to-speed formula; changing one without the other
    /// makes the velocity disagree with the wheels.
    /// </summary>
    public const float WHEEL_RADIUS = 0.5f;

    public readonly List<GameObject> objects = new List<GameObject>();
    public readonly GameObject truck, trailer, mainCamera;
    public readonly PlayerVehicle player;
    public readonly Vehicle vehicle;
    public readonly SmoothFollow follow;

    /// <summary>
    /// Front left, front right, back left, back right.
    /// </summary>
    public readonly WheelCollider[] wheels = new WheelCollider[4];

    public Level() {
        Application.LoadLevel("Level");
        // Time is static, so without this reset a second Level would continue the previous clock.
        Time.time = 0;
        Time.deltaTime = STEP;

        Add("GameManager", null, Vector3.zero).AddComponent<GameManager>();
        SoundManager sound = Add("SoundManager", null, Vector3.zero).AddComponent<SoundManager>();
        sound.clips = new AudioClip[] {
            new AudioClip { name = "engine_loop" },
            new AudioClip { name = "sfx_engineStartNew" },
            new AudioClip { name = "brakes" }
        };

        // Ground with its top at y 0 from -50 to 50, and an ice patch 5 cm higher from x 15 to 25.
        Box(Add("Ground", null, new Vector3(0, -0.5f, 0)), new Vector3(100, 1, 100));
        GameObject ice = Add("Ice", null, new Vector3(20, -0.45f, 0));
        ice.tag = "Ice";
        Box(ice, new Vector3(10, 1, 10));

        truck = Add("Truck", null, Vector3.zero);
        truck.tag = "VEHICLE";
        // Layer 8 falls outside wheelCastMask 1, which covers only layer 0, so casts with that
        // mask skip the truck's own box.
        truck.layer = 8;
        truck.AddComponent<Rigidbody>();
        // A centre of 1.6 with a height of 1.2 puts the body between 1.0 and 2.2 above the truck,
        // clear of the wheels' downward casts from 0.7.
        Box(truck, new Vector3(2.4f, 1.2f, 6)).center = new Vector3(0, 1.6f, 0);
        truck.AddComponent<DontGoThroughThings>();
        truck.AddComponent<AudioSource>();
        vehicle = truck.AddComponent<Vehicle>();
        vehicle.cameraTarget = Add("CameraTarget", truck, new Vector3(0, 2, 0));
        vehicle.cameraTargetReverse = Add("CameraTargetReverse", truck, new Vector3(0, 2, 2));
        vehicle.cameraTransform2 = Add("CameraView2", truck, new Vector3(4, 3, 6)).transform;
        Add("TrailerConnector", truck, new Vector3(0, 1, -3.5f));

        player = truck.AddComponent<PlayerVehicle>();
        player.wheelCastMask = 1;
        player.GearRatio = new float[] { 8f, 5f, 3.5f, 2.5f };
        player.centerOfMass = Add("CenterOfMass", truck, new Vector3(0, 0.4f, 0.2f)).transform;
        player.backLight = Add("BackLight", truck, new Vector3(0, 1, -3)).AddComponent<Renderer>();
        Vector3[] places = {
            new Vector3(-1, 0.7f, 2), new Vector3(1, 0.7f, 2), new Vector3(-1, 0.7f, -2), new Vector3(1, 0.7f, -2),
            new Vector3(-1, 0.7f, -3.2f), new Vector3(1, 0.7f, -3.2f)
        };
        string[] names = { "FrontLeft", "FrontRight", "BackLeft", "BackRight", "ExtraLeft", "ExtraRight" };
        player.wheelTransforms = new Transform[6];
        for(int i = 0; i < 6; i++) {
            if(i < 4) {
                wheels[i] = Add(names[i] + "Wheel", truck, places[i]).AddComponent<WheelCollider>();
                wheels[i].radius = WHEEL_RADIUS;
                // A wheel at height 0.7 casts down 0.3 + 0.5 = 0.8, so it reaches the ground top
                // at 0 and counts as grounded.
                wheels[i].suspensionDistance = 0.3f;
                wheels[i].forwardFriction = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1, asymptoteSlip = 0.8f, stiffness = 1 };
                wheels[i].sidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1, asymptoteSlip = 0.5f, stiffness = 1 };
            }
            // Each mesh is a child of a pivot at the wheel's place; the two extra places get a
            // pivot and a mesh but no collider, so wheels keeps four.
            player.wheelTransforms[i] = Add(names[i] + "Mesh", Add(names[i] + "Pivot", truck, places[i]), Vector3.zero).transform;
        }
        player.FrontLeftWheel = wheels[0];
        player.FrontRightWheel = wheels[1];
        player.BackLeftWheel = wheels[2];
        player.BackRightWheel = wheels[3];

        trailer = Add("Trailer", null, new Vector3(0, 1, -10));
        trailer.AddComponent<Rigidbody>().isKinematic = true;
        trailer.AddComponent<ConfigurableJoint>();
        Add("CenterOfMass", trailer, new Vector3(0, 0.5f, -1));

        mainCamera = Add("Main Camera", null, new Vector3(0, 5, -10));
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        follow = mainCamera.AddComponent<SmoothFollow>();

        // Every object gets Awake before any object gets Start.
        Send("Awake");
        Send("Start");
    }

    /// <summary>
    /// Runs frames for that many seconds. Each frame the wheels turn at wheelRpm without slip,
    /// so the truck moves along its forward axis at the matching speed.
    /// </summary>
    public void Run(float seconds, float wheelRpm) {
        // Halves round to even, so 0.01 s gives 0.5 frames, which rounds to 0 and runs no frame at
        // all.
        for(int frame = Mathf.RoundToInt(seconds / STEP); frame > 0; frame--) {
            Time.deltaTime = STEP;
            Time.time += STEP;
            foreach(WheelCollider wheel in wheels) {
                wheel.rpm = wheelRpm;
            }
            // Ground speed is rpm × 2π × radius / 60: 60 rpm gives 2π × 0.5 ≈ 3.14 m/s forward,
            // and a negative rpm drives backward.
            player.rigidbody.velocity = truck.transform.forward * (wheelRpm * 2 * (float)Math.PI * WHEEL_RADIUS / 60);
            Send("Update");
            Send("LateUpdate");
        }
    }

    private void Send(string message) {
        foreach(GameObject go in objects) {
            go.SendMessage(message);
        }
    }

    /// <summary>
    /// The parent is set before localPosition, so the position given is relative to the parent
    /// rather than the world.
    /// </summary>
    private GameObject Add(string name, GameObject parent, Vector3 localPosition) {
        GameObject go = new GameObject(name);
        if(parent != null) {
            go.transform.parent = parent.transform;
        }
        go.transform.localPosition = localPosition;
        objects.Add(go);
        return go;
    }

    private static BoxCollider Box(GameObject go, Vector3 size) {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }
}
