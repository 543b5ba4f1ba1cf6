/*
 * Inspector-serialized identifier that holds a GUID string and the binary-encoded local time of
 * its last regeneration. UpdateId replaces both, and ToString returns the string, logging a hint
 * when it is empty.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalneNix.MainSystems.Save
{
    [Serializable]
    public struct ObjectId
    {
        [SerializeField] string value;
        [SerializeField] long _UpdateTime;

        public DateTime UpdateTime => DateTime.FromBinary(_UpdateTime);

        public override string ToString()
        {
            if (string.IsNullOrEmpty(value))
            {
                Debug.Log("Object ID is Empty! Make sure to open inspector of this GameObject. ");
            }

            return value;
        }

        public void UpdateId()
        {
            Debug.Log(value);
            // ToBinary keeps the DateTime kind, so UpdateTime restores the same value through
            // FromBinary.
            _UpdateTime = DateTime.Now.ToBinary();
            value = Guid.NewGuid().ToString();
            Debug.Log(value);
        }
    }
}
