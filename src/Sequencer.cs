/*
 * A Vixen add-in that opens a dialog for sequencing three-axis skulls, plus the settings model
 * behind it. Execute refuses to run without a loaded sequence that has audio, then shows
 * SequencerDialog with the XML node stored earlier by Loading. Setting turns a skull rotation in
 * degrees into a byte event value, using a separate linear scale on each side of the center.
 * SequencerSettings holds a list of Profiles, and every accessor goes through ProfileIndex, so
 * that index must point at an existing profile. Each profile's AxisSetting list is indexed by the
 * Axes value cast to int, the layout AddNewProfile builds.
 */
using System;
using System.Collections.Generic;

using Vixen;
using System.Xml;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace SkullSequencer
{
    public class Sequencer : IAddIn
    {
        /// <summary>
        /// Set by Loading and handed to the dialog by Execute; if Execute runs before Loading, the
        /// dialog receives null.
        /// </summary>
        private XmlNode m_datanode;
        #region IAddIn Members

        public bool Execute(EventSequence sequence)
        {
            if (sequence == null)
            {
                // The guard clauses throw instead of returning false, so the host gets an
                // exception for a missing sequence or missing audio.
                throw new Exception("This addin requires a sequence to be loaded.");
            }

            if (sequence.Audio == null)
            {
                throw new Exception("This addin requires a sequence with audio assigned.");
            }

            SequencerDialog seqDialog = new SequencerDialog(sequence, m_datanode);
            // Both branches only dispose the dialog, so the dialog result does not change anything
            // and Execute returns true either way.
            if (seqDialog.ShowDialog() == DialogResult.OK)
            {
                seqDialog.Dispose();
            }
            else
            {
                seqDialog.Dispose();
            }

            return true;
        }

        #endregion

		#region ILoadable Members

		public LoadableDataLocation DataLocationPreference
		{
			get { return LoadableDataLocation.Sequence; }
		}

		/// <summary>
		/// Keeps the node the host passes in so Execute can later give it to the dialog; Unloading
		/// does nothing with it.
		/// </summary>
		public void Loading(XmlNode dataNode)
		{
			m_datanode = dataNode;
		}

		public void Unloading()
		{
		}

		#endregion
        #region IPlugIn Members

        public string Author
        {
            get { return "Sam Example"; }
        }

        public string Description
        {
            get { return "An addin for easier sequencing of 3 Axis Skulls"; }
        }

        public string Name
        {
            get { return "Skull Sequencer"; }
        }

        #endregion
    }

    public class Setting
    {
        public string Name { get; set; }
        public int SkullNeg { get; set; }
        public int SkullCenter { get; set; }
        public int SkullPos { get; set; }
        public int EventNeg { get; set; }
        public int EventPos { get; set; }
        public int EventCenter { get; set; }
        public int Channel { get; set; }
        public string axisControl { get; set; }
        public bool ControlEnable { get; set; }
        public double RotateAngle { get; set; }

        /// <summary>
        /// Uses setDefaults, which maps -45..45 degrees onto events 0..255 with 128 at the center
        /// and starts on MouseX control, disabled.
        /// </summary>
        public Setting(string name){
            Name = name;
            setDefaults();
        }
        public Setting() {

        }
        /// <summary>
        /// SkullCenter is not a parameter and is always set to 0 here.
        /// </summary>
        public Setting(string name, int SkullNeg, int SkullPos, int EventNeg, int eventCenter, int EventPos, int channel){
            Name = name;
            this.SkullNeg = SkullNeg;
            this.SkullCenter = 0;
            this.SkullPos = SkullPos;
            this.EventNeg = EventNeg;
            this.EventPos = EventPos;
            this.EventCenter = eventCenter;
            Channel = channel;
            axisControl = AxisControl.MouseX.ToString();
            ControlEnable = false;
            RotateAngle = 0.0;
        }
        private void setDefaults() {
            SkullNeg = -45;
            SkullCenter = 0;
            SkullPos = 45;
            EventNeg = 0;
            EventCenter = 128;
            EventPos = 255;
            Channel = 0;
            axisControl = AxisControl.MouseX.ToString();
            ControlEnable = false;
            RotateAngle = 0.0;
        }
        /// <summary>
        /// Nod and Jaw are negated first, then one of two slopes is used depending on the sign
        /// relative to SkullCenter. With the defaults, 22.5 gives Percent 0.5 and delta 63.5,
        /// truncated to 63, so the result is 191. For Nod, 20 becomes -20, giving Percent 0.444 and
        /// delta -56.9, truncated to -56, so the result is 72.
        /// </summary>
        public byte CalcEvent(double rotation) {
            if (Name == Axes.Nod.ToString() || Name == Axes.Jaw.ToString())
            {
                rotation = -rotation;
            }

            if (rotation >= SkullCenter)
            {
                // The percentage divides the raw rotation, not rotation minus SkullCenter, so the
                // ratio is the share of the range only while SkullCenter is 0.
                double Percent = rotation / (SkullPos - SkullCenter);   // what percentage is our rotation of the skull range determined by event center and pos
                double delta = (EventPos - EventCenter) * Percent;      // based on the percent determine how much of the events were changes by
                return (byte)((int)delta + EventCenter);                // return value after calc
            }
            else
            {
                double Percent = rotation / (SkullNeg - SkullCenter);   // what percentage is our rotation of the skull range determined by event neg and center
                double delta = (EventNeg - EventCenter) * Percent;      // based on the percent determine how much of the events were changes by
                return (byte)((int)delta + EventCenter);                // return value after calc
            }
        }
        /// <summary>
        /// Clamps the angle before storing it in RotateAngle. Jaw uses SkullCenter..-SkullNeg, so
        /// with defaults 60 becomes 45 and -10 becomes 0. Every other axis uses SkullNeg..SkullPos.
        /// </summary>
        public void SetRotation(double angle) {
            if (Name == Axes.Jaw.ToString())
            {
                if (angle <= -SkullNeg && angle >= SkullCenter)
                {
                    RotateAngle = angle;
                }
                else if (angle > -SkullNeg)
                {
                    RotateAngle = -SkullNeg;
                }
                else
                {
                    RotateAngle = SkullCenter;
                }

            }
            else
            {
                if (angle >= SkullNeg && angle <= SkullPos)
                {
                    RotateAngle = angle;
                }
                else if (angle < SkullNeg)
                {
                    RotateAngle = SkullNeg;
                }
                else
                {
                    RotateAngle = SkullPos;
                }
            }
        }
    }

    /// <summary>
    /// One recorded point: the axis, a position and the rotation captured at that moment.
    /// </summary>
    public class GridEvent {
        public Axes axis { get; set; }
        public int position { get; set; }
        public double rotation { get; set; }
        public GridEvent(Axes Axis, int Position, double Rotation)
        {
            axis = Axis;
            position = Position;
            rotation = Rotation;
       }
        public GridEvent() { }
    }

    /// <summary>
    /// The parameterless constructor gives -90..90.
    /// </summary>
    public class JoystickRange
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public JoystickRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public JoystickRange()
        {
            Min = -90;
            Max = 90;
        }
    }
    
    public class Profile
    {
        public string Name { get; set; }
        public List<Setting> AxisSetting { get; set; }
        public List<GridEvent> GridEvents { get; set; }

        /// <summary>
        /// A new profile starts with no axis settings, and AddNewProfile fills them.
        /// </summary>
        public Profile()
        {
            AxisSetting = new List<Setting>();
            Name = "Default"; // default profile name
            GridEvents = new List<GridEvent>();
        }
    }
    
    /// <summary>
    /// The constructor leaves Profiles empty, so every Profiles[ProfileIndex] access throws
    /// ArgumentOutOfRangeException until AddNewProfile has run at least once.
    /// </summary>
    public class SequencerSettings
    {
        public string Version { get; set; }
        public int ProfileIndex { get; set; }
        public List<Profile> Profiles;
        public JoystickRange joystickRange { get; set; }

        public SequencerSettings()
        {
            Version = "1.0.0.2";
            ProfileIndex = 0;
            Profiles = new List<Profile>();
            joystickRange = new JoystickRange();
        }

        /// <summary>
        /// Reads and writes the same Name as GetCurrentName and SetCurrentName.
        /// </summary>
        public string CurrentProfileName {
            get { 
                return Profiles[ProfileIndex].Name;           
            }
            set { 
                Profiles[ProfileIndex].Name = value;
            }
        }

        /// <summary>
        /// (int)axis picks the list entry, which lines up only when the Axes values run 0, 1, 2 in
        /// the order AddNewProfile added them.
        /// </summary>
        public string GetCurrentAxisControl(Axes axis) {
            return Profiles[ProfileIndex].AxisSetting[(int)axis].axisControl;
        }
        public Setting GetCurrentAxisSetting(Axes axis)
        {
            return Profiles[ProfileIndex].AxisSetting[(int)axis];
        }
        public List<Setting> GetCurrentAxisSetting()
        {
            return Profiles[ProfileIndex].AxisSetting;
        }
        public void SetCurrentAxisControl(Axes axis, string control)
        {
            Profiles[ProfileIndex].AxisSetting[(int)axis].axisControl = control;
        }
        public bool GetCurrentControlEnable(Axes axis)
        {
            return Profiles[ProfileIndex].AxisSetting[(int)axis].ControlEnable;
        }
        public void SetCurrentControlEnable(Axes axis, bool enable)
        {
            Profiles[ProfileIndex].AxisSetting[(int)axis].ControlEnable = enable;
        }
        public int GetCurrentChannel(Axes axis)
        {
            return Profiles[ProfileIndex].AxisSetting[(int)axis].Channel;
        }
        public void SetCurrentChannel(Axes axis, int channel)
        {
            Profiles[ProfileIndex].AxisSetting[(int)axis].Channel = channel;
        }
        public double GetCurrentRotateAngle(Axes axis)
        {
            return Profiles[ProfileIndex].AxisSetting[(int)axis].RotateAngle;
        }
        /// <summary>
        /// EventCenter is an int, and the cast keeps only its low byte.
        /// </summary>
        public byte GetCurrentEventCenter(Axes axis)
        {
            return (byte)Profiles[ProfileIndex].AxisSetting[(int)axis].EventCenter;
        }
        public string GetCurrentName()
        {
            return Profiles[ProfileIndex].Name;
        }
        public void SetCurrentName(string Name)
        {
            Profiles[ProfileIndex].Name = Name;
        }
        /// <summary>
        /// The current RotateAngle is copied as a double into the event, so later SetRotation calls
        /// do not change events already added.
        /// </summary>
        public void AddGridEvent(Axes axis, int Position)
        {
            double rotation = Profiles[ProfileIndex].AxisSetting[(int)axis].RotateAngle;
            Profiles[ProfileIndex].GridEvents.Add(new GridEvent(axis, Position, rotation));
        }
        public List<GridEvent> GetCurrentGridEvents()
        {
            return Profiles[ProfileIndex].GridEvents;
        }
        /// <summary>
        /// Delegates to Setting.CalcEvent on the current profile's entry for that axis.
        /// </summary>
        public byte GetCalculatedEvent(Axes axis, double Rotation)
        {
            return Profiles[ProfileIndex].AxisSetting[(int)axis].CalcEvent(Rotation);
        }
        /// <summary>
        /// Names come out in list order, so an index into this array is also a valid ProfileIndex.
        /// </summary>
        public string[] ProfileNameList()
        {
            List<string> newNames = new List<string>();
            foreach (Profile profile in Profiles)
            {
                newNames.Add(profile.Name);
            }
            return newNames.ToArray();
        }
        /// <summary>
        /// Adds one Setting per Axes value, named with the enum name, which is what the Nod and Jaw
        /// name checks in CalcEvent and SetRotation compare against. It then makes the new profile
        /// current.
        /// </summary>
        public void AddNewProfile()
        {
            Profile newProfile = new Profile();
            foreach (Axes val in Enum.GetValues(typeof(Axes)))
            {
                newProfile.AxisSetting.Add(new Setting(val.ToString()));
            }
            Profiles.Add(newProfile);
            ProfileIndex = Profiles.Count - 1; // set the index to the last thing added
        }
    }
}
