namespace PritaVel.Agent.Core;

/// <summary>USB connection state for the ADB path.</summary>
public enum UsbState
{
    /// <summary>No <c>adb</c> binary found.</summary>
    AdbUnavailable,

    /// <summary>adb present, no devices attached.</summary>
    NoDevice,

    /// <summary>A device is attached but not yet authorized for debugging.</summary>
    Unauthorized,

    /// <summary>A device is attached but not ready.</summary>
    Offline,

    /// <summary>The port forwarding is established.</summary>
    Forwarded,
}
