/*
 * A scroller cell that writes one log line into the Text component on its own object.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

public class LogTextPrefab : EnhancedScrollerCellView{
    private Text logText;

    private void Awake() {
        logText = GetComponent<Text>();
    }

    public void SetLogInfo(string logInfo) {
        logText.text = logInfo;
    }
}
