/*
 * Tests of the rules the jobs rest on: mixer item scaling, the devices' and applications' change
 * handling, application names and errors, the folder layouts, brightness lookup and the task
 * switcher's parameters.
 */
namespace DefaultWinPlugin.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    using NAudio.CoreAudioApi;
    using NAudio.CoreAudioApi.Interfaces;
    using WindowsStandIn;
    using Xunit;
    using Zalbevan;
    using Zalnenor;

    public class RuleTests : HostTest
    {
        private static SessionState NewSession(String instanceId, String name, Int32 processId = 4400)
            => new SessionState { InstanceId = instanceId, DisplayName = name, ProcessId = (UInt32)processId };

        /// <summary>
        /// Splits the run's output into lines and returns the last one that starts with the
        /// folder's "[host] ... buttons:" prefix, so callers check only the newest listing; Last
        /// throws if the run produced no such line.
        /// </summary>
        private String LastButtonsLine(String text, String folder) => text.Split(Environment.NewLine).Last(l => l.StartsWith($"[host] {folder} buttons:"));

        [Fact]
        public void ItemVolume_RoundsToEven_IsCapped_AndATurnUnmutesFirstAndSkipsAnUnchangedTarget()
        {
            // 0.125 is 12.5 percent and 0.375 is 37.5 percent; the expected 12 and 38 show halves
            // rounding to the even neighbour, and the trailing space keeps 12 from matching a
            // longer number.
            Machine.ChangeEndpointVolume(Speakers, 0.125f, false);
            Assert.Contains($"encoder {Speakers}: Speakers (High Definition Audio) = 12 ", this.Run("Volume list"));
            Machine.ChangeEndpointVolume(Speakers, 0.375f, false);
            Assert.Contains($"encoder {Speakers}: Speakers (High Definition Audio) = 38 ", this.Run("Volume list"));

            // Starting muted at 0.97, a turn of 10 would reach 1.07; the asserts expect the volume
            // capped at 1 and the mute cleared.
            Machine.ChangeEndpointVolume(Speakers, 0.97f, true);
            this.Run($"Volume turn {Speakers} 10");
            Assert.Equal(1f, Machine.Endpoint(Speakers).Volume);
            Assert.False(Machine.Endpoint(Speakers).Mute);

            // Already at 1 and muted, so the next turn can only unmute; the bare Run first drains
            // the events this change raised so they don't show up in the turn's output.
            Machine.ChangeEndpointVolume(Speakers, 1f, true);
            this.Run();
            var text = this.Run($"Volume turn {Speakers} 5");
            // Exactly one "[windows]" line is allowed: the unmute, with no separate volume write
            // for the unchanged target of 1.
            Assert.Equal(new[] { "[windows] Speakers (High Definition Audio) volume 1.00 mute False" }, Regex.Matches(text, @"\[windows\].*").Select(m => m.Value));
        }

        [Fact]
        public void Devices_UnforcedRefreshRelistsOnlyWhenTheDefaultIdChanged()
        {
            // Opening the folder makes every relist appear as a "Volume buttons" line in later
            // runs.
            this.Run("Volume open");

            // Resuming while the default render device is unchanged must not relist.
            this.SystemEvents.RaiseSystemResumed();
            Assert.DoesNotContain("Volume buttons", this.Run());

            // Switched while no notification arrived: the refresh after resuming finds it.
            Machine.State.Endpoints.Where(e => e.Flow == DataFlow.Render).ToList().ForEach(e => e.Default = e.Id == Headphones);
            this.SystemEvents.RaiseSystemResumed();
            Assert.Contains($"Volume buttons: {Headphones}{Environment.NewLine}", this.Run());
        }

        [Fact]
        public void Devices_ForcedUpdateWithoutDefaultClearsTheFlow_AndTheOtherFlowIgnoresIt()
        {
            this.Run("Volume open", "Microphones open");

            // Clears the capture default, so only the Microphones folder is expected to react.
            Machine.SwitchDefault(DataFlow.Capture, null);

            var text = this.Run();
            Assert.Contains($"Microphones buttons: {Microphone}{Environment.NewLine}", text);
            Assert.DoesNotContain("Volume buttons", text);
            // The render list keeps its four buttons, unaffected by the capture change.
            Assert.Equal(4, Buttons(this.Run("Volume list")).Length);
        }

        [Fact]
        public void Applications_SkipExpiredOtherDeviceAndDuplicateSessions_AndABurstRelistsOnce()
        {
            this.Run("Volume open");
            var game = Speakers + "|game.exe|4400";

            // Four sessions arrive at once: one valid, one whose id names another device, one
            // reusing Player's id and one already expired.
            Machine.CreateSession(Speakers, NewSession(game, "Game"));
            Machine.CreateSession(Speakers, NewSession(Headphones + "|chat.exe|4500", "Chat"));
            Machine.CreateSession(Speakers, NewSession(Player, "Player again"));
            var expired = NewSession(Speakers + "|old.exe|4600", "Old");
            expired.State = AudioSessionState.AudioSessionStateExpired;
            Machine.CreateSession(Speakers, expired);

            var text = this.Run();
            // The burst of creations produces a single relist.
            Assert.Single(Regex.Matches(text, "Volume buttons:"));
            // The first two buttons are skipped and the rest sorted by id, so only Browser, the
            // new game and the original Player remain.
            Assert.Equal(new[] { Browser, game, Player }, Buttons(this.Run("Volume list")).Skip(2).OrderBy(id => id));

            Machine.ChangeSessionState(game, AudioSessionState.AudioSessionStateExpired);
            Assert.DoesNotContain("game.exe", this.LastButtonsLine(this.Run(), "Volume"));
        }

        [Fact]
        public void Application_NameFallsBackToTheProcessNameThenTheProcessId()
        {
            // An empty display name with this test process's id should show the process name; the
            // null name with an id of 2000000000, expected to match no running process, should
            // show the id itself.
            Machine.CreateSession(Speakers, NewSession(Speakers + "|self|1", "", Environment.ProcessId));
            Machine.CreateSession(Speakers, NewSession(Speakers + "|gone|2", null, 2000000000));
            this.Run();

            var text = this.Run("Volume list");

            Assert.Contains($"encoder {Speakers}|self|1: {Process.GetCurrentProcess().ProcessName} =", text);
            Assert.Contains($"encoder {Speakers}|gone|2: 2000000000 =", text);
        }

        [Fact]
        public void Application_ClosesOnTheDeviceInvalidatedError_KeepsOnOthers_AndADisconnectRelists()
        {
            this.Run("Volume open");
            // Player gets the device-invalidated HRESULT and Browser E_FAIL, a generic error; the
            // volume changes make the next run hit them.
            Machine.Session(Player).Error = unchecked((Int32)0x88890004);
            Machine.Session(Browser).Error = unchecked((Int32)0x80004005);
            Machine.ChangeSessionVolume(Player, 0.5f, false);
            Machine.ChangeSessionVolume(Browser, 0.5f, false);
            this.Run();

            // With the errors cleared, only a session that stayed open still reports the new 0.3
            // as value 30.
            Machine.Session(Player).Error = 0;
            Machine.Session(Browser).Error = 0;
            Machine.ChangeSessionVolume(Player, 0.3f, false);
            Machine.ChangeSessionVolume(Browser, 0.3f, false);
            var text = this.Run();
            Assert.DoesNotContain($"Volume {Player}: value", text);
            Assert.Contains($"Volume {Browser}: value 30", text);

            // A disconnect removes the session from the next listing.
            Machine.DisconnectSession(Browser, AudioSessionDisconnectReason.DisconnectReasonSessionDisconnected);
            Assert.DoesNotContain(Browser, this.LastButtonsLine(this.Run(), "Volume"));
        }

        [Fact]
        public void FolderLayout_PlacesItemsInTheGridOnZalbevan20To40_AndPlainElsewhere()
        {
            var plain = Buttons(this.Run("Volume list"));
            Assert.Equal(4, plain.Length);
            foreach (var device in new[] { "Zalbevan20", "Zalbevan30", "Zalbevan40" })
            {
                // On these three devices the four items go into a twelve-slot grid: plain[2] in
                // slot 0, plain[1] in slot 3, plain[0] in slot 4 and plain[3] in slot 6, all other
                // slots empty.
                Assert.Equal(new[] { plain[2], null, null, plain[1], plain[0], null, plain[3], null, null, null, null, null }, Buttons(this.Run("Volume list " + device)));
            }

            // Three extra sessions raise the count to seven, and the bare Run lets them be listed
            // first.
            Enumerable.Range(1, 3).ToList().ForEach(i => Machine.CreateSession(Speakers, NewSession($"{Speakers}|app{i}.exe|{i}", "App " + i)));
            this.Run();
            var seven = Buttons(this.Run("Volume list"));
            Assert.Equal(7, seven.Length);
            // With seven items the layout only inserts one empty slot after the first item.
            Assert.Equal(seven.Take(1).Append(null).Concat(seven.Skip(1)), Buttons(this.Run("Volume list Zalbevan30")));
        }

        [Fact]
        public void Brightness_OfAnUnmatchedInstanceIsMinusOne()
            => Assert.Equal(-1, MonitorBrightness.GetBrightness("DISPLAY\\NONE\\0"));

        [Fact]
        public void TaskSwitcher_IgnoresANonNumberAndNamesAnUnknownProcessQuestionMarks()
        {
            // A press with a non-numeric parameter must not activate anything.
            Assert.DoesNotContain("activate", this.Run("Task Switcher press abc"));

            this.Run("Task Switcher list");
            // Single throws unless exactly one dynamic folder is named "Task Switcher".
            var folder = this.Host.Actions.OfType<PluginDynamicFolder>().Single(f => f.DisplayName == "Task Switcher");
            // The id 2000000000 is expected to match no process, so its name is "???".
            Assert.Equal("???", folder.GetCommandDisplayName("2000000000", PluginImageSize.Width90));
        }
    }
}
