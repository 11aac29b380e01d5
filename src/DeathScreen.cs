/*
 * After a death, offers retry, level select or the main menu, and always starts without any
 * remembered focus.
 */
using UnityEngine.UI;
namespace EldaVel
{
public sealed class DeathScreen:MenuScreen
{
 public Button retry,levels,mainMenu;
 public override bool RememberSelection=>false;
 public void Show()
 {
  Bind(retry,Session.Retry);Bind(levels,()=>Menu.LevelSelect());Bind(mainMenu,Session.ToMenu);
  Open();Focus();
 }
}
}
