// Stand-in for the standard image-effect base class PostEffectsBase: makes the effect's material
// from its shader, and lets each effect say whether its resources are there.
using UnityEngine;

public class PostEffectsBase : MonoBehaviour
{
	protected virtual bool CheckResources() { return true; }

	/// <summary>Keeps a material already made from this shader; with no shader there is no material.</summary>
	protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
	{
		if (s == null) return null;
		if (m2Create != null && m2Create.shader == s) return m2Create;
		return new Material(s);
	}
}
