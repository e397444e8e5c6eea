using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SkullSequencer;
using SlimDX.DirectInput;
using Vixen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SkullSequencerTests
    {
        #region Helpers

        private static EventSequence NewSequence()
        {
            return new EventSequence { Audio = new Audio { FileName = "song.mp3" }, EventPeriod = 50, EventValues = new byte[4, 40] };
        }

        private static SequencerDialog Open(EventSequence sequence, XmlNode dataNode)
        {
            SequencerDialog dialog = new SequencerDialog(sequence, dataNode);
            dialog.Show();
            return dialog;
        }

        private static T Find<T>(Form dialog, string name) where T : Control
        {
            return (T)dialog.Controls.Find(name, true)[0];
        }

        private static void Wait(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        #endregion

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
            Assert.Equal(new byte[] { 0, 128, 191, 255 }, new[] { -45, 0, 22.5, 45 }.Select(rotate.CalcEvent));
            Assert.Equal(0, new Setting("Nod").CalcEvent(45));
            rotate.SetRotation(100);
            Assert.Equal(45, rotate.RotateAngle);
            rotate.SetRotation(-100);
            Assert.Equal(-45, rotate.RotateAngle);

            Setting jaw = new Setting("Jaw");
            Assert.Equal(0, jaw.CalcEvent(45));
            Assert.Equal(new double[] { 0, 30, 45 }, new double[] { -10, 30, 100 }.Select(a => { jaw.SetRotation(a); return jaw.RotateAngle; }));
        }

        [Fact]
        public void OkSavesProfilesAndSettingsThatANewDialogReadsBack()
        {
            XmlNode dataNode = new XmlDocument().CreateElement("Data");
            using (SequencerDialog dialog = Open(NewSequence(), dataNode))
            {
                Find<Button>(dialog, "newProfileButton").PerformClick();
                Find<TextBox>(dialog, "profileName").Text = "Second";
                Find<DataGridView>(dialog, "axisGrid").Rows[1].Cells["Channel"].Value = 2;
                Find<Button>(dialog, "okButton").PerformClick();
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
            EventSequence sequence = NewSequence();
            DirectInput.Attached = false;
            try
            {
                using (SequencerDialog dialog = Open(sequence, dataNode))
                {
                    DataGridViewComboBoxColumn controls = (DataGridViewComboBoxColumn)Find<DataGridView>(dialog, "axisGrid").Columns["axisControl"];
                    Assert.Equal(new object[] { "MouseX", "MouseY" }, controls.Items.Cast<object>());
                    Find<Button>(dialog, "cancelButton").PerformClick();
                }
            }
            finally
            {
                DirectInput.Attached = true;
            }
            Assert.False(dataNode.HasChildNodes);
            Assert.All(sequence.EventValues.Cast<byte>(), value => Assert.Equal(0, value));
        }

        [Fact]
        public void JoystickEngineListsItsAxesAndFollowsAMovedAxisWithinTheRangeSet()
        {
            JoystickEngine engine = new JoystickEngine();
            Assert.Equal(new[] { "Joystick X Axis", "Joystick Y Axis" }, engine.AvailableAxes);
            Assert.Equal(0, engine.AxisValue("Joystick X Axis"));
            engine.SetRange(0, 200);
            Joystick.Move(48, 1);
            Assert.Equal(new double[] { 200, 100 }, engine.AvailableAxes.Select(engine.AxisValue));
            Joystick.Move(48, 0);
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
                Find<Button>(dialog, "recordButton").PerformClick();
                Wait(300);
                Find<Button>(dialog, "pauseButton").PerformClick();
                string paused = status.Text;
                Joystick.Move(48, -1);
                Wait(200);
                Assert.StartsWith("Paused", status.Text);
                Assert.Equal(paused, status.Text);
                Find<Button>(dialog, "pauseButton").PerformClick();
                Wait(300);
                Find<Button>(dialog, "stopButton").PerformClick();
                Joystick.Move(48, 0);
                rotate.Cells["ControlEnable"].Value = false;

                Find<Button>(dialog, "playButton").PerformClick();
                Wait(150);
                Assert.Equal(45.0, rotate.Cells["RotateAngle"].Value);
                Wait(300);
                Assert.Equal(-45.0, rotate.Cells["RotateAngle"].Value);
                Find<Button>(dialog, "okButton").PerformClick();
            }
            Assert.Equal(new byte[] { 255, 0, 128 }, new[] { 3, 9, 30 }.Select(period => sequence.EventValues[1, period]));
            Assert.Equal(128, sequence.EventValues[0, 3]);
        }
    }
}
