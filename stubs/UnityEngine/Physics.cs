// Stand-in for the Unity engine (not the engine): sphere colliders, rigidbodies that move by
// their velocity and drag, contact and trigger messages, raycasts and overlap queries. No gravity
// and no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Only sphere colliders are found by contacts, raycasts and overlap queries, so a collider of
	/// any other shape never touches anything here, and bodies move only when Step runs; Unity's
	/// ForceMode also has an Acceleration mode that this enum lacks.
	/// </summary>
	public enum ForceMode { Force, Impulse, VelocityChange }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float drag;
		public float mass = 1;

		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force, ForceMode mode)
		{
			velocity += mode == ForceMode.VelocityChange ? force : force * (mode == ForceMode.Force ? Time.deltaTime : 1) / mass;
		}

		public void AddTorque(float x, float y, float z) { angularVelocity += new Vector3(x, y, z) * Time.deltaTime / mass; }

		/// <summary>Pushes away from the centre, less with distance, none beyond the radius.</summary>
		public void AddExplosionForce(float force, Vector3 position, float radius)
		{
			Vector3 away = transform.position - position;
			if (away.magnitude <= radius)
			{
				velocity += away.normalized * (force * (1 - away.magnitude / radius) * Time.deltaTime / mass);
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public struct ContactPoint
	{
		public Vector3 normal;
	}

	public class Collision
	{
		public GameObject gameObject;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public struct LayerMask
	{
		public int value;
	}

	public static class Physics
	{
		static HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();
		static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			ignoredLayers.Add((layer1, layer2));
			ignoredLayers.Add((layer2, layer1));
		}

		static List<SphereCollider> Colliders()
		{
			return Engine.Objects.SelectMany(o => o.components.OfType<SphereCollider>()).Where(c => c.enabled).ToList();
		}

		/// <summary>Moves bodies by their velocity, slows them by drag, then sends the contact
		/// messages of the pairs that touch.</summary>
		internal static void Step()
		{
			foreach (Rigidbody body in Engine.Objects.SelectMany(o => o.components.OfType<Rigidbody>()))
			{
				body.transform.position += body.velocity * Time.deltaTime;
				body.velocity *= Math.Max(0, 1 - body.drag * Time.deltaTime);
				Vector3 turn = body.angularVelocity * (Time.deltaTime * 180 / (float)Math.PI);
				body.transform.rotation = Quaternion.Euler(turn) * body.transform.rotation;
			}
			List<SphereCollider> colliders = Colliders();
			bool[] hasBody = colliders.Select(c => c.GetComponent<Rigidbody>() != null).ToArray();
			var now = new HashSet<(SphereCollider, SphereCollider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					SphereCollider a = colliders[i], b = colliders[j];
					if (a.gameObject == b.gameObject || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))
						|| !(hasBody[i] || hasBody[j])
						|| Vector3.Distance(a.transform.position, b.transform.position) > a.radius + b.radius)
					{
						continue;
					}
					now.Add((a, b));
					bool first = !touching.Contains((a, b));
					// Unity also sends OnCollisionStay, OnCollisionExit and OnTriggerExit; this
					// stub sends only OnCollisionEnter for solid pairs and OnTriggerEnter or
					// OnTriggerStay for triggers, and a pair that parts just drops out of the set.
					if (a.isTrigger || b.isTrigger)
					{
						string message = first ? "OnTriggerEnter" : "OnTriggerStay";
						Engine.Send(a.gameObject, message, b);
						Engine.Send(b.gameObject, message, a);
					}
					else if (first)
					{
						Engine.Send(a.gameObject, "OnCollisionEnter", Contact(b, a));
						Engine.Send(b.gameObject, "OnCollisionEnter", Contact(a, b));
					}
				}
			}
			touching = now;
		}

		static Collision Contact(Collider other, Collider receiver)
		{
			Vector3 normal = (receiver.transform.position - other.transform.position).normalized;
			return new Collision { gameObject = other.gameObject, contacts = new[] { new ContactPoint { normal = normal } } };
		}

		/// <summary>The nearest enabled collider along the ray, skipping those that hold the origin.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit { distance = float.MaxValue };
			Vector3 dir = direction.normalized;
			foreach (SphereCollider c in Colliders())
			{
				Vector3 toCentre = c.transform.position - origin;
				float along = Vector3.Dot(toCentre, dir);
				float missSquared = Vector3.Dot(toCentre, toCentre) - along * along;
				if (toCentre.magnitude <= c.radius || along < 0 || missSquared > c.radius * c.radius) continue;
				float distance = along - (float)Math.Sqrt(c.radius * c.radius - missSquared);
				if (distance <= maxDistance && distance < hitInfo.distance)
				{
					hitInfo = new RaycastHit { collider = c, distance = distance };
				}
			}
			if (hitInfo.collider == null) hitInfo = default(RaycastHit);
			return hitInfo.collider != null;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return Colliders().Where(c => Vector3.Distance(c.transform.position, position) <= radius + c.radius).ToArray();
		}
	}
}
