/*
 * One test a job of shared/JOBS.md, then the rules they rest on, through the plugin loaded as the
 * start loads it. Statics and patches are shared, so all sit in one class, run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using SpiritPick;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so the constructor and Dispose frame every test: a
/// fresh temporary config folder, an emptied character list and console output captured into
/// _console.
/// </summary>
public class PluginTests : IDisposable
{
    private readonly StringWriter _console = new StringWriter();
    /// <summary>
    /// Saved before the constructor redirects Console, so Dispose can put standard output back.
    /// </summary>
    private readonly TextWriter _stdout = Console.Out;
    private readonly GameObject _host = new GameObject("BepInEx");
    private readonly string _path;
    private Player _player;

    private string Output => _console.ToString();

    public PluginTests()
    {
        // BaseUnityPlugin reads this static in its constructor, so it must be set before Load adds
        // the Plugin; _path joins the folder and the .cfg name the same way the base class does.
        BaseUnityPlugin.ConfigFolder = Directory.CreateTempSubdirectory().FullName;
        _path = Path.Combine(BaseUnityPlugin.ConfigFolder, Plugin.Guid + ".cfg");
        // The list is static and otherwise never emptied, so summons left by an earlier test would
        // count as live instances in this one.
        Character.GetAllCharacters().Clear();
        Console.SetOut(_console);
    }

    public void Dispose()
    {
        // Sends OnDestroy to the plugin so its teardown runs before the folder it wrote to is
        // deleted.
        UnityEngine.Object.Destroy(_host);
        Console.SetOut(_stdout);
        Directory.Delete(BaseUnityPlugin.ConfigFolder, true);
    }

    private void Load(string mode = null, string language = "English")
    {
        // Writing the file before the plugin loads means Bind's Reload finds Mode there instead of
        // the default.
        if (mode != null) Edit(mode);
        _player = World.Setup(language);
        _host.AddComponent<Plugin>();
    }

    private void Edit(string mode)
    {
        // The file clock is coarse: wait so that the edit gets a later write time.
        Thread.Sleep(50);
        // Only the Mode entry is written; Reload sets entries found in the file and leaves the
        // others as they are.
        File.WriteAllText(_path, "[General]\nMode = " + mode + "\n");
    }

    private SpawnAbility Cast(Character owner = null, GameObject[] prefabs = null)
    {
        SpawnAbility staff = World.Staff();
        // A null argument keeps the four prefabs World.Staff gave.
        staff.m_spawnPrefab = prefabs ?? staff.m_spawnPrefab;
        staff.Setup(owner ?? _player);
        return staff;
    }

    /// <summary>
    /// Assert.Same compares references, so a replacement array fails even if it holds the same
    /// prefabs in the same order.
    /// </summary>
    private void AssertLeftAsItIs(GameObject[] prefabs, Character owner = null) =>
        Assert.Same(prefabs, Cast(owner, prefabs).m_spawnPrefab);

    private static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name);

    [Fact]
    public void LoadWritesFillAndUnloadRemovesThePatch()
    {
        Load();
        Assert.Contains("Mode = Fill", File.ReadAllText(_path));
        UnityEngine.Object.Destroy(_host);
        // With the host destroyed, a cast keeps all four prefabs, so nothing narrows the list any
        // more.
        Assert.Equal(4, Cast().m_spawnPrefab.Length);
    }

    [Fact]
    public void AnimalModeSummonsThatAnimal()
    {
        Load("Wolf");
        Assert.Equal("Wolf_spiritcaller", Cast().m_spawnPrefab.Single().name);
        Assert.Contains("Summon mode Wolf: Wolf_spiritcaller", Output);
    }

    [Fact]
    public void FillTakesTheFewestBelowTheCap()
    {
        Load();
        // Four prefabs at a cap of two each allow eight summons: the first four picks must all
        // differ, and once eight are out the ninth cast keeps all four.
        string[] picks = Enumerable.Range(0, 8).Select(_ => Cast().m_spawnPrefab.Single().name).ToArray();
        Assert.Equal(4, picks.Take(4).Distinct().Count());
        Assert.Equal(4, Cast().m_spawnPrefab.Length);
    }

    [Fact]
    public void EditedConfigIsReloadedAfterHalfASecond()
    {
        Load();
        _host.SendMessage("Update");
        Edit("Bear");
        // The Update right after the edit must not report it; only one after the 600 ms wait does.
        _host.SendMessage("Update");
        Assert.DoesNotContain("Mode changed", Output);
        Thread.Sleep(600);
        _host.SendMessage("Update");
        Assert.Contains("Mode changed to Bear", Output);
        Assert.Contains("[Center] Spirits: Bear", Output);
    }

    [Fact]
    public void OtherCasterOtherStaffOneSummonAndRandomLeaveTheList()
    {
        Load();
        GameObject[] all = ZNetScene.instance.m_prefabs.ToArray();
        AssertLeftAsItIs(all, new GameObject("Other").AddComponent<Player>());
        // The Skeleton is not one of the scene's spirit prefabs, so a staff that holds it counts
        // as another staff.
        AssertLeftAsItIs(new[] { Prefab("Wolf_spiritcaller"), new GameObject("Skeleton").AddComponent<Character>().gameObject });
        AssertLeftAsItIs(new[] { Prefab("Wolf_spiritcaller") });
        Edit("Random");
        _host.SendMessage("Update");
        AssertLeftAsItIs(all);
    }

    [Fact]
    public void AnimalMissingFromTheStaffWarnsAndLeavesTheList()
    {
        Load("Bear");
        AssertLeftAsItIs(new[] { Prefab("Wolf_spiritcaller"), Prefab("Boar_spiritcaller") });
        Assert.Contains("Bjorn_spiritcaller not in the staff's summons", Output);
    }

    [Fact]
    public void UnknownModeWarnsAndMeansFillQuietly()
    {
        // Lower-case "wolf" is not taken as Wolf; the single prefab of the next cast shows Fill is
        // in force.
        Load("wolf");
        Assert.Contains("Unknown Mode 'wolf', using Fill", Output);
        Assert.Single(Cast().m_spawnPrefab);
        Edit("bear");
        _host.SendMessage("Update");
        Assert.Contains("Unknown Mode 'bear', using Fill", Output);
        // Going from one unknown mode to another leaves Fill as it was, so no change is reported.
        Assert.DoesNotContain("Mode changed", Output);
    }

    [Fact]
    public void SpanishMessageNamesFill()
    {
        // World.Setup gives Localization the Spanish words and language before the plugin loads.
        Load("Wolf", "Spanish");
        Edit("Fill");
        _host.SendMessage("Update");
        Assert.Contains("[Center] Espíritus: Rellenar", Output);
    }
}
