/*
 * One test a job the plugin does, each started the way the host starts it.
 */
namespace DefaultWinPlugin.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using NAudio.CoreAudioApi;
    using WindowsStandIn;
    using Xunit;
    using Zalbevan;

    /// <summary>
    /// HostTest reloads machine.json before every test, so each test starts from the same volumes,
    /// mutes and brightness values. The absolute values asserted below therefore never depend on
    /// what another test changed.
    /// </summary>
    public class JobTests : HostTest
    {
        [Fact]
        public void Load_GivesDesktopSuperGroupToActionsWithoutOne_AndReadsEmbeddedIcons()
        {
            // Actions are keyed by name, so a duplicate action name would make ToDictionary throw
            // and fail the test before any assertion runs.
            var superGroups = this.Host.Plugin.GetActions().ToDictionary(a => a.Name, a => a.SuperGroupName);
            Assert.Equal(GenericActions.DesktopSuperGroupName, superGroups["volume_increase"]);
            Assert.Equal("Media", superGroups["media_toggle"]);

            var info = this.Host.Plugin.Info;
            Assert.All(new[] { info.Icon16x16, info.Icon32x32, info.Icon48x48, info.Icon256x256 }, icon => Assert.NotEmpty(icon.Data));
            Assert.Equal(344311u, info.BackgroundColor);
        }

        [Fact]
        public void SystemLock_LocksTheWorkstation()
        {
            this.Run("run system_lock");

            // Recorded(1) polls the record file every 50 ms, up to 100 times, until it holds one
            // line. Exact array equality then also fails if anything beyond the lock was recorded.
            Assert.Equal(new[] { "[windows] LockWorkStation: workstation locked" }, this.Recorded(1));
        }

        [Fact]
        public void SystemActions_ListsTheLockCommand()
            => Assert.Contains(this.Host.Plugin.GetActions(), a => a.Name == "system_lock" && a.DisplayName == "Lock system");

        [Fact]
        public void VolumeCommands_StepTheSpeakersOnePoint()
        {
            this.Run("run volume_increase");
            // The precision of 3 compares after rounding to three decimals, which absorbs float
            // error. Starting from 0.40, one increase gives 0.41, and the two decreases that
            // follow give 0.39.
            Assert.Equal(0.41f, Machine.Endpoint(Speakers).Volume, 3);

            this.Run("run volume_decrease", "run volume_decrease");
            Assert.Equal(0.39f, Machine.Endpoint(Speakers).Volume, 3);
        }

        [Fact]
        public void MediaCommands_SendTheMediaKeys()
        {
            var text = this.Run("run media_toggle", "run media_stop", "run media_next", "run media_prev");

            // In the regex "." does not match a newline, so each ".*\n.*" spans exactly one line
            // break. The four media keys must therefore appear in this order on four consecutive
            // output lines.
            Assert.Matches("media play-pause.*\n.*media stop.*\n.*media next track.*\n.*media previous track", text);
        }

        [Fact]
        public async Task MenuBar_PressesAndReleasesLeftAlt_AndDropsAnOverlappingPress()
        {
            Assert.Matches("key LALT down modifiers None.*\n.*key LALT up modifiers None", this.Run("run menubar"));

            // Both tasks wait at the barrier and then call RunCommand directly, bypassing
            // Host.Execute, so the two presses start at nearly the same moment and overlap.
            using var barrier = new Barrier(2);
            var presses = Enumerable.Range(0, 2).Select(_ => Task.Run(() =>
            {
                barrier.SignalAndWait();
                this.Host.Plugin.RunCommand("menubar", null);
            }));
            await Task.WhenAll(presses);

            // Run with no lines only settles queued work and returns everything printed since the
            // previous Run, which includes both tasks' output. A single "LALT down" means the
            // second, overlapping press was dropped.
            Assert.Single(Regex.Matches(this.Run(), "LALT down"));
        }

        [Fact]
        public void SetBrightness_Sets75OnActiveMonitors()
        {
            this.Run("run monitor_set_brightness");

            // Only active monitors are set. The third monitor keeps its 50, so the sample machine
            // is expected to mark it inactive.
            Assert.Equal(new Byte[] { 75, 75, 50 }, Machine.State.Monitors.Select(m => m.Brightness));
        }

        [Fact]
        public void ChangeBrightness_AddsTheDiffClampedTo0And100()
        {
            this.Run("adjust monitor_change_brightness 10");
            // The diff is added to each active monitor's current level and clamped. The first
            // monitor ends at 100, so it started at 90 or more; the second goes from 20 to 30.
            // Then -40 acts on these results: 100 becomes 60, and 30 becomes -10, clamped to 0.
            Assert.Equal(new Byte[] { 100, 30, 50 }, Machine.State.Monitors.Select(m => m.Brightness));

            this.Run("adjust monitor_change_brightness -40");
            Assert.Equal(new Byte[] { 60, 0, 50 }, Machine.State.Monitors.Select(m => m.Brightness));
        }

        [Fact]
        public void TaskSwitcher_ListsRunningApplications_AndPressActivatesAndCloses()
        {
            var pid = Environment.ProcessId;
            // The listing shows each running application as "button <pid>: <process name> |", and
            // the test process itself must be among them.
            Assert.Contains($"button {pid}: {Process.GetCurrentProcess().ProcessName} |", this.Run("Task Switcher list"));

            var text = this.Run($"Task Switcher press {pid}");

            Assert.Contains($"activate process {pid}", text);
            Assert.Contains("Task Switcher closed", text);
        }

        [Fact]
        public void VolumeDial_StepsTogglesMuteAndFollowsTheDefaultDevice()
        {
            // A turn of 3 is expected to raise the volume by a single point, from 0.40 to 0.41,
            // not by three.
            Assert.Contains("Volume value 41.0", this.Run("VolumeAdjustment turn 3"));
            Assert.Equal(0.41f, Machine.Endpoint(Speakers).Volume, 3);

            Assert.Contains("Volume value Muted", this.Run("VolumeAdjustment press"));
            Assert.True(Machine.Endpoint(Speakers).Mute);

            // SwitchDefault notifies every registered client once per role, three times in all.
            // The empty Run lets the dial's queued handling finish before the listing, which must
            // then show the headphones' 25.
            Machine.SwitchDefault(DataFlow.Render, Headphones);
            this.Run();
            Assert.Contains("Volume: 25.0", this.Run("VolumeAdjustment list"));
        }

        [Fact]
        public void MixerFolders_ListDeviceThenSystemSoundsThenApps_TurnSetsVolume_PressMutesOneSession()
        {
            var buttons = Buttons(this.Run("Volume list"));
            // The endpoint and system sounds must come first, in that order. The app sessions are
            // sorted before comparing, because only their presence is asserted, not their order.
            Assert.Equal(new[] { Speakers, SystemSounds }, buttons.Take(2));
            Assert.Equal(new[] { Browser, Player }, buttons.Skip(2).OrderBy(id => id));

            // Turning the endpoint by 5 moves it from 0.40 to 0.45, and the next listing reports
            // it as 45.
            this.Run($"Volume turn {Speakers} 5");
            Assert.Equal(0.45f, Machine.Endpoint(Speakers).Volume, 3);
            Assert.Contains($"encoder {Speakers}: Speakers (High Definition Audio) = 45", this.Run("Volume list"));

            this.Run($"Volume press {Player}");
            Assert.True(Machine.Session(Player).Mute);
            // The press mutes only the Player session; the Browser session and the Speakers
            // endpoint must stay unmuted.
            Assert.False(Machine.Session(Browser).Mute || Machine.Endpoint(Speakers).Mute);
            Assert.Contains($"button {Player}: Set unmute", this.Run("Volume list"));

            // The capture folder lists the microphone endpoint and then its one app session, with
            // no system sounds entry.
            Assert.Equal(new[] { Microphone, Microphone + "|voice.exe|4300" }, Buttons(this.Run("Microphones list")));
        }

        [Fact]
        public void MixerFolder_RelistsWhenTheDefaultDeviceSwitches()
        {
            // The folder must be open for the default-device switch below to make it relist.
            this.Run("Volume open");

            Machine.SwitchDefault(DataFlow.Render, Headphones);

            // The NewLine right after the id means the headphones endpoint is the only button
            // listed, with no sessions beside it.
            Assert.Contains($"Volume buttons: {Headphones}{Environment.NewLine}", this.Run());
        }

        [Fact]
        public void MixerPages_ListNamesAndValues_TurnAndPressReachTheItem()
        {
            Assert.Contains($"Rotate {Player}: Mute Music Player | Volume Music Player = 80", this.Run("Audio Speaker Mixer list"));

            // Player is listed at 80, so a turn of -30 gives 50, stored as 0.50.
            this.Run($"Audio Speaker Mixer turn {Player} -30");
            Assert.Equal(0.5f, Machine.Session(Player).Volume, 3);

            this.Run($"Audio Microphone Mixer press {Microphone}");
            Assert.True(Machine.Endpoint(Microphone).Mute);
        }

        [Fact]
        public void WheelTool_DrawsVolumeOrUnmute_TapMutes_TurnChangesVolume_LongTapStartsMixerOrSettings()
        {
            var resources = this.Host.Plugin.GetType().Assembly;
            // The draw output prints an image's byte count, so the lengths of the two embedded
            // images tell which one was drawn.
            var normal = resources.GetManifestResourceStream("Zalbevan.DefaultWinPlugin.Resources.normal.png").Length;
            var muted = resources.GetManifestResourceStream("Zalbevan.DefaultWinPlugin.Resources.muted.png").Length;
            Assert.Contains($"image {normal} bytes at 4,0; text \"40\"", this.Run("Sound Mixer draw"));

            // Tapping mutes the speakers and redraws at once with the muted image and the "UNMUTE"
            // text.
            Assert.Contains($"Sound Mixer drawn: clear Black/255; image {muted} bytes at 4,0; text \"UNMUTE\"", this.Run("Sound Mixer tap"));
            Assert.True(Machine.Endpoint(Speakers).Mute);

            // A turn unmutes as well as stepping the volume, from 0.40 to 0.42 for a turn of 2.
            this.Run("Sound Mixer turn 2");
            Assert.False(Machine.Endpoint(Speakers).Mute);
            Assert.Equal(0.42f, Machine.Endpoint(Speakers).Volume, 3);

            this.Run("Sound Mixer longtap", "Sound Mixer longtap fn");
            // Both programs start in the background and may record in either order, so the lines
            // are sorted descending. "[windows] sndvol…" then comes before "[windows] explorer…".
            Assert.Equal(new[] { "[windows] sndvol.exe ", "[windows] explorer.exe ms-settings:sound" }, this.Recorded(2).OrderByDescending(l => l));
        }

        [Fact]
        public void MuteButton_TogglesSpeakerMute()
        {
            this.Run("Mute press");
            Assert.True(Machine.Endpoint(Speakers).Mute);

            this.Run("Mute press");
            Assert.False(Machine.Endpoint(Speakers).Mute);
        }

        [Fact]
        public void SettingsCommand_GroupsPagesByCategory_NamesThemByUri_AndOpensTheUri()
        {
            var tree = this.Run("Settings tree");
            var nl = Environment.NewLine;
            // Categories are indented two spaces and their pages four, each page listed as "uri:
            // name" directly under its category.
            Assert.Contains($"  System{nl}    ms-settings:display: Display{nl}", tree);
            Assert.Contains($"  Privacy{nl}    ms-settings:privacy-microphone: Microphone{nl}", tree);
            Assert.Contains("ms-settings:sound: Sound", this.Run("Settings list ms-settings:sound"));

            this.Run("Settings press ms-settings:display");
            Assert.Equal(new[] { "[windows] explorer.exe ms-settings:display" }, this.Recorded(1));
        }

        [Fact]
        public void ClientApplication_HasEmptyProcessAndBundleNames()
        {
            Assert.Equal("", this.Host.Application.ProcessName);
            Assert.Equal("", this.Host.Application.BundleName);
        }
    }
}
