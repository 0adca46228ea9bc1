using UnityEngine;
using UnityEngine.SceneManagement;

// The "transfer" scene's script: every scene change of the game goes through this scene, which
// loads the scene handed over in DB.transferLevel.
public class Transfer : MonoBehaviour
{
    void Start()
    {
        SceneManager.LoadScene(GameObject.Find("DATABASE").GetComponent<Database>().transferLevel);
    }
}
