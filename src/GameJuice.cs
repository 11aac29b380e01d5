/*
 * A facade that finds or adds the audio and effects managers on its own GameObject and forwards
 * feedback calls to them. Configure must run first, because the forwarding methods use the manager
 * fields without checks.
 */
using UnityEngine;

namespace EldaVel
{
    /// <summary>Owns and aggregates feedback for a running level without changing collision rules.</summary>
    public sealed class GameJuice : MonoBehaviour
    {
        public float intensity = 1f;

        [Header("Original scene settings (used only when adding missing managers)")]
        public Sprite pixel;

        public AudioLibrary audioLibrary;

        [Header("New components")]
        public AudioManager audioManager;

        public EffectsManager effectsManager;

        public void Configure(GameManager game,SaveManager saves,PlayerMotor player,LevelDefinition level)
        {
            // The scene provides these components. If an older scene lacks them, create them automatically.
            if(!audioManager){audioManager=GetComponent<AudioManager>();}
            // Lookup order is the assigned field, then a component on this object, then a newly
            // added one. Only a newly added manager receives audioLibrary from here, so an
            // existing manager keeps its own library.
            if(!audioManager){audioManager=gameObject.AddComponent<AudioManager>();audioManager.library=audioLibrary;}
            audioManager.Configure(saves,player,level);

            if(!effectsManager){effectsManager=GetComponent<EffectsManager>();}
            // Likewise, pixel and intensity are copied only into a newly added EffectsManager; an
            // EffectsManager that already exists keeps its own values.
            if(!effectsManager){effectsManager=gameObject.AddComponent<EffectsManager>();effectsManager.pixel=pixel;effectsManager.intensity=intensity;}
            effectsManager.Configure(game);
        }

        public void ApplyVolumes()=>audioManager.ApplyVolumes();
        public void PlayCue(GameSound cue,Vector2? position=null)=>audioManager.PlayCue(cue,position);
        public void Burst(Vector2 position,int count,bool death)=>effectsManager.Burst(position,count,death);
        public void Afterimage(PlayerMotor player)=>effectsManager.Afterimage(player);
        public void Clear()=>effectsManager.Clear();
    }
}
