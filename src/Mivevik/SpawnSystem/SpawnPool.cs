using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mivevik.SpawnSystem
{
/// <summary>
/// Pool of inactive instances parented under this object. Every entry sits in exactly one of
/// availablePoolEntries or inUsePoolEntries, and also in the matching per-prefab list keyed by the
/// prefab it was made from.
/// </summary>
public class SpawnPool : MonoBehaviour {
	
	// PREFABS
	public GameObject[] myPrefabs;   // list of entries that this pool can contain
	
	// POOL INFO
	public int poolSize = 30;   // how large this pool will hold
	public string poolId = string.Empty;   // used for fetching purposes to find this object
	
	// POOL CONTENT INFO
	public List<GameObject> availablePoolEntries = new List<GameObject>();  // list of all available SpawnableEntry prefabs (NOT PLAYED YET!)
	public List<GameObject> inUsePoolEntries = new List<GameObject>();  // all entries that have been released
	
	// SPECIFIC POOL INFO
	public Dictionary<GameObject, List<GameObject>> specificAvailableEntries = new Dictionary<GameObject, List<GameObject>>();
	/// <summary>
	/// A prefab's key is added to both dictionaries at the same time, so a key present in
	/// specificAvailableEntries always has an in-use list too.
	/// </summary>
	public Dictionary<GameObject, List<GameObject>> specificInUseEntries = new Dictionary<GameObject, List<GameObject>>();
	
	/// <summary>
	/// Extra instances to create per prefab on top of poolSize. These are generated even for
	/// prefabs not listed in myPrefabs.
	/// </summary>
	private Dictionary<GameObject, int> specificGenerationEntries = new Dictionary<GameObject, int>();
	
	// used to keep track of whether or not we are trying to return objects while the pool is being destroyed
	private bool poolIsBeingDestroyed = false;
	
	// temp variable used during spawn generation
	private GameObject newEntry = null;
	
	public void addSpecificGenerationEntry(GameObject inObj, int genCount) {
		// Dictionary.Add throws if the same prefab is registered twice, so each prefab can be
		// given only one count.
		specificGenerationEntries.Add(inObj, genCount);
	}
	
	/// <summary>
	/// Coroutine version that spreads creation across frames, because each entry waits for end of
	/// frame. Example: poolSize 30 with one specific entry of count 5 gives 35 instances over at
	/// least 35 frames.
	/// </summary>
	public virtual IEnumerator generateObjectPool() {
		Debug.Log("--- Generating Object Pool for " + poolId);
		poolIsBeingDestroyed = false;
		
		// Generate the pool based on the poolSize and the array of possible objects
		for (int i = 0; i < poolSize; i++) {
			// With no myPrefabs the loop runs but creates nothing, so the pool may hold only the
			// specific entries.
			if (myPrefabs != null && myPrefabs.Length > 0) {
				// The prefab is picked at random for each slot, so the mix per prefab varies
				// between runs and some prefab may get no instances at all.
				GameObject thisPrefab = myPrefabs[UnityEngine.Random.Range(0, myPrefabs.Length)];
				yield return StartCoroutine(generateSpawnableEntryForPool(thisPrefab));
			}
		}
		
		// Generate Specific Generation Entries
		foreach(KeyValuePair<GameObject, int> thisPair in specificGenerationEntries) {
			for (int i = 0; i < thisPair.Value; i++) {
				yield return StartCoroutine(generateSpawnableEntryForPool(thisPair.Key));
			}
		}
		Debug.Log("--- Spawn pool generated for " + gameObject.name);
		yield return true;
	}
	
	public IEnumerator generateSpawnableEntryForPool(GameObject thisPrefab) {
		// Create a new one of this prefab
		Vector3 genPosition = transform.position;
		// Deactivated straight away so the instance never runs as a live object before it is
		// handed out.
		GameObject newEntry = GameObject.Instantiate(thisPrefab, genPosition, Quaternion.identity) as GameObject;
		newEntry.SetActive(false);
		
		// newEntry is local here, so an instant generation on this pool during the wait cannot
		// replace it.
		yield return new WaitForEndOfFrame();
		
		// Set some default values
		newEntry.transform.parent = transform;
		// Local position and scale are reset after reparenting so the entry sits on the pool's
		// origin at unit scale.
		newEntry.transform.localPosition = Vector3.zero;
		newEntry.transform.localScale = Vector3.one;
		
		// Add the entry to the list of available entries
		availablePoolEntries.Add(newEntry);
			
		// Add the entry to the specific list of a given type
		if (!specificAvailableEntries.ContainsKey(thisPrefab)) {
			List<GameObject> entryList = new List<GameObject>();
			entryList.Add(newEntry);
			// The first instance of a prefab creates both per-prefab lists, which keeps the two
			// dictionaries' keys in step.
			specificAvailableEntries.Add(thisPrefab, entryList);
				
			List<GameObject> emptyList = new List<GameObject>();
			specificInUseEntries.Add(thisPrefab, emptyList);
		}
		else {
			specificAvailableEntries[thisPrefab].Add(newEntry);
		}
	}
	
	/// <summary>
	/// Same content as generateObjectPool but made synchronously, for when coroutines are not
	/// available, such as outside play mode.
	/// </summary>
	public void generateObjectPoolForEditor() {
		Debug.Log("--- Generating Object Pool for " + poolId);
		poolIsBeingDestroyed = false;
		
		// Generate the pool based on the poolSize and the array of possible objects
		for (int i = 0; i < poolSize; i++) {
			if (myPrefabs != null && myPrefabs.Length > 0) {
				GameObject thisPrefab = myPrefabs[UnityEngine.Random.Range(0, myPrefabs.Length)];
				generateSpawnableEntryForPoolInstant(thisPrefab);
			}
		}
		
		// Generate Specific Generation Entries
		foreach(KeyValuePair<GameObject, int> thisPair in specificGenerationEntries) {
			for (int i = 0; i < thisPair.Value; i++) {
				generateSpawnableEntryForPoolInstant(thisPair.Key);
			}
		}
		Debug.Log("--- Spawn pool generated for " + gameObject.name);
	}
	
	public void generateSpawnableEntryForPoolInstant(GameObject thisPrefab) {
		// Create a new one of this prefab
		Vector3 genPosition = transform.position;
		newEntry = GameObject.Instantiate(thisPrefab, genPosition, Quaternion.identity) as GameObject;
		newEntry.SetActive(false);
		
		// Set some default values
		newEntry.transform.parent = transform;
		newEntry.transform.localPosition = Vector3.zero;
		newEntry.transform.localScale = Vector3.one;
		
		// Add the entry to the list of available entries
		availablePoolEntries.Add(newEntry);
			
		// Add the entry to the specific list of a given type
		if (!specificAvailableEntries.ContainsKey(thisPrefab)) {
			List<GameObject> entryList = new List<GameObject>();
			entryList.Add(newEntry);
			specificAvailableEntries.Add(thisPrefab, entryList);
				
			List<GameObject> emptyList = new List<GameObject>();
			specificInUseEntries.Add(thisPrefab, emptyList);
		}
		else {
			specificAvailableEntries[thisPrefab].Add(newEntry);
		}
	}
	
	
	/// <summary>
	/// keepSpawnPoolObject keeps this GameObject, which allows the pool to be regenerated on the
	/// same object.
	/// </summary>
	public virtual void destroyObjectPool(bool keepSpawnPoolObject = false) {
		Debug.Log("--- DESTROYING POOL");
		Debug.Log("inUsePoolEntries.Count: " + inUsePoolEntries.Count + " / " + (availablePoolEntries.Count < poolSize));
		
		// Set before clearing. From here on getSpecificObjFromPool refuses requests and
		// getObjFromPool logs an error.
		poolIsBeingDestroyed = true;
		
		// Destroy all unused pool objects
		while(availablePoolEntries.Count > 0) {
			GameObject tempObj = availablePoolEntries[0];
			availablePoolEntries.RemoveAt(0);
			// Destroy is deferred and runtime-only, while DestroyImmediate is needed in the
			// editor.
			if (Application.isPlaying) {
				Destroy(tempObj);
			}
			else {
				GameObject.DestroyImmediate(tempObj);
			}
		}
		availablePoolEntries.Clear();
		// In-use entries are only forgotten, not destroyed. They stay in the scene, and
		// returnObjToPool will then reject them.
		inUsePoolEntries.Clear();
		specificAvailableEntries.Clear();
		specificInUseEntries.Clear();
		
		// Destroy this spawnpool gameObject if desired
		if (!keepSpawnPoolObject) {
			if (Application.isPlaying) {
				Destroy(this.gameObject);
			}
			else {
				GameObject.DestroyImmediate(this.gameObject);
			}
		}
	}
	
	// This will fetch an available entry, activate it at the given position and rotation, and move it to the in use lists
	public GameObject getObjFromPool() {
		return getObjFromPool(transform.position, Quaternion.identity);
	}
	
	public GameObject getObjFromPool(Vector3 genPosition, Quaternion genRotation) {
		if (poolIsBeingDestroyed) {
			Debug.LogError("--- ERROR: Attempting to get object from a pool that is being destroyed: " + poolId);
		}
		
		// make sure there are available entries in the pool
		if (availablePoolEntries.Count == 0) {
			Debug.LogWarning("--- Spawn pool " + poolId + " ran out of standard entries.");
			// When empty, one random myPrefabs entry is created on demand. This throws if
			// myPrefabs is null or empty.
			generateSpawnableEntryForPoolInstant(myPrefabs[UnityEngine.Random.Range(0, myPrefabs.Length)]);
		}
		
		// Fetch the first available object and move that entry to the inUse array
		GameObject newSpawnableObject = availablePoolEntries[0];
		availablePoolEntries.RemoveAt(0);
		inUsePoolEntries.Add(newSpawnableObject);
		
		newSpawnableObject.transform.position = genPosition;
		newSpawnableObject.transform.rotation = genRotation;
		
		
		// Colliders are re-enabled because returnObjToPool turned them off.
		newSpawnableObject.SetActive(true);
		BoxCollider[] tBoxColls = newSpawnableObject.GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider thisBox in tBoxColls) {
			if (thisBox != null) {
				thisBox.enabled = true;
			}
		}
		// The per-prefab lists are updated by searching every prefab's list, so the cost grows
		// with the pool size.
		swapSpecificAvailableToInUse(newSpawnableObject);
		
		if (newSpawnableObject == null) {
			Debug.LogError("--- ERROR: Something went wrong fetching object from pool " + poolId);
		}
		
		// return the SpawnableEntry
		return newSpawnableObject;
	}
	
	// used to return this entry back into the pool
	public virtual void returnObjToPool(GameObject thisObj) {
		// Only objects currently handed out are accepted, which guards against double returns.
		if (inUsePoolEntries.Contains(thisObj)) {
			thisObj.transform.parent = transform;
			thisObj.transform.localPosition = Vector3.one;
			
			// Lets components on the entry reset themselves before they are deactivated.
			thisObj.SendMessage("ReturnedToObjectPool", SendMessageOptions.DontRequireReceiver);
			
			BoxCollider[] tBoxColls = thisObj.GetComponentsInChildren<BoxCollider>();
			foreach(BoxCollider thisBox in tBoxColls) {
				if (thisBox != null) {
					thisBox.enabled = false;
				}
			}
			thisObj.SetActive(false);
			
			inUsePoolEntries.Remove(thisObj);
			availablePoolEntries.Add(thisObj);
			
			swapSpecificInUseToAvailable(thisObj);
		}
		else {
			// further troubleshooting
			if (availablePoolEntries.Contains(thisObj)) {
				Debug.LogError("--- Object " + thisObj.name + " is in the pool " + poolId + " however is not in use.");
			}
			else {
				Debug.LogError("--- FATAL ERROR: In use entries in pool " + gameObject.name + " does not contain object " + thisObj.name);
			}
			
			// A rejected object is renamed so it can be spotted in the hierarchy.
			thisObj.name = "FAIL";
		}
	}
	
	private void swapSpecificAvailableToInUse(GameObject thisObj) {
		foreach(KeyValuePair<GameObject, List<GameObject>> thisPair in specificAvailableEntries) {
			if (thisPair.Value.Contains(thisObj)) {
				thisPair.Value.Remove(thisObj);
				specificInUseEntries[thisPair.Key].Add(thisObj);
			}
		}
	}
	
	private void swapSpecificInUseToAvailable(GameObject thisObj) {
		foreach(KeyValuePair<GameObject, List<GameObject>> thisPair in specificInUseEntries) {
			if (thisPair.Value.Contains(thisObj)) {
				thisPair.Value.Remove(thisObj);
				specificAvailableEntries[thisPair.Key].Add(thisObj);
			}
		}
	}
	
	/// <summary>
	/// SPECIFICS
	/// </summary>
	/// <returns>The specific object from pool.</returns>
	/// <param name="inPrefab">In prefab.</param>
	public GameObject getSpecificObjFromPool(GameObject inPrefab) {
		// This overload takes rotation before position, the reverse of getObjFromPool.
		return getSpecificObjFromPool(inPrefab, Quaternion.identity, transform.position);
	}
	
	public GameObject getSpecificObjFromPool(GameObject inPrefab, Quaternion genRotation, Vector3 genPosition) {
		if (poolIsBeingDestroyed) {
			Debug.LogError("--- ERROR: Attempting to get object from a pool that is being destroyed: " + poolId);
			return null; 
		}
		// The prefab must be one the pool has already generated. Unknown prefabs return null
		// rather than creating a new entry.
		if (!specificAvailableEntries.ContainsKey(inPrefab)) {
			Debug.LogError("--- ERROR: Spawn pool " + poolId + " does not contain a specificAvailableEntries for " + inPrefab.name);
			return null;
		}
		
		// make sure there are available entries in the pool
		if (specificAvailableEntries[inPrefab].Count == 0) {
			Debug.LogWarning("--- Spawn pool " + poolId + " ran out of entries for prefab " + inPrefab.name);
			generateSpawnableEntryForPoolInstant(inPrefab);
		}
		
		// Fetch the first available object and move that entry to the inUse array
		GameObject newSpawnableObject = specificAvailableEntries[inPrefab][0];
		specificAvailableEntries[inPrefab].RemoveAt(0);
		specificInUseEntries[inPrefab].Add(newSpawnableObject);
		
		// move from general available to general inUse
		availablePoolEntries.Remove(newSpawnableObject);
		inUsePoolEntries.Add(newSpawnableObject);
		
		newSpawnableObject.transform.position = genPosition;
		newSpawnableObject.transform.rotation = genRotation;
		// Colliders are re-enabled because returnObjToPool turned them off.
		newSpawnableObject.SetActive(true);
		BoxCollider[] tBoxColls = newSpawnableObject.GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider thisBox in tBoxColls) {
			if (thisBox != null) {
				thisBox.enabled = true;
			}
		}
		
		return newSpawnableObject;
	}
	
	public bool isObjectMine( GameObject inObject ) {
		return inUsePoolEntries.Contains( inObject );
	}
}
}
