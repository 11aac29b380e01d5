/*
 * Switches between menu screens. It finds or creates the UI view, keeps one active screen, and
 * turns the UI Cancel action into the current screen's Back. Update restores focus whenever the
 * selection is lost, except during a rebind. The other methods open specific screens based on the
 * session's level and attempt state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
namespace EldaVel
{
public sealed class GameMenu:MonoBehaviour
{
 [SerializeField]private GameUI view;GameSession session;
 public GameUI View=>view;public MenuScreen CurrentScreen{get;private set;}public int CancelDropdownFrame{get;private set;}=-1;public bool ControllerMissing{get;private set;}
 private void Start()
 {
  // The view is looked up first in the serialized field, then among children including inactive
  // ones, and otherwise created from the Resources prefab.
  session=GameSession.Instance;if(!view)view=GetComponentInChildren<GameUI>(true);if(!view)view=Instantiate(Resources.Load<GameUI>("EldaVelUI"),transform);view.Initialize(this);
  session.Input.UI.FindAction("Cancel",false).performed+=Cancel;
  if(session.Level.menuOnly)Main();else Hide();
 }
 public static string TimerText(double clock)
 {
  // A monospaced face keeps digit positions perfectly stable across all label widths.
  return "<mspace=12>"+(clock==0?"00:00.000":SaveStore.TimeText(clock))+"</mspace>";
 }
 public void ShowScreen(MenuScreen screen)
 {
  // The outgoing screen saves its focus before it is deactivated, so it can restore that focus
  // when shown again.
  if(CurrentScreen&&CurrentScreen!=screen){CurrentScreen.RememberFocus();CurrentScreen.gameObject.SetActive(false);}
  CurrentScreen=screen;screen.gameObject.SetActive(true);
 }
 public void Hide()
 {
  if(CurrentScreen){CurrentScreen.RememberFocus();CurrentScreen.gameObject.SetActive(false);}
  CurrentScreen=null;if(EventSystem.current)EventSystem.current.SetSelectedGameObject(null);
 }
 private void Update()
 {
  if(!CurrentScreen||!view||view.bindings.Operation!=null||!EventSystem.current)return;
  GameObject selected=EventSystem.current.currentSelectedGameObject;
  if(!selected||!selected.activeInHierarchy)CurrentScreen.Focus();
 }
 private void Cancel(InputAction.CallbackContext context)
 {
  if(session.GetComponent<InputManager>().MenuInputBlocked)return;
  // While a rebind is running, Cancel only cancels the capture and does not navigate back.
  if(view.bindings.Operation!=null){view.bindings.Operation.Cancel();return;}
  if(view.video.resolution.IsExpanded)
  {
   view.video.resolution.Hide();
   // Records the frame so the same Cancel press that closed the dropdown does not also trigger
   // Back.
   CancelDropdownFrame=Time.frameCount;
   return;
  }
  // Skips Back on a frame where Pause was also performed.
  if(CancelDropdownFrame==Time.frameCount||session.Input.Pause.WasPerformedThisFrame())return;
  CurrentScreen?.Back?.Invoke();
 }
 /// <summary>
 /// On a playable level, going to the main menu leaves the level through the session instead of
 /// showing the main screen.
 /// </summary>
 public void Main(){if(!GameSession.Instance.Level.menuOnly){GameSession.Instance.ToMenu();return;}view.main.Show();}
 public void Pause(){if(view)view.pause.Show();}
 public void Death(){if(view)view.death.Show();}
 public void Finish(bool secret){if(view)view.result.Show(secret);}
 /// <summary>
 /// Worlds hold four campaign levels each, clamped to 0..4: campaign index 9 opens world 2, and a
 /// menu-only level opens world 0.
 /// </summary>
 public void LevelSelect(int world=-1){view.levels.Show(world>=0?world:session.Level.menuOnly?0:Mathf.Clamp(session.Level.campaignIndex/4,0,4));}
 public void LevelOptions(int index){view.levelOptions.Show(index);}
 public void Settings(System.Action returnTo)
 {
  view.settings.Show(returnTo);
 }
 public void ControllerConnection(bool connected)
 {
  ControllerMissing=!connected;
  if(view&&CurrentScreen==view.pause)view.pause.ConnectionChanged(connected);
 }
 public void BackFromLevels()
 {
  GameSession session=GameSession.Instance;
  if(session.Level.menuOnly){Main();return;}
  if(session.State==GameSession.AttemptState.Paused){Pause();return;}
  if(session.State==GameSession.AttemptState.Dead){Death();return;}
  // Both Completed and Secret open the result screen, with true passed only for Secret.
  if(session.State==GameSession.AttemptState.Completed||session.State==GameSession.AttemptState.Secret){Finish(session.State==GameSession.AttemptState.Secret);return;}
  Main();
 }
 /// <summary>
 /// Unsubscribes from Cancel, guarding against the session or its input being gone.
 /// </summary>
 private void OnDestroy(){if(session!=null&&session.Input!=null)session.Input.UI.FindAction("Cancel",false).performed-=Cancel;}
}
}
