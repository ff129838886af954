/*
 * Writes one string, int and float into PlayerData when started.
 */
using UnityEngine;

class TestBehaviour : MonoBehaviour
{
  void Start()
  {
    PlayerData.GetInstance().SetString("string", "hello 2");
    PlayerData.GetInstance().SetInt("int", 1002);
    PlayerData.GetInstance().SetFloat("float", 3.141622f);
  }
}
