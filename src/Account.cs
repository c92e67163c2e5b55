/*
 * Keeps the player's account state (credentials, balance, bought and pending map tiles) and
 * exchanges it with a web service over HTTP for login, registration, tile purchases and store
 * purchase checks. Each request starts with BeginGetResponse and is paired with a one-shot
 * thread-pool wait whose callback reports a timeout. The response callbacks run on thread-pool
 * threads, so they mostly record results in fields such as m_feedback, m_updateTiles,
 * m_saveRequired and m_hasLoggedIn. Update later acts on those fields on the main thread by
 * rebuilding tiles, showing dialogs and saving. Replies are '^'-separated fields whose first field
 * is "ok" or "Fail", and state persists across runs through load and save.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine.EventSystems;

/// <summary>
/// The public scene references (login and register boxes, overlay, message box template, tile root
/// and template, controller) must be assigned, because Start, Update and the callbacks use them
/// directly.
/// </summary>
public class Account : MonoBehaviour {

    /// <summary>
    /// Balance as reported by the server; calcTilesBalance subtracts tile areas from it, so it is
    /// counted in the same units as tile area.
    /// </summary>
    int m_balance = 0;
    int m_newBalance = 0;
    /// <summary>
    /// Session number parsed from a login or register reply and sent back with tile and token
    /// purchase requests.
    /// </summary>
    int m_session_id = 0;

    bool m_loggedIn = false;
    /// <summary>
    /// True while a login started from saved credentials in Start is running; it keeps the success
    /// and failure dialogs from appearing, so a background login stays silent.
    /// </summary>
    bool m_autoLogin = false;
    /// <summary>
    /// Set when a login or register request starts; the callbacks ignore the response unless it is
    /// still true, so once a timeout clears it, a late response is dropped.
    /// </summary>
    bool m_loggingIn = false;
    /// <summary>
    /// Raised by the callbacks; Update then hides the overlay and calls save on the main thread.
    /// </summary>
    bool m_saveRequired = false;

    string m_userName = string.Empty;
    string m_emailAddress = string.Empty;
    string m_password = string.Empty;

    /// <summary>
    /// Time of the last successful server exchange. Start logs out when it is more than 30 days
    /// old, and MinValue stands for never synced.
    /// </summary>
    DateTime m_lastSynced = DateTime.MinValue;

    /// <summary>
    /// The pending login, register or tile purchase request. A login or register timeout sets it to
    /// null so the matching callback skips processing. Token purchases carry their own request
    /// inside a BillingRequest instead.
    /// </summary>
    HttpWebRequest m_request;

    /// <summary>
    /// Message waiting for Update to show: "title^text" for the plain message box, or a single text
    /// for the confirm dialogs. Empty means nothing to show.
    /// </summary>
    string m_feedback = string.Empty;

    /// <summary>
    /// Tiles already owned, replaced from the server reply on login and after a tile purchase.
    /// </summary>
    private TileRectArray m_boughtTiles = new TileRectArray();
    /// <summary>
    /// Tiles placed but not yet bought; submitTrolley sends them, and a successful purchase empties
    /// the list.
    /// </summary>
    private TileRectArray m_tempTiles = new TileRectArray();

    public LoginBox m_loginBox;
    public RegisterBox m_registerBox;
    public GameObject m_OverMask;
    public GameObject m_msgBoxTemplate;
    int m_draggingTileRectIdx = -1;
    /// <summary>
    /// Set whenever a TilesString changes; Update then calls Setup on both tile arrays with the
    /// root and template on the main thread.
    /// </summary>
    bool m_updateTiles = false;
    public GameObject m_tilesRoot;
    public GameObject m_tileTemplate;
    /// <summary>
    /// Set true after a successful tile purchase and exposed through DownloadTileSuccess.
    /// </summary>
    bool downloadTileSuccess = false;

    public Controller m_controller;

    /// <summary>
    /// One-shot flags set by the callbacks. The first three pick which dialog Update shows for the
    /// next m_feedback, and m_hasLoggedIn triggers a billing product request. Update clears each
    /// flag after use.
    /// </summary>
    bool m_haveRegistered = false;
    bool m_haveBoughtTokens = false;
    bool m_haveBoughtPremium = false;
    bool m_hasLoggedIn = false;


	// Use this for initialization
	void Start () {
        load();
        // Sessions older than 30 days are dropped. Without a saved sync the date is MinValue, so a
        // fresh install also goes through logout, which clears and saves empty state.
        if ((DateTime.Now - m_lastSynced).TotalDays > 30) {
            logout();
        } else {
            // Otherwise a remembered user name starts a silent background login with the saved
            // password.
            if (m_userName.Length > 0) {
                m_autoLogin = true;
                login();
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
        // The flags below are set by network callbacks on thread-pool threads; all UI and
        // PlayerPrefs work happens here on the main thread.
        if (m_updateTiles) {
            m_tempTiles.Setup(m_tilesRoot, m_tileTemplate);
            m_boughtTiles.Setup(m_tilesRoot, m_tileTemplate);
            m_updateTiles = false;
        }
        // The flags are checked in priority order and only one dialog is shown per message. A
        // message with no flag goes to the plain title^text box.
        if (m_feedback != string.Empty) {

            if (m_haveRegistered) {
                m_controller.createConfirm(m_feedback, m_controller.btnBuyTokensPressed);
                m_haveRegistered = false;
            } else if (m_haveBoughtTokens) {
                m_controller.createConfirm(m_feedback, m_controller.btnBuyTiles);
                m_haveBoughtTokens = false;
            } else if (m_haveBoughtPremium) {
                // Premium is recorded before asking. Yes quits the application, matching the
                // message that asks for a restart.
                m_controller.CurrentDataStore.UpgradedToPremium = true;
                m_controller.createConfirm(m_feedback, Application.Quit);
                m_haveBoughtPremium = false;
            } else {
                createMsgBoxDialog(m_feedback);
            }

            // Clearing the message and hiding the overlay ends the busy state started by login,
            // register or boughtTokens.
            m_feedback = string.Empty;
            m_OverMask.SetActive(false);
        }

        // The flag is cleared before save, so a callback that raises it again during the save
        // triggers another save next frame.
        if (m_saveRequired) {
            m_saveRequired = false;
            m_OverMask.SetActive(false);
            save();
        }

        // Runs once per successful login or register.
        if (m_hasLoggedIn) {
            m_controller.m_purchaseHandler.RequestBillingProducts();
            m_hasLoggedIn = false;
        }
	}

    public string Password{ 
        get { return m_password; } 
        set { m_password = value; }
    }
    public string EmailAddress {
        get { return m_emailAddress; }
        set { m_emailAddress = value; }
    }
    public string UserName{ 
        get { return m_userName; } 
        set { m_userName = value; }
    }
    public bool LoggedIn { 
        get { return m_loggedIn; } 
        set { m_loggedIn = value; }
    }
    public int Balance { 
        get { return m_balance; } 
        set { m_balance = value;}
    }
    public TileRectArray BoughtTiles {get { return m_boughtTiles;}}
    public TileRectArray TempTiles
    {
        get { return m_tempTiles; }
    }
    public int DraggingTileRectIdx {
        get { return m_draggingTileRectIdx; }
        set { m_draggingTileRectIdx = value; }
    }

    public int NewBalance {
        get { return m_newBalance; }
        set { m_newBalance = value; }
    }

    public bool LoggingIn {
        get { return m_loggingIn; }
        set { m_loggingIn = value; }
    }

    public bool UpdateTiles {
        get { return m_updateTiles; }
        set { m_updateTiles = value; }
    }

    public bool DownloadTileSuccess {
        get { return downloadTileSuccess; }
        set { downloadTileSuccess = value; }
    }

    /// <summary>
    /// Restores the fields from PlayerPrefs with empty or zero defaults; the tile objects are
    /// rebuilt on the next Update through m_updateTiles.
    /// </summary>
    public void load() {

        m_userName = PlayerPrefs.GetString("userName", string.Empty);
        m_password = PlayerPrefs.GetString("password", string.Empty);
        m_emailAddress = PlayerPrefs.GetString("email", string.Empty);
        Balance = PlayerPrefs.GetInt("tileBalance", 0);
        // A missing key falls back to the text of DateTime.MinValue, which Start treats as more
        // than 30 days old.
        m_lastSynced = DateTime.Parse(PlayerPrefs.GetString("accLastSynced", DateTime.MinValue.ToString()));
        m_boughtTiles.TilesString = PlayerPrefs.GetString("boughtTiles");
        m_updateTiles = true;
    }

    /// <summary>
    /// Writes every persisted field and flushes with PlayerPrefs.Save; it is called from Update and
    /// from logout.
    /// </summary>
    public void save() {

        PlayerPrefs.SetString("userName", m_userName);
        PlayerPrefs.SetString("password", m_password);
        PlayerPrefs.SetString("email",m_emailAddress);
        PlayerPrefs.SetInt("tileBalance", Balance);
        PlayerPrefs.SetString("accLastSynced", m_lastSynced.ToString());
        PlayerPrefs.SetString("boughtTiles", m_boughtTiles.TilesString);
        PlayerPrefs.Save();
    }

   

    //Login to web
    public void login(string username,string password){
        // Shows the overlay that blocks input until Update hides it after the reply.
        m_OverMask.SetActive(true);
        m_loginBox.gameObject.SetActive(false);
        // logout clears and saves the previous account first, so its balance and tiles are gone
        // while the new login runs. Setting m_autoLogin to false makes this a foreground login
        // with dialogs.
        logout();
        UserName = username;
        Password = password;
        m_autoLogin = false;
        login();
       
          
        
    }
    /// <summary>
    /// Sends the current credentials as a GET query. The user name is URL-escaped, the password is
    /// replaced by its salted MD5 hex digest, and the device identifier is appended. LoginCallback
    /// handles the reply, and LoginTimedout fires after 10 seconds without one.
    /// </summary>
    public void login(){
         
        Debug.Log("logging in");
        string url = "http://www.evravel.example/sec/login.aspx?username=" + Uri.EscapeDataString(UserName) + "&password=" + GetMd5Hash(Password)+"&device="+SystemInfo.deviceUniqueIdentifier;
        m_request = WebRequest.Create( url ) as HttpWebRequest;
        // Caching is disabled so every call reaches the server.
        var noCachePolicy = new HttpRequestCachePolicy( HttpRequestCacheLevel.NoCacheNoStore );
        m_request.CachePolicy = noCachePolicy;
        m_loggingIn = true;
        IAsyncResult r = m_request.BeginGetResponse(new AsyncCallback(LoginCallback), m_request);

        // executeOnlyOnce is true, so LoginTimedout runs once: with timedOut true after 10000 ms,
        // or with false when the response arrives first.
        ThreadPool.RegisterWaitForSingleObject(r.AsyncWaitHandle, new WaitOrTimerCallback(LoginTimedout), m_request, 10000, true);
      
       
    }

    /// <summary>
    /// Reads the whole body in the response's character set and splits it on '^'. A success is
    /// expected as ok^session^balance^tiles; for example ok^42^500 followed by the tiles text sets
    /// the session to 42 and the balance to 500. Every path ends by asking Update to save and by
    /// clearing m_loggingIn.
    /// </summary>
    private void LoginCallback(IAsyncResult asyncResult) {
        Debug.Log("login callback");
        // m_loggingIn is false and m_request null once LoginTimedout has fired, so a late response
        // is ignored.
        if (m_loggingIn) {
            if (m_request != null) {
                try {

                    HttpWebResponse resp = m_request.EndGetResponse(asyncResult) as HttpWebResponse;
                    string responseContent = string.Empty;
                    if (resp != null) {
                        Encoding codeType = Encoding.GetEncoding(resp.CharacterSet);
                        using (Stream stream = resp.GetResponseStream()) {
                            using (StreamReader reader = new StreamReader(stream, codeType)) {
                                responseContent = reader.ReadToEnd();
                            }
                        }
                        resp.Close();
                    }

                    // An empty body splits into a single empty string, which matches neither ok
                    // nor Fail and reports Connection Timed Out.
                    string[] resps = responseContent.Split('^');
                    if (resps.Length > 0) {

                        if (resps[0] == "ok") {
                            m_session_id = int.Parse(resps[1]);

                            Balance = int.Parse(resps[2]);

                            // The server's tile list replaces the local one; m_updateTiles makes
                            // Update rebuild the tile objects.
                            m_boughtTiles.TilesString = resps[3];
                            m_updateTiles = true;

                            m_lastSynced = DateTime.Now;
                            m_loggedIn = true;
                            m_hasLoggedIn = true;
                            Debug.Log("logged in");
                            if (!m_autoLogin) {
                                m_feedback = "Login Success^Logged in";
                            }
                        } else if (resps[0] == "Fail") {
                            if (!m_autoLogin) {
                                m_feedback = "Login Failed^" + resps[1];
                            }
                            // A rejected login wipes the stored credentials, so the next start
                            // does not retry them.
                            ClearSetup();
                        } else {
                            if (!m_autoLogin) {
                                m_feedback = "Login Failed^Connection Timed Out";
                            }
                        }
                    } else {
                        if (!m_autoLogin) {
                            m_feedback = "Login Failed^Connection Timed Out";
                        }
                    }
                } catch (Exception ex) {
                    // Errors from a background login are only logged; a foreground login shows the
                    // exception message.
                    if (!m_autoLogin) {
                        m_feedback = "Login Failed^" + ex.Message;
                    } else {
                        Debug.LogWarning("network Exception in login " + ex);
                    }
                }
            }
        }
        // Reached even when the response was ignored, so a save and the overlay reset always
        // follow.
        m_saveRequired = true;
        m_loggingIn = false;
    }

    /// <summary>
    /// timedOut false means the response came in time, and nothing is done.
    /// </summary>
    private void LoginTimedout(object state, bool timedOut) {
        Debug.Log("login timeout " + timedOut);
        if (timedOut) {
            // m_loggingIn and m_request are cleared before Abort so that LoginCallback skips any
            // late or aborted result.
            m_loggingIn = false;
            m_request = null;
            ((HttpWebRequest)state).Abort();
            if (!m_autoLogin) {
                m_feedback = "Login Failed^Connection Timed Out";
            }
            m_saveRequired = true;

        }
    }
    /// <summary>
    /// Stores the new credentials locally, then sends them the same way login does, adding the
    /// escaped e-mail and a fixed platform value. RegisterCallback handles the reply, and
    /// RegisterTimedout fires after 20 seconds without one.
    /// </summary>
    public void register( string username, string password,string email){

        m_OverMask.SetActive(true);
        m_userName = username;
        m_password = password;
        m_emailAddress = email;
        m_registerBox.gameObject.SetActive(false);
        string url = "http://www.evravel.example/sec/register.aspx?username=" + Uri.EscapeDataString(username) + "&password=" + GetMd5Hash(Password) + "&email="+Uri.EscapeDataString(email)+"&device="+ SystemInfo.deviceUniqueIdentifier + "&platform=A";
        m_request = WebRequest.Create(url) as HttpWebRequest;
        var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
        m_request.CachePolicy = noCachePolicy;
        // Reuses m_loggingIn, so the register callback and timeout share login's late-response
        // guard.
        m_loggingIn = true;
        IAsyncResult r = m_request.BeginGetResponse(new AsyncCallback(RegisterCallback), m_request);
        ThreadPool.RegisterWaitForSingleObject(r.AsyncWaitHandle, new WaitOrTimerCallback(RegisterTimedout), m_request, 20000, true);

    }
    /// <summary>
    /// A reply of ok^session logs the user in with the new session. It sets m_haveRegistered so
    /// Update offers a token purchase, and m_hasLoggedIn so billing products are fetched. Every
    /// failure path clears the entered credentials before the save.
    /// </summary>
    private void RegisterCallback(IAsyncResult asyncResult) {
        if (m_loggingIn) {
            if (m_request != null) {
                try {

                    HttpWebResponse resp = m_request.EndGetResponse(asyncResult) as HttpWebResponse;
                    string responseContent = string.Empty;
                    if (resp != null) {
                        Encoding codeType = Encoding.GetEncoding(resp.CharacterSet);
                        using (Stream stream = resp.GetResponseStream()) {
                            using (StreamReader reader = new StreamReader(stream, codeType)) {
                                responseContent = reader.ReadToEnd();
                            }
                        }
                        resp.Close();
                    }

                    string[] resps = responseContent.Split('^');
                    // Unlike LoginCallback, a reply with a single field counts as failure, so
                    // resps[1] exists in the branches below.
                    if (resps.Length > 1) {

                        if (resps[0] == "ok") {
                            m_session_id = int.Parse(resps[1]);
                            m_lastSynced = DateTime.Now;
                            m_loggedIn = true;
                            m_haveRegistered = true;
                            // There is no '^' here because the message goes to a confirm dialog,
                            // not the title^text message box.
                            m_feedback = "Account created successfully. Do you want to buy some Tokens to spend on map tiles?";
                            m_hasLoggedIn = true;
                        } else if (resps[0] == "Fail") {
                            ClearSetup();
                            m_feedback = "Account Create Failed^" + resps[1];
                        } else {
                            ClearSetup();
                            m_feedback = "Account Create Failed^Failed to Create Account";
                        }
                    } else {
                        ClearSetup();
                        m_feedback = "Account Create Failed^Failed to Create Account";
                    }


                } catch (Exception ex) {
                    ClearSetup();
                    m_feedback = "Account Create Failed^" + ex.Message;
                    Debug.Log("network Exception in register " + ex);
                }
            }
        }
        m_saveRequired = true;
        m_loggingIn = false;
    }

    private void RegisterTimedout(object state, bool timedOut) {
        if (timedOut) {
            m_loggingIn = false;
            m_request = null;
            ((HttpWebRequest)state).Abort();
            m_saveRequired = true;
            // Unlike a login timeout, this message is always set, since registration has no silent
            // mode.
            m_feedback = "Account Create Failed^Connection Timed Out";

        }
    }
    void giveFeedback(string feedback) {
    }
    /// <summary>
    /// Wipes the account state and writes the empty values at once, without waiting for Update.
    /// </summary>
    public void logout() {
        ClearSetup();
        save();
    }
    /// <summary>
    /// Resets credentials, balance, both tile lists and login flags in memory only; callers decide
    /// whether to save. m_updateTiles makes Update rebuild the now-empty tile display.
    /// </summary>
    void ClearSetup() {
        m_password = string.Empty;
        m_userName = string.Empty;
        m_emailAddress = string.Empty;
        Balance = 0;
        m_boughtTiles.TilesString = string.Empty;
        m_tempTiles.TilesString = string.Empty;
        m_updateTiles = true;
        m_loggingIn = false;

        m_loggedIn = false;
        m_autoLogin = false;
    }


    /// <summary>
    /// Returns the MD5 digest of the UTF-8 input wrapped in fixed prefix and suffix strings, as 32
    /// lowercase hex characters. Login and register send this digest in place of the password.
    /// </summary>
    static string GetMd5Hash(string input) {

        MD5 md5Hash = MD5.Create();
        // Convert the input string to a byte array and compute the hash. 
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes("<salt-prefix>" + input + "<salt-suffix>"));

        // Create a new Stringbuilder to collect the bytes 
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data  
        // and format each one as a hexadecimal string. 
        for (int i = 0; i < data.Length; i++) {
            // "x2" gives two lowercase hex digits per byte and pads values below 16 with a zero;
            // for example 10 becomes 0a.
            sBuilder.Append(data[i].ToString("x2"));
        }
        
        // Return the hexadecimal string. 
        return sBuilder.ToString();
    }

    /// <summary>
    /// Loops on Stream.Read until length bytes fill the start of buffer, because one Read may
    /// return fewer bytes than requested.
    /// </summary>
    void ReadBuffer(Stream stream, byte[] buffer, int length)
    {
        int remaining = length;
        int start = 0;

        do
        {
            // remaining - start is the number of bytes still missing; for example, length 100 with
            // 60 already read asks for 40 at offset 60.
            int read = stream.Read(buffer, start, remaining - start);
            start += read;
        } while (start < length);
    }

    /// <summary>
    /// Shows the register box and gives it register as the callback for its confirm action.
    /// </summary>
    internal void openRegistration()
    {
        m_registerBox.gameObject.SetActive(true);
        m_registerBox.setup( new RegisterBox.RegisterYes(register));
    }

    /// <summary>
    /// Pre-fills the login box with the saved credentials; the box calls login(username, password)
    /// on confirm.
    /// </summary>
    internal void openLogin()
    {
        m_loginBox.gameObject.SetActive(true);
        m_loginBox.setup(UserName,Password,new LoginBox.LoginYes(login));
    }

    /// <summary>
    /// Expects "title^text": the part before the first '^' becomes the title and the next part the
    /// body, as in "Login Failed^Connection Timed Out". The box is attached to the object named
    /// Canvas.
    /// </summary>
    private void createMsgBoxDialog(string message)
    {
        string[] titleAndText = message.Split('^');
        GameObject box = Instantiate(m_msgBoxTemplate);
        MsgBox mb = box.GetComponent<MsgBox>();
        mb.setup(GameObject.Find("Canvas"), titleAndText[0], titleAndText[1]);
    }

    /// <summary>
    /// POSTs the user name, session id and pending tile rects as one '^'-joined plain-text body,
    /// such as user^42 followed by the rects text. The body is written synchronously before the
    /// asynchronous wait for the response starts. BuyTilesCallback handles the reply.
    /// </summary>
    internal void submitTrolley()
    {
        m_registerBox.gameObject.SetActive(false);
        string url = "http://www.evravel.example/sec/BuyTiles.aspx";
        m_request = WebRequest.Create(url) as HttpWebRequest;
        m_request.Method = "POST";
        string rects = m_tempTiles.TilesString;
        string str =
        m_userName + '^' +
        m_session_id + '^' +
        rects;

        byte[] somebytes = Encoding.UTF8.GetBytes(str);
        m_request.ContentType = "text/plain";
        // ContentLength is the UTF-8 byte count, which can exceed the character count for
        // non-ASCII names.
        m_request.ContentLength = somebytes.Length;

        var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
        m_request.CachePolicy = noCachePolicy;
        Stream newStream = m_request.GetRequestStream();
        newStream.Write(somebytes, 0, somebytes.Length);
        newStream.Close();

        IAsyncResult r = m_request.BeginGetResponse(new AsyncCallback(BuyTilesCallback), m_request);
        ThreadPool.RegisterWaitForSingleObject(r.AsyncWaitHandle, new WaitOrTimerCallback(BuyTilesTimeout), m_request, 20000, true);

    }

    /// <summary>
    /// Sets a timeout message after 20 seconds without a response; the request itself is left
    /// running.
    /// </summary>
    private void BuyTilesTimeout(object state, bool timedOut) {
        if (timedOut) {
            m_feedback = "Buy Tiles Failed^Connection Timed Out";
        }
    }

    /// <summary>
    /// Expects ok^balance^bought tiles. On success the pending tiles are emptied, the bought list
    /// is replaced from the server and the display is rebuilt on the next Update. Failures leave
    /// the pending tiles in place. Unlike login, this callback has no m_loggingIn guard.
    /// </summary>
    private void BuyTilesCallback(IAsyncResult asyncResult) {
        if (m_request != null)
        {
            try
            {

                HttpWebResponse resp = m_request.EndGetResponse(asyncResult) as HttpWebResponse;
                string responseContent = string.Empty;
                if (resp != null)
                {
                    Encoding codeType = Encoding.GetEncoding(resp.CharacterSet);
                    using (Stream stream = resp.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, codeType))
                        {
                            responseContent = reader.ReadToEnd();
                        }
                    }
                    resp.Close();
                }

                string[] resps = responseContent.Split('^');
                if (resps.Length > 1)
                {

                    if (resps[0] == "ok")
                    {
                        m_balance = int.Parse(resps[1]);

                        m_lastSynced = DateTime.Now;
                        downloadTileSuccess = true;
                        m_tempTiles.TilesString = string.Empty;
                        m_boughtTiles.TilesString = resps[2];

                        m_updateTiles = true;
                    }
                    else if (resps[0] == "Fail")
                    {
                        m_feedback = "Tiles Purchase Failed^" + resps[1];
                    }
                    else
                    {
                        m_feedback = "Tiles Purchase Failed^Unknown Error";
                    }
                }
                else {
                        m_feedback = "Tiles Purchase Failed^Unknown Error";
                }
            }
            catch (Exception ex) {
                m_feedback = "Tiles Purchase Failed^"+ ex.Message;
            }
            
        }
        m_saveRequired = true;

    }

    

    /// <summary>
    /// Adds a pending rect at the given tile position, w by h in size, with pointer handlers, and
    /// returns what AddRect returns.
    /// </summary>
    internal int AddTempTileRect(Vector2 nearestTile, int w, int h,
        Action<BaseEventData> onRectPointerDown, Action<BaseEventData> onRectPointerDrag, Action<BaseEventData> onRectPointerUp)
    {
        return m_tempTiles.AddRect(m_tilesRoot, m_tileTemplate, nearestTile.x, nearestTile.y, w, h, onRectPointerDown, onRectPointerDrag, onRectPointerUp);
    }



    /// <summary>
    /// Sends a store purchase to the server. Premium purchases go to the verify endpoint with only
    /// the purchase data and signature. Token purchases go to the token endpoint with the user,
    /// session, purchase data, bought flag and signature, all joined with '^'. A null purchaseData
    /// means the data and signature are taken from the purchase object.
    /// </summary>
    internal void boughtTokens(GooglePurchase purchase, bool bought,bool buyPremium,string purchaseData,string signature)
    {
        m_OverMask.SetActive(true);
        if (purchaseData == null)
        {
            purchaseData = purchase.originalJson;
            signature = purchase.signature;
        }
        m_registerBox.gameObject.SetActive(false);
        string url = "";
        if (buyPremium)
        {
            url = "http://www.evravel.example/sec/VerifyPurchase.aspx";
        }
        else
        {
            url = "http://www.evravel.example/sec/BuyTokens.aspx";
        }
        HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
        request.Method = "POST";
        string str = string.Empty;
        if (buyPremium)
        {
            str = purchaseData + '^' +
        signature;
        }
        else
        {
            // The bool is appended as True or False, giving a body such as user^42 followed by the
            // data, True and the signature.
            str = m_userName + '^' +
            m_session_id + '^' +
            purchaseData + '^' +
            bought + '^' +
            signature;
        }

        byte[] somebytes = Encoding.UTF8.GetBytes(str);
        request.ContentType = "text/plain";
        request.ContentLength = somebytes.Length;

        var noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
        request.CachePolicy = noCachePolicy;
        Stream newStream = request.GetRequestStream();
        newStream.Write(somebytes, 0, somebytes.Length);
        newStream.Close();

        // Bundling the purchase with its own request lets the callbacks and timeout find the
        // product for this reply without touching m_request.
        BillingRequest br = new BillingRequest(purchase, request);


        IAsyncResult r;
        if (buyPremium)
        {
             r = request.BeginGetResponse(new AsyncCallback(BuyPremiumCallback), br);
        }
        else
        {
             r = request.BeginGetResponse(new AsyncCallback(BuyTokensCallback), br);
        }
        // One timeout handler serves both premium and token requests.
        ThreadPool.RegisterWaitForSingleObject(r.AsyncWaitHandle, new WaitOrTimerCallback(BuyTokensTimeout), br, 20000, true);
    }

    /// <summary>
    /// Builds the failure message from the product's store title, shortened by getShortName.
    /// </summary>
    private void BuyTokensTimeout(object state, bool timedOut) {
        if (timedOut) {
            BillingRequest req = (BillingRequest)state;
            m_feedback = "Buy <color=#ffff80ff>" + getShortName(m_controller.m_purchaseHandler.getProduct(req.purchase.productId).title) + "</color> Failed^Connection Timed Out";
        }
    }

    /// <summary>
    /// The split uses RemoveEmptyEntries, so empty fields such as those in "ok^^" are dropped
    /// before the length check. On ok^balance, the message shows the product and
    /// calcTilesBalance(false), and the product is queued for consumption. A Fail reply also queues
    /// consumption, while an unrecognised reply does not.
    /// </summary>
    private void BuyTokensCallback(IAsyncResult asyncResult) {
        BillingRequest br = (BillingRequest)asyncResult.AsyncState;
        HttpWebRequest request = br.request;
        GooglePurchase purchase = br.purchase;
        GoogleSkuInfo sku = m_controller.m_purchaseHandler.getProduct(purchase.productId);
        Debug.Log("buy callback "+sku.productId);
        if (request != null)
        {
            try
            {

                HttpWebResponse resp = request.EndGetResponse(asyncResult) as HttpWebResponse;
                string responseContent = string.Empty;
                if (resp != null)
                {
                    Encoding codeType = Encoding.GetEncoding(resp.CharacterSet);
                    using (Stream stream = resp.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, codeType))
                        {
                            responseContent = reader.ReadToEnd();
                        }
                    }
                    resp.Close();
                }

                string[] resps = responseContent.Split(new char[]{'^'},StringSplitOptions.RemoveEmptyEntries);
                if (resps.Length > 1)
                {

                    if (resps[0] == "ok")
                    {
                        m_balance = int.Parse(resps[1]);

                        m_lastSynced = DateTime.Now;


                        m_haveBoughtTokens = true;
                        m_feedback = "Successfully bought <color=#ffff80ff>" + getShortName(sku.title) + 
                            "</color>.\n Balance is now "+calcTilesBalance(false)+".\n Do you want to buy some map tiles now?";

                        m_controller.m_purchaseHandler.enqueueConsumption(sku.productId);
                    }
                    else if (resps[0] == "Fail")
                    {
                        m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color> Failed^" + resps[1];
                        
                        m_controller.m_purchaseHandler.enqueueConsumption(sku.productId);
                    }
                    else
                    {
                        m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color>^Unknown Error";
                    }
                }
                else
                {
                    m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color>^Unknown Error";
                }
            }
            catch (Exception ex)
            {
                m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color> Failed ^" + ex.Message;
                Debug.LogError("error in buy " + ex.Message+" "+ex.StackTrace);
            }

        }
        m_saveRequired = true;
    }

    /// <summary>
    /// Success needs both "ok" and the exact text "Premium Activated" in the second field. Update
    /// then marks the data store as premium and offers to quit. A Fail reply queues the product for
    /// consumption; success does not.
    /// </summary>
    void BuyPremiumCallback(IAsyncResult asyncResult)
    {
        Debug.Log("buy premium callback");
        BillingRequest br = (BillingRequest)asyncResult.AsyncState;
        HttpWebRequest request = br.request;
        GooglePurchase purchase = br.purchase;
        GoogleSkuInfo sku = m_controller.m_purchaseHandler.getProduct(purchase.productId);

        Debug.Log("buy premium callback " + sku.ToString());
        if (request != null)
        {
            try
            {

                HttpWebResponse resp = request.EndGetResponse(asyncResult) as HttpWebResponse;
                string responseContent = string.Empty;
                if (resp != null)
                {
                    Encoding codeType = Encoding.GetEncoding(resp.CharacterSet);
                    using (Stream stream = resp.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, codeType))
                        {
                            responseContent = reader.ReadToEnd();
                        }
                    }
                    resp.Close();
                }

                string[] resps = responseContent.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                if (resps.Length > 1)
                {

                    if (resps[0] == "ok" && resps[1] == "Premium Activated")
                    {
                        m_lastSynced = DateTime.Now;


                        m_haveBoughtPremium = true;
                        m_feedback = "Successfully upgraded to premium, restart the app to enjoy new features";
                    }
                    else if (resps[0] == "Fail")
                    {
                        m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color> Failed^" + resps[1];
                        m_controller.m_purchaseHandler.enqueueConsumption(sku.productId);
                    }
                    else
                    {
                        m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color>^Unknown Error";
                    }
                }
                else
                {
                    m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color>^Unknown Error";
                }
            }
            catch (Exception ex)
            {
                m_feedback = "Buy <color=#ffff80ff>" + getShortName(sku.title) + "</color> Failed ^" + ex.Message;
                Debug.LogError("error in verify purchase " + ex.Message + " " + ex.StackTrace);
            }

        }
        m_saveRequired = true;
    }

    /// <summary>
    /// Subtracts the area of the tile rects from Balance, counting pending tiles as well when
    /// boughtOnly is false. All rects go into one RectArea.findarea call, which decides how
    /// overlaps count. For example, a balance of 500 with rects covering 120 gives 380.
    /// </summary>
    public int calcTilesBalance(bool boughtOnly) {
        int tilesBalance = Balance;
        List<Rect> rects = new List<Rect>();
        if (!boughtOnly) {
            rects.AddRange(TempTiles.Rects);
        }
        rects.AddRange(BoughtTiles.Rects);
        tilesBalance -= RectArea.findarea(rects);
        return tilesBalance;
    }

    /// <summary>
    /// Cuts the name one character before the first '(' to drop the space; for example "Tokens
    /// (App)" gives "Tokens". Names without '(' are returned unchanged.
    /// </summary>
    public static string getShortName(string productName) {
        if (productName.IndexOf('(')>=0)
        {
            return productName.Substring(0, productName.IndexOf('(')-1);
        } else
        {
            return productName;
        }
    }

}

/// <summary>
/// Pairs a purchase with its HTTP request; it is passed as the async state so the callbacks can
/// recover both.
/// </summary>
public class BillingRequest {
    public GooglePurchase purchase;
    public HttpWebRequest request;
    public BillingRequest(GooglePurchase purchDetails, HttpWebRequest req) {
        this.purchase = purchDetails;
        this.request = req;
    }
}
