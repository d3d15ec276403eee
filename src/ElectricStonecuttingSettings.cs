/*
 * Keeps two saved options for the electric stonecutting research and writes them into the game's
 * loaded research and building definitions. The mod constructor loads the options into a static
 * field, and the settings window edits that field while it is drawn. ApplySettings runs once at
 * startup and again each time the window draws, so changes take effect at once. It reads the
 * static field directly, so the options must be loaded before it runs.
 */
using UnityEngine;
using Verse;

namespace ElectricStonecutting
{
    public class ElectricStonecuttingSettings : ModSettings
    {
        public int researchCost = 500;
        public bool disableResearch = false;

        public override void ExposeData()
        {
            // A key missing from saved data falls back to 500, the same value as the field
            // initializer and the Default button.
            Scribe_Values.Look(ref researchCost, "researchCost", 500);
            Scribe_Values.Look(ref disableResearch, "disableResearch", false);
            base.ExposeData();
        }      
    }

    public class ElectricStonecuttingMod : Mod
    {
        public static ElectricStonecuttingSettings settings;

        public ElectricStonecuttingMod(ModContentPack content) : base(content)
        {
            // Stored statically so the static initializer class can read the options without a mod
            // instance.
            settings = this.GetSettings<ElectricStonecuttingSettings>();
        }

        public override string SettingsCategory() => "Electric Stonecutting Table";

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            // Text anchor and font are global GUI state, so they are saved here and restored after
            // the checkbox so later labels use the previous style.
            var oldAnchor = Text.Anchor;
            var oldFont = Text.Font;
            Text.Anchor = TextAnchor.MiddleLeft;
            Text.Font = GameFont.Medium;

            listing.CheckboxLabeled("Disable research", ref settings.disableResearch);

            Text.Font = oldFont;
            Text.Anchor = oldAnchor;

            listing.Label("Disabling it won't require a game restart but re-enabling it again does.");
            listing.Gap(36f);

            if (!settings.disableResearch)
            {
                listing.Label($"Research cost: {settings.researchCost}");

                // One 24-pixel row is split into minus, bar, plus and Default with 4-pixel gaps;
                // for a 400-wide row the bar is 400-48-80-12 = 260, minus spans 0–24, the bar
                // 28–288, plus 292–316 and Default 320–400.
                Rect sliderRect = listing.GetRect(24f);
                float buttonWidth = 24f;
                float textFieldWidth = 80f;

                Rect minusRect = new Rect(sliderRect.x, sliderRect.y, buttonWidth, sliderRect.height);
                Rect plusRect = new Rect(sliderRect.x + sliderRect.width - buttonWidth - textFieldWidth - 4f, sliderRect.y, buttonWidth, sliderRect.height);

                Rect barRect = new Rect(
                    minusRect.xMax + 4f,
                    sliderRect.y,
                    sliderRect.width - buttonWidth * 2f - textFieldWidth - 12f,
                    sliderRect.height
                );

                Rect defaultButtonRect = new Rect(
                    plusRect.xMax + 4f,
                    sliderRect.y,
                    textFieldWidth,
                    sliderRect.height
                );

                // The buttons step by one and clamp to the slider's 1–500 range.
                if (Widgets.ButtonText(minusRect, "-"))
                    settings.researchCost = Mathf.Max(1, settings.researchCost - 1);

                if (Widgets.ButtonText(plusRect, "+"))
                    settings.researchCost = Mathf.Min(500, settings.researchCost + 1);

                // Drawn after the buttons, so a button change becomes the slider's current value;
                // the cast truncates the float result toward zero.
                settings.researchCost = (int)Widgets.HorizontalSlider(barRect, settings.researchCost, 1, 500);

                if (Widgets.ButtonText(defaultButtonRect, "Default"))
                    settings.researchCost = 500;

                listing.Label("Changing the research cost does NOT require a game restart.");

                listing.Gap(48f);
            }

            listing.Label("Note:\n\nAs this is an \"Industrial\" type of building, if you are playing as tribal the research cost will show double in the research tab.\nThis is vanilla behavior.\n\nFor this reason I highly recommend the mod:");
            if (listing.ButtonText("Tech Advancing (Steam Workshop)"))
                Application.OpenURL("https://steamcommunity.com/sharedfiles/filedetails/?id=735268789");

            listing.End();

            // Applied on every draw of the window.
            ElectricStonecuttingInitializer.ApplySettings();

            base.DoSettingsWindowContents(inRect);
        }
    }

    [StaticConstructorOnStartup]
    public static class ElectricStonecuttingInitializer
    {
        /// <summary>
        /// Holds the project's tab from the first call, before disabling sets it to null, so
        /// re-enabling can put it back.
        /// </summary>
        private static RimWorld.ResearchTabDef originalTab;

        /// <summary>
        /// Applies the saved options once when the game starts.
        /// </summary>
        static ElectricStonecuttingInitializer()
        {
            ApplySettings();
        }

        public static void ApplySettings()
        {
            var project = DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Electricstonecutting");
            var electricityProject = DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Electricity");
            var stonecuttingProject = DefDatabase<ResearchProjectDef>.GetNamedSilentFail("Stonecutting");
            var building = DefDatabase<ThingDef>.GetNamedSilentFail("TableStonecutterElectric");

            // Nothing changes unless both the research project and the building exist.
            if (project == null || building == null)
                return;

            if (originalTab == null)
                originalTab = project.tab;

            if (ElectricStonecuttingMod.settings.disableResearch)
            {
                project.baseCost = 0f;
                project.tab = null;
                project.prerequisites.Clear();

                // Each unlock of the project is added to Electricity only if it is not already
                // there, so repeated calls on every redraw add no duplicates.
                if (electricityProject != null)
                {
                    foreach (var unlock in project.UnlockedDefs)
                    {
                        if (!electricityProject.UnlockedDefs.Contains(unlock))
                            electricityProject.UnlockedDefs.Add(unlock);
                    }
                }

                // Clearing first makes repeated calls idempotent; the building then needs only
                // Stonecutting and Electricity, whichever exist.
                building.researchPrerequisites.Clear();
                if (stonecuttingProject != null)
                    building.researchPrerequisites.Add(stonecuttingProject);
                if (electricityProject != null)
                    building.researchPrerequisites.Add(electricityProject);
            }
            else
            {
                // The int option becomes the float base cost, e.g. 250 gives 250.
                project.baseCost = ElectricStonecuttingMod.settings.researchCost;
                project.tab = originalTab;

                if (electricityProject != null)
                {
                    foreach (var unlock in project.UnlockedDefs)
                    {
                        // Takes the project's unlocks back off Electricity, reversing what the
                        // disabled branch added.
                        electricityProject.UnlockedDefs.Remove(unlock);
                    }
                }

                building.researchPrerequisites.Clear();
                if (stonecuttingProject != null)
                    building.researchPrerequisites.Add(stonecuttingProject);
                if (electricityProject != null)
                    building.researchPrerequisites.Add(electricityProject);
                // The project itself is required again only while research is enabled.
                building.researchPrerequisites.Add(project);
            }
        }
    }
}
