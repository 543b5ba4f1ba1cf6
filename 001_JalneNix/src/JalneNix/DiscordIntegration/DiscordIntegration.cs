/*
 * Creates one Discord client before the splash screen and hooks its RunCallbacks into Unity's
 * player loop right after script Update. The client is disposed when the application quits.
 * SetActivity publishes state and detail lines with a fixed large image and logs the result from
 * the callback.
 */
using System;
using Discord;
using Ixrolor;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;


namespace JalneNix.DiscordIntegration
{
    public static partial class DiscordIntegration
    {
        private static Discord.Discord Client { get; set; } = null;

        private static readonly long ClientId = 0;
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
        static void InitializeClient()
        {
            // Guards against a second initialization, which would add another quit handler and
            // another player loop entry.
            if (Client != null) return;

            Application.quitting += DeinitializeClient;

            Log("Initializing Discord Client...");

            // NoRequireDiscord lets creation go ahead even when the Discord desktop client is not
            // running.
            Client = new Discord.Discord(DiscordIntegration.ClientId, (ulong) CreateFlags.NoRequireDiscord);

            using (var modifier = new PlayerLoopModifier())
            {
                // The inserted system runs every frame after ScriptRunBehaviourUpdate and is
                // tagged with the DiscordCallbackUpdate type.
                modifier.InsertAfter<UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate>(new PlayerLoopSystem()
                {
                    updateDelegate = OnUpdate,
                    type = typeof(DiscordCallbackUpdate)
                });
            }

            Log("Initialized.");
        }

        static void OnUpdate()
        {
            Client?.RunCallbacks();
        }

        static void DeinitializeClient()
        {
            Client?.Dispose();
            // Clearing the reference makes OnUpdate's null check skip callbacks after disposal.
            Client = null;
        }

        public static void SetActivity(string state, string detail)
        {
            Log("SetActivity(): Updating Discord Activity...");

            var activity = new Activity()
            {
                State = state,
                Details = detail,
                Assets = new ActivityAssets()
                {
                    LargeImage = "icon-512"
                }

            };

            // Unlike OnUpdate, this uses Client without a null check, so it must only be called
            // while the client exists.
            Client.GetActivityManager().UpdateActivity(activity,
                result => { Log($"SetActivity(): {result}"); });
        }

        static void Log(string message)
        {
            Debug.Log($"[DiscordIntegration] {message}");
        }

        static long GetUnixTime(DateTime t)
        {
            return (long) (t.ToUniversalTime() - DiscordIntegration.UnixEpoch).TotalSeconds;
        }
    }
}
