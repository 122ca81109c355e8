using UnityEngine;
using UnityEngine.SceneManagement;

public class Launcher : MonoBehaviour
{

    void Awake()
    {

    }

    // Start is called before the first frame update
    void Start()
    {
        // Waits three seconds, then loads "main". Invoke finds the method by its name string, so
        // renaming it breaks the call.
        Invoke("LoadMainScene",3f);
    }

    void LoadMainScene()
    {
        SceneManager.LoadSceneAsync("main");
    }

}
