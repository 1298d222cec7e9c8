// Stand-in for Fungus's Set Save Profile command (Fungus): the profile name that prefixes the PlayerPrefs keys of Save/Load Variable.
using UnityEngine;

namespace Fungus
{
    [CommandInfo("Variable", "Set Save Profile", "Sets the active profile that the Save Variable and Load Variable commands use.")]
    [AddComponentMenu("")]
    public class SetSaveProfile : Command
    {
        [SerializeField] protected string saveProfileName = "";

        public static string saveProfile = "";

        static SetSaveProfile()
        {
            Engine.OnReset += () => saveProfile = "";
        }

        public override void OnEnter()
        {
            saveProfile = saveProfileName;
            Continue();
        }
    }
}
