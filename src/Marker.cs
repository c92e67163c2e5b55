/*
 * A screen-space marker pinned to a map point. Each frame, Update projects the point through the
 * 3D camera into canvas coordinates and shifts the label box toward the screen centre. Pointer
 * handlers drag the point in map units and toggle selection, with Controller.ActiveMarker holding
 * the one selected marker. Label edits and finished drags save through Controller.saveMarkerSets.
 * Update does nothing until setup has supplied the controller.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Marker : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IDragHandler, IPointerClickHandler
{
	public Image m_sprite;
	public InputField m_label;
	public string m_labelstr;
	public Text m_lblDistance;
	public Image m_labelBack;
	public GameObject m_objLabel;
	private Controller m_controller;
	private MapPoint m_srcMapPoint;
	private bool m_selected = false;
	private bool m_dragging = false;
	private bool m_dragged = false;
	private Vector3 m_lastDragPos;


	public MapPoint SrcMapPoint
	{
		get { return m_srcMapPoint; }
		set { m_srcMapPoint = value; }
	}

	public bool Dragging
	{
		get { return m_dragging; }
		set { m_dragging = value; }
	}

	void Start()
	{
	}

	public void setup(MapPoint mapPoint, string label, Icon icon, Controller controller)
	{
		m_controller = controller;
		// The point is copied, so dragging moves only this marker and not the caller's point.
		m_srcMapPoint = new MapPoint(mapPoint);
		m_labelstr = label;
		m_label.text = label;
		setMarker(icon);
	}

	// Update is called once per frame
	void Update()
	{
		if (m_controller != null)
		{
			Vector3 screenPos = m_controller.m_3DCamera.WorldToScreenPoint(new Vector3(m_srcMapPoint.x / Controller.GLOBAL_SCALE, m_srcMapPoint.y / Controller.GLOBAL_SCALE, 0));
			// Offsets the label by the marker's distance from the screen centre, clamped to plus
			// or minus half the label width less 12. For a width of 200 that is -88 to 88.
			float posx = (Screen.width / 2) - screenPos.x;
			if (posx < -(m_labelBack.rectTransform.rect.width / 2) + 12)
				posx = -(m_labelBack.rectTransform.rect.width / 2) + 12;
			if (posx > (m_labelBack.rectTransform.rect.width / 2) - 12)
				posx = (m_labelBack.rectTransform.rect.width / 2) - 12;
			m_labelBack.transform.localPosition = new Vector3(posx, m_labelBack.transform.localPosition.y);
			screenPos.z = 0;
			screenPos.x -= Screen.width / 2;
			screenPos.y -= Screen.height / 2;
			// Screen coordinates are centred and scaled to the reference canvas width, divided by
			// screen width in portrait or screen height in landscape, then shifted down by half
			// the reference height.
			if (m_controller.m_portrait)
				transform.localPosition = screenPos * Controller.m_scaledWidth / Screen.width - Controller.m_refHeight / 2 * Vector3.up;
			else
				transform.localPosition = screenPos * Controller.m_scaledWidth / Screen.height - Controller.m_refHeight / 2 * Vector3.up;
			if (m_selected)
			{
				// The distance text is refreshed only while the marker is selected.
				m_lblDistance.text = m_srcMapPoint.getDistanceString(m_controller.m_LocationController.m_currentMapPoint, m_controller.CurrentDataStore.Metric);
			}

		}
	}

	public void OnMouseDown()
	{
		Debug.Log("down");
	}

	public void OnMouseDrag()
	{
		Debug.Log("dragging");
	}

	public void deselect()
	{
		m_selected = false;
		m_objLabel.SetActive(false);
	}

	public void textChanged()
	{
		m_labelstr = m_label.text;
		m_controller.saveMarkerSets();
	}

	internal void Destroy()
	{
		GameObject.Destroy(gameObject);
	}

	internal void setMarker(Icon icon)
	{
		m_sprite.sprite = icon.sprite;
		m_sprite.rectTransform.pivot = icon.offset;
		m_sprite.rectTransform.sizeDelta = new Vector2(icon.sprite.textureRect.width, icon.sprite.textureRect.height);
		// Offsets the label against the icon's pivot and vertically by half the difference between
		// 24 and the sprite height.
		m_objLabel.transform.localPosition = new Vector3(-icon.offset.x, -(24 - icon.sprite.textureRect.height) / 2);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_dragging = false;
		// Saves once when a drag is released, not on every move.
		if (m_dragged)
			m_controller.saveMarkerSets();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// m_dragged is cleared on press so that a click without movement still toggles selection.
		m_dragging = true;
		m_dragged = false;
		m_lastDragPos = Input.mousePosition;
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Turns the pointer movement in pixels into map units. With the compass locked, the view
		// is rotated by the heading, so the movement is turned by it as well.
		Vector3 diff = Input.mousePosition - m_lastDragPos;
		Vector3 screenSize = m_controller.ScreenSizeInWorldUnits;
		Vector2 d = new Vector2(diff.x * screenSize.x * Controller.GLOBAL_SCALE / Screen.width, diff.y * screenSize.y * Controller.GLOBAL_SCALE / Screen.height);
		if(m_controller.CompassLocked)
			d = (Quaternion.AngleAxis(m_controller.m_CompassController.m_heading, Vector3.forward) * d);

		m_srcMapPoint.Vec += d;

		m_lastDragPos = Input.mousePosition;
		m_dragged = true;

	}

	public void OnPointerClick(PointerEventData eventData)
	{

		// A click that ends a drag leaves selection unchanged.
		if (!m_dragged)
		{
			m_selected = !m_selected;
			// Keeps a single selected marker by deselecting the previous active one.
			if (m_selected && m_controller.ActiveMarker != this)
			{
				if (m_controller.ActiveMarker != null)
				{
					m_controller.ActiveMarker.deselect();
				}
				m_controller.ActiveMarker = this;
			}
			m_objLabel.SetActive(m_selected);
		}

	}
}
