using UnityEngine;

/// <summary>
/// The tutorial's speech box: changeString types a new text into its TextMesh at textSpeed
/// characters a second, and show slides it between hidePosition and showPosition. scaler is the
/// child that carries the box's size.
/// </summary>
public class TutorialDialog : MonoBehaviour
{
    public float textSpeed = 100f;
    public Vector3 hidePosition, showPosition;
    public Transform scaler;
    public TextMesh text;
    public bool show;
    string target = string.Empty;
    float head;

    public void changeString(string newText)
    {
        target = newText;
        head = 0;
        text.text = string.Empty;
    }

    void Update()
    {
        transform.position = Vector3.Lerp(transform.position, show ? showPosition : hidePosition, Time.deltaTime * 8f);
        if (head < target.Length)
        {
            head += Time.deltaTime * textSpeed;
            text.text = target.Substring(0, Mathf.Min(target.Length, (int)head));
        }
    }
}
