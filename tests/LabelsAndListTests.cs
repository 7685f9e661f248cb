/*
 * Checks the floating spawner labels and the spawner list: which spawners get them, where they are
 * drawn, and how they fade, shrink, move aside or hide. Each test runs a List() pass and inspects
 * the GUI calls recorded in GUI.drawn. Skeletons places living skeletons at the given z.
 */
using System.Collections.Generic;
using System.Linq;
using SpawnTracker;
using UnityEngine;
using Xunit;

public class LabelsAndListTests : WorldTest
{
    private static void Skeletons(params float[] zs)
    {
        foreach (float z in zs)
        {
            Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 0f, z), 10f));
        }
    }

    // The labels as drawn (shadow copies left out): they are the texts holding a "(N m)".
    private static List<GUI.Drawn> Labels() => GUI.drawn.Where(d => d.color.r > 0f && d.text.Contains(" m)</size>")).ToList();

    [Fact]
    public void LabelsShowTheClosestUpToMaxLabels()
    {
        Skeletons(30f, 10f, 80f);
        Plugin = Host.Start();
        Setting<int>("2 - Labels", "MaxLabels").Value = 2;
        List();

        List<GUI.Drawn> labels = Labels();
        string alive = "\n<color=#" + ColorUtility.ToHtmlStringRGB(Colors.Alive) + ">Alive</color>";
        // Labels go closest first and stop at MaxLabels = 2, so the 80 m skeleton gets none. Font
        // size falls with distance: 12 at 10 m, 11 at 30 m.
        Assert.Equal(new[] { "Skeleton <size=12>(10 m)</size>" + alive, "Skeleton <size=11>(30 m)</size>" + alive }, labels.Select(l => l.text));
        // Each label is centred on the point 2 m above its spawner. GUI y runs downward, hence
        // 1080 minus the screen y.
        Vector3 point = Camera.main.WorldToScreenPoint(new Vector3(0f, 2f, 10f));
        Assert.Equal(point.x, labels[0].rect.x + labels[0].rect.width / 2f, 2);
        Assert.Equal(1080f - point.y, labels[0].rect.y + labels[0].rect.height / 2f, 2);
        // Each label is drawn over a dark shadow copy without its colour tags.
        Assert.Contains(GUI.drawn, d => d.color.r == 0f && d.text == "Skeleton <size=12>(10 m)</size>\nAlive");

        // At full range: 45 % opacity and 75 % of the font size.
        Setting<int>("2 - Labels", "MaxLabels").Value = 3;
        List();
        // Labels() keeps draw order, so index 2 is the 80 m label.
        Assert.Equal(0.45f, Labels()[2].color.a, 3);
        Assert.StartsWith("Skeleton <size=8>(80 m)", Labels()[2].text);
    }

    [Fact]
    public void ListShowsHeaderAndClosestLinesUpToListSize()
    {
        Skeletons(30f, 10f, 20f);
        Plugin = Host.Start();
        Setting<int>("3 - List", "ListSize").Value = 2;
        Assert.Equal(new[] { "  10 m  Skeleton: Alive", "  20 m  Skeleton: Alive" }, List());

        // List entries are the coloured texts without a distance tag, and the header comes first.
        List<GUI.Drawn> list = GUI.drawn.Where(d => d.color.r > 0f && !d.text.Contains(" m)</size>")).ToList();
        Assert.Equal("<b>Nearby spawners</b> <size=11>(F8 to hide)</size>", list[0].text);
        // The header is at y 220, each line is 20 px lower than the one before, and all end at x =
        // 1900.
        Assert.Equal(new[] { 220f, 240f, 260f }, list.Select(d => d.rect.y));
        Assert.All(list, d => Assert.Equal(1900f, d.rect.xMax, 2));
    }

    [Fact]
    public void OverlappingLabelsMoveUpOrAreLeftOut()
    {
        // Four spawners whose label points lie on one ray from the camera.
        for (int i = 0; i < 4; i++)
        {
            // Raised by 2 m, spawner i's label point is (1 + 0.05 i) times (0, 2, 10).
            Host.Spawn(Host.Spawner("Skeleton", new Vector3(0f, 2f * (1f + i * 0.05f) - 2f, 10f * (1f + i * 0.05f)), 10f));
        }
        Plugin = Host.Start();
        Setting<bool>("2 - Labels", "FadeWithDistance").Value = false;
        List();
        List<GUI.Drawn> labels = Labels();
        // Three labels stay, stacked 1.2 and 2.4 label heights above the first, and the fourth is
        // left out. With fading off, all labels have the same height.
        Assert.Equal(3, labels.Count);
        float height = labels[0].rect.height;
        Assert.Equal(new[] { 0f, -1.2f, -2.4f }, labels.Select(l => (float)System.Math.Round((l.rect.y - labels[0].rect.y) / height, 2)));

        Setting<bool>("2 - Labels", "AvoidOverlap").Value = false;
        List();
        Assert.Equal(4, Labels().Count);
    }

    [Fact]
    public void LabelsAndListHideWhereTheyMust()
    {
        Skeletons(-10f, 20f);
        // Both spawners are listed, but only one of them gets a label.
        Assert.Equal(new[] { "  10 m  Skeleton: Alive", "  20 m  Skeleton: Alive" }, List());
        Assert.Single(Labels());

        Setting<bool>("2 - Labels", "ShowLabels").Value = false;
        Assert.Equal(2, List().Count);
        Assert.Empty(Labels());
        Setting<bool>("2 - Labels", "ShowLabels").Value = true;
        Setting<bool>("3 - List", "ShowList").Value = false;
        Assert.Empty(List());
        Assert.Single(Labels());

        // An open inventory or menu stops all drawing. The large map hides the list and labels but
        // draws a box with two map checkboxes.
        InventoryGui.s_visible = true;
        List();
        Assert.Empty(GUI.drawn);
        InventoryGui.s_visible = false;
        Menu.s_visible = true;
        List();
        Assert.Empty(GUI.drawn);
        Menu.s_visible = false;
        Minimap.instance.m_largeMapOpen = true;
        List();
        Assert.Equal(new[] { "Box", "Toggle", "Toggle" }, GUI.drawn.Select(d => d.kind));
    }
}
