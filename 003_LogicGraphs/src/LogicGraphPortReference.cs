/*
 * Holds one serialized guid string and exposes no members to read it.
 */
using System;
using UnityEngine;

namespace LogicGraphs
{
    [Serializable]
    public class LogicGraphPortReference
    {
        [SerializeField]
        private string guid; 
    }
}
