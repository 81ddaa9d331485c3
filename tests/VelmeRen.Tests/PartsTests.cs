/*
 * Unit checks on single parts: the shell helper's brew exit code and error text, its extraction of
 * repair commands from brew output, the step control's title styling, and the page's boolean
 * converter.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using VelmeRen.Controls;
using VelmeRen.Utils;
using Xunit;

namespace VelmeRen.Tests
{
    public class PartsTests
    {
        [Fact]
        public void RunBrewCommand_HandsBackStderr_WhenStdoutIsEmpty()
        {
            var (app, _) = TestApp.Start();
            var helper = app.Services.GetRequiredService<ShellCommandHelper>();

            // A missing formula makes brew fail with its message on stderr, so the output must
            // carry stderr when stdout is empty.
            Assert.Equal(1, helper.RunBrewCommand("install nothing-of-that-name", out var output));
            Assert.Contains("No available formula with the name \"nothing-of-that-name\"", output);
        }

        [Fact]
        public void ExtractCommands_PickTheLongestMatchingLine_OrNull()
        {
            var (app, _) = TestApp.Start();
            var helper = app.Services.GetRequiredService<ShellCommandHelper>();
            // Each command appears twice with different paths, and one line ends in \r\n. The
            // longer line must win, with its indentation and \r trimmed.
            var output = "  sudo chown -R $(whoami) /a\n  sudo chown -R $(whoami) /usr/local/Cellar\r\n  chmod u+w /a\n  chmod u+w /usr/local/Cellar\n";

            Assert.Equal("sudo chown -R $(whoami) /usr/local/Cellar", helper.ExtractFullSudoChownCommand(output));
            Assert.Equal("chmod u+w /usr/local/Cellar", helper.ExtractFullChownCheckCommand(output));
            // Output with no matching line yields null, and InstallBlueutil drops null results
            // before running repairs.
            Assert.Null(helper.ExtractFullSudoChownCommand("Error: No available formula"));
            Assert.Null(helper.ExtractFullChownCheckCommand("Error: No available formula"));
        }

        [Fact]
        public void StepControl_InProgress_EmphasisesTheTitle_AndKeepsIt()
        {
            var stepControl = new StepControl();
            var title = stepControl.FindByName<Label>("textLabel");

            stepControl.InProgress = true;
            // Turning progress off again must not undo the emphasis: the semibold font and full
            // opacity remain.
            stepControl.InProgress = false;

            Assert.Equal("OpenSansSemibold", title.FontFamily);
            Assert.Equal(1, title.Opacity);
        }

        [Fact]
        public void InvertBooleanConverter_InvertsBools_AndPassesOtherValues()
        {
            var (_, page) = TestApp.Start();
            var converter = (IValueConverter)page.Resources["InvertBooleanConverter"];

            Assert.Equal(false, converter.Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
            // Values that are not bool pass through unchanged.
            Assert.Equal("text", converter.Convert("text", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Null(converter.ConvertBack(null, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }
}
