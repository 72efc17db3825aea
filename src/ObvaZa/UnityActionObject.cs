/*
 * Declares a serializable class whose only data is a public name field that Unity's serializer
 * stores.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// 动作体
    /// </summary>
    [Serializable]
    public class UnityActionObject
    {
        [SerializeField]
        public string       name;
    }

}
