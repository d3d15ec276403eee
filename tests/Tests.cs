/*
 * The game is started once, in the static constructor, with its config folder in a fresh temp
 * directory and a saved cost of 250. Each test then drives the settings window through
 * GameHost.DrawFrame with click or slider inputs and checks ElectricStonecuttingMod.settings and
 * the loaded defs. The settings object, the def list, Widgets.input and Text are static and shared
 * by all tests, so each test first sets the options it depends on. Draw captures the window's
 * printed widgets by redirecting Console.
 */
using ElectricStonecutting;
using UnityEngine;
using Verse;
using Xunit;

public class Tests
{
    /// <summary>
    /// Climbs four folder levels up from the test build output.
    /// </summary>
    static readonly string Root = AppContext.BaseDirectory + "../../../..";
    static readonly (float, string, string) AtStartup;

    // The game starts once, with a saved cost of 250.
    static Tests()
    {
        Mod.ConfigFolder = Directory.CreateTempSubdirectory().FullName;
        // The file is written before Start, so the mod that Start creates reads a cost of 250.
        // AtStartup records the research state before any later test changes it.
        Saved(250, false);
        Start(Root);
        AtStartup = (Project.baseCost, Project.tab?.defName, Needs);
    }

    static ElectricStonecuttingSettings Settings => ElectricStonecuttingMod.settings;
    static ResearchProjectDef Project => DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Electricstonecutting");
    static List<Def> ElectricityUnlocks => DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Electricity").UnlockedDefs;
    static ThingDef Building => DefDatabase<ThingDef>.GetNamedSilentFail("TableStonecutterElectric");
    static string Needs => string.Join(",", Building.researchPrerequisites.Select(d => d.defName));

    static Mod Start(string root) => GameHost.Start(new ModContentPack(root), typeof(ElectricStonecuttingMod).Assembly)[0];

    /// <summary>
    /// The first mod only provides the settings object to fill and write. The second is built after
    /// the file exists, so it reads back what was saved.
    /// </summary>
    static Mod Saved(int cost, bool disabled)
    {
        var mod = new ElectricStonecuttingMod(null);
        (Settings.researchCost, Settings.disableResearch) = (cost, disabled);
        mod.WriteSettings();
        return new ElectricStonecuttingMod(null);
    }

    /// <summary>
    /// Each input is one frame, and the returned text holds the output of all frames in order.
    /// </summary>
    static string Draw(Mod mod, params string[] inputs)
    {
        var window = new StringWriter();
        Console.SetOut(window);
        foreach (var input in inputs)
            GameHost.DrawFrame(mod, default, input);
        return window.ToString();
    }

    [Fact]
    public void Constructor_loads_saved_options_and_defaults()
    {
        Saved(42, true);
        Assert.Equal((42, true), (Settings.researchCost, Settings.disableResearch));
        // An empty block gives every Look call no element, so each option falls back to its
        // default, which is 500 and false.
        File.WriteAllText(Mod.ConfigFolder + "/ElectricStonecuttingMod.xml", "<SettingsBlock />");
        new ElectricStonecuttingMod(null);
        Assert.Equal((500, false), (Settings.researchCost, Settings.disableResearch));
    }

    [Fact]
    public void Cost_buttons_slider_and_default_reach_the_research_at_once()
    {
        var mod = Start(Root);
        (Settings.researchCost, Settings.disableResearch) = (2, false);
        // Starting at 2, two presses of "-" must end at 1, not 0. The slider to 499 and then two
        // presses of "+" must end at 500.
        Draw(mod, "-", "-");
        Assert.Equal(1, Settings.researchCost);
        Draw(mod, "499", "+", "+");
        Assert.Equal(500, Settings.researchCost);
        // The slider value 250.7 must become a cost of 250, and baseCost must follow within the
        // same frame.
        Draw(mod, "250.7");
        Assert.Equal((250, 250f), (Settings.researchCost, Project.baseCost));
        Draw(mod, "Default");
        Assert.Equal(500, Settings.researchCost);
    }

    [Fact]
    public void Checkbox_link_and_text_style()
    {
        var mod = Saved(500, false);
        Assert.DoesNotContain("Research cost", Draw(mod, "Disable research"));
        Assert.True(Settings.disableResearch);
        Assert.Equal((TextAnchor.UpperLeft, GameFont.Small), (Text.Anchor, Text.Font));
        Assert.Contains("Opening https://steamcommunity.com/sharedfiles/filedetails/?id=735268789", Draw(mod, "Tech Advancing (Steam Workshop)"));
    }

    [Fact]
    public void Startup_applies_saved_cost() => Assert.Equal((250f, "Main", "Stonecutting,Electricity,Electricstonecutting"), AtStartup);

    [Fact]
    public void Disabling_frees_research_at_once()
    {
        var mod = Start(Root);
        Settings.disableResearch = false;
        Draw(mod, "Disable research");
        // One frame that disables research must clear the cost, the tab and the prerequisites
        // together.
        Assert.Equal((0f, null, 0), (Project.baseCost, Project.tab, Project.prerequisites.Count));
        // After two more frames, the building must need only Stonecutting and Electricity, and
        // Electricity must unlock it.
        Draw(mod, null, null);
        Assert.Single(ElectricityUnlocks, Building);
        Assert.Equal("Stonecutting,Electricity", Needs);
    }

    [Fact]
    public void Re_enabling_restores_research()
    {
        var mod = Start(Root);
        (Settings.researchCost, Settings.disableResearch) = (300, true);
        // A frame with no input comes first, then the toggle. The saved cost of 300 and the Main
        // tab must return, while the prerequisites stay empty.
        Draw(mod, null, "Disable research");
        Assert.Equal((300f, "Main", 0), (Project.baseCost, Project.tab.defName, Project.prerequisites.Count));
        Assert.DoesNotContain(Building, ElectricityUnlocks);
        Assert.Equal("Stonecutting,Electricity,Electricstonecutting", Needs);
    }

    [Fact]
    public void Without_mod_defs_nothing_throws() => Draw(Start(Directory.CreateTempSubdirectory().FullName), "Disable research");
}
