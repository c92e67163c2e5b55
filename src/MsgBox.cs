/*
 * A dialog that shows a title and text centred under a parent and destroys itself when OK is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class MsgBox : MonoBehaviour
{
	public Text m_title;
	public Text m_text;

	public void setup(GameObject parent, string title, string text)
	{
		m_title.text = title;
		m_text.text = text;
		gameObject.transform.SetParent(parent.transform, false);
		gameObject.transform.localPosition = Vector3.zero;

	}

	public void OnClickOk()
	{
		GameObject.Destroy(gameObject);
	}

}
