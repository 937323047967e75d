// Stand-in for UnityEngine's physics (Unity cannot run here): colliders, Rigidbody, collision data and the
// Physics queries. A Rigidbody holds its values only (no collision response, no OnCollision*); after each
// fixed step, as Unity's physics step does, Step sends OnTriggerEnter/OnTriggerExit to both objects where a
// trigger collider and a collider with a Rigidbody (on its object or a parent) start or stop overlapping
// (their world bounds; a disabled, deactivated or destroyed collider stops overlapping). Queries answer from
// the enabled colliders' axis-aligned world bounds on active objects, honouring layer masks
// (1 << gameObject.layer), isTrigger and QueryTriggerInteraction, as Unity's do; like Unity's, casts skip
// colliders they start inside and report the nearest hit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	public struct RaycastHit
	{
		private Vector3 m_Point;
		private Vector3 m_Normal;
		private float m_Distance;
		private Collider m_Collider;

		internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
		{
			m_Point = point;
			m_Normal = normal;
			m_Distance = distance;
			m_Collider = collider;
		}

		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return null == m_Collider ? null : m_Collider.transform; } }
	}

	public struct ContactPoint
	{
		public Vector3 normal { get; }
		public float separation { get; }
	}

	public class Collision
	{
		private Transform m_Transform = null;
		private ContactPoint[] m_Contacts = new ContactPoint[0];

		public Transform transform { get { return m_Transform; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; } = false;

		// The world axis-aligned box around the collider.
		public Bounds bounds
		{
			get
			{
				Vector3 center, extents;
				WorldBox(out center, out extents);
				return new Bounds(center, extents * 2f);
			}
		}

		internal virtual void WorldBox(out Vector3 center, out Vector3 extents)
		{
			center = transform.position;
			extents = Vector3.zero;
		}

		// The world extents of a local box (half sizes along the object's axes) under the object's rotation.
		internal static Vector3 RotatedExtents(Quaternion rotation, Vector3 half)
		{
			Vector3 ax = rotation * new Vector3(half.x, 0f, 0f);
			Vector3 ay = rotation * new Vector3(0f, half.y, 0f);
			Vector3 az = rotation * new Vector3(0f, 0f, half.z);
			return new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
		}

		internal static Vector3 AbsScale(Vector3 s)
		{
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		internal override void WorldBox(out Vector3 world_center, out Vector3 extents)
		{
			Transform tm = transform;
			Vector3 scale = AbsScale(tm.lossyScale);
			world_center = tm.TransformPoint(center);
			Vector3 half = size * 0.5f;
			extents = RotatedExtents(tm.rotation, new Vector3(Math.Abs(half.x) * scale.x, Math.Abs(half.y) * scale.y, Math.Abs(half.z) * scale.z));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		// 0: X axis, 1: Y axis, 2: Z axis.
		public int direction { get; set; } = 1;

		internal override void WorldBox(out Vector3 world_center, out Vector3 extents)
		{
			Transform tm = transform;
			Vector3 scale = AbsScale(tm.lossyScale);
			world_center = tm.TransformPoint(center);
			float axis_scale, radius_scale;
			Vector3 axis;
			if (0 == direction) { axis = new Vector3(1f, 0f, 0f); axis_scale = scale.x; radius_scale = Math.Max(scale.y, scale.z); }
			else if (2 == direction) { axis = new Vector3(0f, 0f, 1f); axis_scale = scale.z; radius_scale = Math.Max(scale.x, scale.y); }
			else { axis = new Vector3(0f, 1f, 0f); axis_scale = scale.y; radius_scale = Math.Max(scale.x, scale.z); }
			float r = Math.Abs(radius) * radius_scale;
			float half_height = Math.Max(Math.Abs(height) * axis_scale * 0.5f, r);
			// the segment between the two sphere centres, then the radius all round
			Vector3 seg = tm.rotation * (axis * (half_height - r));
			extents = new Vector3(Math.Abs(seg.x) + r, Math.Abs(seg.y) + r, Math.Abs(seg.z) + r);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; } = Vector3.zero;
		public float sleepThreshold { get; set; } = 0.005f;

		// Sweeps this body's colliders along direction against the other colliders.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
			{
				return false;
			}
			Collider[] own = GetComponents<Collider>();
			bool found = false;
			float best = float.PositiveInfinity;
			for (int i = 0; i < own.Length; i++)
			{
				Collider c = own[i];
				if (null == c || !c.enabled)
				{
					continue;
				}
				RaycastHit hit;
				bool hit_any;
				CapsuleCollider capsule = c as CapsuleCollider;
				if (null != capsule)
				{
					Vector3 p0, p1;
					float r;
					Physics.CapsuleSegment(capsule, out p0, out p1, out r);
					hit_any = Physics.CapsuleCastExcept(p0, p1, r, dir, out hit, maxDistance, ~0, QueryTriggerInteraction.UseGlobal, own);
				}
				else
				{
					Vector3 center, extents;
					c.WorldBox(out center, out extents);
					hit_any = Physics.BoxCastExcept(center, extents, dir, out hit, maxDistance, ~0, QueryTriggerInteraction.UseGlobal, own);
				}
				if (hit_any && hit.distance < best)
				{
					best = hit.distance;
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}
	}

	public static class Physics
	{
		public static bool queriesHitTriggers { get; set; } = true;

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		private static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return BoxCastExcept(origin, Vector3.zero, direction.normalized, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return CapsuleCastExcept(point1, point2, radius, direction.normalized, out hitInfo, maxDistance, layerMask, queryTriggerInteraction, null);
		}

		public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			int count = 0;
			Vector3 seg = point1 - point0;
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
			{
				if (count >= results.Length)
				{
					break;
				}
				Vector3 min, max;
				MinMax(c, out min, out max);
				if (Math.Min(point0.x, point1.x) - radius >= max.x || Math.Max(point0.x, point1.x) + radius <= min.x
					|| Math.Min(point0.y, point1.y) - radius >= max.y || Math.Max(point0.y, point1.y) + radius <= min.y
					|| Math.Min(point0.z, point1.z) - radius >= max.z || Math.Max(point0.z, point1.z) + radius <= min.z)
				{
					continue;
				}
				Vector3 cs, cb;
				if (SegmentBoxDistance(point0, seg, min, max, out cs, out cb) < radius)
				{
					results[count++] = c;
				}
			}
			return count;
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			Vector3 extents = Collider.RotatedExtents(orientation, Collider.AbsScale(halfExtents));
			Vector3 qmin = center - extents, qmax = center + extents;
			foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
			{
				Vector3 min, max;
				MinMax(c, out min, out max);
				if (qmin.x < max.x && min.x < qmax.x
					&& qmin.y < max.y && min.y < qmax.y
					&& qmin.z < max.z && min.z < qmax.z)
				{
					return true;
				}
			}
			return false;
		}

		//==================================================
		// the physics step's trigger messages

		private static readonly HashSet<(Collider, Collider)> ms_touching = new HashSet<(Collider, Collider)>();

		internal static void ResetStep()
		{
			ms_touching.Clear();
		}

		// After the fixed step's FixedUpdate: OnTriggerEnter for the pairs that start overlapping, OnTriggerExit
		// for those that stop.
		internal static void Step()
		{
			List<Collider> all = new List<Collider>(Candidates(~0, QueryTriggerInteraction.Collide));
			HashSet<Collider> bodies = new HashSet<Collider>(all.FindAll(c => null != c.GetComponentInParent<Rigidbody>()));
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			foreach (Collider body in bodies)
			{
				Vector3 bmin, bmax;
				MinMax(body, out bmin, out bmax);
				foreach (Collider other in all)
				{
					if (other == body || (!body.isTrigger && !other.isTrigger))
					{
						continue;
					}
					// a pair of two bodies is kept once, in the order of their ids
					if (bodies.Contains(other) && other.GetInstanceID() < body.GetInstanceID())
					{
						continue;
					}
					Vector3 min, max;
					MinMax(other, out min, out max);
					if (bmin.x < max.x && min.x < bmax.x && bmin.y < max.y && min.y < bmax.y && bmin.z < max.z && min.z < bmax.z)
					{
						now.Add((body, other));
					}
				}
			}
			foreach ((Collider, Collider) pair in new List<(Collider, Collider)>(ms_touching))
			{
				if (!now.Contains(pair))
				{
					ms_touching.Remove(pair);
					SendTrigger("OnTriggerExit", pair.Item1, pair.Item2);
				}
			}
			foreach ((Collider, Collider) pair in now)
			{
				if (ms_touching.Add(pair))
				{
					SendTrigger("OnTriggerEnter", pair.Item1, pair.Item2);
				}
			}
		}

		private static void SendTrigger(string message, Collider a, Collider b)
		{
			if (!Object.IsNull(a.m_game_object))
			{
				a.m_game_object.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
			}
			if (!Object.IsNull(b.m_game_object))
			{
				b.m_game_object.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
			}
		}

		//==================================================
		// shared by the queries and Rigidbody.SweepTest

		// The enabled colliders on active objects that the mask and trigger rule let through.
		private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
		{
			bool hit_triggers = (QueryTriggerInteraction.Collide == query)
				|| (QueryTriggerInteraction.UseGlobal == query && queriesHitTriggers);
			foreach (Collider c in EngineRegistry.All<Collider>())
			{
				if (null == c || !c.enabled || !c.gameObject.activeInHierarchy)
				{
					continue;
				}
				if (0 == (layerMask & (1 << c.gameObject.layer)))
				{
					continue;
				}
				if (c.isTrigger && !hit_triggers)
				{
					continue;
				}
				yield return c;
			}
		}

		private static void MinMax(Collider c, out Vector3 min, out Vector3 max)
		{
			Vector3 center, extents;
			c.WorldBox(out center, out extents);
			min = center - extents;
			max = center + extents;
		}

		private static bool IsExcepted(Collider c, Collider[] except)
		{
			if (null == except)
			{
				return false;
			}
			return Array.IndexOf(except, c) >= 0;
		}

		internal static void CapsuleSegment(CapsuleCollider capsule, out Vector3 p0, out Vector3 p1, out float r)
		{
			Transform tm = capsule.transform;
			Vector3 scale = Collider.AbsScale(tm.lossyScale);
			Vector3 axis;
			float axis_scale, radius_scale;
			if (0 == capsule.direction) { axis = new Vector3(1f, 0f, 0f); axis_scale = scale.x; radius_scale = Math.Max(scale.y, scale.z); }
			else if (2 == capsule.direction) { axis = new Vector3(0f, 0f, 1f); axis_scale = scale.z; radius_scale = Math.Max(scale.x, scale.y); }
			else { axis = new Vector3(0f, 1f, 0f); axis_scale = scale.y; radius_scale = Math.Max(scale.x, scale.z); }
			r = Math.Abs(capsule.radius) * radius_scale;
			float half_height = Math.Max(Math.Abs(capsule.height) * axis_scale * 0.5f, r);
			Vector3 center = tm.TransformPoint(capsule.center);
			Vector3 seg = tm.rotation * (axis * (half_height - r));
			p0 = center - seg;
			p1 = center + seg;
		}

		// A box of the given half extents (zero: a ray) moved from center along dir (unit).
		internal static bool BoxCastExcept(Vector3 center, Vector3 extents, Vector3 dir, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query, Collider[] except)
		{
			hitInfo = new RaycastHit();
			if (dir == Vector3.zero)
			{
				return false;
			}
			bool found = false;
			float best = float.PositiveInfinity;
			foreach (Collider c in Candidates(layerMask, query))
			{
				if (IsExcepted(c, except))
				{
					continue;
				}
				Vector3 min, max;
				MinMax(c, out min, out max);
				// the box moved by its centre against the target grown by the box's extents
				min -= extents;
				max += extents;
				float t;
				int axis;
				if (!RayBox(center, dir, min, max, out t, out axis))
				{
					continue;
				}
				if (t > maxDistance || t >= best)
				{
					continue;
				}
				best = t;
				Vector3 normal = Vector3.zero;
				if (0 == axis) normal.x = dir.x > 0f ? -1f : 1f;
				else if (1 == axis) normal.y = dir.y > 0f ? -1f : 1f;
				else normal.z = dir.z > 0f ? -1f : 1f;
				Vector3 at = center + dir * t;
				// the contact point lies on the target's face, within the moved box's face
				Vector3 point = at - new Vector3(normal.x * extents.x, normal.y * extents.y, normal.z * extents.z);
				Vector3 tmin = min + extents, tmax = max - extents;
				point.x = Math.Max(tmin.x, Math.Min(tmax.x, point.x));
				point.y = Math.Max(tmin.y, Math.Min(tmax.y, point.y));
				point.z = Math.Max(tmin.z, Math.Min(tmax.z, point.z));
				hitInfo = new RaycastHit(point, normal, t, c);
				found = true;
			}
			return found;
		}

		// Slab test. False when the origin is inside the box (Unity's casts skip those) or the box is behind.
		private static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t_enter, out int enter_axis)
		{
			t_enter = float.NegativeInfinity;
			enter_axis = -1;
			float t_exit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float oi = 0 == i ? o.x : (1 == i ? o.y : o.z);
				float di = 0 == i ? d.x : (1 == i ? d.y : d.z);
				float mn = 0 == i ? min.x : (1 == i ? min.y : min.z);
				float mx = 0 == i ? max.x : (1 == i ? max.y : max.z);
				if (Math.Abs(di) < 1E-12f)
				{
					if (oi <= mn || oi >= mx)
					{
						return false;
					}
					continue;
				}
				float t0 = (mn - oi) / di;
				float t1 = (mx - oi) / di;
				if (t0 > t1) { float tmp = t0; t0 = t1; t1 = tmp; }
				if (t0 > t_enter) { t_enter = t0; enter_axis = i; }
				if (t1 < t_exit) t_exit = t1;
				if (t_enter >= t_exit)
				{
					return false;
				}
			}
			if (enter_axis < 0 || t_enter < 0f)
			{
				// inside (or the whole box is behind)
				return false;
			}
			return true;
		}

		// A capsule (segment p0-p1 grown by radius) moved along dir (unit).
		internal static bool CapsuleCastExcept(Vector3 p0, Vector3 p1, float radius, Vector3 dir, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query, Collider[] except)
		{
			hitInfo = new RaycastHit();
			if (dir == Vector3.zero || maxDistance < 0f)
			{
				return false;
			}
			if (float.IsInfinity(maxDistance))
			{
				maxDistance = 1E+06f;
			}
			Vector3 seg = p1 - p0;
			// the capsule's box swept over the whole distance, to skip far colliders
			Vector3 smin = new Vector3(Math.Min(p0.x, p1.x), Math.Min(p0.y, p1.y), Math.Min(p0.z, p1.z)) - new Vector3(radius, radius, radius);
			Vector3 smax = new Vector3(Math.Max(p0.x, p1.x), Math.Max(p0.y, p1.y), Math.Max(p0.z, p1.z)) + new Vector3(radius, radius, radius);
			Vector3 travel = dir * maxDistance;
			Vector3 swept_min = new Vector3(smin.x + Math.Min(0f, travel.x), smin.y + Math.Min(0f, travel.y), smin.z + Math.Min(0f, travel.z));
			Vector3 swept_max = new Vector3(smax.x + Math.Max(0f, travel.x), smax.y + Math.Max(0f, travel.y), smax.z + Math.Max(0f, travel.z));

			bool found = false;
			float best = float.PositiveInfinity;
			foreach (Collider c in Candidates(layerMask, query))
			{
				if (IsExcepted(c, except))
				{
					continue;
				}
				Vector3 min, max;
				MinMax(c, out min, out max);
				if (swept_min.x > max.x || min.x > swept_max.x
					|| swept_min.y > max.y || min.y > swept_max.y
					|| swept_min.z > max.z || min.z > swept_max.z)
				{
					continue;
				}
				float t;
				Vector3 point, normal;
				if (!SweepSegment(p0, seg, radius, dir, maxDistance, min, max, out t, out point, out normal))
				{
					continue;
				}
				if (t < best)
				{
					best = t;
					hitInfo = new RaycastHit(point, normal, t, c);
					found = true;
				}
			}
			return found;
		}

		// First distance t in [0, max_t] at which the segment a + s*seg (s in [0,1]) moved by t*dir comes within
		// radius of the box. Contact can only happen while a is inside the box grown by the segment and the
		// radius; from there, conservative advancement (the distance shrinks at most as fast as the shape
		// moves) walks up to the touch. Near-grazing paths fall back to a ternary search for the closest
		// approach (the distance is convex in t) and a bisection for the first touch before it.
		private static bool SweepSegment(Vector3 a, Vector3 seg, float radius, Vector3 dir, float max_t, Vector3 min, Vector3 max,
			out float t_hit, out Vector3 point, out Vector3 normal)
		{
			t_hit = 0f;
			point = Vector3.zero;
			normal = Vector3.zero;
			const float skin = 1E-05f;
			Vector3 grow_min = new Vector3(radius + Math.Max(seg.x, 0f), radius + Math.Max(seg.y, 0f), radius + Math.Max(seg.z, 0f));
			Vector3 grow_max = new Vector3(radius - Math.Min(seg.x, 0f), radius - Math.Min(seg.y, 0f), radius - Math.Min(seg.z, 0f));
			float t_enter, t_exit;
			if (!RaySpan(a, dir, min - grow_min, max + grow_max, out t_enter, out t_exit) || t_enter > max_t)
			{
				return false;
			}
			float t_end = Math.Min(t_exit, max_t);

			Vector3 cs, cb;
			if (0f == t_enter)
			{
				float d0 = SegmentBoxDistance(a, seg, min, max, out cs, out cb);
				if (d0 < radius - skin)
				{
					// starts inside: Unity's casts do not report it
					return false;
				}
				if (d0 <= radius + skin)
				{
					// touching: a hit at once when moving in
					float d1 = SegmentBoxDistance(a + dir * Math.Min(1E-04f, max_t), seg, min, max, out cs, out cb);
					if (d1 >= d0)
					{
						return false;
					}
					return Contact(a, seg, dir, 0f, min, max, out t_hit, out point, out normal);
				}
			}

			double t = t_enter;
			for (int i = 0; i < 48; i++)
			{
				float gap = SegmentBoxDistance(a + dir * (float)t, seg, min, max, out cs, out cb) - radius;
				if (gap <= skin)
				{
					return Contact(a, seg, dir, (float)t, min, max, out t_hit, out point, out normal);
				}
				t += gap;
				if (t > t_end)
				{
					return false;
				}
			}

			// grazing: closest approach over [t, t_end]
			double lo = t, hi = t_end;
			for (int i = 0; i < 80 && hi - lo > 1E-06; i++)
			{
				double m1 = lo + (hi - lo) / 3.0;
				double m2 = hi - (hi - lo) / 3.0;
				float f1 = SegmentBoxDistance(a + dir * (float)m1, seg, min, max, out cs, out cb);
				float f2 = SegmentBoxDistance(a + dir * (float)m2, seg, min, max, out cs, out cb);
				if (f1 < f2) hi = m2;
				else lo = m1;
			}
			double t_min = (lo + hi) * 0.5;
			if (SegmentBoxDistance(a + dir * (float)t_min, seg, min, max, out cs, out cb) > radius)
			{
				return false;
			}
			lo = t;
			hi = t_min;
			for (int i = 0; i < 64 && hi - lo > 1E-07; i++)
			{
				double mid = (lo + hi) * 0.5;
				if (SegmentBoxDistance(a + dir * (float)mid, seg, min, max, out cs, out cb) > radius) lo = mid;
				else hi = mid;
			}
			return Contact(a, seg, dir, (float)lo, min, max, out t_hit, out point, out normal);
		}

		// The hit at distance t: the closest point on the box, and the normal from it towards the capsule.
		private static bool Contact(Vector3 a, Vector3 seg, Vector3 dir, float t, Vector3 min, Vector3 max,
			out float t_hit, out Vector3 point, out Vector3 normal)
		{
			Vector3 cs, cb;
			SegmentBoxDistance(a + dir * t, seg, min, max, out cs, out cb);
			t_hit = t;
			point = cb;
			normal = (cs - cb).normalized;
			if (normal == Vector3.zero)
			{
				normal = -dir;
			}
			return true;
		}

		// The span of t (from 0) over which o + t*d is inside the box; false when it never is.
		private static bool RaySpan(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t_enter, out float t_exit)
		{
			t_enter = 0f;
			t_exit = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float oi = 0 == i ? o.x : (1 == i ? o.y : o.z);
				float di = 0 == i ? d.x : (1 == i ? d.y : d.z);
				float mn = 0 == i ? min.x : (1 == i ? min.y : min.z);
				float mx = 0 == i ? max.x : (1 == i ? max.y : max.z);
				if (Math.Abs(di) < 1E-12f)
				{
					if (oi < mn || oi > mx)
					{
						return false;
					}
					continue;
				}
				float t0 = (mn - oi) / di;
				float t1 = (mx - oi) / di;
				if (t0 > t1) { float tmp = t0; t0 = t1; t1 = tmp; }
				if (t0 > t_enter) t_enter = t0;
				if (t1 < t_exit) t_exit = t1;
				if (t_enter > t_exit)
				{
					return false;
				}
			}
			return true;
		}

		// Distance between the segment a + s*d (s in [0,1]) and the box, with the closest points on both.
		// The squared distance is a convex piecewise quadratic in s, broken where a coordinate crosses a face.
		private static float SegmentBoxDistance(Vector3 a, Vector3 d, Vector3 min, Vector3 max, out Vector3 on_segment, out Vector3 on_box)
		{
			Span<float> cuts = stackalloc float[8];
			int n = 0;
			cuts[n++] = 0f;
			cuts[n++] = 1f;
			AddCut(cuts, ref n, a.x, d.x, min.x);
			AddCut(cuts, ref n, a.x, d.x, max.x);
			AddCut(cuts, ref n, a.y, d.y, min.y);
			AddCut(cuts, ref n, a.y, d.y, max.y);
			AddCut(cuts, ref n, a.z, d.z, min.z);
			AddCut(cuts, ref n, a.z, d.z, max.z);
			for (int i = 1; i < n; i++)
			{
				float v = cuts[i];
				int j = i - 1;
				for (; j >= 0 && cuts[j] > v; j--) cuts[j + 1] = cuts[j];
				cuts[j + 1] = v;
			}

			float best_s = 0f;
			float best = PointBoxDistance2(a, min, max);
			for (int i = 0; i < n; i++)
			{
				float f = PointBoxDistance2(a + d * cuts[i], min, max);
				if (f < best) { best = f; best_s = cuts[i]; }
				if (i + 1 >= n || cuts[i + 1] - cuts[i] <= 0f)
				{
					continue;
				}
				// inside the piece the outside axes are fixed: minimise their quadratic
				float mid = (cuts[i] + cuts[i + 1]) * 0.5f;
				Vector3 pm = a + d * mid;
				double num = 0.0, den = 0.0;
				AccumulateAxis(pm.x, a.x, d.x, min.x, max.x, ref num, ref den);
				AccumulateAxis(pm.y, a.y, d.y, min.y, max.y, ref num, ref den);
				AccumulateAxis(pm.z, a.z, d.z, min.z, max.z, ref num, ref den);
				if (den > 0.0)
				{
					float s = (float)(-num / den);
					if (s > cuts[i] && s < cuts[i + 1])
					{
						float fs = PointBoxDistance2(a + d * s, min, max);
						if (fs < best) { best = fs; best_s = s; }
					}
				}
			}
			on_segment = a + d * best_s;
			on_box = new Vector3(
				Math.Max(min.x, Math.Min(max.x, on_segment.x)),
				Math.Max(min.y, Math.Min(max.y, on_segment.y)),
				Math.Max(min.z, Math.Min(max.z, on_segment.z)));
			return (float)Math.Sqrt(best);
		}

		private static void AddCut(Span<float> cuts, ref int n, float a, float d, float plane)
		{
			if (Math.Abs(d) < 1E-12f)
			{
				return;
			}
			float s = (plane - a) / d;
			if (s > 0f && s < 1f)
			{
				cuts[n++] = s;
			}
		}

		private static void AccumulateAxis(float p, float a, float d, float min, float max, ref double num, ref double den)
		{
			float bound;
			if (p < min) bound = min;
			else if (p > max) bound = max;
			else return;
			num += (double)(a - bound) * d;
			den += (double)d * d;
		}

		private static float PointBoxDistance2(Vector3 p, Vector3 min, Vector3 max)
		{
			float dx = p.x < min.x ? min.x - p.x : (p.x > max.x ? p.x - max.x : 0f);
			float dy = p.y < min.y ? min.y - p.y : (p.y > max.y ? p.y - max.y : 0f);
			float dz = p.z < min.z ? min.z - p.z : (p.z > max.z ? p.z - max.z : 0f);
			return dx * dx + dy * dy + dz * dz;
		}
	}
}
