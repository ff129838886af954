/*
 * Caches prefabs loaded from Resources by path, loading each path once until ClearBank empties the
 * cache and unloads unused assets.
 */
using UnityEngine;
using System.Collections.Generic;

class PrefabManager {

    private Dictionary<string, GameObject> _prefabsList = new Dictionary<string, GameObject>();

    public PrefabManager()
	{

	}

    public GameObject GetPrefab(string prefabpath){
        GameObject obj = null;
        if(_prefabsList.ContainsKey(prefabpath)){
            obj = _prefabsList[prefabpath];
        }
        else{
            // A failed load caches null as well, so that path keeps returning null without
            // retrying.
            obj = (GameObject)Resources.Load(prefabpath);
            _prefabsList.Add(prefabpath, obj);
        }
        return obj;
    }

    public void ClearBank(){
        _prefabsList.Clear();
        Resources.UnloadUnusedAssets();
    }
}
