/*
 * The buff of a unit as the battle's units and their network copies name it (outside the Tanks
 * namespace): the same record as Tanks.BuffStat.
 */
using System;

[Serializable]
public class BuffStat : Tanks.BuffStat
{
}
