// Plays the host: starts the stand-in game on this folder, draws the settings window once for each
// INPUT and saves the options on close.
using ElectricStonecutting;
using UnityEngine;
using Verse;

var mod = GameHost.Start(new ModContentPack("."), typeof(ElectricStonecuttingMod).Assembly)[0];
PrintResearch();
Console.WriteLine($"== {mod.SettingsCategory()} ==");
foreach (var input in args.DefaultIfEmpty(null))
{
    Console.WriteLine($"-- {input} --");
    GameHost.DrawFrame(mod, new Rect(0f, 0f, 860f, 580f), input);
    PrintResearch();
}
mod.WriteSettings();

static void PrintResearch()
{
    var project = DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Electricstonecutting");
    Console.WriteLine($"Research cost {project.baseCost}, tab {project.tab?.defName ?? "none"}, needs {Names(project.prerequisites)}; "
        + $"Electricity unlocks {Names(DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Electricity").UnlockedDefs)}; "
        + $"building needs {Names(DefDatabase<ThingDef>.GetNamedSilentFail("TableStonecutterElectric").researchPrerequisites)}");
}

static string Names(IEnumerable<Def> defs) => string.Join(",", defs.Select(d => d.defName));
