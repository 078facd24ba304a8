/*
 * Exercises the static TenProjectPresetManager through its presets file. With no file, LoadPresets
 * gives four built-in presets, all named "Default". A preset made from an APK project is saved,
 * reloaded as the last-used preset and applied to a new project. A file with a record lacking a
 * project type loads back to the built-ins. The file is deleted before and after the test because
 * the manager's state and file outlive it.
 */
using System.IO;
using System.Linq;
using DALSAFEN.Logic.TenSolution.TenProject;
using DALSAFEN.Logic.TenSolution.TenProject.ApkProject;
using DALSAFEN.Logic.TenSolution.TenProject.Presets;
using Xunit;

namespace DALSAFEN.Tests.DALSAFEN
{
    public class PresetTests
    {
        [Fact]
        public void PresetMadeFromAProjectIsSavedLoadedAndAppliedToANewProject()
        {
            File.Delete(TenProjectPresetManager.PresetsFilePath);
            try
            {
                TenProjectPresetManager.LoadPresets();
                // Distinct folds the four entries into one name, so this checks that every
                // built-in preset is named "Default".
                Assert.Equal(new[] { "Default" }, TenProjectPresetManager.Presets.Select(p => p.PresetName).Distinct());
                Assert.Equal(4, TenProjectPresetManager.Presets.Count);
                Assert.Null(TenProjectPresetManager.GetLastUsedPreset());

                string folder = TestFolders.Create();
                var project = new ApkProjectViewModel(null, Path.Combine(folder, "App", "App.apkproject"));
                // Gives the project the full default settings before two of them are changed, so
                // the preset captures a complete set.
                project.LoadXmlSettings(ApkProjectViewModel.GetStaticDefaultSettings());
                project.PushPath = "/data/app/";
                project.UseAdbInstall = true;
                TenProjectPresetManager.CreatePresetFromProject("User app", project);
                // Last relies on CreatePresetFromProject appending the new preset to the list.
                TenProjectPresetManager.SetLastUsedPreset(TenProjectPresetManager.Presets.Last());
                TenProjectPresetManager.SavePresets();

                TenProjectPresetManager.LoadPresets();
                TenProjectPresetViewModel preset = TenProjectPresetManager.GetLastUsedPreset();
                Assert.Equal("User app", preset.PresetName);
                Assert.Equal(TenProjectType.Apk, preset.ProjectType);
                // Four built-in presets plus the one created gives 5 after the reload.
                Assert.Equal(5, TenProjectPresetManager.Presets.Count);
                Assert.Contains(TenProjectPresetManager.Presets, p => p.PresetName == "User app" && p.ProjectType == TenProjectType.Apk);

                // As TenProjectFactory does for a new project: the preset's settings override the loaded ones.
                var created = new ApkProjectViewModel(null, Path.Combine(folder, "New", "New.apkproject"));
                created.LoadXmlSettings(preset.Settings);
                Assert.Equal("/data/app/", created.PushPath);
                Assert.True(created.UseAdbInstall);
                Assert.True(created.DecompileResources);

                // A record without a project type is skipped.
                File.WriteAllText(TenProjectPresetManager.PresetsFilePath, "<Presets><Preset Name=\"Broken\" /></Presets>");
                TenProjectPresetManager.LoadPresets();
                // The broken record is skipped and the built-in four remain.
                Assert.Equal(4, TenProjectPresetManager.Presets.Count);
                Assert.DoesNotContain(TenProjectPresetManager.Presets, p => p.PresetName == "Broken");
            }
            finally
            {
                File.Delete(TenProjectPresetManager.PresetsFilePath);
            }
        }
    }
}
