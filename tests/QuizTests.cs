/*
 * Drives ContentUI through Player the way a user would. Each test builds a folder tree of copies
 * of one small PNG under a fresh temporary QuestCollection, then clicks buttons by label and
 * checks texts, visibility and the loaded Items. Click creates the Player, and with it ContentUI's
 * Start, only at its first call, so the folders a test writes beforehand already exist. Each click
 * is followed by Settle, so async loading has finished before the next assertion, while Frames
 * advances time by single fixed steps.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// ContentUI, the StreamingAssets path and Random are shared, so these tests run one at a time in one class.
public class QuizTests : IDisposable
{
    // A 3x2 grey PNG.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAAAAAC4HznGAAAAC0lEQVR4nGNggAAAAAgAAbdYc5UAAAAASUVORK5CYII=");
    static readonly string[] Farm = { "cow.png", "duck.png", "goat.png", "horse.jpg", "pig.jpeg" };

    readonly string collection;
    Player player;

    public QuizTests()
    {
        // xUnit makes a new instance for each test, so each test gets its own temporary folder,
        // which Dispose deletes with all its contents.
        Application.streamingAssetsPath = Directory.CreateTempSubdirectory().FullName;
        collection = Path.Combine(Application.streamingAssetsPath, "QuestCollection");
    }

    public void Dispose() => Directory.Delete(Application.streamingAssetsPath, true);

    /// <summary>
    /// Every file gets the same PNG bytes whatever its name, so "horse.jpg" and "bad" extensions
    /// test only how names are filtered, not decoding.
    /// </summary>
    void Folder(string path, params string[] files)
    {
        Directory.CreateDirectory(Path.Combine(collection, path));
        foreach (var file in files)
        {
            File.WriteAllBytes(Path.Combine(collection, path, file), Png);
        }
    }

    /// <summary>
    /// Asserts with the label as message, so a failing test names the button it could not find.
    /// </summary>
    void Click(params string[] labels)
    {
        player ??= new Player();
        foreach (var label in labels)
        {
            Assert.True(player.Click(label), label);
            player.Settle();
        }
    }

    /// <summary>
    /// Frames without settling; each FixedUpdate counts 0.02 s through the stub's Time.deltaTime,
    /// so 50 frames make one second.
    /// </summary>
    void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            player.Frame();
        }
    }

    string Text(string name) => player.Find(name).GetComponent<Text>().text;

    bool Shown(string name) => player.Find(name).activeSelf;

    /// <summary>
    /// Sorted, so the check does not depend on the order items were created.
    /// </summary>
    string[] Labels(string list) => player.Find(list).transform.Cast<Transform>().Select(item => item.gameObject.GetComponent<Text>().text).Order().ToArray();

    /// <summary>
    /// Items is a non-public instance field, read by reflection.
    /// </summary>
    List<ContentUI.Item> Items => (List<ContentUI.Item>)typeof(ContentUI).GetField("Items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.Game);

    Image[] Options => Enumerable.Range(1, 4).Select(i => player.Find($"{i}").GetComponent<Image>()).ToArray();

    /// <summary>
    /// Single throws unless exactly one item has the shown word.
    /// </summary>
    Sprite Answer => Items.Single(item => item.TextAnswer == Text("TextAnswer")).ImageAnswer;

    /// <summary>The label of an option that holds the answer's picture, or of one that does not.</summary>
    string Option(bool right) => Options.First(option => (option.sprite == Answer) == right).gameObject.name;

    [Fact]
    public void TopicsAreTheFoldersInQuestCollection()
    {
        player = new Player();
        Assert.True(Directory.Exists(collection));
        Assert.True(Shown("LanguageEmpty"));
        Assert.Empty(Labels("QuestSwitchList"));

        Folder("Animals");
        Folder("Colors");
        player.Game.SwitchLevel();
        Assert.False(Shown("LanguageEmpty"));
        Assert.Equal(new[] { "Animals", "Colors" }, Labels("QuestSwitchList"));
    }

    [Fact]
    public void ATopicListsItsCategories()
    {
        Folder("Animals/Farm");
        Folder("Animals/Wild");
        Folder("Colors");
        Click("Animals");
        Assert.False(Shown("QuestSwitch"));
        Assert.False(Shown("CategoryEmpty"));
        Assert.Equal(new[] { "Farm", "Wild" }, Labels("QuestSwitchListCategory"));

        Click("Topics", "Colors");
        Assert.True(Shown("CategoryEmpty"));
        Assert.Empty(Labels("QuestSwitchListCategory"));

        Click("Topics");
        Assert.True(Shown("QuestSwitch"));
        Assert.False(Shown("QuestSwitchCategory"));
    }

    [Fact]
    public void ACategoryLoadsItsPicturesAndSettings()
    {
        Folder("Animals/Farm", "cow.png", "horse.jpg", "pig.jpeg", "notes.txt", "duck.PNG");
        Folder("Animals/Empty");
        File.WriteAllText(Path.Combine(collection, "Animals/Farm/bad.png"), "not a picture");
        Click("Animals", "Farm");
        Assert.Equal(new[] { "cow", "horse", "pig" }, Items.Select(item => item.TextAnswer).Order());
        Assert.All(Items, item => Assert.Equal((3f, 2f), (item.ImageAnswer.rect.width, item.ImageAnswer.rect.height)));
        // With no settings file yet, loading a category leaves one at the QuestCollection root
        // holding Speed 1.0.
        Assert.Equal("{\"Speed\":1.0}", File.ReadAllText(Path.Combine(collection, "settings.json")));
        Assert.False(Shown("QuestLoad"));
        Assert.False(Shown("QuestEmpty"));

        // The file is read again on reloading the category: Speed 3.0 then shows as "3" in
        // TimeText1 after an answer.
        File.WriteAllText(Path.Combine(collection, "settings.json"), "{\"Speed\":3.0}");
        Click("Categories", "Farm", "1");
        Assert.Equal("3", Text("TimeText1"));

        Click("Categories", "Empty");
        Assert.True(Shown("QuestEmpty"));
        Assert.False(Shown("QuestLoad"));
    }

    [Fact]
    public void AQuestionShowsItsWordAndPictures()
    {
        Folder("Animals/Farm", Farm);
        Click("Animals", "Farm");
        var answer = Answer;
        Assert.Single(Options, option => option.sprite == answer);
        // Five pictures give four distinct sprites on the four options, one of them the answer's.
        Assert.Equal(4, Options.Select(option => option.sprite).Distinct().Count());
        Assert.Equal("0 / 5", Text("StatusAll"));
    }

    [Fact]
    public void AnAnswerIsCountedAndTimed()
    {
        Folder("Animals/Farm", Farm);
        File.WriteAllText(Path.Combine(collection, "settings.json"), "{\"Speed\":2.0}");
        Click("Animals", "Farm");
        Click(Option(right: true));
        Assert.Equal("1", Text("StatusTrue"));
        Assert.True(Shown("TrueUI"));
        Assert.False(Shown("FalseUI"));
        Assert.Equal("2", Text("TimeText1"));
        Assert.Equal(1f, player.Find("TimeImage1").GetComponent<Image>().fillAmount);

        // Speed 2 starts at "2" with full fill; 50 frames are 1 s, leaving "1" and fill 0.5; 55
        // more frames are 1.1 s, past the remaining second, so TrueUI is hidden.
        Frames(50);
        Assert.Equal("1", Text("TimeText1"));
        Assert.Equal(0.5f, player.Find("TimeImage1").GetComponent<Image>().fillAmount, 3);
        Frames(55);
        Assert.False(Shown("TrueUI"));

        Click(Option(right: false));
        Assert.Equal("1", Text("StatusFalse"));
        Assert.True(Shown("FalseUI"));
    }

    [Fact]
    public void SkipCountsWrongAndBackStopsAtTheFirst()
    {
        Folder("Animals/Farm", Farm);
        Click("Animals", "Farm");
        var first = Text("TextAnswer");
        // Back on the first question keeps it, and the count stays "0 / 5".
        Click("Back");
        Assert.Equal("0 / 5", Text("StatusAll"));
        Assert.Equal(first, Text("TextAnswer"));

        Click("Skip");
        Assert.Equal("1 / 5", Text("StatusAll"));
        Assert.Equal("1", Text("StatusFalse"));
        Assert.True(Shown("FalseUI"));
    }

    [Fact]
    public void TheEndShowsTheCountsAndAgainReplays()
    {
        Folder("Animals/Farm", Farm);
        Click("Animals", "Farm");
        // Five pictures make five questions: one right answer and three skips leave FinUI hidden,
        // and the fifth skip shows it with 1 right and 4 wrong.
        Click(Option(right: true), "Skip", "Skip", "Skip");
        Assert.False(Shown("FinUI"));
        Click("Skip");
        Assert.True(Shown("FinUI"));
        Assert.Equal("1", Text("StatusTrueFin"));
        Assert.Equal("4", Text("StatusFalseFin"));

        // Again starts over from Items[0] with every counter back at zero.
        Click("Again");
        Assert.False(Shown("FinUI"));
        Assert.Equal(Items[0].TextAnswer, Text("TextAnswer"));
        Assert.Equal(("0 / 5", "0", "0"), (Text("StatusAll"), Text("StatusTrue"), Text("StatusFalse")));
    }
}
