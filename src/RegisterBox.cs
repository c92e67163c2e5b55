/*
 * A registration dialog: setup stores the callback that btnYesClicked passes the three field texts
 * to, and btnNoClicked only hides the box.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class RegisterBox : MonoBehaviour
{
   public delegate void RegisterYes(String username, String password, String email);
   private RegisterYes m_registerYesDelegate;
   public InputField m_userName;
   public InputField m_password;
   public InputField m_email;

   public void setup(RegisterYes registerYesDelegate)
   {
      m_registerYesDelegate = registerYesDelegate;
   }

   public void btnYesClicked()
   {
      // The delegate fires only when all three fields are non-empty; otherwise the box stays open.
      if ((m_userName.text.Length > 0) && (m_password.text.Length > 0) && (m_email.text.Length > 0))
      {
         m_registerYesDelegate(m_userName.text, m_password.text, m_email.text);
      }
   }

   /// <summary>
   /// Hiding leaves the typed text in the fields, so it is still there when the box is shown again.
   /// </summary>
   public void btnNoClicked()
   {
      this.gameObject.SetActive(false);
   }
}
