using UnityEngine;

/// <summary>
/// A menu panel that slides between its hidden position and its shown one (or a second shown
/// one). MainMenu sets show / show2 and calls RemoteUpdate every frame. The positions are world
/// positions set with the scene; hidden panels sit off screen.
/// </summary>
public class UISlider : MonoBehaviour
{
    public bool show, show2;
    public Vector3 showPosition, showPosition2, hidePosition;
    public Transform myTransform;

    void Awake()
    {
        myTransform = transform;
    }

    public void RemoteUpdate()
    {
        // Hidden wins: show2 only picks which shown position to use.
        Vector3 target = !show ? hidePosition : show2 ? showPosition2 : showPosition;
        myTransform.position = Vector3.Lerp(myTransform.position, target, Time.deltaTime * 10f);
    }
}
