using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// An icon sprite paired with an offset; arrays of these feed IconSelector.setup.
/// </summary>
[System.Serializable]
public class Icon
{
   public Sprite sprite;
   public Vector2 offset;

}

public class IconSelectButton : MonoBehaviour
{


   public Image m_image;
   internal IconSelector m_selector;

   // Use this for initialization
   void Start()
   {
   }

   // Update is called once per frame
   void Update()
   {

   }

   public void iconSelected()
   {
      // The button's name is the sprite name, so this reports which icon was picked.
      m_selector.toggleSelected(gameObject.name);
   }
}
