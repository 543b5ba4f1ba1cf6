// Stand-in for the Wwise Unity integration (AK.Wwise types, AkSoundEngine): posts, states, switches and RTPCs are recorded, nothing is heard.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace AK.Wwise
{
    [Serializable]
    public abstract class BaseType
    {
        [SerializeField] private string name = string.Empty;

        // Settable in the stand-in, as the Wwise project reference that names the object is not here.
        public string Name
        {
            get => name;
            set => name = value ?? string.Empty;
        }

        public bool IsValid() => name.Length > 0;
    }

    [Serializable]
    public abstract class BaseGroupType : BaseType
    {
        [SerializeField] private string groupName = string.Empty;

        public string GroupName
        {
            get => groupName;
            set => groupName = value ?? string.Empty;
        }
    }

    [Serializable]
    public class Event : BaseType
    {
        // Returns the playing id (0 when the event is not valid); the playing sound never ends by itself.
        public uint Post(GameObject gameObject) => IsValid() ? AkSoundEngine.StartPlaying(gameObject) : 0u;
    }

    [Serializable]
    public class State : BaseGroupType
    {
        public void SetValue()
        {
            if (IsValid()) AkSoundEngine.States[GroupName] = AkSoundEngine.GetIDFromString(Name);
        }
    }

    [Serializable]
    public class Switch : BaseGroupType
    {
        public void SetValue(GameObject gameObject)
        {
            if (IsValid()) AkSoundEngine.SwitchesOf(gameObject)[GroupName] = AkSoundEngine.GetIDFromString(Name);
        }
    }

    [Serializable]
    public class RTPC : BaseType
    {
        public void SetGlobalValue(float value)
        {
            if (IsValid()) AkSoundEngine.GlobalRtpcs[Name] = value;
        }

        public float GetGlobalValue() => AkSoundEngine.GlobalRtpcs.TryGetValue(Name, out var v) ? v : 0f;
    }
}

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2
}

public static class AkSoundEngine
{
    private static uint nextPlayingId;
    private static readonly ConditionalWeakTable<GameObject, List<uint>> playing = new ConditionalWeakTable<GameObject, List<uint>>();
    private static readonly ConditionalWeakTable<GameObject, Dictionary<string, uint>> switches = new ConditionalWeakTable<GameObject, Dictionary<string, uint>>();

    internal static readonly Dictionary<string, uint> States = new Dictionary<string, uint>();
    internal static readonly Dictionary<string, float> GlobalRtpcs = new Dictionary<string, float>();

    internal static uint StartPlaying(GameObject gameObject)
    {
        uint id = ++nextPlayingId;
        if (gameObject != null) playing.GetOrCreateValue(gameObject).Add(id);
        return id;
    }

    internal static Dictionary<string, uint> SwitchesOf(GameObject gameObject) => switches.GetOrCreateValue(gameObject);

    // As Wwise: the id of a name is the 32-bit FNV-1 hash of its lower-case form.
    public static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name.ToLowerInvariant())
        {
            hash = unchecked(hash * 16777619) ^ (byte)c;
        }
        return hash;
    }

    // io_ruNumIds is set to the number of sounds playing on the object; ids fill the array as far as it goes.
    public static AKRESULT GetPlayingIDsFromGameObject(GameObject in_gameObjectID, ref uint io_ruNumIds, uint[] out_aPlayingIDs)
    {
        io_ruNumIds = 0;
        if (in_gameObjectID == null || !playing.TryGetValue(in_gameObjectID, out var ids)) return AKRESULT.AK_Success;
        io_ruNumIds = (uint)ids.Count;
        for (int i = 0; i < ids.Count && out_aPlayingIDs != null && i < out_aPlayingIDs.Length; i++) out_aPlayingIDs[i] = ids[i];
        return AKRESULT.AK_Success;
    }

    // Ends every sound playing on the object (the stand-in's way to let a sound finish).
    public static void StopAll(GameObject in_gameObjectID)
    {
        if (in_gameObjectID != null && playing.TryGetValue(in_gameObjectID, out var ids)) ids.Clear();
    }

    public static AKRESULT GetState(string in_pstrStateGroupName, out uint out_rState)
    {
        return States.TryGetValue(in_pstrStateGroupName, out out_rState) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public static AKRESULT GetSwitch(string in_pstrSwitchGroupName, GameObject in_GameObj, out uint out_rSwitchState)
    {
        out_rSwitchState = 0;
        return in_GameObj != null && switches.TryGetValue(in_GameObj, out var map) && map.TryGetValue(in_pstrSwitchGroupName, out out_rSwitchState)
            ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }
}
