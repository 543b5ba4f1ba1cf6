/*
 * Small contracts shared by core systems: debug menu pages, HUD parts that show and hide,
 * asynchronous initialization, position streams, logger names, possessable display info, and a
 * subsystem with register, initialize and dispose calls. Initialize returns a UniTask, so callers
 * can await its completion.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

namespace JalneNix
{
    public interface IDebugMenuPage
    {
        string DebugMenuPageName { get; }
        void OnDebugMenuGUI();
    }

    public interface IHUDComponent
    {
        void Show();
        void Hide();
    }

    public interface IInitializable
    {
        UniTask Initialize();
    }

    public interface ILiftable
    {
        IObservable<Vector3> UpdatePosition { get; }
    }

    public interface ILoggerSubject
    {
        string LoggerName { get; }
    }

    public interface IPossessableInfo
    {
        IOperationGuide Guide { get; }
        IReadOnlyReactiveProperty<string> DisplayName { get; }
        Sprite Icon { get; }
    }

    public interface ISubsystem
    {
        void RegisterSystem();
        void InitializeSystem();
        void DisposeSystem();
    }
}
