/*
 * Event script player module holding a reference to an inspector-assigned Letterbox.
 */
using JalneNix.EventSystem;
using UnityEngine;

namespace JalneNix.Ixrolor
{
    public class JalneNixModule : global::Ixrolor.EventScriptPlayerModule
    {
        [SerializeField] private Letterbox letterBox;

        public Letterbox LetterBox => letterBox;
    }
}
