/*
 * Shows a panel of toggle buttons, one per filename, and returns the chosen name through a
 * callback. setup fills the grid, keeping each full filename as the button's object name and a
 * shortened label as its text. FileSelectButton reports toggles through toggleSelected, which
 * records the name and enables OK. OK and Cancel both destroy the panel and set the drag threshold
 * back to 5 after setup raised it; only OK calls the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class FileSelector : MonoBehaviour
{
    public GameObject m_grid;
    public GameObject m_btnTemplate;
    public Button m_btnOK;
    public Text m_title;

    public String m_selectedFilename = string.Empty;

    public delegate void fileSelected(string filename);

    private fileSelected fileSelectionCallback;


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setup(List<string> filenames, fileSelected selectedFile, bool removeExtension, string title)
    {
        m_title.text = title;
        this.gameObject.transform.localPosition = Vector3.zero;

        fileSelectionCallback = selectedFile;
        // OK stays disabled until toggleSelected receives a non-empty name.
        m_btnOK.interactable = false;
        
        for(int i=0; i< filenames.Count; i++)
        {
            GameObject thisBtn = Instantiate(m_btnTemplate);

            thisBtn.transform.SetParent(m_grid.transform,false);

            thisBtn.GetComponent<Toggle>().group = m_grid.GetComponent<ToggleGroup>();
            FileSelectButton fsb = thisBtn.GetComponent<FileSelectButton>();
            fsb.m_selector = this;

            // Example: "maps/walk.gpx" becomes "walk.gpx", and with removeExtension "walk"; a name
            // whose only dot is at the start, such as ".gpx", keeps it.
            String label = filenames[i];
            //remove path
            int idx = label.LastIndexOfAny(new char[2] { '\\', '/' });
            if (idx >= 0)
            {
                label = label.Substring(idx + 1);
            }
            //remove extension
            if ((removeExtension) && (label.IndexOf(".")>0))
            {
                label = label.Substring(0, label.LastIndexOf("."));
            }
            
            fsb.m_Label.text = label;
            thisBtn.name = filenames[i];
        }

        // A press must now move 20 pixels before the EventSystem treats it as a drag.
        GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold = 20;
    }

    public void toggleSelected(String filename)
    {
        if (filename != string.Empty)
        {
            m_btnOK.interactable = true;
        }
        else
        {
            m_btnOK.interactable = false;
        }
        m_selectedFilename = filename;
    }

    public void btnOKPressed()
    {
        Destroy(gameObject);
        // Unity destroys the object at the end of the frame, so this callback still runs.
        fileSelectionCallback(m_selectedFilename);
        GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold = 5;
    }

    public void btnCancelPressed()
    {
        Destroy(gameObject);
        GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold = 5;
    }

}
