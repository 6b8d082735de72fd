/*
 * Turns a UI icon around its local z axis in steps of `rotate` degrees, with one step every
 * `delayTime` seconds, keeping the angle between -360 and 360.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 使图标按照给定的角度 与 更新时间 进行旋转
/// </summary>
public class IconRotate : MonoBehaviour
{
    [SerializeField]
    private float rotate;
    [SerializeField]
    private float delayTime;

    private float updateTime;
    private Transform myTrans;

    private Vector3 localAngle;

    private void Start()
    {
        myTrans = transform;
        localAngle = myTrans.localEulerAngles;
    }

    void Update()
    {
        // Counts down the delay; with delayTime at 0 or below, the icon steps every frame.
        if (updateTime > 0)
        {
            updateTime -= Time.deltaTime;
            return;
        }

        updateTime = delayTime;
        localAngle.z += rotate;
        // Wraps the angle; for example, 350 plus a 20-degree step gives 370, which becomes 10.
        if (localAngle.z > 360)
        {
            localAngle.z -= 360;
        }
        else if (localAngle.z < -360)
        {
            localAngle.z += 360;
        }

        myTrans.localEulerAngles = localAngle;

    }
}
