/*
 * Looks up button sprites for binding paths, using per-entry Xbox and PlayStation art.
 */
using System;
using UnityEngine;
namespace EldaVel
{
public sealed class ControlIconSet:ScriptableObject
{
 [Serializable]public struct Entry{public string control;public Sprite xbox,playstation;}
 public Entry[]entries;
 public Sprite Find(string path,bool playstation)
 {
  if(string.IsNullOrEmpty(path))return null;
  int separator=path.IndexOf('>');
  // "<Gamepad>/buttonSouth" becomes "pad/buttonSouth", and any path whose device part contains
  // Keyboard gets the "key/" prefix instead.
  if(separator>=0)path=(path.Substring(0,separator+1).Contains("Keyboard")?"key/":"pad/")+path.Substring(separator+2);
  // On PlayStation, pad button entries always use their PlayStation sprite; other entries use it
  // only when one is set and otherwise fall back to Xbox.
  foreach(Entry entry in entries)if(string.Equals(entry.control,path,StringComparison.OrdinalIgnoreCase))return playstation&&entry.control.StartsWith("pad/button")?entry.playstation:(playstation&&entry.playstation?entry.playstation:entry.xbox);
  return null;
 }
}
}
