/*
 * Base network listener with empty handlers that unregisters itself from App.Communicator when
 * destroyed.
 */
using UnityEngine;

public abstract class AbstractCommListener : MonoBehaviour, ICommListener {
    public virtual void OnDestroy() {
        App.Communicator.removeListener(this);
    }

    public virtual void handleMessage(Message msg) {
    }

    public virtual void onConnect(OnConnectData data) {
    }
}
