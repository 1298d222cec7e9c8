/*
 * Lets a person settle a cloud save conflict by hand. RequestSolution hands out a pending promise
 * and raises events so listeners can show both save headers and a popup. A later call to Cancel,
 * SelectLocal or SelectRemote resolves that promise. Only one request is live at a time, and a new
 * one rejects any promise still pending.
 */
namespace FendaDex.CloudSave
{
    using System;
    using RSG;
    using FendaDex.SaveArchive;
    using UnityEngine;
    using UnityEngine.Events;

    public class CloudSaveConflictManualSolver : MonoBehaviour
    {
        /// <summary>
        /// Promise of the live request; it is replaced on every RequestSolution call.
        /// </summary>
        private Promise<CloudSaveConflictResult> promise;
        /// <summary>
        /// Set after the first choice, so a second choice on the same request is refused with an
        /// error.
        /// </summary>
        private bool resolved;

        public UnityEvent ShowPopupRequested;
        public ShowSaveInformationEvent ShowSaveInformationRequested;

        [Serializable]
        public class ShowSaveInformationEvent : UnityEvent<ISaveFileHeader, ISaveFileHeader> { }

        public void Cancel()
        {
            ResolvePromise(CloudSaveConflictSolution.Cancel);
        }

        public void SelectLocal()
        {
            ResolvePromise(CloudSaveConflictSolution.Local);
        }

        public void SelectRemote()
        {
            ResolvePromise(CloudSaveConflictSolution.Remote);
        }

        public Promise<CloudSaveConflictResult> RequestSolution(ISaveFileHeader local, ISaveFileHeader remote)
        {
            this.Log("Requesting Solution");

            // Reset here so the new request accepts exactly one choice.
            resolved = false;

            // If asked twice before any choice, the first caller's promise is rejected and only
            // the second caller receives the choice.
            if (promise != null && promise.CurState == PromiseState.Pending)
            {
                promise.Reject("Requested another solution. Previous promise is being rejected.");
            }

            promise = new Promise<CloudSaveConflictResult>();

            // Show Save Information

            if (ShowSaveInformationRequested != null)
            {
                ShowSaveInformationRequested.Invoke(local, remote);
            }

            // Show Popup

            if (ShowPopupRequested != null)
            {
                ShowPopupRequested.Invoke();
            }

            return promise;
        }

        private void ResolvePromise(CloudSaveConflictSolution solution)
        {
            if (promise == null)
            {
                this.LogError("Promise was not set. Call the 'RequestSolution' method before any action.");
                return;
            }

            if (resolved)
            {
                this.LogError("Cannot resolve the conflict twice.");
                return;
            }

            // SolutionByUser is always true here, since the choice only arrives through Cancel,
            // SelectLocal or SelectRemote.
            promise.Resolve(new CloudSaveConflictResult(solution, true));
            resolved = true;
        }
    }
}
