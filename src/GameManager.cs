using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour {
    #region PUBLIC MEMBERS

    /// <summary>
    /// The game manager of the running level, set in Awake.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// The volume of the game's sounds.
    /// </summary>
    public float soundVolume = 1f;

    /// <summary>
    /// The index of the goal area the player heads for.
    /// </summary>
    public int currentGoals = 0;

    /// <summary>
    /// The goal areas of the level.
    /// </summary>
    public List<GameObject> goalAreas = new List<GameObject>();

    //CONTROLS, WRITTEN BY THE ON-SCREEN CONTROLS
    /// <summary>
    /// The steering wheel's angle in degrees, up to 720 either way.
    /// </summary>
    public float steer = 0f;

    /// <summary>
    /// True while the pedal is held.
    /// </summary>
    public bool accelerating = false;

    /// <summary>
    /// 0 drives forward, any other value reverses.
    /// </summary>
    public int currentGear = 0;

    /// <summary>
    /// True while the boost is held.
    /// </summary>
    public bool wheelie = false;

    /// <summary>
    /// The game's phase.
    /// </summary>
    public StateManager stateManager = new StateManager();

    /// <summary>
    /// The phases of the game.
    /// </summary>
    public GameStates gameStates = new GameStates();

    //0 CHASE, 1 FIXED VIEW, 3 AND 4 THEIR REVERSE VIEWS
    private int currentCameraIndex = 0;

    #endregion PUBLIC MEMBERS

    private void Awake() {
        Instance = this;
    }

    private void Start() {
        stateManager.SetState(gameStates.actionPhase);
    }

    #region PUBLIC METHODS

    /// <summary>
    /// Gets the active camera view.
    /// </summary>
    public int GetCurrentCameraIndex() {
        return currentCameraIndex;
    }

    /// <summary>
    /// Sets the active camera view.
    /// </summary>
    public void SetCurrentCameraIndex(int index) {
        currentCameraIndex = index;
    }

    #endregion PUBLIC METHODS
}
