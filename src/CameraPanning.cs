/*
 * Records a list of camera viewpoints and plays them back as a timed camera flight, which can also
 * be captured to an MP4 file. Each viewpoint is a snapshot that setCameraPosition takes of the
 * main camera's focus point, focus distance, pose and clip planes. startFollowing rewinds the
 * shared playback state t, prevIndex and prevP. After that, updateFollow moves the camera along
 * consecutive pairs of snapshots once per frame, driven by Update while following or by the slider
 * in drawUI. The recorder component added in Start is shared by the UI button, the R key and
 * updateFollow, which switches to fixed time steps while recording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Parkitect.UI;

using UTJ.FrameCapturer;

public class CameraPanning : DebugWindow
{
    public Shader m_shCopy;

    /// <summary>
    /// Degrees turned per frame by smoothRotateCamera; the step is not scaled by frame time, so the
    /// orbit speed follows the frame rate.
    /// </summary>
    private float cameraRotationSpeed = 0.1f;
    private const float smoothing = 0.5f;

    /// <summary>
    /// Snapshot filled by setCameraPosition; updateFollow interpolates focus, distance and yaw
    /// between neighbouring snapshots.
    /// </summary>
    private class CameraPosition //focus 지점을 타겟으로 한 camera position arounding
    {
        public Vector3 focusPoint; // 카메라 포커스 지점
        public float distance; // 카메라 지점에서 포커스 지점 간 거리 지정
        public Vector3 position; // 카메라 포지션 vector
        public Quaternion rotation; // 카메라 회전값
        public float nearClipPlane;
        public float farClipPlane;
    }

    /// <summary>
    /// Ordered path of snapshots; playback needs at least two, and t and the slider span indices 0
    /// to Count - 1.
    /// </summary>
    private List<CameraPosition> cameraPositions = new List<CameraPosition>();
    private List<Segment> segments;
    private Coroutine animationCoroutine;
    private bool rotate;
    private int duration = 5;
    private bool hermite = true;
    /// <summary>
    /// Path position: the integer part is the start index of the current segment and the fraction
    /// is the progress towards the next snapshot, e.g. 1.25 is a quarter of the way from snapshot 1
    /// to snapshot 2.
    /// </summary>
    private float t;
    /// <summary>
    /// Eased progress from the previous updateFollow call, kept so yaw can be applied as a
    /// per-frame increment.
    /// </summary>
    private float prevP;
    /// <summary>
    /// Segment index from the previous call; a change makes updateFollow snap to the stored pose of
    /// the new start snapshot.
    /// </summary>
    private int prevIndex;
    /// <summary>
    /// Set by F or the Follow button for continuous playback; updateFollow clears it when t reaches
    /// the last index.
    /// </summary>
    private bool isFollowing;

    bool recordAudio;
    /// <summary>
    /// Target MP4 frame rate, and while recording also the fixed time step 1/captureFramerate used
    /// by updateFollow.
    /// </summary>
    int captureFramerate = 60;
    int captureScale = 1;
    VideoRecorder recorder;


    protected override void Awake() //contains setting elements to given cameraPostition list
    {
        base.Awake();

        // Starts with two snapshots of the current view but zeroes their positions, which hides
        // their Show buttons until Set is pressed.
        for (int i = 0; i < 2; i++) //camera position settings
        {
            CameraPosition pos = new CameraPosition();
            setCameraPosition(pos);

            pos.position = Vector3.zero;

            cameraPositions.Add(pos);
        }
    }

    private void Start()
    {
        // drawUI and Update read recorder.recording, so they rely on this component having been
        // added here.
        recorder = Camera.main.gameObject.AddComponent<VideoRecorder>();
    }

    protected override void drawUI()
    {
        for (int i = 0; i < cameraPositions.Count; i++)
        {
            GUILayout.BeginHorizontal();

            GUILayout.Label("Position " + (i + 1));

            if (GUILayout.Button("Set"))
            {
                setCameraPosition(cameraPositions[i]);
            }

            // A zero position marks an unset snapshot, so Show is offered only after Set.
            if (cameraPositions[i].position != Vector3.zero && GUILayout.Button("Show"))
            {
                Camera.main.transform.position = cameraPositions[i].position;
                Camera.main.transform.rotation = cameraPositions[i].rotation;
            }

            if (GUILayout.Button("X"))
            {
                cameraPositions.RemoveAt(i);
            }

            GUILayout.EndHorizontal();
        }

        if (GUILayout.Button("Add camera position"))
        {
            CameraPosition position = new CameraPosition();
            setCameraPosition(position);

            cameraPositions.Add(position);
        }

        GUILayout.Label("Pan duration (seconds)");
        // int.TryParse writes 0 into duration when the text is not a number.
        int.TryParse(GUILayout.TextField(duration.ToString()), out duration);

        hermite = GUILayout.Toggle(hermite, "Smooth acc/deceleration");

        GUILayout.Space(20f);

        // Offered only with at least two snapshots, the same minimum startFollowing checks.
        if (cameraPositions.Count >= 2 && GUILayout.Button("Follow path (\"F\")")) //start the camera's "panning"
        {
            startFollowing();
            isFollowing = true;
        }

        GUILayout.Label("Or hold \"G\" to only follow while key is pressed");

        // Scrubs t over the whole path; a change is applied at once through updateFollow.
        float updatedT = GUILayout.HorizontalSlider(t, 0, cameraPositions.Count - 1);

        if (updatedT != t) //on slider change, manually set the camera position.
        {
            t = updatedT;
            updateFollow();
        }

        GUILayout.Space(20f);
        rotate = GUILayout.Toggle(rotate, "Rotate");

        GUILayout.Space(40);
        GUILayout.Label("Recording");

        GUILayout.BeginHorizontal();
        GUILayout.Label("Framerate", GUILayout.Width(100));
        // As with duration, text that is not a number sets the frame rate to 0.
        int.TryParse(GUILayout.TextField(captureFramerate.ToString()), out captureFramerate);
        GUILayout.EndHorizontal();
        recordAudio = GUILayout.Toggle(recordAudio, "Record audio");

        var recordBtnStyle = new GUIStyle(GUI.skin.button);
        var recordBtnText = "Record (\"R\")";
        if (recorder.recording)
        {
            recordBtnStyle.normal.textColor = Color.red;
            recordBtnText = "Stop (\"R\")";
        }
        if (GUILayout.Button(recordBtnText, recordBtnStyle, GUILayout.Height(50)))
        {
            setRecording(!recorder.recording);
        }

        if (recorder.recording)
        {
            GUILayout.Label(TextUtility.formatTime((float)recorder.getCaptureDuration()));
        }

        GUILayout.Space(20f);

        GUILayout.Label("Zoom: "+TextUtility.formatNumber(GameController.Instance.cameraController.getZoomPercentage(), 2));

    }

    /// <summary>
    /// true starts the recorder with the default MP4 settings plus video, the audio toggle, Unity's
    /// output sample rate, the library's audio channel count and the chosen frame rate; false stops
    /// it.
    /// </summary>
    void setRecording(bool newRecording)
    {
        if (newRecording)
        {
            var config = fcAPI.fcMP4Config.default_value;
            config.video = true;
            config.audio = recordAudio;
            config.audioSampleRate = UnityEngine.AudioSettings
            .outputSampleRate;
            config.audioNumChannels = fcAPI.fcGetNumAudioChannels();
            config.videoTargetFramerate = captureFramerate;
            recorder.start(config);
        }
        else
        {
            recorder.stop();
        }
    }

    /// <summary>
    /// Distance is measured from the camera to the point from getCameraFocusPoint, so updateFollow
    /// can later put the camera that far behind an interpolated focus.
    /// </summary>
    private void setCameraPosition(CameraPosition cameraPosition)
    {
        cameraPosition.focusPoint = getCameraFocusPoint();
        cameraPosition.distance = Vector3.Distance(Camera.main.transform.position, cameraPosition.focusPoint);
        cameraPosition.position = Camera.main.transform.position;
        cameraPosition.rotation = Camera.main.transform.rotation;
        cameraPosition.nearClipPlane = Camera.main.nearClipPlane;
        cameraPosition.farClipPlane = Camera.main.farClipPlane;
    }

    /// <summary>
    /// F starts continuous playback, G restarts it and advances only while held, R toggles
    /// recording; rotation runs on its own and can combine with following.
    /// </summary>
    private void Update()
    {
        //start following
        if (Input.GetKeyDown(KeyCode.F))
        {
            startFollowing();
            isFollowing = true;
        }
        if (Input.GetKeyDown(KeyCode.G))
        {
            startFollowing();
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            setRecording(!recorder.recording);
        }

        if (isFollowing || Input.GetKey(KeyCode.G))
        {
            updateFollow();
        }

        if (rotate)
        {
            smoothRotateCamera();
        }
    }

    private void updateFollow() // 카메라 애니메이션 업데이트 로직
    {
        // While recording, each call advances exactly one video frame, e.g. 1/60 s at 60 fps, so
        // the path keeps its length in the video whatever the real frame rate.
        float deltaTime = Time.unscaledDeltaTime;

        if (recorder.recording)
        {
            deltaTime = 1 / (float)captureFramerate;
        }


        // Each segment takes duration seconds: with 3 snapshots and duration 5, t climbs from 0 to
        // 2 over 10 seconds, about 0.0033 per frame at 60 fps.
        t = Mathf.Clamp(t + deltaTime / duration, 0, cameraPositions.Count - 1); //clamp the transition time to [0, cameraPostionsCount] - last index.

        // Stopping at the last index keeps index + 1 below inside the list.
        if (t >= cameraPositions.Count - 1) //such that the camera position stops at the last positions.
        {
            isFollowing = false;
            return;
        }

        float p = t - Mathf.FloorToInt(t); // 정수 변환을 통해 소수점 아래의 보간된 수치 감지
        float p1 = p;
        if (hermite)
        {
            p1 = Mathfx.Hermite(0, 1, p); // 3차 방정식 보간을 통해 p1 계산
        }
        int index = Mathf.FloorToInt(t); // 카메라 포지션 인덱스 지점

        // prevIndex is -1 after startFollowing, so the first call also snaps to snapshot 0; the
        // snapped pitch is kept for the whole segment because only yaw is turned afterwards.
        if (index != prevIndex) // 새 구간에 들어서면 해당 카메라 포지션에서 시작
        {
            Camera.main.transform.position = cameraPositions[index].position;
            Camera.main.transform.rotation = cameraPositions[index].rotation;
            prevP = 0;
            prevIndex = index;
        }

        // The camera keeps its current orientation and is placed behind the interpolated focus at
        // the interpolated distance.
        Vector3 focus = Vector3.Lerp(cameraPositions[index].focusPoint, cameraPositions[index + 1].focusPoint, p1);
        Camera.main.transform.position = focus - Camera.main.transform.forward * Mathf.Lerp(cameraPositions[index].distance, cameraPositions[index + 1].distance, p1);
        // Only yaw is interpolated, as the shortest signed angle between the two snapshots;
        // subtracting the share already applied at prevP leaves this frame's increment, e.g. a 90
        // degree turn with prevP 0.2 and p1 0.3 gives 9 degrees.
        float rot = Mathf.Lerp(0, Mathf.DeltaAngle(cameraPositions[index].rotation.eulerAngles.y, cameraPositions[index + 1].rotation.eulerAngles.y), p1) - Mathf.Lerp(0, Mathf.DeltaAngle(cameraPositions[index].rotation.eulerAngles.y, cameraPositions[index + 1].rotation.eulerAngles.y), prevP);
        // Turning about the focus on the world up axis keeps the camera's distance to the focus
        // while changing its heading.
        Camera.main.transform.RotateAround(focus, Vector3.up, rot);
        prevP = p1;
    }

    private void startFollowing()
    {
        if (cameraPositions.Count < 2)
        {
            return;
        }

        //사전에 설정된 위치 중 가장 짧은 계산 가능 거리와 가장 먼 계산 가능 거리로 clip plane 확장
        foreach (var p in cameraPositions)
        {
            // Only widens the range: the near plane can move closer and the far plane farther,
            // never the reverse.
            Camera.main.nearClipPlane = Math.Min(Camera.main.nearClipPlane, p.nearClipPlane);
            Camera.main.farClipPlane = Math.Max(Camera.main.farClipPlane, p.farClipPlane);
        }

        // Rewinds playback to the start of the first segment.
        prevIndex = -1;
        t = 0;
        prevP = 0;
    }

    private void constructPathSegments()
    {
        segments = new List<Segment>();

        if (cameraPositions.Count == 2)
        {
            Segment s = new Segment();
            s.p0 = cameraPositions[0].position;
            s.p1 = s.p0;
            s.p3 = cameraPositions[1].position;
            s.p2 = s.p3;

            segments.Add(s);
            return;
        }

        // first pass: compute key points
        List<Vector3> keyPoints = new List<Vector3>();
        for (int i = 0; i < cameraPositions.Count - 2; i++)
        {
            float lengthPrev = Vector3.Distance(cameraPositions[i].position, cameraPositions[i + 1].position);
            float lengthNext = Vector3.Distance(cameraPositions[i + 1].position, cameraPositions[i + 2].position);

            float percentPrev = smoothing * lengthPrev / (lengthPrev + lengthNext);
            float percentNext = smoothing - percentPrev;

            keyPoints.Add(cameraPositions[i + 1].position + percentPrev * (cameraPositions[i].position - cameraPositions[i + 2].position));
            keyPoints.Add(cameraPositions[i + 1].position - percentNext * (cameraPositions[i].position - cameraPositions[i + 2].position));
        }

        // second pass: compute segments
        for (int i = 1; i < cameraPositions.Count - 2; i++)
        {
            Segment s = new Segment();
            s.p0 = cameraPositions[i].position;
            s.p1 = keyPoints[2 * i - 1];
            s.p2 = keyPoints[2 * i];
            s.p3 = cameraPositions[i + 1].position;
            segments.Add(s);
        }

    }

    private void smoothRotateCamera() //카메라를 focus 지점 기준 벡터 계수를 경로로 회전시킨다. 
    {
        Vector3 focusPoint = getCameraFocusPoint();

        // cameraRotationSpeed 벡터가 양수면 시계방향회전, 음수면 반시계방향 회전
        Camera.main.transform.RotateAround(focusPoint, Vector3.up, cameraRotationSpeed);
    }

    private Vector3 getCameraFocusPoint() //세계 시점의 camera에서 hit 지점을 조사한다.
    {
        // Casts from the centre of the screen; the first hit on the layers in mask 4096 becomes
        // the focus.
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        if (Physics.Raycast(ray, out var hitInfo, float.MaxValue, 4096))
        {
            return hitInfo.point;
        }

        // Otherwise falls back to a horizontal plane at height 3; a ray parallel to it or pointing
        // away from it yields the origin.
        Plane xzPlane = new Plane(Vector3.up, new Vector3(0, 3f, 0));
        if (xzPlane.Raycast(ray, out float distanceToPlane))
        {
            return ray.GetPoint(distanceToPlane);
        }

        return Vector3.zero;
    }

    public override string getName()
    {
        return "Camera Panning";
    }
}
