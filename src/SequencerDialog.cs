/*
 * Edits named profiles of per-axis settings, records axis moves against the playing sound, and on
 * OK writes the settings into the data node and byte values into the sequence. The grid, range
 * boxes and profile list all edit one shared m_settings, which is read from the node's
 * SequencerSettings child or started with a new profile. A timer ticks about once per event period
 * and takes the period index from the sound's position. While Recording it sets each enabled axis
 * from its control and calls AddGridEvent; otherwise it replays stored events, and the preview
 * paints a skull from the current angles.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Vixen;

namespace SkullSequencer
{
    internal class SequencerDialog : Form
    {
        #region Variables

        private EventSequence m_sequence;
        private XmlNode m_dataNode;
        private SequencerSettings m_settings;
        /// <summary>
        /// Reads the settings in the constructor and writes them in OkClick, so what OK saves is
        /// what the next dialog loads.
        /// </summary>
        private XmlSerializer m_serializer = new XmlSerializer(typeof(SequencerSettings));
        private JoystickEngine m_joystick = new JoystickEngine();
        private fmod m_fmod;
        private SoundChannel m_sound;
        private StatusType m_status = StatusType.Stopped;
        /// <summary>
        /// Keeps Playing or Recording while Paused, so a second Pause resumes that mode.
        /// </summary>
        private StatusType m_pausedStatus;
        /// <summary>
        /// Current event-period index, set from the sound's position on each tick and reset to 0 by
        /// StopClick.
        /// </summary>
        private int m_position;
        private Timer m_timer = new Timer();

        private ComboBox m_profileCombo = new ComboBox();
        private TextBox m_profileName = new TextBox();
        private DataGridView m_axisGrid = new DataGridView();
        private NumericUpDown m_rangeMin = new NumericUpDown();
        private NumericUpDown m_rangeMax = new NumericUpDown();
        private Label m_statusLabel = new Label();
        private Panel m_preview = new Panel();

        #endregion

        #region Constructor

        public SequencerDialog(EventSequence sequence, XmlNode dataNode)
        {
            m_sequence = sequence;
            m_dataNode = dataNode;
            // The indexer gives null when the node has no SequencerSettings child, as when OK has
            // never saved to it. One new profile is then made so the list has an entry to select.
            XmlNode settingsNode = dataNode["SequencerSettings"];
            if (settingsNode != null)
            {
                m_settings = (SequencerSettings)m_serializer.Deserialize(new XmlNodeReader(settingsNode));
            }
            else
            {
                m_settings = new SequencerSettings();
                m_settings.AddNewProfile();
            }

            Text = "Skull Sequencer";
            ClientSize = new Size(720, 440);

            // profiles
            m_profileCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            AddControl(m_profileCombo, "profileCombo", "", 10, 10, 150);
            AddButton("newProfileButton", "New Profile", 170, 9, (s, e) => { m_settings.AddNewProfile(); ShowProfiles(); });
            AddControl(m_profileName, "profileName", "", 260, 10, 150);
            m_profileCombo.SelectedIndexChanged += ProfileSelected;
            m_profileName.TextChanged += ProfileRenamed;

            // axis settings
            DataGridViewComboBoxColumn controlColumn = new DataGridViewComboBoxColumn();
            // Cells hold these plain names. ControlValue compares a cell with MouseX and MouseY
            // and hands any other name to the joystick.
            controlColumn.Items.AddRange(AxisControl.MouseX.ToString(), AxisControl.MouseY.ToString());
            if (m_joystick.DeviceFound)
            {
                controlColumn.Items.AddRange(m_joystick.AvailableAxes);
            }
            foreach (string property in new[] { "Name", "SkullNeg", "SkullPos", "EventNeg", "EventCenter", "EventPos", "Channel", "axisControl", "ControlEnable", "RotateAngle" })
            {
                DataGridViewColumn column = property == "axisControl" ? controlColumn : property == "ControlEnable" ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                // One name serves as the column name, the header and the bound member, so each
                // column shows the like-named member of the rows that GetCurrentAxisSetting
                // returns.
                column.Name = column.HeaderText = column.DataPropertyName = property;
                column.ReadOnly = property == "Name" || property == "RotateAngle";
                column.Width = property == "axisControl" ? 120 : 60;
                m_axisGrid.Columns.Add(column);
            }
            m_axisGrid.AutoGenerateColumns = false;
            m_axisGrid.AllowUserToAddRows = false;
            m_axisGrid.RowHeadersVisible = false;
            AddControl(m_axisGrid, "axisGrid", "", 10, 40, 700).Height = 130;

            // joystick
            AddControl(new Label(), "joystickLabel", m_joystick.DeviceFound ? m_joystick.Name + ": " + string.Join(", ", m_joystick.getUsage()) : "No joystick: mouse only", 10, 182, 450);
            AddControl(m_rangeMin, "rangeMin", "", 470, 180, 60);
            AddControl(m_rangeMax, "rangeMax", "", 540, 180, 60);
            foreach (NumericUpDown range in new[] { m_rangeMin, m_rangeMax })
            {
                // The bounds are set before the values below, since NumericUpDown throws for a
                // value outside Minimum to Maximum, and its default bounds are 0 to 100.
                range.Minimum = -1000;
                range.Maximum = 1000;
            }
            m_rangeMin.Value = m_settings.joystickRange.Min;
            m_rangeMax.Value = m_settings.joystickRange.Max;
            // Attached only after both values are set. Otherwise, setting rangeMin to a non-zero
            // value would run RangeChanged while rangeMax still reads 0, which would overwrite the
            // saved Max before it is read.
            m_rangeMin.ValueChanged += RangeChanged;
            m_rangeMax.ValueChanged += RangeChanged;
            RangeChanged(null, null);

            // preview and transport
            m_preview.BackColor = Color.Black;
            m_preview.Paint += PaintSkull;
            AddControl(m_preview, "preview", "", 10, 215, 215).Height = 215;
            AddButton("playButton", "Play", 240, 215, StartClick);
            AddButton("recordButton", "Record", 330, 215, StartClick);
            AddButton("pauseButton", "Pause", 420, 215, PauseClick);
            AddButton("stopButton", "Stop", 510, 215, StopClick);
            AddControl(m_statusLabel, "statusLabel", "", 240, 250, 300);
            AddButton("okButton", "OK", 540, 405, OkClick).DialogResult = DialogResult.OK;
            AddButton("cancelButton", "Cancel", 630, 405, null).DialogResult = DialogResult.Cancel;
            FormClosed += DialogClosed;

            m_fmod = fmod.GetInstance(sequence.AudioDeviceIndex);
            m_sound = m_fmod.LoadSound(Path.Combine(Paths.AudioPath, sequence.Audio.FileName), m_sound);
            // Ticks come roughly once per period, but TimerTick takes the period from the sound's
            // own position. A late tick therefore cannot shift the timing; it can only skip a
            // period.
            m_timer.Interval = sequence.EventPeriod;
            m_timer.Tick += TimerTick;
            // The handler is already attached, so selecting the stored profile fires
            // ProfileSelected, which binds the grid and fills the name box.
            ShowProfiles();
            ShowStatus();
        }

        #endregion

        #region Methods

        private Control AddControl(Control control, string name, string text, int x, int y, int width)
        {
            control.Name = name;
            control.Text = text;
            control.SetBounds(x, y, width, control.Height);
            Controls.Add(control);
            return control;
        }

        private Button AddButton(string name, string text, int x, int y, EventHandler click)
        {
            Button button = (Button)AddControl(new Button(), name, text, x, y, 80);
            button.Click += click;
            return button;
        }

        private void ShowProfiles()
        {
            m_profileCombo.Items.Clear();
            m_profileCombo.Items.AddRange(m_settings.ProfileNameList());
            m_profileCombo.SelectedIndex = m_settings.ProfileIndex;
        }

        private void ProfileSelected(object sender, EventArgs e)
        {
            m_settings.ProfileIndex = m_profileCombo.SelectedIndex;
            m_axisGrid.DataSource = null;
            m_axisGrid.DataSource = m_settings.GetCurrentAxisSetting();
            m_profileName.Text = m_settings.CurrentProfileName;
        }

        private void ProfileRenamed(object sender, EventArgs e)
        {
            m_settings.CurrentProfileName = m_profileName.Text;
            m_profileCombo.Items[m_settings.ProfileIndex] = m_profileName.Text;
        }

        private void RangeChanged(object sender, EventArgs e)
        {
            m_settings.joystickRange.Min = (int)m_rangeMin.Value;
            m_settings.joystickRange.Max = (int)m_rangeMax.Value;
            if (m_joystick.DeviceFound)
            {
                m_joystick.SetRange(m_settings.joystickRange.Min, m_settings.joystickRange.Max);
            }
        }

        private void ShowStatus()
        {
            // Position 6 with a period of 50 gives 300 / 1000.0, shown as 0.3 s.
            m_statusLabel.Text = m_status + "  " + (m_position * m_sequence.EventPeriod / 1000.0).ToString("0.0") + " s";
        }

        private void StartClick(object sender, EventArgs e)
        {
            // Only a stopped sound restarts from its start. Otherwise it resumes where it is, so
            // Record can take over a running playback without restarting it.
            if (m_status == StatusType.Stopped)
            {
                m_fmod.Play(m_sound);
            }
            m_sound.Paused = false;
            m_status = ((Control)sender).Name == "recordButton" ? StatusType.Recording : StatusType.Playing;
            m_timer.Start();
            ShowStatus();
        }

        private void PauseClick(object sender, EventArgs e)
        {
            if (m_status == StatusType.Paused)
            {
                m_sound.Paused = false;
                m_status = m_pausedStatus;
                m_timer.Start();
            }
            else if (m_status != StatusType.Stopped)
            {
                // The timer stops with the sound, so nothing records or replays while paused and
                // the status text keeps its time.
                m_timer.Stop();
                m_sound.Paused = true;
                m_pausedStatus = m_status;
                m_status = StatusType.Paused;
            }
            ShowStatus();
        }

        private void StopClick(object sender, EventArgs e)
        {
            m_timer.Stop();
            m_fmod.Stop(m_sound);
            m_status = StatusType.Stopped;
            m_position = 0;
            ShowStatus();
        }

        private double ControlValue(string control)
        {
            JoystickRange range = m_settings.joystickRange;
            Point mouse = m_preview.PointToClient(Cursor.Position);
            if (control == AxisControl.MouseX.ToString())
            {
                // Maps the cursor linearly across the panel: with a range of -100 to 100 on the
                // 215-pixel panel, x 0 gives -100 and x 215 gives 100. A cursor outside the panel
                // is not clamped.
                return range.Min + (range.Max - range.Min) * (double)mouse.X / m_preview.Width;
            }
            if (control == AxisControl.MouseY.ToString())
            {
                return range.Min + (range.Max - range.Min) * (double)mouse.Y / m_preview.Height;
            }
            return m_joystick.AxisValue(control);
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // A sound position of 320 with a period of 50 gives period 6, and 40 periods of 50
            // stop playback at 2000.
            m_position = (int)(m_sound.Position / m_sequence.EventPeriod);
            if (m_position >= m_sequence.TotalEventPeriods)
            {
                StopClick(null, null);
                return;
            }
            foreach (Axes axis in Enum.GetValues(typeof(Axes)))
            {
                Setting setting = m_settings.GetCurrentAxisSetting(axis);
                // Only enabled axes record, and only while Recording; every other axis replays
                // what was stored for this period.
                if (m_status == StatusType.Recording && setting.ControlEnable)
                {
                    setting.SetRotation(ControlValue(setting.axisControl));
                    m_settings.AddGridEvent(axis, m_position);
                }
                else
                {
                    // FindLast lets the newest event win when a period was recorded more than
                    // once. A period with no event keeps the previous rotation.
                    GridEvent recorded = m_settings.GetCurrentGridEvents().FindLast(g => g.axis == axis && g.position == m_position);
                    if (recorded != null)
                    {
                        setting.SetRotation(recorded.rotation);
                    }
                }
            }
            m_axisGrid.Refresh();
            m_preview.Invalidate();
            ShowStatus();
        }

        private void PaintSkull(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Centres the drawing. Tilt turns the whole skull by that many degrees, and Rotate and
            // Nod move the eyes and nose by half their angle, so Rotate 45 shifts them 22.5 pixels
            // right. Jaw lowers the jaw.
            g.TranslateTransform(m_preview.Width / 2, m_preview.Height / 2);
            g.RotateTransform((float)m_settings.GetCurrentRotateAngle(Axes.Tilt));
            float x = (float)m_settings.GetCurrentRotateAngle(Axes.Rotate) / 2;
            float y = (float)m_settings.GetCurrentRotateAngle(Axes.Nod) / 2;
            float jaw = (float)m_settings.GetCurrentRotateAngle(Axes.Jaw);
            g.FillEllipse(Brushes.WhiteSmoke, -70, -80, 140, 130);
            g.FillRectangle(Brushes.WhiteSmoke, -40, 30 + jaw, 80, 35);
            g.FillEllipse(Brushes.Black, x - 40, y - 30, 30, 30);
            g.FillEllipse(Brushes.Black, x + 10, y - 30, 30, 30);
            g.FillPolygon(Brushes.Black, new[] { new PointF(x, y + 5), new PointF(x - 8, y + 20), new PointF(x + 8, y + 20) });
        }

        private void OkClick(object sender, EventArgs e)
        {
            XmlDocument saved = new XmlDocument();
            // The writer must be disposed before DocumentElement is read, because a navigator's
            // writer adds its nodes only when closed.
            using (XmlWriter writer = saved.CreateNavigator().AppendChild())
            {
                m_serializer.Serialize(writer, m_settings);
            }
            // Replaces all content of the data node with the serialized settings, which the
            // constructor reads back.
            m_dataNode.InnerXml = saved.DocumentElement.OuterXml;
            foreach (Axes axis in Enum.GetValues(typeof(Axes)))
            {
                // Each axis's channel first gets its centre value in every period, then recorded
                // events overwrite their own periods. Unrecorded periods therefore stay at the
                // centre, and this order must hold.
                for (int period = 0; period < m_sequence.TotalEventPeriods; period++)
                {
                    m_sequence.EventValues[m_settings.GetCurrentChannel(axis), period] = m_settings.GetCurrentEventCenter(axis);
                }
            }
            foreach (GridEvent gridEvent in m_settings.GetCurrentGridEvents())
            {
                m_sequence.EventValues[m_settings.GetCurrentChannel(gridEvent.axis), gridEvent.position] = m_settings.GetCalculatedEvent(gridEvent.axis, gridEvent.rotation);
            }
        }

        private void DialogClosed(object sender, FormClosedEventArgs e)
        {
            // Any close, OK or Cancel, stops the sound and timer and then releases a found
            // joystick.
            StopClick(null, null);
            if (m_joystick.DeviceFound)
            {
                m_joystick.Release();
            }
        }

        #endregion
    }
}
