// Stand-in for Fungus's Character (Fungus, with the studio's Spine portrait): the speaker of Say commands, with its name, colour, portraits, optional Say Dialog and SkeletonGraphic.
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace Fungus
{
    [AddComponentMenu("")]
    public class Character : MonoBehaviour
    {
        [SerializeField] protected string nameText;
        [SerializeField] protected Color nameColor = Color.white;
        [SerializeField] protected List<Sprite> portraits = new List<Sprite>();
        [SerializeField] protected SayDialog setSayDialog;

        public SkeletonGraphic SkeletonGraphic;

        public virtual string NameText
        {
            get { return nameText; }
        }

        public virtual Color NameColor
        {
            get { return nameColor; }
        }

        public virtual SayDialog SetSayDialog
        {
            get { return setSayDialog; }
        }
    }
}
