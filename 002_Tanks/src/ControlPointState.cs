/*
 * A control point is either idle or being captured (ControlPointState); its owner tells the other
 * players when a capture starts, breaks off or ends (ControlPointNetworkCode, sent as a byte).
 */
public enum ControlPointState
{
    Idle,
    Capture
}

public enum ControlPointNetworkCode : byte
{
    StartCapture = 1,
    BreakCapture = 2,
    Captured = 3
}
