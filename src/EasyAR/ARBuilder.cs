using System;
using System.Collections.Generic;
using UnityEngine;

namespace EasyAR
{
    /// <summary>
    /// Starts EasyAR with the app key and finds the scene's AR cameras. action runs after each
    /// successful build.
    /// </summary>
    public class ARBuilder
    {
        static readonly ARBuilder instance = new ARBuilder();

        public static ARBuilder Instance
        {
            get { return instance; }
        }

        /// <summary>The AR cameras found by the last build.</summary>
        public List<ARCameraBaseBehaviour> ARCameraBehaviours = new List<ARCameraBaseBehaviour>();

        public Action action;

        public bool InitializeEasyAR(string key)
        {
            return Engine.Initialize(key);
        }

        /// <summary>Finds the AR cameras; false when there is none.</summary>
        public bool EasyBuild()
        {
            ARCameraBehaviours = new List<ARCameraBaseBehaviour>(UnityEngine.Object.FindObjectsOfType<ARCameraBaseBehaviour>());
            if (ARCameraBehaviours.Count == 0)
                return false;
            if (action != null)
                action();
            return true;
        }
    }
}
