/*
 * Confirmation dialog. setup fills the text, parents the dialog under the given object and stores
 * the Yes action. Either button destroys the dialog, and Yes then runs the stored action.
 */
using UnityEngine;
using UnityEngine.UI;

public class Confirm : MonoBehaviour {

    public Text m_text;
    public delegate void OnClickYes();
    OnClickYes clickYesDelegate;

    public void setup(GameObject parent, string text, OnClickYes onClickYes)
    {
        m_text.text = text;
        transform.SetParent(parent.transform, false);
        clickYesDelegate = onClickYes;
    }

    public void btnNoClick() {
        Destroy(gameObject);
    }
    public void btnYesClick() {
        Destroy(gameObject);
        clickYesDelegate();
    }

}
