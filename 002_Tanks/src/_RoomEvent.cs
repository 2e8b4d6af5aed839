/*
 * The codes of the events that the players of a battle room send each other (a byte each; codes
 * from 200 up belong to the network library).
 */
public enum _RoomEvent : byte
{
    LoadScene = 1,
    SetBotParams = 2,
    ReconnectAndReady = 3,
    SpawnBonus = 4,
    BonusState = 5,
    Surrender = 6,
    GameEnded = 7,
    SelfResult = 8,
    AddResults = 9,
    AddResults2 = 10,
    AllUsersResult = 11,
    DisconnectedUserResult = 12,
    FinalResult = 13,
    GiveMeMyStats = 14,
    TestFireSync = 15
}
