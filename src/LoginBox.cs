/*
 * Login dialog: setup prefills both fields and stores the callback. Yes calls the callback only
 * when both username and password are non-empty, and otherwise does nothing. No only deactivates
 * the box, which leaves it in place for a later setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class LoginBox : MonoBehaviour
{
   public delegate void LoginYes(String username, String password);
   private LoginYes m_loginYesDelegate;
   public InputField m_userName;
   public InputField m_password;

   // Use this for initialization
   void Start()
   {
   }

   public void setup(string username, string password, LoginYes loginYesDelegate)
   {
      m_userName.text = username;
      m_password.text = password;
      m_loginYesDelegate = loginYesDelegate;
   }
	
	// Update is called once per frame
	void Update ()
   {
   }

   public void btnYesClicked()
   {
      if ((m_userName.text.Length > 0) && (m_password.text.Length > 0))
      {
         m_loginYesDelegate(m_userName.text, m_password.text);
      }
   }

   public void btnNoClicked()
   {
      this.gameObject.SetActive(false);
   }
}
