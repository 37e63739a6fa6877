/*
 * Checks the scene end to end through the same text commands Program reads, plus a few direct
 * calls on YakManager. Play builds a fresh scene, then releases the mouse and centres it, because
 * Input and Time are static and keep whatever the previous test left. The assertions expect hair 0
 * at the brush centre, hair 1 nearer its edge, hair 2 out of reach, and every length starting at
 * 0.1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class YakTests
{
    static YakScene Play(params string[] commands)
    {
        // deltaTime is reset because two tests change it and it lives in a static field.
        Time.deltaTime = 1f / 60f;
        YakScene scene = new YakScene();
        // 400 300 is the centre of the camera's 800 by 600 view, so the ray runs straight along
        // +z.
        foreach (string command in new[] { "release", "mouse 400 300" }.Concat(commands))
        {
            scene.Run(command);
        }
        return scene;
    }

    /// <summary>
    /// curl reads the middle part; any name other than length or curl reads clump.
    /// </summary>
    static float Read(YakHair hair, string value) => value == "length" ? hair.length : value == "curl" ? hair.curl[1] : hair.clump;

    [Fact]
    public void ClickSpinsTheObjectUntilTheSpinDecaysAlikeAtThirtyAndSixtyFrames()
    {
        float[] turns = new float[2];
        for (int i = 0; i < 2; i++)
        {
            YakScene scene = Play("click");
            // Pass 0 runs at 1/30 s per frame and pass 1 at 1/60 s, both for the same frame
            // counts.
            Time.deltaTime = 1f / (30 * (i + 1));
            scene.Run("frames 5");
            float turning = scene.rotation;
            scene.Run("frames 30");
            turns[i] = scene.rotation;
            scene.Run("frames 30");
            Assert.True(turning > 0f && turns[i] > turning);
            // No change over the last 30 frames means the spin has come to rest within 35.
            Assert.Equal(turns[i], scene.rotation);
        }
        // The total turn at 30 frames per second must fall within 10% below the turn at 60.
        Assert.InRange(turns[0], turns[1] * 0.9f, turns[1]);
    }

    [Fact]
    public void BrushWhereNoHairIsChangesNothing()
    {
        // mouse 0 0 aims at the bottom-left corner, where no root is within the brush's reach.
        YakScene scene = Play("GrowSwitch true", "mouse 0 0", "press", "frames 30");
        Assert.All(scene.yakManager.hairs, hair => Assert.Equal(0.1f, hair.length));
    }

    [Fact]
    public void LoaderPanelShowsAndLoadsAnotherYak()
    {
        YakScene scene = Play("LoadSwitch true");
        Assert.True(scene.loadingObjectsPanel.activeSelf);
        scene.Run("LoadSwitch false");
        Assert.False(scene.loadingObjectsPanel.activeSelf);

        scene.openLoaderToggle.isOn = true;
        // Index 1 selects Yak2.json, whose two hairs are 0.3 long.
        scene.Run("LoadAnotherYakAsset 1");
        Assert.False(scene.openLoaderToggle.isOn || scene.loadingObjectsPanel.activeSelf);
        Assert.Equal(new[] { 0.3f, 0.3f }, scene.yakManager.hairs.Select(hair => hair.length));
    }

    [Theory]
    [InlineData("GrowSwitch", "length", 1)]
    [InlineData("CutSwitch", "length", -1)]
    [InlineData("DrierSwitch", "curl", 1)]
    [InlineData("StraightenSwitch", "curl", -1)]
    [InlineData("ClumpSwitch", "clump", 1)]
    public void BrushChangesHairsUnderItLessTowardItsEdge(string tool, string value, int sign)
    {
        YakScene scene = Play();
        float before = Read(scene.yakManager.hairs[0], value);
        scene.Run(tool + " true");
        scene.Run("press");
        scene.Run("frames 30");
        List<YakHair> hairs = scene.yakManager.hairs;
        // sign turns cutting and straightening into positive changes, so one check covers all five
        // tools.
        float centre = sign * (Read(hairs[0], value) - before);
        float edge = sign * (Read(hairs[1], value) - before);
        Assert.True(centre > edge && edge > 0f);
        Assert.Equal(before, Read(hairs[2], value));
    }

    [Theory]
    [InlineData("CutSwitch", "length", 0f)]
    [InlineData("DrierSwitch", "curl", 1f)]
    [InlineData("ClumpSwitch", "clump", 1f)]
    public void LongBrushingStopsAtTheBounds(string tool, string value, float bound)
    {
        // A thousand held frames push the centre hair to its bound and keep it there.
        YakScene scene = Play(tool + " true", "press", "frames 1000");
        Assert.Equal(bound, Read(scene.yakManager.hairs[0], value));
    }

    [Fact]
    public void OneSecondOfGrowingIsTheSameAtThirtyAndSixtyFrames()
    {
        float[] lengths = new float[2];
        for (int i = 0; i < 2; i++)
        {
            YakScene scene = Play("GrowSwitch true", "press");
            Time.deltaTime = 1f / (30 * (i + 1));
            // Thirty frames at 1/30 s and sixty at 1/60 s each make one second.
            scene.Run($"frames {30 * (i + 1)}");
            lengths[i] = scene.yakManager.hairs[0].length;
        }
        Assert.InRange(lengths[0], 0.15f, 1f);
        // Equal to four decimals, so growth must follow elapsed time, not frame count.
        Assert.Equal(lengths[0], lengths[1], 4);
    }

    [Fact]
    public void HandDragsTheHeldHairsUntilReleased()
    {
        // The first frame grabs the hairs under the brush; 50 pixels right tilts the ray by about
        // 0.096 per unit of depth (2·tan 30° / 600 per pixel), and the second frame drags.
        YakScene scene = Play("HandSwitch true", "press", "frames 1", "mouse 450 300", "frames 1");
        List<YakHair> hairs = scene.yakManager.hairs;
        float dragged = hairs[0].offset.x;
        Assert.InRange(dragged, 0.15f, 0.25f);
        Assert.Equal(dragged, hairs[1].offset.x);
        Assert.Equal(0f, hairs[2].offset.x);

        // Release drops the grab, so moving back leaves the offsets where they were.
        scene.Run("release");
        scene.Run("mouse 400 300");
        scene.Run("frames 1");
        Assert.Equal(dragged, hairs[0].offset.x);
    }

    [Fact]
    public void ColourPaintsTheSwitchedPartsTowardTheChosenColour()
    {
        // ChangeColor 2 picks blue, the third selector colour, and moves the check mark to swatch
        // 2.
        YakScene scene = Play("ColorSwitch true", "ChangeColor 2");
        Assert.True(scene.colorSelector.activeSelf);
        // Part 0 is switched off, so it must keep its red.
        scene.yakManager.editColor0 = false;
        scene.Run("press");
        scene.Run("frames 60");
        Assert.Contains("check mark 2,", scene.Run("show"));
        Color[] painted = scene.yakManager.hairs[0].color;
        Assert.True(painted[2].r < 0.9f && painted[2].b == 1f);
        Assert.Equal(1f, painted[0].r);
        Assert.Equal(1f, scene.yakManager.hairs[2].color[2].r);

        scene.Run("ColorSwitch false");
        Assert.False(scene.colorSelector.activeSelf);
    }

    [Fact]
    public void StopPlaysDancingAndEndsEditing()
    {
        YakScene scene = Play("GrowSwitch true");
        Assert.Equal("Still", scene.animator.state);
        scene.Run("StopEditingAndPlayAnimation");
        scene.Run("press");
        scene.Run("frames 30");
        // Even a direct press call leaves hair 0 unchanged once editing has stopped.
        scene.yakManager.EditHairs(1, Camera.main.ScreenPointToRay(Input.mousePosition), default, Camera.main, true, false, 1f);
        Assert.Equal("Dancing", scene.animator.state);
        Assert.Equal(0.1f, scene.yakManager.hairs[0].length);
    }

    [Fact]
    public void DirectionalBrushMovesOffsetsAlongItsDirection()
    {
        YakManager yak = Play("GrowSwitch true", "frames 1").yakManager;
        yak.directionalBrushRot = new Vector3(0f, 1f, 0f);
        // Mode 4 moves offsets along directionalBrushRot whatever the shift.
        yak.EditHairs(4, Camera.main.ScreenPointToRay(Input.mousePosition), default, Camera.main, true, false, 1f);
        Assert.True(yak.hairs[0].offset.y > 0f);
        Assert.Equal(0f, yak.hairs[0].offset.x);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void SavedEditsComeBackOnInit(bool save)
    {
        YakManager yak = Play("GrowSwitch true", "press", "frames 30").yakManager;
        yak.EditorStopEditHairsAndSave(save);
        float grown = yak.hairs[0].length;
        // Init reparses yakAsset: a saved asset keeps the grown length, and an unsaved one returns
        // to 0.1.
        yak.Init();
        Assert.Equal(save ? grown : 0.1f, yak.hairs[0].length);
    }

    [Theory]
    [InlineData(3000, "4096 slots for 128..4096")]
    [InlineData(10000, "16384 slots for 512..16384")]
    [InlineData(40000, "65536 slots for 2048..65536")]
    [InlineData(200000, "262144 slots for 8192..262144")]
    [InlineData(300000, "524288 slots for 32768..1048576")]
    [InlineData(100, "0 slots for 128..4096")]
    public void SortFindsEachTiersKernelsAndPadsToAPowerOfTwo(int count, string printed)
    {
        Assert.StartsWith(printed, Play().Run($"sort {count}"));
        if (count < 128)
        {
            // Below the 128-element minimum, Sort must return without touching its null buffers.
            new YakBitonicSort(count, new ComputeShader(YakScene.Load("YakBitonicSort.compute").text)).Sort(null, null, default);
        }
    }
}
