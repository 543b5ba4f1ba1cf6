/*
 * Slides a Rigidbody2D body between its start position and that position plus OpenPosition as a
 * circuit activates or deactivates it. Activation sets a signed speed, and each physics step
 * integrates it into a clamped open rate. The body moves only after Initialize has recorded the
 * start position.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UniRx.Toolkit;
using JalneNix;
using JalneNix.Circuit;
using Cysharp.Threading.Tasks;

[RequireComponent(typeof(Rigidbody2D))]
public class Door : CircuitActivatable, IInitializable
{

    [SerializeField] private Vector2 OpenPosition;
    
    
    private Vector2 DefaultPosition;
    private Rigidbody2D _Rigidbody2D;
    
    private float _OpenRate = 0.0f;
    
    private float OpenRate
    {
        get
        {
            return _OpenRate;
        }
        set
        {
            // Clamping stops the body at closed or fully open; e.g. OpenSpeed 2 reaches rate 1
            // after 0.5s and then stays there.
            _OpenRate = Mathf.Clamp01(value);
            if (IsInitialized)
            {
                _Rigidbody2D.MovePosition(DefaultPosition + OpenPosition * _OpenRate);
            }
        }
    }

    [SerializeField] private float OpenSpeed;
    private float CurrentOpenSpeed = 0.0f;
    
    private bool IsInitialized = false;
    
    protected override void Start()
    {
        base.Start();
    }

    void Update()
    {
    }

    private void FixedUpdate()
    {
        // Runs every physics step, so MovePosition is reissued even once the rate is pinned at 0
        // or 1.
        OpenRate += CurrentOpenSpeed* Time.fixedDeltaTime;
    }

    protected override void OnActivated()
    {
        CurrentOpenSpeed = OpenSpeed;
    }

    protected override void OnDeactivated()
    {
        CurrentOpenSpeed = -OpenSpeed;
    }

    public async UniTask Initialize()
    {
        _Rigidbody2D = GetComponent<Rigidbody2D>();
        DefaultPosition = transform.position;
        IsInitialized = true;
    }
}
