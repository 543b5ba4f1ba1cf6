/*
 * Component exposing an inspector-set ActionInfo through IActable; Act, Start and Update are
 * empty.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;
using JalneNix;
using JalneNix.Operation;

public class FieldActionNavigation : MonoBehaviour, IActable
{
    [SerializeField] private ActionInfo _ActionInfo;
    public ActionInfo ActionInfo { get => _ActionInfo; }

    public void Act()
    {

    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
