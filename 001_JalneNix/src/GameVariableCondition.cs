/*
 * MonoBehaviour whose Start and Update are empty, so it does nothing.
 */
using UnityEngine;
using JalneNix;

public class GameVariableCondition : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
