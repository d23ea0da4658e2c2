/// <summary>
/// Cycles the scene skybox through the `skies` materials and shows the current material's name in
/// `skyNameGuiText`. `Start` shows the first entry and hides and locks the cursor. Fire1 or Jump
/// advances to the next entry, and Escape frees the cursor. `skies` needs at least one entry,
/// because index 0 is read at start.
/// </summary>
[System.Serializable]
public class Logic : UnityEngine.MonoBehaviour
{
    public UnityEngine.Material[] skies;
    public int currentMaterial;
    public UnityEngine.GUIText skyNameGuiText;
    public virtual void  Start (){
        currentMaterial = 0;
        UnityEngine.RenderSettings.skybox = skies[currentMaterial];
        skyNameGuiText.text = skies[currentMaterial].name;
        UnityEngine.Screen.showCursor = false;
        UnityEngine.Screen.lockCursor = true;
    }

    public virtual void  Update (){
        if (UnityEngine.Input.GetButtonDown("Fire1"))
            ToggleMaterial();
        if (UnityEngine.Input.GetButtonDown("Jump"))
            ToggleMaterial();
        if (UnityEngine.Input.GetKeyDown("escape")) {
            UnityEngine.Screen.lockCursor = false;
            UnityEngine.Screen.showCursor = true;
        }
    }

    public virtual void  ToggleMaterial (){
        // Steps forward and wraps back to the first entry. For example, with three skies, index 2
        // goes to 3 and is reset to 0.
        currentMaterial++;
        if (currentMaterial == skies.Length)
            currentMaterial = 0;
        UnityEngine.RenderSettings.skybox = skies[currentMaterial];
        skyNameGuiText.text = skies[currentMaterial].name;
    }

    public virtual void  Main (){
    }
}
