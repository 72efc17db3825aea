/*
 * Records each part's local pose and each renderer's material colours once in Init, then rebuilds
 * every material colour from those records whenever the see-through flag, the slider or the
 * highlight set changes. Reset writes the recorded poses back. Apply is the only place colours are
 * written: it takes either the recorded colour or the highlight colour, and the alpha from the
 * slider or the recorded one. Init has to run first, because Apply only touches renderers recorded
 * there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BralaDor
{
    /// <summary>
    /// Controls a loaded model: Reset puts its parts back where Init found them, ChangeMaterial
    /// makes it see-through (the slider sets how much), and parts can be highlighted.
    /// </summary>
    public class ModelController : MonoBehaviour
    {
        /// <summary>Opacity of the see-through material, 0..1.</summary>
        public Slider slider;

        static readonly Color HighlightColor = new Color(1f, 0.8f, 0.2f);

        class Pose
        {
            public Transform transform;
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
        }

        readonly List<Pose> poses = new List<Pose>();
        /// <summary>
        /// Original colour of each material slot, per renderer. Apply always starts from these, so
        /// repeated fades or highlights never build on each other.
        /// </summary>
        readonly Dictionary<Renderer, Color[]> colors = new Dictionary<Renderer, Color[]>();
        /// <summary>
        /// StartHighLighting only adds to this set and only StopAllHighLight empties it, so
        /// highlights from several calls add up.
        /// </summary>
        readonly HashSet<Renderer> highlighted = new HashSet<Renderer>();
        bool transparent;

        public void Init()
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                poses.Add(new Pose { transform = t, position = t.localPosition, rotation = t.localRotation, scale = t.localScale });
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                // Reading materials gives this renderer its own material instances, so the colour
                // changes below stay off other objects sharing the material.
                Material[] materials = r.materials;
                Color[] c = new Color[materials.Length];
                for (int i = 0; i < materials.Length; i++)
                    c[i] = materials[i].color;
                colors[r] = c;
            }
            if (slider != null)
                slider.onValueChanged.AddListener(value => Apply());
        }

        public void Reset()
        {
            foreach (Pose p in poses)
            {
                // A part destroyed since Init compares equal to null in Unity and is skipped.
                if (p.transform == null)
                    continue;
                p.transform.localPosition = p.position;
                p.transform.localRotation = p.rotation;
                p.transform.localScale = p.scale;
            }
        }

        public void ChangeMaterial(bool state)
        {
            transparent = state;
            Apply();
        }

        public void StartHighLighting(Transform part)
        {
            foreach (Renderer r in part.GetComponentsInChildren<Renderer>(true))
                highlighted.Add(r);
            Apply();
        }

        public void StopAllHighLight()
        {
            highlighted.Clear();
            Apply();
        }

        void Apply()
        {
            // With the see-through flag on and the slider at 0.3, every slot gets alpha 0.3. With
            // it off, each slot keeps its recorded alpha.
            float alpha = transparent && slider != null ? slider.value : 1f;
            foreach (KeyValuePair<Renderer, Color[]> pair in colors)
            {
                if (pair.Key == null)
                    continue;
                Material[] materials = pair.Key.materials;
                // Both lengths bound the loop in case the renderer's material count differs from
                // what Init recorded.
                for (int i = 0; i < materials.Length && i < pair.Value.Length; i++)
                {
                    // A highlighted renderer gets the highlight RGB on all its slots, but its
                    // alpha follows the same rule as every other renderer.
                    Color c = highlighted.Contains(pair.Key) ? HighlightColor : pair.Value[i];
                    c.a = transparent ? alpha : pair.Value[i].a;
                    materials[i].color = c;
                }
            }
        }
    }
}
