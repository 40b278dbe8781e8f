namespace PritaVel.Agent.Core;

/// <summary>USB connection state for the ADB path.</summary>
public enum UsbState
{
    /// <summary>No <c>adb</c> binary found.</summary>
    NoAdb,

    /// <summary>adb present, no devices attached.</summary>
    Searching,

    /// <summary>A device is attached but not yet authorized for debugging.</summary>
    Unauthorized,

    /// <summary>A device is attached but not ready.</summary>
    NoForward,

    /// <summary>The port forwarding is established.</summary>
    Connected,
}
