/*
 * Lets the player change a semaphore's allocation by hand. AllocateSemaphore flips it between
 * Allocated and Free only when both its west and east neighbours are set. DeallocateSemaphore only
 * clears Allocated, and any other state is left unchanged.
 */
using Game.Railroad;
using UnityEngine;

namespace Game {
    public class ManualRoutingController : MonoBehaviour {
        public void AllocateSemaphore(Semaphore semaphore) {
            if (semaphore.West == null || semaphore.East == null) {
                return;
            }

            if (semaphore.AllocationState == Node.State.Allocated) {
                semaphore.AllocationState = Node.State.Free;
            } else if (semaphore.AllocationState == Node.State.Free) {
                semaphore.AllocationState = Node.State.Allocated;
            }
        }

        public void DeallocateSemaphore(Semaphore semaphore) {
            if (semaphore.AllocationState == Node.State.Allocated) {
                semaphore.AllocationState = Node.State.Free;
            }
        }
    }
}
