/*
 * Knocks a kinematic prop loose when the player hits it, pushing it in the player's movement
 * direction with a slight lift and a random sideways offset.
 */
using UnityEngine;

public class KickShitOutOf : MonoBehaviour {

	void OnCollisionEnter(Collision hit) {
		
		if(!hit.gameObject.CompareTag("Player")) {
			return;
		}

		// Switches the prop to physics on the first hit; PhysicsObjects-style resets can make it
		// kinematic again.
		if(rigidbody.isKinematic) {
			rigidbody.isKinematic = false;
			rigidbody.useGravity = true;
		}

		// For example, moving along (0,0,1) gives (0,3,30) before the offset; with x at 0, a
		// random ±0–3 is added on x.
		Vector3 direction = Singleton<PlayerController>.GetInstance.moveDirection;
		direction *= 30;
		direction.y += 3;
		
		if(direction.x == 0) {
			if(Random.value > 0.5f) {
				direction.x = 3*Random.value;
			} else {
				direction.x = -3*Random.value;
			}
		} else {
			if(Random.value > 0.5f) {
				direction.z = 3*Random.value;
			} else {
				direction.z = -3*Random.value;
			}
		}
		rigidbody.AddForce(direction);
	}
}
