/*
 * A ShareView that also binds a ScrollRect through [ViewTreeField] and exposes it under three more
 * property names for subclasses. Rescorll returns early with no ScrollRect; otherwise it reads the
 * vertical position and starts a PlayLerp with empty callbacks. Initialize defers to ShareView.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ScrollView : ShareView
    {
        [ViewTreeField]
        protected ScrollRect scrollRect;
        // The views also name it aik, scroll and ViewPanel.
        protected ScrollRect aik { get { return scrollRect; } }
        protected ScrollRect scroll { get { return scrollRect; } }
        protected ScrollRect ViewPanel { get { return scrollRect; } set { scrollRect = value; } }

        public ScrollView(string name) : base(name)
        {

        }
        public void Rescorll()
        {
            if (scrollRect == null)
            {
                return;
            }

            float old_value = scrollRect.verticalNormalizedPosition;

            RabbitUtility.PlayLerp((value) =>
            {
            }, () =>
            {
            }, 9);
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
        }
    }
}
