/*
 * Plays a slash animation once. When the animation passes 20%, game time freezes for 0.2 real
 * seconds. The object destroys itself once the animation has finished.
 */
using System;
using UniRx;
using UnityEngine;

public class SlashEffect : MonoBehaviour
{
    
    private bool enableHitStop = true;

    [SerializeField]
    private Animator _Animator;
    private bool hitStopped = false;
    
    void Start()
    {
        
    }

    void Update () {
        float currentTime = _Animator.GetCurrentAnimatorStateInfo (0).normalizedTime;
        
        if (enableHitStop && !hitStopped && currentTime > 0.2f) {
            hitStopped = true;
            Time.timeScale = 0.0f;
            // Uses the scheduler that ignores time scale, because a scaled-time timer would never
            // fire while timeScale is 0.
            Observable.Timer (TimeSpan.FromSeconds (0.2), Scheduler.MainThreadIgnoreTimeScale)
                .Subscribe (_ => { 
                    Time.timeScale = 1.0f;
                });
        }
        if (currentTime > 1.0f) {
            Destroy (gameObject);
        }
    }
}
