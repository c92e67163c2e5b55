/*
 * A text-entry dialog: setup fills the title and text, parents the box at the centre of the given
 * object and stores the callback. OK passes the entered text to that callback and then destroys
 * the box, while Cancel destroys it without calling back.
 */
using UnityEngine;
using UnityEngine.UI;

public class InBox : MonoBehaviour
{
   public delegate void fileSelected(string filename);
   public Text m_title;
   public InputField m_text;

   fileSelected fileSelectionCallback;
   // Use this for initialization
   void Start()
   {
   }

     // Update is called once per frame
    void Update()
    {
        
    }

   public void setup(GameObject parent, string title, string text, fileSelected selectedFile)
   {
      m_title.text = title;
      m_text.text = text;
      gameObject.transform.SetParent(parent.transform, false);
      gameObject.transform.localPosition = Vector3.zero;
      fileSelectionCallback = selectedFile;

   }
   public void OnClickOk()
   {
      fileSelectionCallback(m_text.text);
      GameObject.Destroy(gameObject);
   }

   public void OnClickCancel()
   {
      GameObject.Destroy(gameObject);
   }
}
