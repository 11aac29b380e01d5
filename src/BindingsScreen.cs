/*
 * Shows a scrollable grid of gameplay binding cells and lets the player rebind one at a time
 * through the Input System's interactive rebinding. Show wires every cell and the reset and back
 * buttons, then rebuilds the icons and explicit navigation while keeping the scroll position.
 * Rebind blocks gameplay and menu navigation during the capture. On completion it checks for
 * conflicts, saves or reverts, and reopens the screen through Show with a message. Update turns
 * navigation back on only after a short delay, and swaps icon styles when the gamepad family
 * changes.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
namespace EldaVel
{
public sealed class BindingsScreen:MenuScreen
{
 public Button[] bindings;public Button more;public Button device;public Button reset;public Button back;public ScrollRect scroll;public BindingCell[] cells;public ControlIconSet icons;public TextMeshProUGUI scrollHint;
 public InputActionRebindingExtensions.RebindingOperation Operation{get;private set;}
 /// <summary>
 /// True when the active gamepad's layout name contains "dual" or "playstation", ignoring case;
 /// with no active gamepad it is false.
 /// </summary>
 private bool PlayStation=>GameInput.ActiveGamepad!=null&&(GameInput.ActiveGamepad.layout.ToLowerInvariant().Contains("dual")||GameInput.ActiveGamepad.layout.ToLowerInvariant().Contains("playstation"));
 /// <summary>
 /// restoringView stops Reveal from shifting the content while Show reselects a cell. hasOpened
 /// makes the first Show start at the top and later calls keep the current scroll.
 /// </summary>
 private bool restoringView;private bool hasOpened;
 public void Show(System.Action parent,int page=0,bool controller=false,string message=null,bool directReturn=false){
  // A normalized value of 1 is the top of a ScrollRect.
  float verticalPosition=hasOpened?scroll.verticalNormalizedPosition:1;
  heading.text="CONTROLS";
  // For two unscaled seconds, Describe leaves this message in place instead of replacing it with
  // hover text.
  if(message!=null)noticeUntil=Time.unscaledTime+2;
  subtitle.text=message??"Select an icon to change it. Menu controls stay fixed.";
  List<Selectable>selectables=new List<Selectable>();
  // Each cell rebinds its own action and binding index. When the rebind finishes, it reopens this
  // screen with the result message and the same parent and directReturn.
  foreach(BindingCell cell in cells){cell.screen=this;InputAction action=Session.Input.Gameplay.FindAction(cell.actionName,false);int index=cell.bindingIndex;Bind(cell.button,()=>{selectedCell=cell;Rebind(action,index,notice=>Show(parent,0,false,notice,directReturn));});cell.button.interactable=true;selectables.Add(cell.button);}
  // Only bindings whose default path starts with the chosen device prefix lose their overrides, so
  // the other device keeps its custom controls. Confirming saves and reopens with a notice;
  // declining reopens with no message.
  void ResetDevice(bool pad){ConfirmationScreen chooser=Menu.View.resetBindings;chooser.heading.text=pad?"RESET CONTROLLER?":"RESET KEYBOARD?";chooser.subtitle.text="Restore this device's gameplay controls?\nThe other device stays unchanged.";chooser.Show(()=>{foreach(InputAction bound in Session.Input.Gameplay.actions)for(int i=0;i<bound.bindings.Count;i++)if(bound.bindings[i].path.StartsWith(pad?"<Gamepad>":"<Keyboard>"))bound.RemoveBindingOverride(i);Session.Settings.SaveBindings();Show(parent,0,false,"Default controls restored for this device.",directReturn);},()=>Show(parent,0,false,null,directReturn));}
  Bind(reset,()=>ResetDevice(false),"RESET KEYS");
  Bind(device,()=>ResetDevice(true),"RESET PAD");
  // navigationOrder is every cell followed by reset, device and back, and Rebind disables exactly
  // this set.
  System.Action close=directReturn?parent:()=>Menu.Settings(parent);Bind(back,close,"BACK");selectables.AddRange(new[]{reset,device,back});navigationOrder=selectables.ToArray();foreach(Selectable selectable in navigationOrder)selectable.interactable=true;
  // The input module's original setting is captured only once, on the first Show, so repeated
  // Shows cannot overwrite it; OnDisable puts it back.
  if(!ownsPointerSelection){savedDeselectOnBackgroundClick=Menu.View.inputModule.deselectOnBackgroundClick;ownsPointerSelection=true;}Menu.View.inputModule.deselectOnBackgroundClick=false;
  // Layout is forced current before the saved scroll value is applied, and inertia is stopped so
  // it holds. The finally block clears restoringView even if a step throws.
  restoringView=true;try{RefreshIcons();Open(close);Focus();if(selectedCell)EventSystem.current?.SetSelectedGameObject(selectedCell.gameObject);Canvas.ForceUpdateCanvases();scroll.StopMovement();scroll.verticalNormalizedPosition=verticalPosition;ConfigureNavigation();}finally{restoringView=false;}hasOpened=true;
  // Removing the listener before adding it keeps repeated Show calls from stacking duplicate
  // handlers.
  scroll.onValueChanged.RemoveListener(UpdateScrollHint);scroll.onValueChanged.AddListener(UpdateScrollHint);UpdateScrollHint(Vector2.zero);
 }
 private void RefreshIcons(){
  lastPlayStation=PlayStation;
  // A cell shows either its sprite or fallback text, never both. On PlayStation pads the
  // face-button names become CROSS, CIRCLE, SQUARE and TRIANGLE.
  foreach(BindingCell cell in cells){InputAction action=Session.Input.Gameplay.FindAction(cell.actionName,false);string path=action.bindings[cell.bindingIndex].effectivePath;cell.icon.sprite=icons.Find(path,lastPlayStation);cell.icon.enabled=cell.icon.sprite;string text=action.GetBindingDisplayString(cell.bindingIndex).ToUpperInvariant();if(lastPlayStation){if(path.EndsWith("/buttonSouth"))text="CROSS";if(path.EndsWith("/buttonEast"))text="CIRCLE";if(path.EndsWith("/buttonWest"))text="SQUARE";if(path.EndsWith("/buttonNorth"))text="TRIANGLE";}cell.fallback.text=cell.icon.sprite?"":text;}
 }
 /// <summary>
 /// "Restart" shows as RETRY and "Peek" as CAMERA LOOK; any other name is just upper-cased, so
 /// "Jump" becomes JUMP.
 /// </summary>
 private static string ActionLabel(string action)=>action=="Restart"?"RETRY":action=="Peek"?"CAMERA LOOK":action.ToUpperInvariant();
 public void Describe(BindingCell cell)
 {
  // Hover text is not shown while a rebind is running or while a notice is still within its two
  // seconds.
  if(Operation!=null||Time.unscaledTime<noticeUntil)return;
  InputAction action=Session.Input.Gameplay.FindAction(cell.actionName,false);InputBinding binding=action.bindings[cell.bindingIndex];
  subtitle.text=ActionLabel(cell.actionName)+(binding.isPartOfComposite?" "+binding.name.ToUpperInvariant():"")+" / "+action.GetBindingDisplayString(cell.bindingIndex).ToUpperInvariant()+" / SELECT TO CHANGE";
 }
 /// <summary>
 /// GetWorldCorners gives the bottom edge in corners[0] and the top edge in corners[1]. If the top
 /// edge sits 20 above the viewport's yMax, the content moves down by 20; if the bottom edge is
 /// below yMin, the content moves up.
 /// </summary>
 public void Reveal(BindingCell cell){if(restoringView)return;selectedCell=cell;Canvas.ForceUpdateCanvases();Vector3[]corners=new Vector3[4];((RectTransform)cell.transform).GetWorldCorners(corners);float top=scroll.viewport.InverseTransformPoint(corners[0]).y;float bottom=scroll.viewport.InverseTransformPoint(corners[1]).y;float shift=bottom>scroll.viewport.rect.yMax?scroll.viewport.rect.yMax-bottom:top<scroll.viewport.rect.yMin?scroll.viewport.rect.yMin-top:0;scroll.content.anchoredPosition+=Vector2.up*shift;scroll.StopMovement();}
 private void UpdateScrollHint(Vector2 _)
 {
  if(!scrollHint)return;
  float position=scroll.verticalNormalizedPosition;
  // Near the top (above .98) the hint says scroll down, near the bottom (below .02) it says scroll
  // up, and in between it says both.
  scrollHint.text=position>.98f?"SCROLL DOWN FOR MORE":position<.02f?"SCROLL UP FOR MORE":"SCROLL UP / DOWN FOR MORE";
 }
 private void ConfigureNavigation()
 {
  foreach(BindingCell cell in cells)
  {
   // Only candidates more than .01 ahead in the direction count. Sideways distance weighs four
   // times as much, so a cell 100 ahead and 10 aside scores 140 and beats one 50 ahead and 30
   // aside, which scores 170.
   Selectable Find(Vector2 direction)
   {
    BindingCell best=null;float score=float.MaxValue;
    foreach(BindingCell candidate in cells)
    {
     if(candidate==cell)continue;
     Vector2 offset=candidate.transform.position-cell.transform.position;float along=Vector2.Dot(offset,direction);if(along<=.01f)continue;
     float across=Mathf.Abs(Vector2.Dot(offset,new Vector2(-direction.y,direction.x)));float value=along+across*4;
     if(value<score){score=value;best=candidate;}
    }
    return best?best.button:null;
   }
   // Pressing down with no cell below moves to the back button.
   cell.button.navigation=new Navigation{mode=Navigation.Mode.Explicit,selectOnUp=Find(Vector2.up),selectOnDown=Find(Vector2.down)??back,selectOnLeft=Find(Vector2.left),selectOnRight=Find(Vector2.right)};
  }
  // The bottom row runs back, reset, device from left to right, and pressing up from any of them
  // goes to the last cell.
  Button[]low={back,reset,device};for(int i=0;i<low.Length;++i)low[i].navigation=new Navigation{mode=Navigation.Mode.Explicit,selectOnUp=cells[cells.Length-1].button,selectOnLeft=i>0?low[i-1]:null,selectOnRight=i+1<low.Length?low[i+1]:null};
 }
 private void OnDisable(){if(!ownsPointerSelection)return;Menu.View.inputModule.deselectOnBackgroundClick=savedDeselectOnBackgroundClick;ownsPointerSelection=false;}
 private BindingCell selectedCell;private bool savedDeselectOnBackgroundClick;private bool ownsPointerSelection;
 /// <summary>
 /// Gameplay and menu Navigate/Submit are disabled so the pressed control does nothing else. Mouse
 /// and gamepad buttonEast are excluded, and Escape cancels. The earlier override is kept so a
 /// conflict can restore it, or remove the override if there was none. Candidates must come from
 /// the same device type as the binding's default path.
 /// </summary>
 public void Rebind(InputAction action,int index,System.Action<string> done){Session.Input.Gameplay.Disable();Session.Input.UI.FindAction("Navigate",false).Disable();Session.Input.UI.FindAction("Submit",false).Disable();foreach(Selectable selectable in navigationOrder)selectable.interactable=false;string actionLabel=ActionLabel(action.name)+(action.bindings[index].isPartOfComposite?" "+action.bindings[index].name:"");subtitle.text="CHANGING "+actionLabel.ToUpperInvariant()+"\nPress a new control. Esc / controller Back cancels.";string oldPath=action.bindings[index].overridePath;Operation=action.PerformInteractiveRebinding(index).WithCancelingThrough("<Keyboard>/escape").WithControlsExcluding("<Mouse>").WithControlsExcluding("<Gamepad>/buttonEast").OnCancel(operation=>Finish(operation,"Change cancelled. Your previous control is unchanged.")).OnComplete(operation=>{string conflict=MenuRules.BindingConflict(Session.Input.Gameplay,action,index,action.bindings[index].effectivePath);if(conflict!=null){if(oldPath==null)action.RemoveBindingOverride(index);else action.ApplyBindingOverride(index,oldPath);Finish(operation,"Already used by "+conflict.ToUpperInvariant()+".\nChoose another control; nothing was changed.");}else{Session.Settings.SaveBindings();Finish(operation,"Control updated and saved.");}});Operation.WithControlsHavingToMatchPath(action.bindings[index].path.StartsWith("<Keyboard>")?"<Keyboard>":"<Gamepad>");Operation.Start();
  // Input is restored two frames later, not right away, so the press that ended the capture is not
  // read as a menu action. done then reopens the screen.
  void Finish(InputActionRebindingExtensions.RebindingOperation operation,string message){operation.Dispose();Operation=null;restoreInputFrame=Time.frameCount+2;Session.Input.Clear();done(message);}
 }
 /// <summary>
 /// -1 means no input restore is pending.
 /// </summary>
 private int restoreInputFrame=-1;
 private bool lastPlayStation;private float noticeUntil;
 /// <summary>
 /// Navigate and Submit come back only once the target frame is reached and no Submit or Cancel
 /// button is still held.
 /// </summary>
 private void Update(){if(cells!=null&&PlayStation!=lastPlayStation)RefreshIcons();if(restoreInputFrame<0||Time.frameCount<restoreInputFrame)return;foreach(string name in new[]{"Submit","Cancel"})foreach(InputControl control in Session.Input.UI.FindAction(name,false).controls)if(control is ButtonControl button&&button.isPressed)return;restoreInputFrame=-1;Session.Input.UI.FindAction("Navigate",false).Enable();Session.Input.UI.FindAction("Submit",false).Enable();}
 /// <summary>
 /// Disposes an unfinished rebind if the screen is destroyed mid-capture.
 /// </summary>
 private void OnDestroy(){Operation?.Dispose();}
}
}
