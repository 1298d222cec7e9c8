/*
 * Keeps a player's save in cloud storage under a per-user path. Upload packs the current save with
 * header metadata and sends it. Sync downloads the remote save and asks the save manager to settle
 * the conflict, then restores the remote save or re-uploads the local one. Upload and Sync reject
 * until EnableServices has been called and SetUserId has set a path. An optional timer calls
 * Upload with autoTrigger set; the timer is stopped during each upload and started again when the
 * upload ends. Uploads, restores and enable/disable changes are also reported as analytics events.
 */
namespace FendaDex.CloudSave
{
    using System;
    using System.Collections.Generic;
    using RSG;
    using FendaDex.CloudStorage;
    using FendaDex.SaveArchive;

    internal class CloudSaveServices : ICloudSaveServices
    {
        /// <summary>
        /// Custom metadata keys attached to each upload; see GetMetadata.
        /// </summary>
        private const string GAME_METADATA_NAME = "game-metadata";
        private const string HEADER_METADATA_NAME = "header";
        /// <summary>
        /// Prefix of the per-user cloud path: for example, user id "abc" gives "cloud-save/abc".
        /// </summary>
        private const string SAVE_FILE_CLOUD_DIRECTORY_PATH = "cloud-save/";

        private readonly IGameSaveManager saveManager;
        private readonly ICloudStorage cloudStorage;
        private readonly ISaveArchive saveArchive;
        private readonly ISaveFileEncoder fileEncoder;
        private readonly ITPObjectSerializer objectSerializer;

        /// <summary>
        /// Null while auto-save is off. EnableAutoSave creates it and DisableAutoSave drops it, and
        /// IsAutoSaveEnabled checks whether it exists.
        /// </summary>
        private TPStopWatch autoSaveTimer;
        /// <summary>
        /// Null until SetUserId receives a non-empty id; Upload and Sync refuse to run while it is
        /// null.
        /// </summary>
        private string saveFileCloudFilePath;

        public CloudSaveServices(IGameSaveManager saveManager, ICloudStorage cloudStorage, ISaveArchive saveArchive, ISaveFileEncoder fileEncoder, ITPObjectSerializer objectSerializer)
        {
            // Every collaborator is required, so a null argument fails here rather than on first
            // use.
            Extensions.ThrowIfNull(saveManager, "saveManager");
            Extensions.ThrowIfNull(cloudStorage, "cloudStorage");
            Extensions.ThrowIfNull(saveArchive, "saveArchive");
            Extensions.ThrowIfNull(fileEncoder, "fileEncoder");
            Extensions.ThrowIfNull(objectSerializer, "objectSerializer");

            this.saveManager = saveManager;
            this.cloudStorage = cloudStorage;
            this.saveArchive = saveArchive;
            this.fileEncoder = fileEncoder;
            this.objectSerializer = objectSerializer;
        }

        /// <summary>
        /// Checks whether is listening and uploading save files
        /// </summary>
        public bool ServicesAreEnabled { get; private set; }

        /// <summary>
        /// verify if auto save is acitve
        /// </summary>
        public bool IsAutoSaveEnabled { get { return this.ServicesAreEnabled && this.autoSaveTimer != null; } }

        /// <summary>
        /// start listening and uploading save files
        /// </summary>
        public void EnableServices()
        {
            // Repeated calls return early, so the enabled analytics event is sent once for each
            // change from off to on.
            if (this.ServicesAreEnabled)
            {
                return;
            }

            this.SendCloudSaveStatusAnalytics(true);
            // Set before StartAutoSave, because that method needs IsAutoSaveEnabled, and so this
            // flag, to be true.
            this.ServicesAreEnabled = true;
            this.Log("Services have been enabled");
            this.StartAutoSave();
        }

        /// <summary>
        /// Stop lisetning and uploading save
        /// Like in the login screen
        /// </summary>
        public void DisableServices()
        {
            // Repeated calls return early, so the disabled analytics event is sent once for each
            // change from on to off.
            if (!this.ServicesAreEnabled)
            {
                return;
            }

            this.SendCloudSaveStatusAnalytics(false);
            this.ServicesAreEnabled = false;
            this.Log("Services have been disabled");
            this.StopAutoSave();
        }

        /// <summary>
        /// Used for setting an userId
        /// each userId has an own and unique save
        /// </summary>
        public void SetUserId(string userId)
        {
            // A null or empty id clears the path, which makes Upload and Sync reject and keeps
            // auto-save from starting.
            if (string.IsNullOrEmpty(userId))
            {
                // Cannot upload save files without setting user id
                this.saveFileCloudFilePath = null;
                this.StopAutoSave();
            }
            else
            {
                // A new id only swaps the path; an already running timer is left as it is, and
                // later uploads go to the new path.
                this.saveFileCloudFilePath = SAVE_FILE_CLOUD_DIRECTORY_PATH + userId;
                this.StartAutoSave();
            }
        }

        /// <summary>
        /// Create SaveFile and upload to cloud
        /// </summary>
        public IPromise Upload(bool autoTrigger = false)
        {
            // While services are disabled, the caller gets an already rejected promise holding
            // OperationCanceledException, and neither the archive nor storage is touched.
            if (!this.ServicesAreEnabled)
            {
                return GetCancelledPromise();
            }

            var uploadPromise = new Promise();
            string errorMessage;

            // Without a user id, the returned promise is rejected and no save file is created.
            if (!this.ValidateUploadEnabled(out errorMessage))
            {
                this.OnUploadError(uploadPromise, errorMessage);
                return uploadPromise;
            }

            this.Log("Creating save file");
            // The save is built, encoded and described by metadata before the upload starts.
            SaveFile saveFile = this.saveArchive.CreateSave();
            byte[] saveFileData = this.fileEncoder.Encode(saveFile);
            TPCloudStorageMetadataChange metadata = GetMetadata(saveFile);

            this.Log("Updating save file to cloud");

            // The timer is stopped so it cannot fire a second upload while this one is in flight;
            // OnUploadSuccess and OnUploadError start it again.
            this.StopAutoSave();
            this.cloudStorage.UploadFile(this.saveFileCloudFilePath, saveFileData, metadata)
                .Then(newMetadata =>
                {
                    this.OnUploadSuccess(uploadPromise);
                    // Success is reported with the CloudSaveID from the header of the save just
                    // uploaded.
                    this.SendUploadSuccessAnalytics(saveFile.Header.CloudSaveID, autoTrigger);
                })
                .Catch(exception =>
                {
                    this.OnUploadError(uploadPromise, exception.Message);
                    this.SendUploadFailAnalytics(exception.Message, autoTrigger);
                })
                .Done();

            return uploadPromise;
        }

        /// <summary>
        /// Download from Cloud and decide to reestore
        /// </summary>
        public IPromise Sync(bool autoTrigger = false)
        {
			// As in Upload, disabled services give an already rejected, cancelled promise.
			if (!this.ServicesAreEnabled)
			{
				return GetCancelledPromise();
			}

            var syncPromise = new Promise();

            // With no user id nothing is downloaded, the promise is rejected with a message, and
            // no restore analytics are sent.
            if (this.saveFileCloudFilePath == null)
            {
                // Cannot upload save files without setting user id
                this.OnSaveRestoreFailed(syncPromise, "Cannot download save files without setting user id. Call SetUserId with a valid user id.");
            }
            else
            {
                this.Log("Will start downloading save file: " + this.saveFileCloudFilePath);
				this.cloudStorage.DownloadFile(this.saveFileCloudFilePath)
					.Then(fileContent =>
					{
						this.OnDownloadSuccess(syncPromise, autoTrigger, fileContent);
					})
					.Catch(exception =>
					{
                        // Only a TPException with FILE_NOT_FOUND is treated as having no remote
                        // save. In that case the local save stays as it is and the promise
                        // resolves instead of rejecting.
                        var tpException = exception as TPException;

                        // Handles file not found exception by just ignore and keep local save

                        if (tpException != null && tpException.ErrorCode == TPStatusCode.FILE_NOT_FOUND)
                        {
                            // Assumption : Keep Local Save when it is the first time user.

                            // 1. No save on server
                            this.Log("There is no previously save on the remote.");

                            // 2. Don't need to change anything
                            syncPromise.Resolve();

                            // 3. Send Analytic
                            this.Log("Keeping Local Save.");

							// 3.1 Get current save
							string currentSaveId = this.saveArchive.GetCurrentSaveId();

                            // byUser is false because the code kept the local save without any
                            // choice being made.
                            this.SendRestoreSuccessAnalytics(currentSaveId, CloudSaveConflictSolution.Local, autoTrigger, false);
                        }
                        else
                        {
						    // Every other download failure rejects the promise with the original
						    // exception and is reported as a failed restore.
						    this.OnSaveRestoreFailed(syncPromise, exception);
						    SendRestoreFailAnalytics(exception.Message, autoTrigger);
                        }
					}).Done();
            }

            return syncPromise;
        }


        /// <summary>
        /// start the Auto save
        /// </summary>
        public void EnableAutoSave(int autoSaveIntervalInSeconds)
        {
            // Calling again while active logs an error, drops the old timer and builds a new one
            // with the new interval.
            if (this.IsAutoSaveEnabled)
            {
                this.LogError(string.Format("Auto-save was already enabled and it was requested to re-enable with {0} seconds", autoSaveIntervalInSeconds));
                this.DisableAutoSave();
            }

            this.Log("Enabling auto save");
            // Enabling auto-save also turns the services on, since IsAutoSaveEnabled stays false
            // while they are off.
            this.EnableServices();

            // The callback uploads with autoTrigger true, so analytics mark these uploads as
            // "auto".
            var timer = TPTimer.RunWithDelay(autoSaveIntervalInSeconds, () =>
            {
                this.Upload(autoTrigger: true);
            });

            // Stopped right away, so the timer only runs once StartAutoSave has checked that a
            // user id is set.
            timer.Stop();

            this.autoSaveTimer = timer;

            this.Log("Auto save has been enabled");
            this.StartAutoSave();
        }

        /// <summary>
        /// stop the Auto Save
        /// </summary>
        public void DisableAutoSave()
        {
            this.Log("Disabling auto save");
            this.StopAutoSave();
            // Dropping the timer makes IsAutoSaveEnabled false, so later StartAutoSave calls do
            // nothing until EnableAutoSave runs again.
            this.autoSaveTimer = null;
            this.Log("Auto save has been disabled");
        }


        private void SendCloudSaveStatusAnalytics(bool enabled)
        {
            var analytic = new TPCloudSaveEnableStatus(enabled);
            analytic.Submit();
        }

		/// <summary>
		/// Rejecting with OperationCanceledException lets callers tell disabled services apart from
		/// real failures, which reject with a message or the storage exception.
		/// </summary>
		private static IPromise GetCancelledPromise()
		{
			return Promise.Rejected(new OperationCanceledException());
		}

        /// <summary>
        /// Returns true only when a user path is set. The message is null on success and explains
        /// the failure otherwise.
        /// </summary>
        private bool ValidateUploadEnabled(out string errorMessage)
        {
            errorMessage = null;

            if (this.saveFileCloudFilePath == null)
            {
                // Cannot upload save files without setting user id
                errorMessage = "Cannot upload save files without setting user id. Call SetUserId with a valid user id.";
            }

            return errorMessage == null;
        }

        private void StartAutoSave()
        {
            // Order matters: IsAutoSaveEnabled is checked before IsActive, so the timer is known
            // to be non-null. A timer that is already active is left untouched.
            if (this.CheckIsReadyToUpload() && this.IsAutoSaveEnabled && !this.autoSaveTimer.IsActive)
            {
                this.autoSaveTimer.Start();
                this.Log("Auto save started");
            }
        }

        /// <summary>
        /// Same check as ValidateUploadEnabled, with the message discarded.
        /// </summary>
        private bool CheckIsReadyToUpload()
        {
            string messageToLog;
            return this.ValidateUploadEnabled(out messageToLog);
        }

        private void StopAutoSave()
        {
            // IsAutoSaveEnabled guards the IsActive check against a null timer; an inactive timer
            // is left alone.
            if (this.IsAutoSaveEnabled && this.autoSaveTimer.IsActive)
            {
                this.autoSaveTimer.Stop();
                this.Log("Auto save stopped");
            }
        }

        /// <summary>
        /// Builds upload metadata holding two custom entries, the header's GameInformationText and
        /// the header serialized to JSON; the four other constructor arguments are null.
        /// </summary>
        private TPCloudStorageMetadataChange GetMetadata(SaveFile saveFile)
        {
            var customMetadata = new Dictionary<string, string>();

            string gameMetadata = saveFile.Header.GameInformationText;
            string header = objectSerializer.SerializeToJson(saveFile.Header);

            customMetadata.Add(GAME_METADATA_NAME, gameMetadata);
            customMetadata.Add(HEADER_METADATA_NAME, header);

            return new TPCloudStorageMetadataChange(null, null, null, null, customMetadata);
        }

        /// <summary>
        /// Restarts the timer that Upload paused, then resolves the caller's promise.
        /// </summary>
        private void OnUploadSuccess(IPendingPromise promise)
        {
            this.Log("Save file updated successfully");
            this.StartAutoSave();
            promise.Resolve();
        }

        /// <summary>
        /// Also restarts the timer, so a failed upload does not end auto-saving; when no user id is
        /// set, StartAutoSave does nothing.
        /// </summary>
        private void OnUploadError(IRejectable promise, string errorMessage)
        {
            this.LogError(errorMessage);
            this.StartAutoSave();
            promise.Reject(errorMessage);
        }

        /// <summary>
        /// The metadata argument holds the downloaded file bytes. A fresh local save is built and
        /// its header is compared with the decoded remote one, and the save manager's result
        /// decides what happens next.
        /// </summary>
        private void OnDownloadSuccess(IPendingPromise promise, bool autoTrigger, byte[] metadata)
        {
            this.Log("Cloud Save file downloaded successfully.");

            SaveFile localSave = this.saveArchive.CreateSave();
            SaveFile remoteSave;

            // Only FormatException is caught here; a malformed remote file rejects the promise
            // before the conflict step.
            try
            {
                remoteSave = this.fileEncoder.Decode(metadata);
            }
            catch (FormatException)
            {
                promise.Reject("Remote save was not in a valid format");
                return;
            }

            // An incompatible remote save is rejected before the conflict step, so it is never
            // offered for restore.
            if (!this.saveArchive.CheckCompatibility(remoteSave.Header))
            {
                promise.Reject("Remote save is not compatible with this version");
                return;
            }

            this.saveManager.ResolveSaveConflict(localSave.Header, remoteSave.Header)
                .Then((CloudSaveConflictResult result) =>
                {
                    switch (result.Solution)
                    {
                        // Cancel rejects the sync but is still sent as a restore event, with an
                        // empty save id and save_chosen "canceled".
                        case CloudSaveConflictSolution.Cancel:
                            this.Log("User chose to cancel the conflict resolution");
                            promise.Reject("User chose to cancel the conflict resolution");
                            this.SendRestoreSuccessAnalytics(string.Empty, result.Solution, autoTrigger, result.SolutionByUser);
                            break;
                        // Keeping the local save means overwriting the cloud copy with it, and the
                        // sync settles when that upload does.
                        case CloudSaveConflictSolution.Local:
							this.Log("Attempt to keep Local Save.");
							this.AttemptToUploadLocalSave(promise, autoTrigger, result.SolutionByUser);
                            break;
                        case CloudSaveConflictSolution.Remote:
                            this.Log("Restoring Remote Save");
                            // The remote save replaces the local one before the promise resolves,
                            // and analytics carry the remote CloudSaveID.
                            this.saveArchive.RestoreSave(remoteSave);
                            this.OnSaveRestored(promise);
                            this.SendRestoreSuccessAnalytics(remoteSave.Header.CloudSaveID, result.Solution, autoTrigger, result.SolutionByUser);
                            break;
                        default:
                            // An unknown solution throws inside the Then callback, which the Catch
                            // below turns into a logged and reported rejection.
                            throw new System.ComponentModel.InvalidEnumArgumentException();
                    }
                })
                .Catch(exception =>
                {
                    this.LogError(exception.Message);
                    SendRestoreFailAnalytics(exception.Message, autoTrigger);
                    promise.Reject(exception);
                })
                .Done();
        }

        private void AttemptToUploadLocalSave(IPendingPromise promise, bool autoTrigger, bool byUser)
        {
            // Goes through the public Upload, so it is cancelled if services were disabled in the
            // meantime. It also sends its own upload analytics as well as the restore analytics
            // below.
            IPromise uploadPromise = this.Upload(autoTrigger);

            uploadPromise
				.Then(() =>
				{
                    this.Log("Save uploaded sucessfully");
                    promise.Resolve();

					// The reported id is the archive's current save id, read after the upload
					// succeeds.
					string currentSaveId = this.saveArchive.GetCurrentSaveId();
                    this.SendRestoreSuccessAnalytics(currentSaveId, CloudSaveConflictSolution.Local, autoTrigger, byUser);
                })
				.Catch(error =>
				{
                    this.Log("Failed to upload local save.");
                    promise.Reject(error);
                    SendRestoreFailAnalytics(error.Message, autoTrigger);
				})
				.Done();
		}

        private void SendRestoreSuccessAnalytics(string saveId, CloudSaveConflictSolution solution, bool autoTrigger, bool byUser)
        {
            var analytic = new TPCloudSaveRestoreSuccessAnalytics(saveId, autoTrigger, solution, byUser);
            analytic.Submit();
        }

        private static void SendRestoreFailAnalytics(string error, bool autoTrigger)
        {
            var analytic = new TPCloudSaveRestoreFailedAnalytics(error, autoTrigger);
            analytic.Submit();
        }

        private void SendUploadSuccessAnalytics(string saveId, bool autoTrigger)
        {
            var analytic = new TPCloudSaveUploadSuccessAnalytics(saveId, autoTrigger);
            analytic.Submit();
        }

        private void SendUploadFailAnalytics(string error, bool autoTrigger)
        {
            var analytic = new TPCloudSaveUploadFailedAnalytics(error, autoTrigger);
            analytic.Submit();
        }

        private void OnSaveRestored(IPendingPromise promise)
        {
            this.Log("Save restored successfully");
            promise.Resolve();
        }

        /// <summary>
        /// The two overloads keep the original exception when there is one and fall back to a plain
        /// message otherwise.
        /// </summary>
        private void OnSaveRestoreFailed(IRejectable promise, Exception exception)
        {
            this.LogError(exception.Message);
            promise.Reject(exception);
        }

        private void OnSaveRestoreFailed(IRejectable promise, string errorMessage)
        {
            this.LogError(errorMessage);
            promise.Reject(errorMessage);
        }
    }
}
