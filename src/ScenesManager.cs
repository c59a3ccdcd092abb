/*
 * Loads scenes by build index for UI buttons; the four named methods map to fixed indexes 0 to 3,
 * and LoadScene accepts any index.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScenesManager : MonoBehaviour
{
    public void LoadStartMenuScene(){

        // These indexes follow the Build Settings order, so reordering scenes there changes what
        // each method opens.
        SceneManager.LoadScene(0);
    }

    public void LoadAccountManagementScene(){

        SceneManager.LoadScene(1);
    }

    public void LoadGameScene()
    {

        SceneManager.LoadScene(2);
    }

    public void LoadTestFuncScene() {

        SceneManager.LoadScene(3);
    }

    public void LoadScene(int sceneNr){

        SceneManager.LoadScene(sceneNr);
    }

}
