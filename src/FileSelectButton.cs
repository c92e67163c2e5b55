/*
 * Forwards a file button's toggle change to its FileSelector, naming the file by its GameObject
 * name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FileSelectButton : MonoBehaviour
{
    public Text m_Label;
    internal FileSelector m_selector;

    public void fileSelected(bool selected)
    {
        m_selector.toggleSelected(gameObject.name);
    }
}
