using System;

namespace SkullSequencer
{
    #region Enum

    /// <summary>
    /// Axis types that can be controlled by a device
    /// </summary>
    public enum Axes
    {
        /// <summary>
        /// Forward-back axis
        /// </summary>
        Nod,

        /// <summary>
        /// Left-Right axis
        /// </summary>
        Rotate,

        /// <summary>
        /// Left-Right tilt
        /// </summary>
        Tilt,

        /// <summary>
        /// Angle of jaw
        /// </summary>
        Jaw
    }

    /// <summary>
    /// Input devices that can control axis
    /// </summary>
    public enum AxisControl
    {
        /// <summary>
        /// Mouse rolling side to side
        /// </summary>
        MouseX,

        /// <summary>
        /// Mouse rolling forward and back
        /// </summary>
        MouseY,

        /// <summary>
        /// Joystick rolling side to side
        /// </summary>
        JoystickX,

        /// <summary>
        /// Joystick rolling forward and back
        /// </summary>
        JoystickY
    }

    /// <summary>
    /// Current status of the application
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// Not playing or recording
        /// </summary>
        Stopped,

        /// <summary>
        /// Playing a sequence
        /// </summary>
        Playing,

        /// <summary>
        /// Paused => playing or recording
        /// </summary>
        Paused,

        /// <summary>
        /// Recording a sequence
        /// </summary>
        Recording
    }

    #endregion
}
