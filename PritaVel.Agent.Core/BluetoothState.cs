/*
 * Three Bluetooth availability states: disabled, unavailable or listening.
 */
namespace PritaVel.Agent.Core;

/// <summary>Bluetooth availability state.</summary>
public enum BluetoothState
{
    Disabled,

    Unavailable,

    Listening,
}
