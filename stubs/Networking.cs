// A plain stand-in for UNet (UnityEngine.Networking), not UNet: the host's side alone. It draws nothing
// and has no remote clients, so a [Command] or [ClientRpc] method runs where it is called, as on a host.
using System;
using System.Linq;

namespace UnityEngine.Networking
{
    public readonly record struct NetworkInstanceId(uint Value);

    public class SyncVarAttribute : Attribute { }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId;
        public bool isServer, hasAuthority;
        public short playerControllerId = -1;
        public virtual void OnStartAuthority() { }
        public virtual void OnSetLocalVisibility(bool vis) { }
    }

    public static class NetworkServer
    {
        static uint lastId;

        /// <summary>
        /// Spawns obj as the server's, with authority on this host, under a new netId; the host's
        /// local player passes its playerControllerId, 0.
        /// </summary>
        public static void Spawn(GameObject obj, short playerControllerId = -1)
        {
            var behaviours = obj.components.OfType<NetworkBehaviour>().ToList();
            var netId = new NetworkInstanceId(++lastId);
            foreach (var behaviour in behaviours)
            {
                behaviour.netId = netId;
                behaviour.isServer = behaviour.hasAuthority = true;
                behaviour.playerControllerId = playerControllerId;
            }
            foreach (var behaviour in behaviours)
                behaviour.OnStartAuthority();
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            Engine.objects.FirstOrDefault(o => o.components.OfType<NetworkBehaviour>().Any(b => b.netId == netId));

        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }
}
