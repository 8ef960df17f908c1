/*
 * Swaps a live character for a ragdoll copy: CloneAndSubstitute instantiates this object, and the
 * clone takes the reference body's parent, its pose raised half a unit, and its velocities before
 * being activated. SyncRagdollBody sets drag, collider material, joint projection and collision,
 * and mass across the hierarchy.
 */
using UnityEngine;

public class GameplayRagdoll : MonoBehaviour {

	public float drag = 0.2f;
	public Transform target_reference_transform;
	public Rigidbody target_reference_body;
	public Rigidbody root_body;
	public PhysicMaterial mat;

	void Substitute() {
		var parent = target_reference_body.transform.parent;
		transform.SetParent(parent);
		transform.position = target_reference_transform.position + Vector3.up * 0.5f;
		transform.rotation = target_reference_transform.rotation;

		// Every child rigidbody takes the reference body's linear and angular velocity, so the
		// ragdoll carries on the character's motion.
		var children_rigids = GetComponentsInChildren<Rigidbody>();
		foreach (var i in children_rigids) {
			i.velocity = target_reference_body.velocity;
			i.angularVelocity = target_reference_body.angularVelocity;
		}
		gameObject.SetActive(true);
	}

	public GameplayRagdoll CloneAndSubstitute() {
		var clone = Instantiate(this);
		clone.Substitute();
		return clone;
	}

	/// <summary>
	/// Each jointed body gets mass 0.5, while every rigidbody gets the configured drag and every
	/// collider the shared material.
	/// </summary>
	void SyncRagdollBody() {
		var all_bodies = GetComponentsInChildren<Rigidbody>();
		var all_colliders = GetComponentsInChildren<Collider>();
		var all_joints = GetComponentsInChildren<CharacterJoint>();

		foreach (var i in all_bodies) {
			i.drag = drag;
		}

		foreach (var i in all_colliders) {
			i.sharedMaterial = mat;
		}

		foreach (var i in all_joints) {
			i.enableProjection = true;
			i.enableCollision = true;
			i.projectionDistance = 1;
			i.GetComponent<Rigidbody>().mass = 0.5f;
		}
	}
}
