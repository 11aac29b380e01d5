/*
 * A two-button prompt in which both the cancel button and the menu's back action run reject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EldaVel
{

public sealed class ConfirmationScreen : MenuScreen
{
 public Button cancel;
 public Button confirm;
 public override bool RememberSelection=>false;
 public void Show(System.Action accept,System.Action reject)
 {
  Bind(cancel,reject);Bind(confirm,accept);Open(reject);Focus();
 }
}
}
