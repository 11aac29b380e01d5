/*
 * A short cosmetic sprite that drifts at a set velocity, fades out, then destroys itself. It
 * tracks GameManager state through StateChanged. During running gameplay it ages on the fixed
 * step; after death, completion or the secret ending it ages on unscaled frame time; in other
 * states it holds still. Initialize supplies the manager, which Subscribe needs before it can
 * attach.
 */
using UnityEngine;

namespace EldaVel
{
    [RequireComponent(typeof(SpriteRenderer))]
    /// <summary>One-shot cosmetic sprite that is destroyed after its lifetime.</summary>
    public sealed class TransientEffect:MonoBehaviour
    {
        [SerializeField]SpriteRenderer visual;
        [SerializeField]float fadeOpacity=.6f;
        private GameManager gameManager;
        private GameState state;
        private Vector2 velocity;
        private float remainingLife,totalLife;
        private bool subscribed;
        public float RemainingLife=>remainingLife;

        public void Initialize(GameManager manager,Sprite sprite,Color color,Vector2 movement,float lifetime)
        {
            gameManager=manager;
            if(!visual)visual=GetComponent<SpriteRenderer>();
            visual.sprite=sprite;visual.color=color;
            // Subscribing here covers an effect that was enabled before Initialize set the
            // manager.
            velocity=movement;remainingLife=totalLife=lifetime;Subscribe();
        }

        private void OnEnable()=>Subscribe();
        private void Subscribe()
        {
            if(subscribed||!gameManager)return;
            gameManager.StateChanged+=HandleState;subscribed=true;HandleState(gameManager.State);
        }
        private void OnDisable(){if(subscribed&&gameManager)gameManager.StateChanged-=HandleState;subscribed=false;}
        private void HandleState(GameState newState){state=newState;}
        /// <summary>
        /// Ready and Paused match neither this branch nor the one in Update, so the effect freezes
        /// in those states.
        /// </summary>
        private void FixedUpdate(){if(state==GameState.Running&&gameManager.GameplayEnabled)Advance(Time.fixedDeltaTime);}
        private void Update(){if(state==GameState.Dead||state==GameState.Completed||state==GameState.Secret)Advance(Time.unscaledDeltaTime);}
        private void Advance(float deltaTime)
        {
            remainingLife-=deltaTime;
            if(remainingLife<=0f){gameObject.SetActive(false);Destroy(gameObject);return;}
            transform.position+=(Vector3)(velocity*deltaTime);
            // Alpha falls linearly from fadeOpacity to zero whatever the initial alpha was:
            // lifetime 0.5 with 0.25 left gives 0.5 × 0.6 = 0.3. A lifetime of zero or less is
            // removed above before this division.
            var color=visual.color;color.a=remainingLife/totalLife*fadeOpacity;visual.color=color;
        }
    }
}
