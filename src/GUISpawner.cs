/*
 * Loads the "uiscene" scene additively on wake, then destroys its own object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class GUISpawner : MonoBehaviour {
  void Awake () {
    SceneManager.LoadScene("uiscene",LoadSceneMode.Additive);
    Destroy (gameObject);
  }
}
