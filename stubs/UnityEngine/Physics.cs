// Stand-in for the Unity engine (not Unity): colliders, rigidbodies and ray casts against collider bounds; a plain rigid-body step
// (gravity, motion, resting on the collider below) run by the frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public class Collider : Component
	{
		private bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }
		public Bounds bounds
		{
			get
			{
				Bounds lb = LocalBounds;
				Vector3 c = lb.center, e = lb.extents;
				Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
				return b;
			}
		}
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float d;
			if (!m_Enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out d) || d > maxDistance) return false;
			// This stub sets the normal to the reverse of the ray's direction, whatever face is
			// struck; Unity gives the normal of the surface that was hit.
			hitInfo = new RaycastHit { m_Collider = this, m_Point = ray.GetPoint(d), m_Distance = d, m_Normal = -ray.direction };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		internal override Bounds LocalBounds
		{
			get { Vector3 s = Vector3.one * radius * 2f; s[direction] = Mathf.Max(height, radius * 2f); return new Bounds(center, s); }
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public Vector3 inertiaTensor { get; set; } = Vector3.one;
		public float maxAngularVelocity { get; set; } = 7f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}
	}

	public struct RaycastHit
	{
		internal Collider m_Collider; internal Vector3 m_Point, m_Normal; internal float m_Distance;
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
			}
			// This stub sorts the hits nearest first; Unity's RaycastAll gives its hits in no set
			// order, so a caller there cannot rely on this order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

		// ---- the rigid-body step: the frame loop runs it in fixed steps over each frame's time ----
		// The bodies and the joints' bodies are found once a frame: no script runs between the steps.
		internal static void Step(float frame)
		{
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
			if (bodies.Length == 0) return;
			HashSet<Rigidbody> held = new HashSet<Rigidbody>();
			foreach (Joint j in Object.FindObjectsOfType<Joint>()) { held.Add(j.connectedBody); held.Add(j.GetComponent<Rigidbody>()); }
			// The last step takes whatever is left of the frame, so it may be shorter than
			// fixedDeltaTime: with a frame of 0.05 and a fixedDeltaTime of 0.02 the steps are
			// 0.02, 0.02 and 0.01. Unity runs only whole fixed steps and carries the remainder
			// over to the next frame.
			for (float left = frame; left > 1E-06f; left -= Time.fixedDeltaTime) Simulate(bodies, held, Mathf.Min(left, Time.fixedDeltaTime));
		}

		private const float Bounce = 0.3f, Friction = 4f, AngularDamping = 8f, Tipping = 40f;

		/// <summary>
		/// Moves each active, non-kinematic body by its velocity and spin after gravity. A body whose collider rests on a
		/// non-trigger collider below it (found by a ray cast down) is pushed out of it, bounces, is slowed by friction and
		/// angular damping, and a box tips toward the face nearest the ground. Joints are not simulated: the bodies they
		/// hold stay where they are put.
		/// </summary>
		private static void Simulate(Rigidbody[] bodies, HashSet<Rigidbody> held, float dt)
		{
			foreach (Rigidbody rb in bodies)
			{
				if (rb.isKinematic || held.Contains(rb)) continue;
				Transform t = rb.transform;
				Vector3 v = rb.useGravity ? rb.velocity + gravity * dt : rb.velocity;
				Vector3 w = rb.angularVelocity;
				if (w.magnitude > rb.maxAngularVelocity) w = w.normalized * rb.maxAngularVelocity;
				Collider own = rb.GetComponent<Collider>();
				RaycastHit ground;
				if (own != null && own.enabled && !own.isTrigger && Ground(rb, own.bounds, Mathf.Max(0f, -v.y * dt) + 0.001f, out ground))
				{
					t.position += Vector3.up * (own.bounds.extents.y - ground.distance);
					v.y = v.y < -1f ? -v.y * Bounce : Mathf.Max(v.y, 0f);
					float keep = Mathf.Max(0f, 1f - Friction * dt);
					v.x *= keep;
					v.z *= keep;
					w *= Mathf.Max(0f, 1f - AngularDamping * dt);
					if (own is BoxCollider)
					{
						Vector3 a = t.up;
						foreach (Vector3 axis in new[] { t.right, t.forward })
							if (Mathf.Abs(Vector3.Dot(axis, Vector3.up)) > Mathf.Abs(Vector3.Dot(a, Vector3.up))) a = axis;
						w += Vector3.Cross(Vector3.Dot(a, Vector3.up) < 0f ? -a : a, Vector3.up) * Tipping * dt;
					}
				}
				int c = (int)rb.constraints;
				for (int i = 0; i < 3; i++)
				{
					if ((c & (2 << i)) != 0) v[i] = 0f;
					if ((c & (16 << i)) != 0) w[i] = 0f;
				}
				t.position += v * dt;
				if (w.sqrMagnitude > 0f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
				rb.velocity = v;
				rb.angularVelocity = w;
			}
		}

		// The first non-trigger collider of another body below the bounds, within the reach given past their bottom.
		private static bool Ground(Rigidbody rb, Bounds b, float reach, out RaycastHit hit)
		{
			foreach (RaycastHit h in RaycastAll(new Ray(b.center, Vector3.down), b.extents.y + reach, DefaultRaycastLayers))
			{
				hit = h;
				if (!h.collider.isTrigger && h.collider.attachedRigidbody != rb) return true;
			}
			hit = new RaycastHit();
			return false;
		}
	}

	public struct LayerMask
	{
		private int m_Mask;
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
		// The built-in layers, then the project's own layer names, given the free layers 8..31 in the order first asked.
		private static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		/// <summary>
		/// A name not yet known is given the next free layer in this stub; Unity returns -1 for any
		/// layer name the project has not set up.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = s_Names.IndexOf(layerName);
			if (i >= 0) return i;
			if (s_Names.Count >= 32) return -1;
			s_Names.Add(layerName);
			return s_Names.Count - 1;
		}
	}
}
