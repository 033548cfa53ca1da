/*
 * Empty MonoBehaviour component, carrying no state and running no code itself.
 */
using UnityEngine;

public class DropBoxConnector : MonoBehaviour {
}
