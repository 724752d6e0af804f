using System.IO;
using CalnoRen.Techniques;
using com.calnoren.pstouch;
using PSTouchHost;

namespace PSTouch.Tests
{
    /// <summary>The method editor's list rows: Mixed Mode's stages and the multistep levels.</summary>
    public partial class MethodEditorTests
    {
        [Fact]
        public void Mixed_mode_stages_are_added_by_stage_type_and_saved()
        {
            OpenEditor();
            PickTechnique("Mixed Mode");
            // The stage type spinner starts at its prompt; each pick adds a stage row and goes back to the prompt.
            App.Row("Add stage", 1);
            App.Row("Add stage", 3);
            var screen = App.Screen();
            Assert.Contains("txt_StageTitle: 1: Constant E", screen);
            Assert.Contains("txt_StageTitle: 2: Sweep E", screen);
            Assert.Contains("Spinner: Select a stage type", screen);
            App.Type("Run time", "0");
            WaitFor("Run time value must be between 0.001 and 100000.");
            // The first stage's error holds though the last stage (Sweep E) is valid.
            Assert.True(AppSession.MethodHasErrors, App.Screen());
            App.Type("Run time", "2.5");
            Assert.False(AppSession.MethodHasErrors, App.Screen());
            // Each stage's vs-previous box is saved and loaded back (a Constant I stage, with no galvanostat, is flagged but saved).
            App.Row("Add stage", 2);
            var boxes = new[] { "E dc versus previous stage", "i versus previous stage" };
            foreach (var box in boxes) App.Tap(box);

            var saved = File.ReadAllText(SaveMethod("mixed"));
            Assert.Matches("STAGETYPE=0(.|\\n)*=2.5(.|\\n)*STAGETYPE=2", saved);
            foreach (var box in boxes) App.Tap(box);
            LoadMethod("mixed");
            WaitUntil(() => System.Array.TrueForAll(boxes, box => App.FindInput<Android.Widget.CheckBox>(box).Checked));

            // An EIS stage has no row; the Constant E stage after it still loads into the first row.
            var eis = new MixedMode();
            eis.AddStage(MixedMode.EnumMixedModeStageType.Impedance);
            eis.AddStage(MixedMode.EnumMixedModeStageType.ConstantE);
            CalnoRen.CalbeNia.LoadSaveHelperFunctions.SaveMethod(eis, Path.Combine(AppSession.CurrentDirectory, "eis.psmethod"));
            LoadMethod("eis");
            WaitUntil(() => App.Screen() is var s && s.Contains("txt_StageTitle: 1: Constant E") && !s.Contains("2: Sweep E"));
            NoCrash();
        }

        [Fact]
        public void Mixed_mode_stage_dragged_by_its_handle_is_saved_in_its_new_place()
        {
            OpenEditor();
            PickTechnique("Mixed Mode");
            App.Row("Add stage", 1);
            App.Row("Add stage", 3);
            App.Drag("img_rearrange", 1, 0);
            Assert.Matches("STAGETYPE=2(.|\\n)*STAGETYPE=0", File.ReadAllText(SaveMethod("dragged")));
            NoCrash();
        }

        [Fact]
        public void Multistep_levels_follow_the_number_of_levels_and_are_saved()
        {
            OpenEditor();
            PickTechnique("MultiStep Amperometry");
            App.Type("Number of levels", "3");
            Assert.Contains("methodEditorMultiStepLevelTxt: Level 3", App.Screen());
            App.Type("E level 2", "0.3");
            Assert.False(AppSession.MethodHasErrors, App.Screen());
            Assert.Contains("mode=0;0.3;0", File.ReadAllText(SaveMethod("levels")));

            App.Type("Number of levels", "");
            WaitFor("Number of levels value is not a valid number.");
            Assert.DoesNotContain("methodEditorMultiStepLevelTxt: Level", App.Screen());

            // A loaded method gets a row for each of its levels, filled with its values.
            LoadMethod("levels");
            WaitUntil(() => AppSession.MethodForEditor is MultistepAmperometry m && m.nSteps == 3);
            AppHost.Idle();
            Assert.Contains("methodEditorMultiStepLevelTxt: Level 3", App.Screen());
            Assert.Equal("0.3", App.FindInput<Android.Widget.EditText>("E level 2").Text);
            NoCrash();
        }
    }
}
