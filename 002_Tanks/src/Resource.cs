/*
 * Common resources an encounter action can ask for, numbered as the BonusType they are paid in, so a
 * requirement built from them reads as that bonus type.
 */
public enum Resource
{
    Gold = (int)Tanks.BonusType.Gold,
    Metal = (int)Tanks.BonusType.Parts,
    ItemByItemID = (int)Tanks.BonusType.Item
}
