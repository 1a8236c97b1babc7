/*
 * Carries empty Start and Update methods, so it does nothing at runtime.
 */
using UnityEngine;

public class popup_termsOfService : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
