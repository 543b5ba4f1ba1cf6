/*
 * Runs the main camera rig: it follows the player through a tracker, bounds the view with per-room
 * confiner shapes, and sizes a plane to fill the view. Confiner shapes are copies of room
 * colliders added to this object and merged by its CompositeCollider2D, whose outline the
 * CinemachineConfiner reads. After any add or remove, the composite geometry is rebuilt and the
 * confiner's path cache is dropped so the new bounds take effect. Once registered with
 * SubsystemManager, InitializeSystem passes the PlayerSystem to the tracker and lays out the
 * plane. It also draws a debug page.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;
using Cinemachine.Utility;
using JalneNix.Environment;
using JalneNix.MainSystems;

namespace JalneNix
{
    /// <summary>
    /// The confiner methods fetch this component without a null check to call GenerateGeometry, so
    /// it must exist on the same object.
    /// </summary>
    [RequireComponent(typeof(CompositeCollider2D))]
    public class CameraManager : MonoBehaviour, ISubsystem, IDebugMenuPage, ILoggerSubject
    {
        [SerializeField] private Camera Cam;
        [SerializeField] private Camera HUDCamera;
        [SerializeField] private CinemachineVirtualCamera VCam;
        [SerializeField] private CinemachineConfiner Confiner;
        [SerializeField] private JalneNix.MainSystems.PlayerTracker Tracker;

        [SerializeField]
        Transform hudCanvasTransform;

        [SerializeField]
        GameObject APFieldPlane;

        [SerializeField]
        JalneNix.Environment.CameraEnvironmentHost cameraEnvironmentHost;

        [SerializeField]
        JalneNix.Environment.CameraBackground cameraBackground;


        public Transform HUDCameraTransform => HUDCamera.transform; 

        public Transform HudCanvasInjectionTransform => hudCanvasTransform; 
        public JalneNix.Environment.CameraEnvironmentHost CameraEnvironmentHost => cameraEnvironmentHost;
        public JalneNix.Environment.CameraBackground CameraBackground => cameraBackground;

        /// <summary>
        /// Maps a room name to the collider copies created on this object for that room, not to the
        /// room's own colliders.
        /// </summary>
        readonly Dictionary<string, Collider2D[]> Confiners = new Dictionary<string, Collider2D[]>();

        public void RegisterSystem()
        {
            SubsystemManager.Register(this);
        }

        public void InitializeSystem()
        {
            Tracker.SetupTracker(SubsystemManager.GetSystem<PlayerSystem>());
            LayoutAPFieldPlane();
        }

        public void DisposeSystem()
        {
            
        }

        /// <summary>
        /// カメラコライダー(一部オーバーレイ)を追加する
        /// </summary>
        /// <param name="area">ルーム名</param>
        /// <param name="colliders">追加する領域</param>
        public void AddConfiner(string area, params Collider2D[] colliders)
        {
            ODebug.Log(this, "AddConfiner() " + area);
            // For a known room, builds a merged array: the old copies first, then copies of the
            // new colliders.
            if (Confiners.ContainsKey(area))//Confinerはルーム(area)ごとに生成
            {
                // With 2 existing copies and 1 new collider, the length is 3: slots 0–1 keep the
                // old copies and slot 2 copies colliders[0].
                Collider2D[] newC = new Collider2D[Confiners[area].Length + colliders.Length];
                for (int i = 0; i < newC.Length; i++)
                {
                    if (i < Confiners[area].Length)//その前にあったコライダー(roomAに複数いたらそれ)たち
                    {
                        newC[i] = Confiners[area][i];
                    }
                    else if (colliders[i - Confiners[area].Length] is BoxCollider2D)//新しく追加したコライダー(BOX)
                    {
                        BoxCollider2D col = colliders[i - Confiners[area].Length] as BoxCollider2D;
                        BoxCollider2D hCol = gameObject.AddComponent<BoxCollider2D>();
                        // Makes the copy feed the composite outline instead of acting as a
                        // separate shape.
                        hCol.usedByComposite = true;
                        newC[i] = hCol;
                        // The copy lives on this object, so the source's world position is folded
                        // into the offset. Source rotation and scale are not carried over.
                        newC[i].offset = col.offset + (Vector2)col.gameObject.transform.position;
                        (newC[i] as BoxCollider2D).size = col.size;
                    }
                    else if (colliders[i - Confiners[area].Length] is PolygonCollider2D)//新しく追加したコライダー(Poly)
                    {
                        PolygonCollider2D col = colliders[i - Confiners[area].Length] as PolygonCollider2D;
                        PolygonCollider2D hCol = gameObject.AddComponent<PolygonCollider2D>();
                        hCol.usedByComposite = true;
                        newC[i] = hCol;
                        newC[i].offset = col.offset + (Vector2)col.gameObject.transform.position;
                        (newC[i] as PolygonCollider2D).points = col.points;
                    }
                    else
                    {
                        // An unsupported type leaves this slot null; RemoveConfiner's truthiness
                        // check skips such slots.
                        ODebug.LogError(this, area + " AddConfiner() does not support such type of the collider.");
                    }
                }
                Confiners[area] = newC;//セット
            }
            else//新規に作成
            {
                // First registration of this room: one slot per input collider, filled in input
                // order.
                Collider2D[] newC = new Collider2D[colliders.Length];
                int num = 0;
                foreach (var col in colliders)
                {
                    if (col is BoxCollider2D)
                    {
                        BoxCollider2D BC = col as BoxCollider2D;
                        BoxCollider2D hCol = gameObject.AddComponent<BoxCollider2D>();
                        hCol.usedByComposite = true;
                        newC[num] = hCol;
                        newC[num].offset = BC.offset + (Vector2)BC.gameObject.transform.position;
                        (newC[num] as BoxCollider2D).size = BC.size;
                    }
                    else if (col is PolygonCollider2D)
                    {
                        PolygonCollider2D BC = col as PolygonCollider2D;
                        PolygonCollider2D hCol = gameObject.AddComponent<PolygonCollider2D>();
                        hCol.usedByComposite = true;
                        newC[num] = hCol;
                        newC[num].offset = BC.offset + (Vector2)BC.gameObject.transform.position;
                        (newC[num] as PolygonCollider2D).points = BC.points;
                    }
                    else
                    {
                        ODebug.LogError(this, area + " AddConfiner() does not support such type of the collider.");
                    }
                    // Advances even for unsupported types, so each slot stays aligned with its
                    // input index.
                    num++;
                }
                Confiners.Add(area,newC);
            }
            // Rebuilds the merged outline, then drops Cinemachine's cached confinement path, which
            // would otherwise keep the old bounds.
            GetComponent<CompositeCollider2D>().GenerateGeometry();
            Confiner.InvalidatePathCache();
        }

        public void RemoveConfiner(string area)
        {
            ODebug.Log(this, "Remove Confiner " + area);
            // An unknown room name skips destruction and only rebuilds the outline below; a known
            // room keeps its dictionary entry.
            if (Confiners.ContainsKey(area))
            {
                foreach (var col in Confiners[area])
                {
                    // Unity's null check skips empty slots and colliders that are already
                    // destroyed.
                    if (col)
                        Destroy(col);
                }
            }
            GetComponent<CompositeCollider2D>().GenerateGeometry();
            Confiner.InvalidatePathCache();
        }

        /// <summary>
        /// Does the same two steps as InitializeSystem, but with a PlayerSystem given by the
        /// caller.
        /// </summary>
        public void SetupCamera(PlayerSystem playerSystem)
        {
            Tracker.SetupTracker(playerSystem);
            LayoutAPFieldPlane();
        }

        private void LayoutAPFieldPlane()
        {
            // Orthographic size is half the view height in world units. For example, size 5 on a
            // 1920×1080 view gives a height of 10 and a width of about 17.78.
            var distance = Cam.orthographicSize * 2f;
            var width = distance / Cam.pixelHeight * Cam.pixelWidth;
            APFieldPlane.transform.localScale = new Vector3(width, distance, 1f);
            // Placed 0.1 units beyond the near clip plane on local z so the camera does not clip
            // the plane away.
            APFieldPlane.transform.localPosition = new Vector3(0f, 0f, Cam.nearClipPlane + 0.1f);
        }

        private void UpdateConfiner()
        {
            GetComponent<CompositeCollider2D>().GenerateGeometry();
            Confiner.InvalidatePathCache();
        }

        public void Recenter()
        {
            // Snaps the tracker first so that its position, read next, is already the target's.
            // The virtual camera is then forced there with its own z kept, so the depth is
            // unchanged.
            Tracker.SnapToTarget();
            VCam.ForceCameraPosition(new Vector3(Tracker.transform.position.x, Tracker.transform.position.y, VCam.transform.position.z), Quaternion.identity);
        }

        public void SetOverrideTarget(Transform target, float damping = 0.2f)
        {
            ODebug.Log(this, "SetOverrideTarget", target);
            // The damping value, 0.2 by default, is passed straight to the tracker.
            Tracker.SetOverrideTarget(target, damping);
        }
        
        public void ResetOverrideTarget()
        {
            Tracker.ResetOverrideTarget();
        }

        public string LoggerName => "CameraManager";

        public string DebugMenuPageName => "CameraManager";
        public void OnDebugMenuGUI()
        {
            GUILayout.Label("Applied Color: " + Cam.backgroundColor.ToString());
            GUILayout.Label("Loaded environment: " + cameraEnvironmentHost.AppliedEnvironment.Count.ToString());
            foreach (var e in cameraEnvironmentHost.AppliedEnvironment)
            {
                GUILayout.Label(" " + e.CameraColor.ToString());
            }

            if (GUILayout.Button("Toggle PostProcessing"))
            {
                // The button does nothing if the camera has no PostProcessLayer.
                var layer = Cam.GetComponent<PostProcessLayer>();
                if (layer)
                {
                    layer.enabled = !layer.enabled;
                }
            }

            if (GUILayout.Button("Update Confiner"))
            {
                UpdateConfiner();
            }

            if (GUILayout.Button("Rencenter"))
            {
                Recenter();
            }
        }
    }

}
