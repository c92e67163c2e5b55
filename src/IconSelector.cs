/*
 * Shows a grid of icon buttons and reports which one is picked. setup clones the button template
 * once per icon and links each clone back to this selector. A click passes the button's object
 * name, which is the sprite's name, to toggleSelected. toggleSelected destroys the selector and
 * gives that name to the stored callback, so setup must run before any click.
 */
using UnityEngine;

public class IconSelector : MonoBehaviour
{
   public delegate void iconSelected(string iconName);
   public GameObject m_grid;
   public GameObject m_btnTemplate;

   iconSelected iconSelectionCallback;

   // Use this for initialization
   void Start()
   {
   }

   // Update is called once per frame
   void Update()
   {

   }

   public void setup( Icon[] icons, iconSelected selectedIcon)
   {
      gameObject.transform.localPosition = Vector3.zero;
      iconSelectionCallback = selectedIcon;
      for (int i = 0; i < icons.Length; i++)
      {
         GameObject obj = Instantiate(m_btnTemplate);
         obj.transform.SetParent(m_grid.transform, false);
         obj.transform.localScale = Vector3.one;
         IconSelectButton btn = obj.GetComponent<IconSelectButton>();
         btn.m_selector = this;
         btn.m_image.sprite = icons[i].sprite;
         // Each image is sized to its sprite's texture rectangle in pixels, e.g. a 32 by 24 sprite
         // gets a 32 by 24 image.
         btn.m_image.rectTransform.sizeDelta = new Vector2(icons[i].sprite.textureRect.width, icons[i].sprite.textureRect.height);
         obj.name = icons[i].sprite.name;
      }
   }

   public void toggleSelected(string iconname)
   {
      GameObject.Destroy(this.gameObject);
      iconSelectionCallback(iconname);
   }
}
