/*
 * On start, switches to a window of the configured size when the current resolution differs, and
 * logs any exception instead of letting it propagate.
 */
using UnityEngine;

public class SetScreenResolution : MonoBehaviour{
    [SerializeField] private int defultWidth;
    [SerializeField] private int defultHeight;

    private void Start() {
        try {
            var info = Screen.currentResolution;
            if (info.width != defultWidth || info.height != defultHeight)
            {
                Screen.SetResolution(defultWidth, defultHeight, FullScreenMode.Windowed);
            }
        } catch (System.Exception e) {
            Debug.LogErrorFormat("Set Resolution Error : {0}", e.Message);
        }
    }
}
