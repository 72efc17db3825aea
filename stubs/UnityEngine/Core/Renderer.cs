// Part of the Unity engine stand-in: Renderer. Nothing is drawn and there are no meshes: a renderer keeps
// its materials (copied for this renderer on the first read of materials/material, as in Unity) and its
// bounds are the empty box at its transform's position.

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		bool m_Instanced;

		public bool enabled { get; set; } = true;

		/// <summary>This renderer's own materials: the first read replaces the assigned (shared) ones by copies.</summary>
		public Material[] materials
		{
			get
			{
				if (!m_Instanced)
				{
					for (int i = 0; i < m_Materials.Length; i++)
						if (m_Materials[i] != null)
							m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
					m_Instanced = true;
				}
				return (Material[])m_Materials.Clone();
			}
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; }
		}
		public Material material
		{
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new[] { value }; }
		}

		/// <summary>World-space box around what is drawn: with no mesh, the empty box at the transform's position.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
}
