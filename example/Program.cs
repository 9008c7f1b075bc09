using System;
using UnityEngine;

/// <summary>
/// Starts the level and drives the truck: forward with some steer, brake and reverse, coast.
/// Each line shows what PlayerVehicle computed from the controls and the wheel rpm given.
/// </summary>
public static class Program {
    public static void Main() {
        Level level = new Level();
        GameManager controls = GameManager.Instance;
        Console.WriteLine("part      wheel-rpm gear engine-rpm  front-torque rear-torque rear-brake  front-steer rear-steer camera");

        controls.accelerating = true;
        controls.steer = 120;
        foreach(float rpm in new float[] { 60, 180, 320, 450, 150 }) {
            Drive(level, "forward", rpm);
        }
        controls.steer = -90;
        controls.currentGear = 1;
        foreach(float rpm in new float[] { 250, 80, -60, -150 }) {
            Drive(level, rpm > 0 ? "brake" : "reverse", rpm);
        }
        controls.accelerating = false;
        foreach(float rpm in new float[] { -40, -10 }) {
            Drive(level, "coast", rpm);
        }
    }

    private static void Drive(Level level, string part, float wheelRpm) {
        level.Run(0.5f, wheelRpm);
        PlayerVehicle truck = level.player;
        Console.WriteLine("{0,-9} {1,9:0} {2,4} {3,10:0} {4,13:0.0} {5,11:0.0} {6,10:0} {7,12:0.00} {8,10:0.00} {9,6}",
            part, wheelRpm, truck.CurrentGear, truck.GetRPM(), truck.FrontLeftWheel.motorTorque, truck.BackLeftWheel.motorTorque,
            truck.BackLeftWheel.brakeTorque, truck.FrontLeftWheel.steerAngle, truck.BackLeftWheel.steerAngle,
            GameManager.Instance.GetCurrentCameraIndex());
    }
}
