/*
 * Pairs key ids with a localized format whose placeholders receive key sprites.
 */
using JalneNix.Operation;
using ORLL.Unity;
using System;

namespace JalneNix.UI
{
    [Serializable]
    public class TutorialEntry
    {
        public KeyId[] keyIds;

        public LocalizedString messageFormat;
    }
}
