/*
 * Tests the translation of GUI text against the strmap.txt table that the fixture writes. The
 * table has exact "text|translation" entries and regex entries whose key and value1 groups are
 * translated in turn. It also covers a "pass" answer that leaves text alone, a cache, and new
 * strings recorded with TranslateApp's answer. All tests share that one file and append to it.
 */
#pragma warning disable CA1416
using System;
using System.IO;
using System.Threading;
using UintyEngineGUIPatch;
using UnityEngine;
using Xunit;

public class PatchFixture
{
    public PatchFixture()
    {
        TxtInjection.path = Path.Combine(AppContext.BaseDirectory, "strmap.txt");
        File.WriteAllLines(TxtInjection.path, new string[] { "NEW", "DOREGEX", "Gold|金币", "Wood|木材",
            @"^(?<key>[A-Za-z]+): (?<value1>\w+)$|key：value1", @"^(?<key>[A-Z]{2}\d+)$|pass", @"^(?<key>Cost) \d+$|费用", @"^Day (?<value1>\d+)$|第value1天" });
        // A shell script under the name TranslateApp.exe, made executable, runs TranslateApp.dll
        // through dotnet with whatever arguments it is given.
        string app = Environment.CurrentDirectory + @"\TranslateApp.exe";
        File.WriteAllText(app, "#!/bin/sh\nexec dotnet \"" + Path.Combine(AppContext.BaseDirectory, "TranslateApp.dll") + "\" \"$@\"\n");
        File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }
}

/// <summary>
/// xUnit builds PatchFixture once for the collection, before its first test runs.
/// </summary>
[CollectionDefinition("Patch")]
public class PatchCollection : ICollectionFixture<PatchFixture> { }

[Collection("Patch")]
public class PatchTests
{
    static string Map(string text) { return TxtInjection.DoInjection(text, null); }

    [Fact]
    public void LabelTranslatesAndSwitchesFontToArial()
    {
        GUIStyle style = new GUIStyle();
        TxtInjection.Label(new Rect(10, 10, 200, 20), "Gold", style);
        Assert.Equal("金币", TxtInjection.DoInjection("Gold", style));
        Assert.Equal("金币", TxtInjection.DoInjection("金币", style));
        Assert.Equal("42 %", TxtInjection.DoInjection("42 %", style));
        Assert.Equal("Arial", style.font.name);
    }

    [Fact]
    public void ExactEntry()
    {
        Assert.Equal("木材", Map("Wood"));
    }

    [Fact]
    public void RegexKeyAndValue()
    {
        // Wood: Gold matches the first regex, and its key Wood and its value1 Gold are each looked
        // up, giving 木材：金币. In Gold: 12, the 12 has no entry and stays as it is.
        Assert.Equal("木材：金币", Map("Wood: Gold"));
        Assert.Equal("金币：12", Map("Gold: 12"));
        Assert.Equal("Day 3", Map("Day 3"));
    }

    [Fact]
    public void PassKeepsTextAndRecordsNothing()
    {
        Assert.Equal("HP100", Map("HP100"));
        Assert.DoesNotContain(File.ReadAllLines(TxtInjection.path), l => l.StartsWith("HP100"));
    }

    [Fact]
    public void SecondCallIsServedFromCache()
    {
        Assert.Equal("费用 5", Map("Cost 5"));
        File.AppendAllLines(TxtInjection.path, new string[] { @"^(?<key>Cost) \d+$|花费" });
        // More than five seconds pass before the same text is asked for again. Cost 5 keeps its
        // first answer, while Cost 7, not asked for before, takes the appended rule.
        Thread.Sleep(5100);
        Assert.Equal("费用 5", Map("Cost 5"));
        Assert.Equal("花费 7", Map("Cost 7"));
    }

    [Fact]
    public void NewStringIsRecordedWithTranslateAppAnswer()
    {
        Assert.Equal("Copper", Map("Copper"));
        Assert.Contains("Copper|【Copper】", File.ReadAllLines(TxtInjection.path));
    }
}
