/*
 * xUnit tests that show a SequencerDialog, find its controls by name, click or edit them, and
 * check the grid, the data node or the sequence's bytes. Timed tests rely on SoundChannel's
 * position following elapsed time, and Wait pumps messages so the dialog's timer ticks. Attached
 * and Move set static state that lasts across tests unless a test puts it back.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SkullSequencer;
using SlimDX.DirectInput;
using Vixen;
using Xunit;

namespace Tests
{
    public class SkullSequencerTests
    {
        private static EventSequence NewSequence()
        {
            // 40 periods of 50, so playback stops once the sound position reaches 2000.
            return new EventSequence { Audio = new Audio { FileName = "song.mp3" }, EventPeriod = 50, EventValues = new byte[4, 40] };
        }

        private static SequencerDialog Open(EventSequence sequence, XmlNode dataNode)
        {
            SequencerDialog dialog = new SequencerDialog(sequence, dataNode);
            // Showing the form creates its controls, which the bound grid needs before its rows
            // appear.
            dialog.Show();
            return dialog;
        }

        private static T Find<T>(Form dialog, string name) where T : Control
        {
            return (T)dialog.Controls.Find(name, true)[0];
        }

        private static void Click(Form dialog, string name)
        {
            Find<Button>(dialog, name).PerformClick();
        }

        private static void Wait(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                // DoEvents lets the Windows Forms timer deliver its ticks during the wait, which a
                // plain Sleep would block.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void ExecuteRefusesAMissingSequenceOrOneWithoutAudio()
        {
            Sequencer addIn = new Sequencer();
            Assert.Contains("sequence to be loaded", Assert.Throws<Exception>(() => addIn.Execute(null)).Message);
            Assert.Contains("with audio", Assert.Throws<Exception>(() => addIn.Execute(new EventSequence())).Message);
        }

        [Fact]
        public void CalcEventAndSetRotationFollowEachAxisRules()
        {
            Setting rotate = new Setting("Rotate");
            // Expects Rotate to map -45, 0 and 45 to 0, 128 and 255 and to keep its angle within
            // ±45, and expects Nod to give 0 for 45.
            Assert.Equal(new byte[] { 0, 128, 255 }, new double[] { -45, 0, 45 }.Select(rotate.CalcEvent));
            Assert.Equal(0, new Setting("Nod").CalcEvent(45));
            rotate.SetRotation(100);
            Assert.Equal(45, rotate.RotateAngle);
            rotate.SetRotation(-100);
            Assert.Equal(-45, rotate.RotateAngle);

            Setting jaw = new Setting("Jaw");
            Assert.Equal(0, jaw.CalcEvent(45));
            // Jaw is expected to keep its angle between 0 and 45, so -10 gives 0 and 100 gives 45.
            Assert.Equal(new double[] { 0, 30, 45 }, new double[] { -10, 30, 100 }.Select(a => { jaw.SetRotation(a); return jaw.RotateAngle; }));
        }

        [Fact]
        public void OkSavesProfilesAndSettingsThatANewDialogReadsBack()
        {
            XmlNode dataNode = new XmlDocument().CreateElement("Data");
            using (SequencerDialog dialog = Open(NewSequence(), dataNode))
            {
                Click(dialog, "newProfileButton");
                Find<TextBox>(dialog, "profileName").Text = "Second";
                // Edits row 1 of the newly made, selected profile; after reopening, that profile
                // must show 2 and Default must still show 0.
                Find<DataGridView>(dialog, "axisGrid").Rows[1].Cells["Channel"].Value = 2;
                Click(dialog, "okButton");
            }
            using (SequencerDialog dialog = Open(NewSequence(), dataNode))
            {
                ComboBox profiles = Find<ComboBox>(dialog, "profileCombo");
                DataGridView grid = Find<DataGridView>(dialog, "axisGrid");
                Assert.Equal(new object[] { "Default", "Second" }, profiles.Items.Cast<object>());
                Assert.Equal(1, profiles.SelectedIndex);
                Assert.Equal(2, grid.Rows[1].Cells["Channel"].Value);
                profiles.SelectedIndex = 0;
                Assert.Equal(0, grid.Rows[1].Cells["Channel"].Value);
            }
        }

        [Fact]
        public void WithoutAJoystickTheDialogOffersTheMouseAndCancelWritesNothing()
        {
            XmlNode dataNode = new XmlDocument().CreateElement("Data");
            DirectInput.Attached = false;
            try
            {
                using (SequencerDialog dialog = Open(NewSequence(), dataNode))
                {
                    DataGridViewComboBoxColumn controls = (DataGridViewComboBoxColumn)Find<DataGridView>(dialog, "axisGrid").Columns["axisControl"];
                    Assert.Equal(new object[] { "MouseX", "MouseY" }, controls.Items.Cast<object>());
                    Click(dialog, "cancelButton");
                }
            }
            finally
            {
                DirectInput.Attached = true;
            }
            // Cancel skips OkClick, so the data node stays empty.
            Assert.False(dataNode.HasChildNodes);
        }

        [Fact]
        public void JoystickEngineListsItsAxesAndFollowsAMovedAxisWithinTheRangeSet()
        {
            JoystickEngine engine = new JoystickEngine();
            Assert.Equal(new[] { "Joystick X Axis", "Joystick Y Axis" }, engine.AvailableAxes);
            Assert.Equal(0, engine.AxisValue("Joystick X Axis"));
            engine.SetRange(0, 200);
            Joystick.Move(48, 1);
            // With a range of 0 to 200, X moved to 1 reads 200 and Y, left at 0, reads 100, since
            // Poll computes 0 + (1 + 1) / 2 × 200 and (0 + 1) / 2 × 200.
            Assert.Equal(new double[] { 200, 100 }, engine.AvailableAxes.Select(engine.AxisValue));
        }

        [Fact]
        public void RecordPausePlayAndOkWriteTheRecordedMoves()
        {
            EventSequence sequence = NewSequence();
            using (SequencerDialog dialog = Open(sequence, new XmlDocument().CreateElement("Data")))
            {
                DataGridViewRow rotate = Find<DataGridView>(dialog, "axisGrid").Rows[(int)Axes.Rotate];
                Label status = Find<Label>(dialog, "statusLabel");
                rotate.Cells["Channel"].Value = 1;
                rotate.Cells["axisControl"].Value = "Joystick X Axis";
                rotate.Cells["ControlEnable"].Value = true;
                Joystick.Move(48, 1);
                // Recording from Stopped restarts the sound clock, and for about 300 the Rotate
                // axis records at full positive, which covers period 3 at position 150.
                Click(dialog, "recordButton");
                Wait(300);
                Click(dialog, "pauseButton");
                string paused = status.Text;
                // The stick moves while paused, yet the status text must not change, because the
                // timer and the clock both stand still.
                Joystick.Move(48, -1);
                Wait(200);
                Assert.StartsWith("Paused", status.Text);
                Assert.Equal(paused, status.Text);
                // Recording resumes at about 300 with the stick at -1, which covers period 9 at
                // about 450, until Stop resets the clock.
                Click(dialog, "pauseButton");
                Wait(300);
                Click(dialog, "stopButton");
                Joystick.Move(48, 0);
                rotate.Cells["ControlEnable"].Value = false;

                // With control disabled, Play replays the events: 45 near period 3 and -45 near
                // period 9.
                Click(dialog, "playButton");
                Wait(150);
                Assert.Equal(45.0, rotate.Cells["RotateAngle"].Value);
                Wait(300);
                Assert.Equal(-45.0, rotate.Cells["RotateAngle"].Value);
                Click(dialog, "okButton");
            }
            // Period 3 held 45 and gives 255, and period 9 held -45 and gives 0. Period 30 was
            // never reached before Stop, so it gets the centre value, expected as 128.
            Assert.Equal(new byte[] { 255, 0, 128 }, new[] { 3, 9, 30 }.Select(period => sequence.EventValues[1, period]));
        }
    }
}
