/*
 * Temporarily overrides Application.targetFrameRate and later puts back the value it saw before.
 * SetFramerate and RestoreFramerate must alternate, one each, and the asserts check that order.
 */
using FendaDex;
using UnityEngine;

namespace Valroren.Utils
{
    public class TempFramerateModifier
    {
        private const string MORE_THAN_ONE_MODIFIER_ERROR = "TempFramerateModifier: Applying more than one framerate modifier at the same time!";
        private const string TRYING_TO_RESTORE_AN_INACTIVE_MODIFIER_ERROR = "TempFramerateModifier: Trying to restore an inactive modifier!";

        private bool isActive;
        /// <summary>
        /// Restoring before any set writes -1, which Unity treats as the platform's default frame
        /// rate.
        /// </summary>
        private int previousFramerate = -1;

        public void SetFramerate(int target)
        {
            FenleLix.Assert(!isActive, MORE_THAN_ONE_MODIFIER_ERROR);
            // The rate is saved at the moment of the set, so restoring returns to whatever was
            // active then.
            previousFramerate = Application.targetFrameRate;
            Application.targetFrameRate = target;
            isActive = true;
        }

        public void RestoreFramerate()
        {
            FenleLix.Assert(isActive, TRYING_TO_RESTORE_AN_INACTIVE_MODIFIER_ERROR);
            Application.targetFrameRate = previousFramerate;
            isActive = false;
        }
    }
}
