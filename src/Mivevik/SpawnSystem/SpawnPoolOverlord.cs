/*
 * Keeps a list of child SpawnPool components and routes generation, lookup, fetch and return calls
 * through it, with a static singleton set in Awake. generateSpawnPools is a coroutine that fills
 * each child pool in turn, waiting for one to finish before starting the next.
 * preGenerateSpawnPools does the same synchronously for edit mode, after first emptying each child
 * pool while keeping its GameObject. Returns find the owning pool by asking each pool whether the
 * object is in its in-use list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mivevik.SpawnSystem
{
public class SpawnPoolOverlord : MonoBehaviour {
	[HideInInspector]
	private bool initialPoolGenerationCompleted = false;
	/// <summary>
	/// Assigned in Awake, so whichever instance wakes last is the one reached through it.
	/// </summary>
	public static SpawnPoolOverlord singleton;
	
	// holds all spawnPools
	public List<SpawnPool> masterPoolList = new List<SpawnPool>();
	
	
	private void Awake() {
		singleton = this;
	}
	
	public void preGenerateSpawnPools() {
		// Generate all child SpawnPools
		Component[] spawnComponents = transform.GetComponentsInChildren<SpawnPool>();
		for (int i = 0; i < spawnComponents.Length; i++) {
			// Passing true keeps each pool's GameObject alive so the second loop can regenerate
			// it; with the default false the pool object itself would be destroyed.
			removeSpawnPool(spawnComponents[i] as SpawnPool, true);
		}
		
		for (int i = 0; i < spawnComponents.Length; i++) {
			addSpawnPoolForEditor(spawnComponents[i] as SpawnPool);
		}
	}
	
	public IEnumerator generateSpawnPools() {
		if (initialPoolGenerationCompleted) {
			Debug.LogWarning("--- Initial spawn pools already generated.");
			yield break;
		}
		
		// Generate all child SpawnPools
		Component[] spawnComponents = transform.GetComponentsInChildren<SpawnPool>();
		if (spawnComponents.Length == 0) {
			Debug.LogWarning("--- No spawn pools to generate!");
		}
		else {
			Debug.Log("--- Found " + spawnComponents.Length + " spawn pools to generate.");
		}
		for (int i = 0; i < spawnComponents.Length; i++) {
			yield return StartCoroutine(addSpawnPool(spawnComponents[i] as SpawnPool));
		}
		
		// Set only after every pool's coroutine has completed.
		initialPoolGenerationCompleted = true;
	}
	
	public IEnumerator addSpawnPool(SpawnPool inPool) {
		Debug.Log("--- Adding Spawn Pool: " + inPool.poolId);
		masterPoolList.Add(inPool);
		yield return StartCoroutine(inPool.generateObjectPool());
	}
	
	public void addSpawnPoolForEditor(SpawnPool inPool) {
		Debug.Log("--- Adding Spawn Pool: " + inPool.poolId);
		masterPoolList.Add(inPool);
		inPool.generateObjectPoolForEditor();
	}
	
	public void removeSpawnPool(SpawnPool inPool, bool keepSpawnPoolObject = false) {
		masterPoolList.Remove(inPool);
		inPool.destroyObjectPool(keepSpawnPoolObject);
	}
	
	public SpawnPool getSpawnPool(string poolId) {
		return masterPoolList.Find(
			delegate (SpawnPool s) {
			return s.poolId == poolId;
		}
		);
	}
	
	public GameObject getObjectFromPool(string poolId) {
		SpawnPool tempPool = masterPoolList.Find(
		delegate (SpawnPool s) {
			return s.poolId == poolId;
		}
		);
		
		if (tempPool == null) {
			Debug.LogError("--- ERROR: No pool could be found with id " + poolId);
			return null;
		}
		
		return tempPool.getObjFromPool();
	}
	
	public void returnObjectToPool(GameObject inObject) {
		// The first pool whose in-use list holds the object takes it back; an object in no in-use
		// list, including one already returned, reaches the error log instead.
		foreach( SpawnPool thisPool in masterPoolList ) {
			if ( thisPool.isObjectMine( inObject ) ) {
				thisPool.returnObjToPool( inObject );
				return;
			}
		}
		
		Debug.LogError("--- ERROR: No spawn pool could be found to return object " + inObject.name);
	}
}
}
