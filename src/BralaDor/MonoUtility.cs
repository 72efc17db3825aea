using UnityEngine;

namespace BralaDor
{
    public static class MonoUtility
    {
        /// <summary>
        /// Binds the behaviour's [ViewField]s to the children of its object.
        /// </summary>
        public static void AutomationField(MonoBehaviour behaviour)
        {
            ViewFieldAttribute.Bind(behaviour, behaviour.gameObject);
        }
    }
}
