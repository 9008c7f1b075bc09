// Stands in for the community DontGoThroughThings script, which stops fast bodies from passing
// through thin colliders. The game only switches it on and off.
using UnityEngine;

public class DontGoThroughThings : MonoBehaviour {
}
