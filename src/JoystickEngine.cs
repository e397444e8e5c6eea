/*
 * Opens the first DirectInput game controller found and reads its axes by name. The constructor
 * sets each axis to a range of -90 to 90, records every non-slider axis under "Joystick " plus its
 * name together with its usage value, and acquires the device. AxisValue polls and reads a fresh
 * state on each call, so no state is cached between reads. Name, AxisValue, SetRange and Release
 * all use the device, so they expect DeviceFound to be true.
 */
using System.Collections.Generic;
using System.Linq;
using SlimDX.DirectInput;

namespace SkullSequencer
{
    internal class JoystickEngine
    {
        #region Variables

        private Joystick m_device;
        private JoystickState m_state;
        private bool m_deviceFound;

        private List<DeviceInstance> m_deviceList = new List<DeviceInstance>();
        DirectInput directInput = new DirectInput();
        private Dictionary<string, int> m_joystickAxes = new Dictionary<string, int>();

        #endregion

        #region Constructor

        public JoystickEngine()
        {
            // Only the first entry in this list is opened; when the list is empty, the device
            // stays null and DeviceFound stays false.
            m_deviceList.AddRange(directInput.GetDevices(DeviceClass.GameController, DeviceEnumerationFlags.AllDevices));

            if (m_deviceList.Count > 0)
            {
                m_deviceFound = true;
                m_device = new Joystick(directInput, m_deviceList[0].InstanceGuid);
                foreach (DeviceObjectInstance doi in m_device.GetObjects())
                {
                    // The flag test keeps both relative and absolute axes and skips every other
                    // object type.
                    if ((doi.ObjectType & (ObjectDeviceType.RelativeAxis | ObjectDeviceType.AbsoluteAxis)) != 0)
                    {
                        // set the range of the axis
                        m_device.GetObjectPropertiesById((int)doi.ObjectType).SetRange(-90, 90);
                        // Sliders still get their range set but are left out of the name list, so
                        // an object named "X Axis" becomes the key "Joystick X Axis" while a
                        // slider gets no key.
                        if (!doi.Name.Contains("Slider"))
                            m_joystickAxes.Add("Joystick " + doi.Name, doi.Usage);
                    }
                }

            // acquire the device
                m_device.Acquire();

            }
        }

        #endregion

        #region Properties

        public bool DeviceFound
        {
            get { return m_deviceFound; }
        }

        public string Name
        {
            get { return m_device.Properties.ProductName; }
        }

        public string[] AvailableAxes
        {
            // These keys are the only strings that AxisValue accepts.
            get { return m_joystickAxes.Keys.ToArray(); }
        }

        #endregion

        #region Methods

        private void Poll()
        {
            // The device is polled first so that GetCurrentState returns current values.
            m_device.Poll();
            m_state = m_device.GetCurrentState();
        }

        /// <summary>
        /// The dictionary indexer throws for an unknown name, and results lie in the range set by
        /// the constructor or by SetRange.
        /// </summary>
        public double AxisValue(string axis)
        {
            Poll();

            double value = 0;
            // The stored usage values 48 to 53 choose X, Y, Z, RotationX, RotationY and RotationZ
            // in that order, 54 chooses the first slider, and any other value returns 0.
            switch (m_joystickAxes[axis])
            {
                case 48:
                    value = m_state.X;
                    break;
                case 49:
                    value = m_state.Y;
                    break;
                case 50:
                    value = m_state.Z;
                    break;
                case 51:
                    value = m_state.RotationX;
                    break;
                case 52:
                    value = m_state.RotationY;
                    break;
                case 53:
                    value = m_state.RotationZ;
                    break;
                case 54:
                    value = m_state.GetSliders()[0];
                    break;
                default:
                    value = 0;
                    break;
            }
            return value;
        }

        public string[] getUsage()
        {
            List<string> sa = new List<string>();
            foreach (KeyValuePair<string, int> kvp in m_joystickAxes)
            {
                // Each entry is formatted as key, colon, usage, for example "Joystick X Axis: 48".
                sa.Add(kvp.Key + ": " + kvp.Value);
            }

            return sa.ToArray();
        }

        public void SetRange(int min, int max)
        {
            foreach (DeviceObjectInstance doi in m_device.GetObjects())
            {
                // Unlike the constructor's name list, this also sets the range on sliders.
                if ((doi.ObjectType & (ObjectDeviceType.RelativeAxis | ObjectDeviceType.AbsoluteAxis)) != 0)
                {
                    // set the range of the axis
                    m_device.GetObjectPropertiesById((int)doi.ObjectType).SetRange(min, max);
                }
            }
        }

        public void Release()
        {
            // The device is unacquired before it is disposed.
            m_device.Unacquire();
            m_device.Dispose();
        }

        #endregion
    }
}
