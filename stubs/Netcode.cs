// Stand-in for the game's netcode: one local client, which owns every object.
using UnityEngine;

namespace Unity.Netcode;

public class NetworkBehaviour : MonoBehaviour {
    public bool IsOwner => true;
}
