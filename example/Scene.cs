// The host's part: builds the objects that the app's scene file would hold and wires their fields.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Attaches the object without keeping its world position, so its local transform stays as set,
    /// and sets it active or inactive as asked.
    /// </summary>
    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        GameObject obj = new GameObject(name);
        if (parent != null)
            obj.transform.SetParent(parent.transform, false);
        obj.SetActive(active);
        return obj;
    }

    /// <summary>
    /// Makes an active object under that parent and adds one component of type T, returned for
    /// wiring.
    /// </summary>
    static T Make<T>(string name, GameObject parent) where T : Component, new()
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>Drops the objects of the scene before, as loading a scene does, and builds this one.</summary>
    public static void Load()
    {
        StandInHost.Reset();
        // The canvas is the parent of every UI object below, and Controller finds it by name when
        // it places dialogs.
        GameObject canvas = Make("Canvas", null);
        canvas.AddComponent<Canvas>();
        // UI positions are in screen pixels, measured from the canvas at the screen centre.
        canvas.transform.localPosition = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0);
        Make<EventSystem>("EventSystem", null);
        Camera camera = Make<Camera>("Camera", null);
        // Templates sit under this inactive object, so they neither run nor show and
        // GameObject.Find does not find them; the components holding them make working copies with
        // Instantiate.
        GameObject prefabs = Make("Prefabs", null, false);

        // Controller, Account, PurchaseHandler and the location and compass controllers share one
        // object, and their references to each other are set here in both directions before any of
        // them starts.
        GameObject controllerObject = Make("Controller", null);
        Controller controller = controllerObject.AddComponent<Controller>();
        Account account = controllerObject.AddComponent<Account>();
        PurchaseHandler purchaseHandler = controllerObject.AddComponent<PurchaseHandler>();
        controller.m_LocationController = controllerObject.AddComponent<LocationController>();
        controller.m_CompassController = controllerObject.AddComponent<CompassController>();
        controller.m_3DCamera = camera;
        controller.m_account = account;
        controller.m_purchaseHandler = purchaseHandler;
        purchaseHandler.m_account = account;
        purchaseHandler.m_controller = controller;
        account.m_controller = controller;

        InfoPanel info = Make<InfoPanel>("InfoPanel", canvas);
        info.m_controller = controller;
        // The panel's label is a Text on the panel's own object, so show lists it under the name
        // InfoPanel.
        info.m_infoLabel = info.gameObject.AddComponent<Text>();

        LoginBox login = Make<LoginBox>("LoginBox", canvas);
        login.m_userName = Make<InputField>("UserName", login.gameObject);
        login.m_password = Make<InputField>("Password", login.gameObject);
        // Both boxes are built with their fields and then hidden; only the Account holds a
        // reference to them.
        login.gameObject.SetActive(false);
        account.m_loginBox = login;

        RegisterBox register = Make<RegisterBox>("RegisterBox", canvas);
        register.m_userName = Make<InputField>("NewUserName", register.gameObject);
        register.m_password = Make<InputField>("NewPassword", register.gameObject);
        register.m_email = Make<InputField>("Email", register.gameObject);
        register.gameObject.SetActive(false);
        account.m_registerBox = register;

        account.m_OverMask = Make("OverMask", canvas, false);

        UIColorPicker1 picker = Make<UIColorPicker1>("ColourPicker", canvas);
        // In the canvas's pixel units, the picker sits 560 px below the screen centre.
        picker.transform.localPosition = new Vector3(0, -560, 0);
        picker.colorSpectrum = picker.gameObject.AddComponent<RawImage>();
        picker.colorSpectrum.rectTransform.sizeDelta = new Vector2(200, 40);
        // The spectrum texture is four pixels wide, red, yellow, green and blue, stretched over a
        // 200 × 40 px image.
        Color[] spectrum = { Color.red, new Color(1, 1, 0), Color.green, Color.blue };
        Texture2D texture = new Texture2D(spectrum.Length, 1);
        for (int i = 0; i < spectrum.Length; i++)
            texture.SetPixel(i, 0, spectrum[i]);
        picker.colorSpectrum.texture = texture;
        picker.thumb = Make<Image>("Thumb", picker.gameObject);
        picker.OnChange = new MyColorEvent();
        // Each colour the picker reports goes to Controller.setPathColour, which stores it and
        // recolours the manual path.
        picker.OnChange.AddListener(controller.setPathColour);

        // The tile roots are not under the canvas, while the markers root is a UI child of it.
        controller.m_tilesRoot = Make("MapTiles", null);
        account.m_tilesRoot = Make("BoughtTiles", null);
        controller.m_markersRoot = Make("Markers", canvas);

        controller.m_tileTemplate = Make<MeshRenderer>("MapTile", prefabs).gameObject;
        account.m_tileTemplate = Make<MeshRenderer>("BoughtTile", prefabs).gameObject;

        MsgBox msgBox = Make<MsgBox>("MsgBox", prefabs);
        msgBox.m_title = Make<Text>("Title", msgBox.gameObject);
        msgBox.m_text = Make<Text>("Message", msgBox.gameObject);
        // Controller and Account share the one message-box template.
        controller.m_msgBoxTemplate = account.m_msgBoxTemplate = msgBox.gameObject;

        Confirm confirm = Make<Confirm>("Confirm", prefabs);
        confirm.m_text = confirm.gameObject.AddComponent<Text>();
        controller.m_confirmTemplate = confirm.gameObject;

        InBox inBox = Make<InBox>("InBox", prefabs);
        inBox.m_title = Make<Text>("InBoxTitle", inBox.gameObject);
        inBox.m_text = Make<InputField>("InBoxText", inBox.gameObject);
        controller.m_inBoxTemplate = inBox.gameObject;

        FileSelector fileSelector = Make<FileSelector>("FileSelector", prefabs);
        fileSelector.m_title = Make<Text>("FileSelectorTitle", fileSelector.gameObject);
        fileSelector.m_grid = Make<ToggleGroup>("Files", fileSelector.gameObject).gameObject;
        fileSelector.m_btnOK = Make<Button>("OK", fileSelector.gameObject);
        // Wiring OK as a persistent listener lets Program.Tap find this button and honour its
        // interactable state when btnOKPressed is tapped.
        fileSelector.m_btnOK.onClick.AddPersistentListener(fileSelector, "btnOKPressed");
        FileSelectButton fileButton = Make<FileSelectButton>("FileButton", prefabs);
        // A toggle change calls fileSelected on the button's own component.
        fileButton.gameObject.AddComponent<Toggle>().onValueChanged.AddPersistentListener(fileButton, "fileSelected");
        fileButton.m_Label = Make<Text>("Label", fileButton.gameObject);
        fileSelector.m_btnTemplate = fileButton.gameObject;
        controller.m_fileSelectorTemplate = fileSelector.gameObject;

        IconSelector iconSelector = Make<IconSelector>("IconSelector", prefabs);
        iconSelector.m_grid = Make("Icons", iconSelector.gameObject);
        IconSelectButton iconButton = Make<IconSelectButton>("IconButton", prefabs);
        iconButton.m_image = iconButton.gameObject.AddComponent<Image>();
        iconSelector.m_btnTemplate = iconButton.gameObject;
        controller.m_iconSelectorTemplate = iconSelector.gameObject;

        Marker marker = Make<Marker>("Marker", prefabs);
        marker.m_sprite = Make<Image>("Pin", marker.gameObject);
        marker.m_labelBack = Make<Image>("LabelBack", marker.gameObject);
        // The marker's label field lies inside LabelBack; ending an edit, as the = command does,
        // calls textChanged.
        marker.m_label = Make<InputField>("Label", marker.m_labelBack.gameObject);
        marker.m_label.onEndEdit.AddPersistentListener(marker, "textChanged");
        // Info starts inactive, with the distance text inside it.
        marker.m_objLabel = Make("Info", marker.m_labelBack.gameObject, false);
        marker.m_lblDistance = Make<Text>("Distance", marker.m_objLabel);
        controller.m_markerTemplate = marker.gameObject;

        // Blank placeholder icons: a name and a size each, pinned at the bottom centre.
        string[] iconNames = { "pin", "flag", "star" };
        // getIcon matches these by sprite name, and the first, pin, is the fallback and the icon a
        // new marker set starts with.
        controller.m_icons = new Icon[iconNames.Length];
        for (int i = 0; i < iconNames.Length; i++)
        {
            Sprite sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0));
            sprite.name = iconNames[i];
            controller.m_icons[i] = new Icon { sprite = sprite, offset = new Vector2(0.5f, 0) };
        }
    }
}
