using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map tiles a user holds or picks, as rects in 1 km grid squares (map metres / 1000), each shown
/// by one object made from a template.
/// </summary>
public class TileRectArray
{
    List<Rect> m_rects = new List<Rect>();
    List<GameObject> m_objects = new List<GameObject>();

    public List<Rect> Rects
    {
        get { return m_rects; }
    }

    /// <summary>
    /// "x,y,w,h,x,y,w,h" as submitTrolley posts it and the server answers it; empty means none.
    /// </summary>
    public string TilesString
    {
        get
        {
            List<string> parts = new List<string>();
            foreach (Rect r in m_rects)
            {
                parts.Add(Mathf.FloorToInt(r.x) + "," + Mathf.FloorToInt(r.y) + "," + Mathf.FloorToInt(r.width) + "," + Mathf.FloorToInt(r.height));
            }
            return string.Join(",", parts);
        }
        set
        {
            m_rects.Clear();
            string[] nums = (value ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 3 < nums.Length; i += 4)
            {
                m_rects.Add(new Rect(int.Parse(nums[i]), int.Parse(nums[i + 1]), int.Parse(nums[i + 2]), int.Parse(nums[i + 3])));
            }
        }
    }

    /// <summary>
    /// One object per rect under root, placed over its rect in world units; the objects made before
    /// are moved into place, and those left over are destroyed.
    /// </summary>
    public void Setup(GameObject root, GameObject template)
    {
        for (int i = 0; i < m_rects.Count; i++)
        {
            if (i == m_objects.Count)
            {
                m_objects.Add(GameObject.Instantiate(template));
                m_objects[i].transform.SetParent(root.transform, false);
            }
            Place(m_objects[i], m_rects[i]);
        }
        for (int i = m_objects.Count - 1; i >= m_rects.Count; i--)
        {
            GameObject.Destroy(m_objects[i]);
            m_objects.RemoveAt(i);
        }
    }

    /// <summary>
    /// Adds the rect and its object, whose pointer events go to the three actions; returns the rect's index.
    /// </summary>
    public int AddRect(GameObject root, GameObject template, float x, float y, int w, int h,
        Action<BaseEventData> onPointerDown, Action<BaseEventData> onPointerDrag, Action<BaseEventData> onPointerUp)
    {
        Setup(root, template);
        m_rects.Add(new Rect(x, y, w, h));
        GameObject obj = GameObject.Instantiate(template);
        obj.transform.SetParent(root.transform, false);
        EventTrigger trigger = obj.AddComponent<EventTrigger>();
        AddEntry(trigger, EventTriggerType.PointerDown, onPointerDown);
        AddEntry(trigger, EventTriggerType.Drag, onPointerDrag);
        AddEntry(trigger, EventTriggerType.PointerUp, onPointerUp);
        m_objects.Add(obj);
        Place(obj, m_rects[m_rects.Count - 1]);
        return m_rects.Count - 1;
    }

    static void AddEntry(EventTrigger trigger, EventTriggerType type, Action<BaseEventData> action)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        entry.callback.AddListener(data => action(data));
        trigger.triggers.Add(entry);
    }

    static void Place(GameObject obj, Rect rect)
    {
        obj.transform.position = (Vector3)rect.center * 1000.0f / Controller.GLOBAL_SCALE;
        obj.transform.localScale = new Vector3(rect.width, rect.height, 1) * 1000.0f / Controller.GLOBAL_SCALE;
    }
}
