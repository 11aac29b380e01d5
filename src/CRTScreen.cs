/*
 * Edits the CRT filter settings with one toggle and four sliders. Any change saves all five
 * current values together through SetCRT. Show reloads the stored preferences without triggering
 * saves.
 */
using UnityEngine.UI;
namespace EldaVel
{
public sealed class CRTScreen:MenuScreen
{
 public Toggle enabledToggle;public Slider scanlines,curvature,softness,vignette;public Button back,restoreDefaults;
 public void Show(System.Action returnTo)
 {
  var preferences=Session.Settings.Preferences;
  // Listeners are removed before values are set without notify, so loading the stored values does
  // not save them back.
  enabledToggle.onValueChanged.RemoveAllListeners();enabledToggle.SetIsOnWithoutNotify(preferences.crtEnabled);
  Configure(scanlines,preferences.crtScanlines,.5f);Configure(curvature,preferences.crtCurvature,.15f);Configure(softness,preferences.crtSoftness,1f);Configure(vignette,preferences.crtVignette,.6f);
  enabledToggle.onValueChanged.AddListener(_=>Save());Bind(restoreDefaults,()=>{var defaults=new Preferences();Session.Settings.SetCRT(enabledToggle.isOn,defaults.crtScanlines,defaults.crtCurvature,defaults.crtSoftness,defaults.crtVignette);Show(returnTo);},"RESTORE DEFAULTS");Bind(back,returnTo);Open(returnTo);Focus();
  // Navigation is a struct, so each copy is changed and assigned back to link the back and restore
  // buttons side by side.
  Navigation leftNavigation=back.navigation;leftNavigation.selectOnRight=restoreDefaults;back.navigation=leftNavigation;Navigation rightNavigation=restoreDefaults.navigation;rightNavigation.selectOnLeft=back;restoreDefaults.navigation=rightNavigation;
 }
 private void Configure(Slider slider,float value,float maximum)
 {
  // The range is set before the value, so a stored value is clamped to 0..maximum.
  slider.onValueChanged.RemoveAllListeners();slider.minValue=0;slider.maxValue=maximum;slider.SetValueWithoutNotify(value);slider.onValueChanged.AddListener(_=>Save());
 }
 private void Save()=>Session.Settings.SetCRT(enabledToggle.isOn,scanlines.value,curvature.value,softness.value,vignette.value);
}
}
