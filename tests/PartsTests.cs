/*
 * Checks single components on GameObjects built in the test rather than loaded from a scene. It
 * covers animator parameters, material switching, mirrored cameras, timed destruction, Photon
 * property holders and room joining, XP levels and saved settings, touch gestures and arrow
 * steering. Objects are kept inactive while fields that the component reads on activation are
 * filled in.
 */
using System.Collections.Generic;
using RALNEDEX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests : Play
{
    /// <summary>
    /// Records GL.invertCulling from inside OnPreRender, because the value during rendering differs
    /// from the one seen after the frame.
    /// </summary>
    class CullingProbe : MonoBehaviour
    {
        public bool invertedWhileRendering;

        void OnPreRender()
        {
            invertedWhileRendering = GL.invertCulling;
        }
    }

    [Fact]
    public void TheAnimatorControllerSetsTheStageAndTriggers()
    {
        AnimatorController controller = new GameObject("Door").AddComponent<AnimatorController>();
        // The test relies on the Animator being present alongside AnimatorController without
        // adding it itself.
        Animator animator = controller.GetComponent<Animator>();
        controller.SetStage(2);
        controller.InvokeTrigger("open");
        Assert.Equal(2, animator.GetInteger("stage"));
        Assert.True(animator.GetBool(Animator.StringToHash("open")));
    }

    [Fact]
    public void ADynamicMaterialShowsItsActiveMaterialWhileEnabled()
    {
        GameObject sign = new GameObject("Sign");
        sign.SetActive(false);
        Material active = Build.Paint("Active", Color.green);
        Material idle = Build.Paint("Idle", Color.grey);
        // The object stays inactive until the renderer and both materials are assigned. Activation
        // then shows the active material, SwitchEnableState toggles it, and deactivation leaves
        // the default even after switching back.
        DynamicMaterial dynamic = sign.AddComponent<DynamicMaterial>();
        dynamic.meshRenderer = Build.Body(sign, idle);
        dynamic.activeMaterial = active;
        dynamic.defaultMaterial = idle;
        sign.SetActive(true);
        Assert.Same(active, dynamic.meshRenderer.material);
        dynamic.SwitchEnableState();
        Assert.Same(idle, dynamic.meshRenderer.material);
        dynamic.SwitchEnableState();
        sign.SetActive(false);
        Assert.Same(idle, dynamic.meshRenderer.material);
    }

    [Fact]
    public void ACameraInverterMirrorsItsPictureAndInvertsCullingOnlyWhileRendering()
    {
        GameObject mirror = new GameObject("Mirror");
        // The Camera is expected to come with CameraInverter. A negative projection [0,0] mirrors
        // the picture horizontally, which reverses triangle winding, so culling is inverted during
        // rendering and restored after it.
        mirror.AddComponent<CameraInverter>();
        CullingProbe probe = mirror.AddComponent<CullingProbe>();
        Engine.Frame(Engine.FrameTime);
        Assert.True(mirror.GetComponent<Camera>().projectionMatrix[0, 0] < 0f);
        Assert.True(probe.invertedWhileRendering);
        Assert.False(GL.invertCulling);
    }

    [Fact]
    public void SelfDestructRemovesItsObjectAfterItsTimeout()
    {
        GameObject smoke = new GameObject("Smoke");
        // With a 0.5 s timeout the object is alive at 0.4 s and gone by 0.6 s. Unity's overloaded
        // == makes a destroyed object compare equal to null.
        smoke.AddComponent<SelfDestruct>().timeout = 0.5f;
        Run("wait 0.4");
        Assert.True(smoke != null);
        Run("wait 0.2");
        Assert.True(smoke == null);
    }

    [Fact]
    public void HoldersPublishTheirStagedValuesAndTheRoomJoinerJoinsItsRoom()
    {
        PhotonPlayerHolder player = PhotonPlayerHolder.With(PhotonNetwork.player);
        // Setting Car and CarColor only stages them: Car reads -1 until Save publishes the values.
        player.Car = 1;
        player.CarColor = 2;
        Assert.Equal(-1, player.Car);
        player.Save();
        Assert.Equal(1, player.Car);
        Assert.Equal(2, player.CarColor);

        Room room = PhotonServer.HostRoom(PhotonServer.NewRemotePlayer("Bob", new ExitGames.Client.Photon.Hashtable()), "r1", new ExitGames.Client.Photon.Hashtable(), new string[0]);
        PhotonRoomHolder roomHolder = new PhotonRoomHolder();
        // PhotonRoom is set through reflection. Map reads -1 until the chained setters are
        // published by Save.
        typeof(PhotonRoomHolder).GetProperty("PhotonRoom").SetValue(roomHolder, room);
        Assert.Equal(-1, roomHolder.Map);
        roomHolder.SetType(PhotonRoomType.SPRINT_RACE).SetMap(1).Save();
        Assert.Equal(PhotonRoomType.SPRINT_RACE, roomHolder.Type);
        Assert.Equal(1, roomHolder.Map);

        RoomJoiner joiner = new GameObject("Join").AddComponent<RoomJoiner>();
        joiner.RoomName = "r1";
        joiner.Join();
        Run("wait 0.1");
        Assert.Same(room, PhotonNetwork.room);
    }

    [Fact]
    public void XPRaisesTheLevelByItsThresholdsAndClearResetsProgress()
    {
        Assert.Equal(new int[] { 0, 1000, 2000, 3200 }, new int[] { XPSystem.XPToLevel(0), XPSystem.XPToLevel(1), XPSystem.XPToLevel(2), XPSystem.XPToLevel(3) });
        PlayerInfo.XP = 1200;
        // Thresholds are 0, 1000, 2000 and 3200. XP 1200 crosses 1000, giving level 1 with 200
        // left and 2000 - 200 = 1800 to go. Adding 1900 makes 2100, which crosses 2000 and gives
        // level 2 with 100 left.
        Assert.Equal(1, PlayerInfo.PlayerLevel);
        Assert.Equal(200, PlayerInfo.XP);
        Assert.Equal(1800, PlayerInfo.XPToNextLevel);
        PlayerInfo.XP += 1900;
        Assert.Equal(2, PlayerInfo.PlayerLevel);
        Assert.Equal(100, PlayerInfo.XP);

        Assert.Equal(2, PlayerInfo.LevelsCount);
        PlayerInfo.LevelsCount = 5;
        PlayerInfo.QualityLevel = 1;
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(5, PlayerInfo.LevelsCount);
        PlayerInfo.LevelReached = 3;
        // Clear zeroes level, XP and LevelReached, and returns LevelsCount to 2 and QualityLevel
        // to 2.
        PlayerInfo.Clear();
        Assert.Equal(0, PlayerInfo.PlayerLevel + PlayerInfo.XP + PlayerInfo.LevelReached);
        Assert.Equal(2, PlayerInfo.LevelsCount);
        Assert.Equal(2, PlayerInfo.QualityLevel);
    }

    [Fact]
    public void TheGestureDetectorReportsMovesSwipesAndPinchesInsideItsOverlayOnly()
    {
        GameObject canvas = new GameObject("Touch", typeof(RectTransform));
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        Image overlay = Build.Ui(canvas, "Overlay", true, typeof(Image)).GetComponent<Image>();
        overlay.transform.position = new Vector3(0f, 1080f, 0f);
        // The overlay is 1000 wide, so the final drag from x 1500 starts outside it and must
        // report neither a move nor a swipe.
        overlay.rectTransform.rect = new Rect(0f, 0f, 1000f, 1080f);
        GestureDetector detector = overlay.gameObject.AddComponent<GestureDetector>();
        detector.touchOverlay = overlay;
        canvas.SetActive(true);
        Vector2 moved = Vector2.zero;
        List<Vector2> swipes = new List<Vector2>();
        float zoom = 0f;
        detector.onMove = delta => moved += delta;
        detector.onSwipe = delta => swipes.Add(delta);
        detector.onZoom = delta => zoom += delta;

        Run("drag 100 500 100 50");
        Assert.Equal(new Vector3(100f, 50f, 0f), (Vector3)moved);
        // Press, move and release over two frames produce a swipe of the 30 pixel movement.
        Input.Press(new Vector3(100f, 500f, 0f));
        Engine.Frame(Engine.FrameTime);
        Input.mousePosition = new Vector3(130f, 500f, 0f);
        Input.Release();
        Engine.Frame(Engine.FrameTime);
        Assert.Equal(new Vector3(30f, 0f, 0f), (Vector3)swipes[swipes.Count - 1]);

        // pinch 200 adds -200 to zoom, so spreading the fingers reports a negative delta.
        Run("pinch 200");
        Assert.Equal(-200f, zoom, 1);
        moved = Vector2.zero;
        int swipeCount = swipes.Count;
        Run("drag 1500 500 -1000 0");
        Assert.Equal(Vector3.zero, (Vector3)moved);
        Assert.Equal(swipeCount, swipes.Count);
    }

    [Fact]
    public void ArrowsGiveRightMinusLeftAtTheirSteeringSpeed()
    {
        ArrowsInput arrows = new GameObject("Arrows").AddComponent<ArrowsInput>();
        arrows.steeringSpeed = 0.5f;
        arrows.RightSteering = 1f;
        Engine.Frame(Engine.FrameTime);
        // Each frame moves the input half way, by steeringSpeed, toward right minus left. From 0
        // toward 1 that gives 0.5, then 0.75. Once the target is 0, 0.75 drops to 0.375.
        Assert.Equal(0.5f, arrows.GetInput());
        Engine.Frame(Engine.FrameTime);
        Assert.Equal(0.75f, arrows.GetInput());
        arrows.LeftSteering = 1f;
        Engine.Frame(Engine.FrameTime);
        Assert.Equal(0.375f, arrows.GetInput());
    }
}
