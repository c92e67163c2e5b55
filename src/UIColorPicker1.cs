/*
 * Lets the user pick a color by pressing or dragging on a spectrum image. Each pointer event
 * samples the texture under the mouse, moves the thumb there and stores the color, raising
 * OnChange only when the color differs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIColorPicker1 : MonoBehaviour, IPointerDownHandler, IDragHandler {

	public RawImage colorSpectrum;
	public Image thumb;
	public static UIColorPicker1 current;
	Color mValue = Color.white;
	public Color col;
	public MyColorEvent OnChange;

	void Start () {
		// The thumb stays hidden until the first press shows it.
		thumb.gameObject.SetActive(false);
	}


	public Color value
	{
		get { return mValue; }

		set
		{
			if (mValue != value)
			{
				mValue = value;
				col = value;
				OnChange.Invoke(mValue);
			}
		}
	}
	Color GetColor () {
		Canvas canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
		Vector2 localpos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(colorSpectrum.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out localpos);
		Rect r = (colorSpectrum.transform as RectTransform).rect;

		thumb.rectTransform.anchoredPosition = localpos;
		// For a centred pivot this shifts the origin to the lower-left corner, giving 0–1 texture
		// coordinates; e.g. x = -100 on a 200-wide rect becomes 0.
		localpos += r.size/2;
		Texture2D tex = colorSpectrum.mainTexture as Texture2D;
		Color c = tex.GetPixelBilinear(localpos.x / r.width, localpos.y/ r.height);
		
		return c;
	}
	public void OnPointerDown (PointerEventData eventData) {
		value = GetColor();
		thumb.gameObject.SetActive(true);
	}
	public void OnDrag (PointerEventData eventData) {
		value = GetColor();
	}


	

}

[System.Serializable]
public class MyColorEvent : UnityEngine.Events.UnityEvent<Color> { }
