// Stand-in for SlimDX DirectInput, which no registry serves here: only the members Skull Sequencer calls,
// on one game controller, "Stand-in Joystick", whose axes a test moves.
using System;
using System.Collections.Generic;

namespace SlimDX.DirectInput
{
    public enum DeviceClass
    {
        GameController
    }

    public enum DeviceEnumerationFlags
    {
        AllDevices
    }

    [Flags]
    public enum ObjectDeviceType
    {
        RelativeAxis = 1,
        AbsoluteAxis = 2,
        PushButton = 4
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid;
    }

    public class DeviceObjectInstance
    {
        public ObjectDeviceType ObjectType;
        public string Name;
        public int Usage;
    }

    public class DeviceProperties
    {
        public string ProductName = "Stand-in Joystick";
    }

    public class ObjectProperties
    {
        internal int Min = 0;
        internal int Max = 65535;

        public void SetRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }

    public class DirectInput
    {
        /// <summary>False detaches the controller: GetDevices then finds none.</summary>
        public static bool Attached = true;

        /// <summary>
        /// Ignores both arguments and yields one device while Attached is true, whereas SlimDX
        /// lists the attached devices of the class asked for.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            List<DeviceInstance> devices = new List<DeviceInstance>();
            if (Attached)
            {
                devices.Add(new DeviceInstance { InstanceGuid = Guid.Empty });
            }
            return devices;
        }
    }

    public class JoystickState
    {
        // by usage less 48: X, Y, Z, RotationX, RotationY, RotationZ, slider
        internal readonly int[] Values = new int[7];

        public int X { get { return Values[0]; } }
        public int Y { get { return Values[1]; } }
        public int Z { get { return Values[2]; } }
        public int RotationX { get { return Values[3]; } }
        public int RotationY { get { return Values[4]; } }
        public int RotationZ { get { return Values[5]; } }

        public int[] GetSliders()
        {
            return new[] { Values[6] };
        }
    }

    public class Joystick : IDisposable
    {
        // position of each axis by usage less 48, from -1 to 1
        private static readonly double[] s_positions = new double[7];
        private readonly List<DeviceObjectInstance> m_objects = new List<DeviceObjectInstance>();
        private readonly Dictionary<int, ObjectProperties> m_properties = new Dictionary<int, ObjectProperties>();
        private readonly JoystickState m_state = new JoystickState();
        public readonly DeviceProperties Properties = new DeviceProperties();

        /// <summary>Moves the axis of this usage to a position from -1 to 1 (0 is its centre).</summary>
        public static void Move(int usage, double position)
        {
            s_positions[usage - 48] = position;
        }

        /// <summary>
        /// Ignores both arguments and builds a fixed set of objects, whereas SlimDX opens the
        /// device with that GUID.
        /// </summary>
        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            AddObject("X Axis", 48, ObjectDeviceType.AbsoluteAxis);
            AddObject("Y Axis", 49, ObjectDeviceType.AbsoluteAxis);
            AddObject("Slider", 54, ObjectDeviceType.AbsoluteAxis);
            AddObject("Button 0", 1, ObjectDeviceType.PushButton);
        }

        private void AddObject(string name, int usage, ObjectDeviceType type)
        {
            // as in DirectInput, the object's id is its type with its instance number above it
            DeviceObjectInstance doi = new DeviceObjectInstance { Name = name, Usage = usage, ObjectType = type | (ObjectDeviceType)(m_objects.Count << 8) };
            m_objects.Add(doi);
            m_properties[(int)doi.ObjectType] = new ObjectProperties();
        }

        public IList<DeviceObjectInstance> GetObjects()
        {
            return m_objects;
        }

        public ObjectProperties GetObjectPropertiesById(int objectId)
        {
            return m_properties[objectId];
        }

        /// <summary>
        /// Reads no hardware: each axis scales its Move position into its range, so position 1 in a
        /// range of 0 to 200 gives 200 and position 0 gives 100.
        /// </summary>
        public void Poll()
        {
            foreach (DeviceObjectInstance doi in m_objects)
            {
                if ((doi.ObjectType & ObjectDeviceType.AbsoluteAxis) != 0)
                {
                    ObjectProperties range = m_properties[(int)doi.ObjectType];
                    m_state.Values[doi.Usage - 48] = (int)Math.Round(range.Min + (s_positions[doi.Usage - 48] + 1) / 2 * (range.Max - range.Min));
                }
            }
        }

        public JoystickState GetCurrentState()
        {
            return m_state;
        }

        public void Acquire()
        {
        }

        public void Unacquire()
        {
        }

        public void Dispose()
        {
        }
    }
}
